/*
 * Maps one name/value row of the Settings table, keyed by the name, for LinqToDB.
 */
#region Usings


using LinqToDB.Mapping;

#endregion

namespace OBVENO.DataFeedsCore.Database
{
	[Table("Settings")]
	public class SettingsItem
	{
		[PrimaryKey]
		public string Name { get; set; }
		[Column]
		public string Value { get; set; }
	}
}
