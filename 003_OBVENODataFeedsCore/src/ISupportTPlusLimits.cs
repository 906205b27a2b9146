namespace OBVENO.DataFeedsCore
{
	using System.Collections.Generic;

	/// <summary>
	/// Поддержка ограничений вида T+.
	/// </summary>
	public interface ISupportTPlusLimits
	{
		/// <summary>
		/// Текущее ограничение T+.
		/// </summary>
		TPlusLimits? TPlusLimit { get; }

		/// <summary>
		/// Взять доступные ограничения T+ по инструменту.
		/// </summary>
		IEnumerable<TPlusLimits> GetTPlusLimits(Security security);
	}
}
