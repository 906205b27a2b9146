namespace OBVENO.DataFeedsCore
{
	using LinqToDB.Mapping;

	/// <summary>
	/// Margin requirements of one security, kept apart from the security itself.
	/// </summary>
	[Table("SecurityMargin")]
	public class SecurityMargin : IEntity
	{
		private Security _security;

		public EntityType EntityType => EntityType.SecurityMargin;

		[PrimaryKey]
		public string SecurityId { get; set; }

		[Association(ThisKey = "SecurityId", OtherKey = "SecurityId")]
		public Security Security
		{
			get => _security;
			set
			{
				_security = value;
				SecurityId = value?.SecurityId;
			}
		}

		/// <summary>
		/// A contract margin stays loaded whatever the security's expiration (database cache).
		/// </summary>
		[Column]
		public bool IsContract { get; set; }

		[Column]
		public decimal MarginBuy { get; set; }

		[Column]
		public decimal MarginSell { get; set; }
	}
}
