namespace OBVENO.DataFeedsCore.Commissions
{
	using System.ComponentModel;

	using LinqToDB.Mapping;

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
			get { return _typeName; }
			set
			{
				_typeName = value;
			}
		}

		[Column]
		public string Settings
		{
			get { return _settings; }
			set
			{
				_settings = value;
			}
		}

		/// <summary>
		/// Not a column; it is built at run time from TypeName and Settings.
		/// </summary>
		public ICommissionRule Rule
		{
			get { return _rule;}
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
