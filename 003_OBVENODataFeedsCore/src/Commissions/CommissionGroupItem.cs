namespace OBVENO.DataFeedsCore.Commissions
{
	using System.ComponentModel;

	using LinqToDB.Mapping;

	using Utils.Common;
	using Utils.Common.Serialization;

	/// <summary>
	/// One stored rule: its type name and serialized settings, linked to a group by GroupId.
	/// </summary>
	[Table("CommissionGroupItem")]
	public class CommissionGroupItem : INotifyPropertyChanged
	{
		private ICommissionRule _rule;
		private long _groupId;
		private string _typeName;
		private string _settings;

		[Column]
		public long GroupId
		{
			get { return _groupId; }
			set
			{
				_groupId = value;
			}
		}

		[Column]
		public string TypeName
		{
			get { return _rule == null ? _typeName : _rule.GetType().GetTypeName(); }
			set
			{
				_typeName = value;
			}
		}

		[Column]
		public string Settings
		{
			get { return _rule == null ? _settings : _rule.Serialize(_rule.GetType()); }
			set
			{
				_settings = value;
			}
		}

		/// <summary>
		/// Not a column; it is built at run time from TypeName and Settings, which then follow it.
		/// An item whose rule can't be built (unknown type, broken settings) has none.
		/// </summary>
		public ICommissionRule Rule
		{
			get
			{
				try { return _rule ?? (_rule = _typeName?.ToType() is { } type ? _settings.Deserialize<ICommissionRule>(type) : null); }
				catch { return null; }
			}
			set { _rule = value;}
		}

		/// <summary>
		/// Returns null when no rule is attached.
		/// </summary>
		public override string ToString()
		{
			return Rule == null
				? null
				:Rule.ToString();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
