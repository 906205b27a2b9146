/*
 * Database-mapped record of a closed trade: entry and exit time, price and volume, the resulting
 * profit figures and an optional commission. Assigning the Security or Portfolio object copies its
 * key into the stored SecurityId or AccountID column, so the foreign keys follow the associations.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.ComponentModel;

	using Utils.Common;

	using LinqToDB.Mapping;

	[Table("HistoryMyTrade")]
	public class HistoryMyTrade : INotifyPropertyChanged
	{
		private Security? security;
		private Portfolio? portfolio;
		private string? comment;

		[PrimaryKey, Identity]
		public long Id { get; set; }

		[Column(CanBeNull = false)]
		public string AccountID { get; set; } = null!;

		[Column(CanBeNull = false)]
		public string SecurityId { get; set; } = null!;

		public string? SecurityCode { get; set; }

		[Association(ThisKey = nameof(SecurityId), OtherKey = nameof(DataFeedsCore.Security.SecurityId))]
		public Security? Security
		{
			get => security;
			set
			{
				security = value;
				// Assigning null clears the object but leaves SecurityId unchanged, so the stored
				// key still refers to the previous security.
				if (value == null)
				{
					return;
				}
				SecurityId = value.SecurityId;
			}
		}

		[Association(ThisKey = "AccountID", OtherKey = "AccountID")]
		public Portfolio? Portfolio
		{
			get => portfolio;
			set
			{
				portfolio = value;
				// As with Security, a null portfolio leaves the previous AccountID in place.
				if (value == null)
				{
					return;
				}
				AccountID = value.AccountID;
			}
		}

		[Column]
		public DateTime OpenTime { get; set; }

		[Column]
		public decimal OpenPrice { get; set; }

		[Column]
		public decimal OpenVolume { get; set; }

		[Column]
		public DateTime CloseTime { get; set; }

		[Column]
		public decimal ClosePrice { get; set; }

		[Column]
		public decimal CloseVolume { get; set; }

		[Column]
		public decimal PnL { get; set; }

		[Column]
		public decimal TicksPnL { get; set; }

		[Column]
		public decimal PricePnL { get; set; }

		[Column]
		[Nullable]
		public decimal? Commission { get; set; }

		[Column]
		public string? Comment
		{
			get => comment;
			set
			{
				// Only Comment raises PropertyChanged, and it does so on every assignment, even
				// when the value is unchanged.
				comment = value;
				OnPropertyChanged(nameof(Comment));
			}
		}

		/// <summary>
		/// EnterTrade and ExitTrade carry no Column attribute and hold MyTrade objects alongside
		/// the stored figures.
		/// </summary>
		public MyTrade? EnterTrade { get; set; }

		public MyTrade? ExitTrade { get; set; }

		public event PropertyChangedEventHandler? PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
