/*
 * Base for commission rules: both Process overloads return zero unless overridden, and Load and
 * Save throw NotSupportedException. A rule that sets NeedSave must override both, because
 * CommissionRulesGroup calls Save for such rules and calls Load whenever stored state exists under
 * the rule's name.
 */
namespace OBVENO.DataFeedsCore.Commissions
{
	using System.ComponentModel;
	using System.Runtime.Serialization;

	using Utils.Common;

	using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

	[DataContract]
	public abstract class CommissionRule : ICommissionRule, INotifyPropertyChanged
	{
		private bool _needSave;
		private string _name;

		protected CommissionRule()
		{
			// The default name is the concrete type's display name.
			Name = GetType().GetDisplayName();
		}

		[Browsable(false)]
		public bool NeedSave
		{
			get { return _needSave; }
			// Only derived classes can mark a rule as having state to save.
			protected set { _needSave = value; }
		}

		[DataMember]
		[Category("Common")]
		[DisplayName("Name")]
		[PropertyOrder(1)]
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

		public virtual decimal Process(Order order)
		{
			return decimal.Zero;
		}

		public virtual decimal Process(MyTrade trade)
		{
			return decimal.Zero;
		}

		public virtual void Load(string value)
		{
			throw new System.NotSupportedException();
		}

		public virtual string Save()
		{
			throw new System.NotSupportedException();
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
