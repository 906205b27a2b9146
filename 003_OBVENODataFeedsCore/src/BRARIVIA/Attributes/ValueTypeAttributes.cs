namespace BRARIVIA.Attributes
{
	using System;

	/// <summary>
	/// Marks an enum whose set of values is fixed.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum)]
	public class ImmutableAttribute : Attribute
	{
		public ImmutableAttribute(bool isImmutable)
		{
			IsImmutable = isImmutable;
		}

		public bool IsImmutable { get; }
	}

	/// <summary>
	/// Marks an enum value that may be extended.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ExtendableAttribute : Attribute
	{
		public ExtendableAttribute(bool isExtendable)
		{
			IsExtendable = isExtendable;
		}

		public bool IsExtendable { get; }
	}
}
