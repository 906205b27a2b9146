namespace OBVENO.DataFeedsCore.Database
{
	using OBVENO.DataFeedsCore.Commissions;
	using System;
	using System.Linq;


	/// <summary>
	/// Интерфейс работы с базой данных.
	/// </summary>
	public interface IDatabaseManager : IDisposable
	{
		/// <summary>
		/// Внешний идентификатор, что был загружен последним из базы данных.
		/// </summary>
		long LastExtId { get; }

		/// <summary>
		/// Идентификатор ордера, что был загружен последним из базы данных.
		/// </summary>
		long LastOrderId { get; }

		/// <summary>
		/// Идентификатор последней загруженный сделки из базы данных.
		/// </summary>
		long LastTradeId { get; }

		/// <summary>
		/// Получить таблицу с торговыми инструментами.
		/// </summary>
		IQueryable<Security> Securities { get; }

		/// <summary>
		/// Получить таблицу с портфелями клиентов.
		/// </summary>
		IQueryable<Portfolio> Portfolios { get; }

		/// <summary>
		/// Получить таблицу с позициями.
		/// </summary>
		IQueryable<Position> Positions { get; }

		/// <summary>
		/// Получить таблицу с ордерами.
		/// </summary>
		IQueryable<Order> Orders { get; }

		/// <summary>
		/// Получить таблицу с сделками.
		/// </summary>
		IQueryable<MyTrade> MyTrades { get; }

		#region Users & Roles

		/// <summary>
		/// Взять пользователей с сервера.
		/// </summary>
		IQueryable<User> Users { get; }

		/// <summary>
		/// Взять роли пользователей с сервера.
		/// </summary>
		IQueryable<UserRole> UserRoles { get; }

		/// <summary>
		/// Взять доступы ролей с сервера.
		/// </summary>
		IQueryable<UserRoleRight> UserRoleRights { get; }

		/// <summary>
		/// Взять группы пользователей с сервера.
		/// </summary>
		IQueryable<UserGroup> UserGroups { get; }

		/// <summary>
		/// Группы площадок.
		/// </summary>
		IQueryable<GroupExchange> GroupExchanges { get; }

		/// <summary>
		/// Группы комиссий.
		/// </summary>
		IQueryable<CommissionGroup> CommissionGroups { get; }

		#endregion

		#region Orders & Trades

		/// <summary>
		/// Взять все исторические трейды [ID трейда, аккаунт, код инструмента, дата, цена, объем].
		/// </summary>
		IQueryable<HistoryMyTrade> HistoryMyTrades { get;}
		#endregion

		/// <summary>
		/// Взять настройки с сервера.
		/// </summary>
		IQueryable<SettingsItem> Settings { get; }

		/// <summary>
		/// Сервер хранит список биржевых торговых площадок.
		/// </summary>
		IQueryable<Exchange> Exchanges { get; }

		/// <summary>
		/// Реальные биржевые часы.
		/// </summary>
		IQueryable<WorkingTime> WorkingTimes { get; }

		/// <summary>
		/// Взять данные по биржевому ГО с сервера.
		/// </summary>
		IQueryable<SecurityMargin> SecurityMargins { get; }

		/// <summary>
		/// Взять новости с сервера.
		/// </summary>
		IQueryable<News> News { get; }

		/// <summary>
		/// Взять параметры торговли с сервера.
		/// </summary>
		IQueryable<TradingOptions> TradingOptions { get; }

		/// <summary>
		/// Взять комиссии с сервера.
		/// </summary>
		IQueryable<CommissionGroupItem> CommissionGroupItems { get; }

		#region Reports

		/// <summary>
		/// Взять изменения значений портфолио.
		/// </summary>
		IQueryable<PortfolioChange> PortfolioChanges { get; }

		/// <summary>
		/// Взять состояния портфолио на конец торгового дня.
		/// </summary>
		IQueryable<PortfolioState> PortfolioStates { get; }

		/// <summary>
		/// Взять состояния позиции на конец торгового дня.
		/// </summary>
		IQueryable<PositionState> PositionStates { get; }

		#endregion

		/// <summary>
		/// Таблица с информацией о роутах инструментов.
		/// </summary>
		IQueryable<SecurityRoute> SecurityRoutes { get; }

		/// <summary>
		/// Вьюшки учетных записей.
		/// </summary>
		IQueryable<PortfolioViewer> PortfolioViewers { get; }

		/// <summary>
		/// Группы учетных записей к вьюшкам.
		/// </summary>
		IQueryable<PortfolioGroup> PortfolioGroups { get; }

		/// <summary>
		/// История серверных ПнЛ.
		/// </summary>
		IQueryable<ServerPnL> ServerPnL { get; }

		/// <summary>
		/// Колличество инструментов по площадкам.
		/// </summary>
		IQueryable<InstrumentExchange> InstrumentExchanges { get; }

		/// <summary>
		/// Взять идентификатор группы комиссии по учетному счету.
		/// </summary>
		/// <param name="accountId"></param>
		/// <returns></returns>
		long? GetCommissionGroupByPortfolio(string accountId);

		/// <summary>
		/// Инициализировать менеджер работы с базой данных.
		/// </summary>
		double? Initialize();

		/// <summary>
		/// These generic methods return the count of affected rows, as in linq2db.
		/// </summary>
		int Delete<TEntity>(TEntity entity);

		int Insert<TEntity>(TEntity entity);
		int InsertOrReplace<TEntity>(TEntity entity);

		/// <summary>
		/// Returns the key the database assigned to the new row; its type depends on the table,
		/// hence object.
		/// </summary>
		object InsertWithIdentity<TEntity>(TEntity entity);

		int Update<TEntity>(TEntity entity);

		/// <summary>
		/// Начать транзакцию.
		/// </summary>
		void BeginTransaction();

		/// <summary>
		/// Завершить транзакцию.
		/// </summary>
		void CommitTransaction();

		/// <summary>
		/// Отменить транзакцию.
		/// </summary>
		void RollbackTransaction();
	}
}
