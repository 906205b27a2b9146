namespace OBVENO.DataFeedsCore.Database
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Linq.Expressions;

	using LinqToDB;
	using LinqToDB.Data;
	using LinqToDB.DataProvider;
	using LinqToDB.Mapping;

	using OBVENO.DataFeedsCore.Commissions;

	/// <summary>
	/// Менеджер работы с базой данных: соединение linq2db, схема берётся из атрибутов сущностей.
	/// </summary>
	public class DatabaseManager : DataConnection, IDatabaseManager
	{
		/// <summary>
		/// Версия схемы, которую пишет AddDefaults в настройку database_version.
		/// </summary>
		public const string Version = "1";

		/// <summary>
		/// Every type listed here gets the column defaults from Map and a table from Initialize,
		/// which creates them in this order; a type left out gets neither.
		/// </summary>
		private static readonly Type[] _entities =
		{
			typeof(SettingsItem), typeof(Exchange), typeof(WorkingTime), typeof(InstrumentExchange), typeof(Security),
			typeof(SecurityMargin), typeof(CommissionGroup), typeof(CommissionGroupItem), typeof(TradingOptions),
			typeof(SecurityRoute), typeof(UserRole), typeof(UserRoleRight), typeof(UserGroup), typeof(GroupExchange),
			typeof(User), typeof(Portfolio), typeof(PortfolioGroup), typeof(PortfolioViewer), typeof(Position),
			typeof(Order), typeof(MyTrade), typeof(HistoryMyTrade), typeof(News), typeof(PortfolioChange),
			typeof(PortfolioState), typeof(PositionState), typeof(ServerPnL)
		};

		/// <summary>
		/// This field must stay declared after _entities: static initializers run in text order,
		/// and CreateSchema reads _entities.
		/// </summary>
		private static readonly MappingSchema _schema = CreateSchema();

		public DatabaseManager(string configuration)
			: base(configuration, _schema)
		{
		}

		public DatabaseManager(string providerName, string connectionString)
			: base(providerName, connectionString, _schema)
		{
		}

		public DatabaseManager(IDataProvider provider, string connectionString)
			: base(provider, connectionString, _schema)
		{
		}

		/// <summary>
		/// Strings with no length in their mapping become TEXT, key strings VARCHAR(190) (MariaDB
		/// limits a key to 3072 bytes), and times keep microseconds.
		/// </summary>
		private static MappingSchema CreateSchema()
		{
			var schema = new MappingSchema();
			var builder = new FluentMappingBuilder(schema);
			// Map is private and static, so these binding flags must match it. If it is renamed or
			// made public, GetMethod returns null and the type initializer throws.
			var map = typeof(DatabaseManager).GetMethod(nameof(Map), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			foreach (var type in _entities)
				map.MakeGenericMethod(type).Invoke(null, new object[] { builder });
			// The fluent settings reach the schema only once Build runs.
			builder.Build();
			return schema;
		}

		private static void Map<T>(FluentMappingBuilder builder)
		{
			var entity = builder.Entity<T>();
			// The base mapping is read from the attributes through MappingSchema.Default, not from
			// the schema being built.
			foreach (var column in MappingSchema.Default.GetEntityDescriptor(typeof(T)).Columns)
			{
				var type = Nullable.GetUnderlyingType(column.MemberType) ?? column.MemberType;
				// A column keeps its attribute mapping when it has a length, is neither string nor
				// DateTime, or has an explicit DataType. The DataType exception does not apply to
				// a primary key, so a typed key string still gets length 190.
				if (column.Length != null || (type != typeof(string) && type != typeof(DateTime)) || (column.DataType != DataType.Undefined && !column.IsPrimaryKey))
					continue;
				var p = Expression.Parameter(typeof(T));
				// This builds o => (object)o.Member. The Convert boxes value types such as
				// DateTime so that one lambda shape fits every column.
				var property = entity.Property(Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.PropertyOrField(p, column.MemberName), typeof(object)), p));
				// DateTime is checked before the key test, so a DateTime key gets DateTime2(6) and
				// no length.
				if (type == typeof(DateTime))
					property.HasDataType(DataType.DateTime2).HasPrecision(6);
				else if (column.IsPrimaryKey)
					property.HasLength(190);
				else
					property.HasDataType(DataType.Text);
			}
		}

		/// <summary>
		/// The cast to long? makes Max return null on an empty table rather than throw, and null
		/// becomes 0.
		/// </summary>
		public long LastExtId => Orders.Select(o => (long?)o.ExtId).Max() ?? 0;

		/// <summary>
		/// Id is a string, so every Id is loaded and parsed in memory. Ids that are not numbers
		/// count as 0. For "17", "abc" and "5" the result is 17; an empty table gives 0.
		/// </summary>
		public long LastOrderId => Orders.Select(o => o.Id).AsEnumerable().Select(ParseId).DefaultIfEmpty().Max();

		public long LastTradeId => MyTrades.Select(t => t.Id).AsEnumerable().Select(ParseId).DefaultIfEmpty().Max();

		/// <summary>
		/// NumberStyles.Integer allows surrounding whitespace and a leading sign, so "-3" yields
		/// -3.
		/// </summary>
		private static long ParseId(string id)
			=> long.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

		public IQueryable<Security> Securities => this.GetTable<Security>();
		public IQueryable<Portfolio> Portfolios => this.GetTable<Portfolio>();
		public IQueryable<Position> Positions => this.GetTable<Position>();
		public IQueryable<Order> Orders => this.GetTable<Order>();
		public IQueryable<MyTrade> MyTrades => this.GetTable<MyTrade>();
		public IQueryable<User> Users => this.GetTable<User>();
		public IQueryable<UserRole> UserRoles => this.GetTable<UserRole>();
		public IQueryable<UserRoleRight> UserRoleRights => this.GetTable<UserRoleRight>();
		public IQueryable<UserGroup> UserGroups => this.GetTable<UserGroup>();
		public IQueryable<GroupExchange> GroupExchanges => this.GetTable<GroupExchange>();
		public IQueryable<CommissionGroup> CommissionGroups => this.GetTable<CommissionGroup>();
		public IQueryable<HistoryMyTrade> HistoryMyTrades => this.GetTable<HistoryMyTrade>();
		public IQueryable<SettingsItem> Settings => this.GetTable<SettingsItem>();
		public IQueryable<Exchange> Exchanges => this.GetTable<Exchange>();
		public IQueryable<WorkingTime> WorkingTimes => this.GetTable<WorkingTime>();
		public IQueryable<SecurityMargin> SecurityMargins => this.GetTable<SecurityMargin>();
		public IQueryable<News> News => this.GetTable<News>();
		public IQueryable<TradingOptions> TradingOptions => this.GetTable<TradingOptions>();
		public IQueryable<CommissionGroupItem> CommissionGroupItems => this.GetTable<CommissionGroupItem>();
		public IQueryable<PortfolioChange> PortfolioChanges => this.GetTable<PortfolioChange>();
		public IQueryable<PortfolioState> PortfolioStates => this.GetTable<PortfolioState>();
		public IQueryable<PositionState> PositionStates => this.GetTable<PositionState>();
		public IQueryable<SecurityRoute> SecurityRoutes => this.GetTable<SecurityRoute>();
		public IQueryable<PortfolioViewer> PortfolioViewers => this.GetTable<PortfolioViewer>();
		public IQueryable<PortfolioGroup> PortfolioGroups => this.GetTable<PortfolioGroup>();
		public IQueryable<ServerPnL> ServerPnL => this.GetTable<ServerPnL>();
		public IQueryable<InstrumentExchange> InstrumentExchanges => this.GetTable<InstrumentExchange>();

		/// <summary>
		/// This is an inner join. A portfolio without matching TradingOptions gives the same result
		/// as an unknown account.
		/// </summary>
		public long? GetCommissionGroupByPortfolio(string accountId)
		{
			return (from p in Portfolios
					join t in TradingOptions on p.TradingOptionsId equals t.Id
					where p.AccountID == accountId
					select t.CommissionId).FirstOrDefault();
		}

		/// <summary>
		/// Creates the missing tables; returns the schema version when a table had to be created,
		/// otherwise null.
		/// </summary>
		public double? Initialize()
		{
			var create = typeof(DatabaseManager).GetMethod(nameof(Create), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			// Table names are matched against the database without regard to case. Procedures are
			// skipped so that only tables are read.
			var existing = DataProvider.GetSchemaProvider().GetSchema(this, new LinqToDB.SchemaProvider.GetSchemaOptions { GetProcedures = false })
				.Tables.Select(t => t.TableName).ToArray();
			var created = false;
			foreach (var type in _entities)
			{
				if (existing.Contains(MappingSchema.GetEntityDescriptor(type).Name.Name, StringComparer.OrdinalIgnoreCase))
					continue;
				// CreateIfNotExists keeps this from failing if the table appeared after the schema
				// was read.
				create.MakeGenericMethod(type).Invoke(this, null);
				created = true;
			}
			// Parsing with the invariant culture turns "1" into 1.0 whatever the locale. Version
			// is parsed only when a table was created.
			return created ? double.Parse(Version, CultureInfo.InvariantCulture) : (double?)null;
		}

		private void Create<T>() => this.CreateTable<T>(tableOptions: TableOptions.CreateIfNotExists);

		public int Delete<TEntity>(TEntity entity) => DataExtensions.Delete(this, entity);

		public int Insert<TEntity>(TEntity entity) => DataExtensions.Insert(this, entity);

		public int InsertOrReplace<TEntity>(TEntity entity) => DataExtensions.InsertOrReplace(this, entity);

		public object InsertWithIdentity<TEntity>(TEntity entity) => DataExtensions.InsertWithIdentity(this, entity);

		public int Update<TEntity>(TEntity entity) => DataExtensions.Update(this, entity);

		/// <summary>
		/// This forwards to DataConnection.BeginTransaction and discards the transaction object it
		/// returns.
		/// </summary>
		void IDatabaseManager.BeginTransaction() => BeginTransaction();
	}
}
