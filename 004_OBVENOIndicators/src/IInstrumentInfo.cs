/*
 * Read-only description of an instrument: name, exchange, tick size and time zone.
 */
namespace OBVENO.Indicators
{
	public interface IInstrumentInfo
	{
		string Instrument { get; }

		string Exchange { get; }

		decimal TickSize { get; }

		int TimeZone { get; }
	}
}
