/*
 * Describes a commission group that is mapped to a database table and edited in a property grid.
 * Id, Name and Rules raise PropertyChanged only when the value actually changes, but GroupId
 * assigns without any notification. Rules carries no Column attribute, unlike Name and GroupId.
 */
namespace OBVENO.DataFeedsCore.Commissions
{
	using System.Collections.Generic;
	using System.ComponentModel;

	using LinqToDB.Mapping;

	using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

	[Table("CommissionGroup")]
	public class CommissionGroup : IEntity, INotifyPropertyChanged
	{
		private long _id;
		private long _groupId;
		private string _name;
		private List<CommissionGroupItem> _rules;

		public CommissionGroup()
		{
			// Rules starts as an empty list, so code that loops over a new group's rules finds no
			// null.
			Rules = new List<CommissionGroupItem>();
		}

		[PrimaryKey, Identity]
		[Browsable(false)]
		public long Id
		{
			get { return _id; }
			set
			{
				if (_id == value)
					return;

				_id = value;
				OnPropertyChanged(nameof(Id));
			}
		}

		[Browsable(false)]
		[Column]
		public long GroupId
		{
			get { return _groupId; }
			set
			{
				// Unlike the other setters, this one raises no PropertyChanged.
				_groupId = value;
			}
		}

		[DisplayName("Name")]
		[Category("Common")]
		[Column]
		[PropertyOrder(10)]
		public string Name
		{
			get { return _name; }
			set
			{
				if (_name == value)
					return;

				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		/// <summary>
		/// Notification fires only when a new list is assigned; adding to or removing from the
		/// existing list raises nothing.
		/// </summary>
		[DisplayName("Rules")]
		[Category("Common")]
		[PropertyOrder(30)]
		public List<CommissionGroupItem> Rules
		{
			get { return _rules; }
			set
			{
				if (_rules == value)
					return;

				_rules = value;
				OnPropertyChanged(nameof(Rules));
			}
		}

		[Browsable(false)]
		public EntityType EntityType
		{
			get { return EntityType.CommissionGroup;}
		}

		public override string ToString()
		{
			return Name;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
