namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Описывает ограничения для торговых интсрументов, вида T+.
	/// </summary>
	public enum TPlusLimits
	{
		/// <summary>
		/// Инструмент на который распространяется ограничение - нет.
		/// </summary>
		T0 = 0,

		/// <summary>
		/// Распространяется на один день.
		/// </summary>
		T1 = 1,

		/// <summary>
		/// Распространяется на два дня.
		/// </summary>
		T2 = 2,

		/// <summary>
		/// Распространяется на год. Типа навсегда.
		/// </summary>
		Tx = 365,
	}
}
