/*
 * Database row linking a group id to an exchange code, keyed by both.
 */
namespace OBVENO.DataFeedsCore
{
	using LinqToDB.Mapping;

	[Table("GroupExchange")]
	public class GroupExchange
	{
		[PrimaryKey(1)]
		public long GroupId { get; set; }

		[PrimaryKey(2)]
		public string Exchange { get; set; } = null!;
	}
}
