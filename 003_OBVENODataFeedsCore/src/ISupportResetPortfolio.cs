namespace OBVENO.DataFeedsCore
{
	using System.Threading.Tasks;

	/// <summary>
	/// Поддержка сброса учетной записи.
	/// </summary>
	public interface ISupportResetPortfolio
	{
		/// <summary>
		/// Сбросить учетную запись.
		/// </summary>
		Task ResetPortfolio(Portfolio portfolio);
	}
}
