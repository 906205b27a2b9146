namespace OBVENO.DataFeedsCore
{
	using System;

	using LinqToDB.Mapping;

	/// <summary>
	/// A news or notice message from the data server, optionally addressed to one portfolio.
	/// </summary>
	[Table("News")]
	public class News : IEntity
	{
		private Portfolio _portfolio;

		public EntityType EntityType => EntityType.News;

		[PrimaryKey, Identity]
		public long Id { get; set; }

		[Column]
		public DateTime Time { get; set; }

		[Column]
		public NewsType Type { get; set; }

		[Column]
		public string Text { get; set; }

		[Column, Nullable]
		public string AccountID { get; set; }

		[Association(ThisKey = "AccountID", OtherKey = "AccountID")]
		public Portfolio Portfolio
		{
			get => _portfolio;
			set
			{
				_portfolio = value;
				AccountID = value?.AccountID;
			}
		}

		/// <summary>
		/// Whether the user rejected the news; null while unhandled (read by the database cache).
		/// </summary>
		[Column]
		public bool? Rejected { get; set; }

		public override string ToString()
		{
			return string.Format("Id = {0}, Time = {1}, Type = {2}, Portfolio = {3}, Text = {4}", Id, Time, Type, AccountID, Text);
		}
	}
}
