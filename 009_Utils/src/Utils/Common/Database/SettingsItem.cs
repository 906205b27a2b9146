using LinqToDB.Mapping;

namespace Utils.Common.Database
{
    /// <summary>
    /// Simple name/value store; Name is the key, so InsertOrUpdate replaces a setting of the same
    /// name.
    /// </summary>
    [Table("Settings")]
    public class SettingsItem
    {
        private string _name;
        private string _value;

        [PrimaryKey]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Column]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
