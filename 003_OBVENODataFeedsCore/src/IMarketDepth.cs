namespace OBVENO.DataFeedsCore
{
	using System.ComponentModel;

	using BRARIVIA.Attributes;

	/// <summary>
	/// Рыночный инструментарий.
	/// </summary>
	public interface IMarketDepth
	{
		/// <summary>
		/// Цена активной заявки.
		/// </summary>
		[ReadOnly(true)]
		decimal Price { get; set; }

		/// <summary>
		/// Объем активной заявки.
		/// </summary>
		[ReadOnly(true)]
		decimal Volume { get; set; }

		/// <summary>
		/// Время заявки.
		/// </summary>
		[ReadOnly(true)]
		System.DateTime Time { get; set; }

		/// <summary>
		/// Заявка на продажу.
		/// </summary>
		[ReadOnly(true)]
		bool IsAsk { get; }

		/// <summary>
		/// Заявка на покупку.
		/// </summary>
		[ReadOnly(true)]
		bool IsBid { get; }
	}
}
