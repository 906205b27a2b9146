namespace OBVENO.DataFeedsCore;

using System.Collections.Generic;

/// <summary>
/// Упорядочивание записей в стакане.
/// </summary>
public sealed class MarketDepthComparer : IComparer<decimal>
{
	private readonly bool _isAscending;

	/// <summary>
	/// The constructor is private, so the only instances are the two shared ones below.
	/// </summary>
	private MarketDepthComparer(bool isAscending) => _isAscending = isAscending;

	private static readonly MarketDepthComparer _ascending = new(true);

	private static readonly MarketDepthComparer _descending = new(false);

	/// <summary>
	/// Восходящая сортировка.
	/// </summary>
	public static MarketDepthComparer Ascending => _ascending;

	/// <summary>
	/// Нисходящая сортировка.
	/// </summary>
	public static MarketDepthComparer Descending => _descending;

	/// <summary>
	/// Сравнивает две цены.
	/// </summary>
	/// <param name="x">Первая цена, которую следует сравнить.</param>
	/// <param name="y">Вторая цена, которую следует сравнить.</param>
	/// <returns>Результат сравнения с учетом направления сортировки.</returns>
	public int Compare(decimal x, decimal y)
	{
		// Descending just swaps the operands, so 10 against 11 gives -1 ascending and 1
		// descending; equal prices give 0 either way.
		if (_isAscending)
			return x.CompareTo(y);
		else
			return y.CompareTo(x);
	}
}
