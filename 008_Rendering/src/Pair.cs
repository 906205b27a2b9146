/*
 * An immutable pair of two values that compares by value. It can therefore serve as a composite
 * dictionary or set key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair<T0, T1>
{
	[DebuggerBrowsable (DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable (DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[DebuggerHidden]
	public Pair (T0 first, T1 second)
	{
		this.first = first;
		this.second = second;
	}

	public T0 GetFirst ()
	{
		return this.first;
	}

	public T1 GetSecond ()
	{
		return this.second;
	}

	[DebuggerHidden]
	public override bool Equals (object obj)
	{
		Pair<T0, T1> other = obj as Pair<T0, T1>;
		// A null argument or a different Pair type gives false. Each element is compared with its
		// type's default comparer.
		return (other != null
			&& EqualityComparer<T0>.Default.Equals (this.first, other.first)
			&& EqualityComparer<T1>.Default.Equals (this.second, other.second));
	}

	[DebuggerHidden]
	public override int GetHashCode ()
	{
		// Mixes both element hashes, so pairs that are equal under Equals always hash alike.
		return (-518270411 + EqualityComparer<T0>.Default.GetHashCode (this.first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode (this.second);
	}

	[DebuggerHidden]
	public override string ToString ()
	{
		// A null element is passed to the format as a null argument.
		return string.Format ((IFormatProvider)null, StringLookup.ek (-2053899267), new object[] { this.first?.ToString (), this.second?.ToString () });
	}
}
