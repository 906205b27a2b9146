/*
 * Read-only IInstrumentInfo: the constructor stores all four values and each property just returns
 * its field.
 */
namespace OBVENO.Indicators
{
	public class InstrumentInfo : IInstrumentInfo
	{
		private readonly string _instrument;
		private readonly string _exchange;
		private readonly decimal _tickSize;
		private readonly int _timeZone;

		/// <summary>
		/// Values are stored as given, with no checks, so a null name or a zero tick size passes
		/// through unchanged.
		/// </summary>
		public InstrumentInfo(string instrument, string exchange, decimal tickSize, int timeZone)
		{
			_instrument = instrument;
			_tickSize = tickSize;
			_timeZone = timeZone;
			_exchange = exchange;
		}

		public string Instrument => _instrument;

		public string Exchange => _exchange;

		public decimal TickSize => _tickSize;

		public int TimeZone => _timeZone;
	}
}
