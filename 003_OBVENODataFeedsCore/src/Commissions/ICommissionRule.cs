/*
 * Computes a commission for an order or a trade and keeps its settings in a single string. Save
 * produces that string, and Load reads it back.
 */
namespace OBVENO.DataFeedsCore.Commissions
{
	public interface ICommissionRule
	{
		bool NeedSave { get; }

		string Name { get; set; }

		decimal Process(Order order);

		decimal Process(MyTrade trade);

		void Load(string value);

		string Save();
	}
}
