/*
 * Candle whose open, high, low and close are integers, with decimal volume, bid, ask, delta and
 * open-interest values, their extremes, and the first and last times.
 */
namespace OBVENO.Indicators
{
	using System;

	public interface IIntCandle
	{        
		int Open { get; set; }
		int High { get; set; }
		int Low { get; set; }
		int Close { get; set; }
		decimal Ask { get; set; }
		decimal Bid { get; set; }
		decimal Betweens { get; set; }
		decimal Delta { get; set; }
		int Ticks { get; set; }
		DateTime BeginTime { get; set; }
		DateTime LastTime { get; set; }
		decimal Volume { get; set; }
		decimal OI { get; set; }
		decimal MaxOI { get; set; }
		decimal MinOI { get; set; }
		decimal MaxDelta { get; set; }
		decimal MinDelta { get; set; }        
	}
}
