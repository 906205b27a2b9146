/*
 * Accumulates one statistic from history trades, giving Total, Long and Short figures; Clear
 * resets the group.
 */
namespace OBVENO.DataFeedsCore.Statistics
{
	public interface IStatisticsParameterGroup
	{
		string Name { get; }

		decimal Total { get; }

		decimal Long { get; }

		decimal Short { get; }

		void Process(HistoryMyTrade trade);

		void Clear();
	}
}
