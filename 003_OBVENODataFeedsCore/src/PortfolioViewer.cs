/*
 * Links one user to one portfolio account as a stored row. It keeps the key columns AccountId and
 * UserId in step with the Portfolio and User objects set on it, and shows only those two objects
 * in a property grid.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.ComponentModel;
	using LinqToDB.Mapping;
	using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

	[Table(Name="PortfolioViewer")]
	public class PortfolioViewer
	{
		private Portfolio portfolio;

		private User user;

		[Browsable(false)]
		[PrimaryKey]
		[Identity]
		public long Id
		{
			get;
			set;
		}

		[Browsable(false)]
		[Column(CanBeNull=false)]
		public string AccountId
		{
			get;
			set;
		}

		/// <summary>
		/// ThisKey names this class's AccountId column, OtherKey the portfolio's AccountID.
		/// </summary>
		[Category("1. Common")]
		[DisplayName("Account")]
		[Association(ThisKey="AccountId", OtherKey="AccountID")]
		[PropertyOrder(10)]
		public Portfolio Portfolio
		{
			get
			{
				return this.portfolio;
			}
			set
			{
				// Assigning the same portfolio again leaves AccountId untouched; assigning null
				// clears AccountId to null.
				if (this.portfolio == value)
				{
					return;
				}
				this.portfolio = value;
				this.AccountId = (value != null) ? value.AccountID : null;
			}
		}

		[Browsable(false)]
		[Column(CanBeNull=false)]
		public long UserId
		{
			get;
			set;
		}

		[PropertyOrder(20)]
		[Association(ThisKey="UserId", OtherKey="Id")]
		[DisplayName("User")]
		[Category("1. Common")]
		public User User
		{
			get
			{
				return this.user;
			}
			set
			{
				this.user = value;
				// There is no same-value check here, so every assignment rewrites UserId, and null
				// resets it to 0.
				this.UserId = (value != null) ? value.Id : 0L;
			}
		}

		[Column]
		[Browsable(false)]
		public DateTime? ProcessedTime
		{
			get;
			set;
		}

		[Column]
		[Browsable(false)]
		public bool IsDeleted
		{
			get;
			set;
		}

		public PortfolioViewer Clone()
		{
			// This is a shallow copy, so the clone shares the same Portfolio and User objects.
			return (PortfolioViewer)base.MemberwiseClone();
		}
	}
}
