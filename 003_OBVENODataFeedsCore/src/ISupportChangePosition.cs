namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Поддержка изменения средней цены позиции.
	/// </summary>
	public interface ISupportChangePosition
	{
		/// <summary>
		/// Можно ли задать среднюю цену позиции.
		/// </summary>
		bool CanSetPositionAveragePrice(Position position);

		/// <summary>
		/// Задать среднюю цену позиции.
		/// </summary>
		void SetPositionAveragePrice(Position position, decimal avgPrice);
	}
}
