namespace OBVENO.DataFeedsCore.Database
{
	using LinqToDB.DataProvider;

	/// <summary>
	/// Кэш данных над <see cref="DatabaseManager"/>. The connection choice is the body of
	/// CreateDatabaseManager in Cache.Factory.Legacy.cs, whose version of the cache stays out of
	/// the build.
	/// </summary>
	public class Cache : Cache<DatabaseManager>
	{
		public Cache(string configurationName)
			: base(configurationName)
		{
		}

		public Cache(string providerName, string connectionString)
			: base(providerName, connectionString)
		{
		}

		public Cache(IDataProvider provider, string connectionString)
			: base(provider, connectionString)
		{
		}

		protected override DatabaseManager CreateDatabaseManager()
		{
			return Provider != null ? new(Provider, ConnectionString) : ProviderName == null ? new(ConfigurationName) : new DatabaseManager(ProviderName, ConnectionString);
		}
	}
}
