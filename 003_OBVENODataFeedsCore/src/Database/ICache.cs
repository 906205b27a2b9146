namespace OBVENO.DataFeedsCore.Database
{
	using OBVENO.DataFeedsCore.Commissions;
	using Utils.Common.Logging;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Интерфейс кэша данных.
	/// </summary>
	public interface ICache : IEntityFactory, ILoggerSource
	{
		/// <summary>
		/// Получить последний идентификатор учетной записи, что был загружен из базы данных.
		/// </summary>
		long LastExtId { get; }

		/// <summary>
		/// Получить последний идентификатор ордера, что был загружен из базы данных.
		/// </summary>
		long LastOrderId { get; }

		/// <summary>
		/// Получить последний загруженный идентификатор сделки.
		/// </summary>
		long LastTradeId { get; }

		/// <summary>
		/// Признак того, что менеджер кэширования был проинициализирован.
		/// </summary>
		bool IsInitialized { get; }

		/// <summary>
		/// Период очистки кэша от сущностей не использованных более определенного времени.
		/// </summary>
		TimeSpan ClearCachePeriod { get; set; }

		/// <summary>
		/// Проверять, правильность сохранения всех сущностей. Временный признак для проверки работоспособности программы.
		/// </summary>
		bool CheckConsistency { get; set; }		

		/// <summary>
		/// Проинициализировать кэш данных.
		/// </summary>
		void Init(bool isServer);

		#region Portfolios

		/// <summary>
		/// Получить коллекцию загруженных портфолио.
		/// </summary>
		/// <returns></returns>
		ICollection<Portfolio> GetPortfolios();

		/// <summary>
		/// Получить загруженный объект портфолио.
		/// </summary>
		/// <param name="accountId"></param>
		/// <returns></returns>
		Portfolio GetPortfolio(string accountId);
		/// <summary>
		/// Unlike GetPortfolio, this is a Try method and is used where the portfolio may not be
		/// loaded.
		/// </summary>
		Portfolio TryGetPortfolio(string accountId);

		#endregion

		#region Positions

		/// <summary>
		/// Взять позиции по расчетному счету.
		/// Тупо от базы данных.
		/// </summary>
		/// <returns></returns>
		ICollection<Position> GetPositions(string accountId);

		/// <summary>
		/// Взять все позиции по расчетным счетам.
		/// Тупо от базы данных.
		/// </summary>
		/// <returns></returns>
		ICollection<Position> GetPositions();

		#endregion

		#region Orders

		/// <summary>
		/// Взять заявки по расчетному счету.
		/// </summary>
		/// <param name="accountId"></param>
		/// <returns></returns>
		ICollection<Order> GetOrders(string accountId);

		#endregion

		#region MyTrades

		/// <summary>
		/// Взять загруженные сделки по расчетному счету.
		/// </summary>
		/// <param name="accountId"></param>
		/// <returns></returns>
		ICollection<MyTrade> GetMyTrades(string accountId);

		/// <summary>
		/// Взять загруженные сделки по позиции.
		/// </summary>
		/// <returns></returns>
		IEnumerable<MyTrade> GetPositionMyTrdades(Position position);

		/// <summary>
		/// Получить все открытые (остаток по позиции не дошел до 0) сделки.
		/// </summary>
		/// <returns></returns>
		IEnumerable<MyTrade> GetOpenedMyTrades();

		#endregion

		#region Getters

		/// <summary>
		/// Получить заявки по списку расчетных счетов и инструментов за период.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="accounts"></param>
		/// <param name="securities"></param>
		/// <returns></returns>
		IEnumerable<Order> GetOrders(DateTime from, DateTime to, IEnumerable<string> accounts, IEnumerable<string> securities);

		/// <summary>
		/// Получить сделки по списку расчетных счетов и инструментов за период.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="accounts"></param>
		/// <param name="securities"></param>
		/// <returns></returns>
		IEnumerable<MyTrade> GetMyTrades(DateTime from, DateTime to, IEnumerable<string> accounts, IEnumerable<string> securities);

		/// <summary>
		/// Получить сделки по расчетному счету и идентификатору сделки.
		/// </summary>
		/// <param name="accountId"></param>
		/// <param name="tradeId"></param>
		/// <returns></returns>
		IEnumerable<MyTrade> GetMyTrades(string accountId, long tradeId);

		/// <summary>
		/// Получить исторические сделки по списку расчетных счетов и инструментов за период.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="accounts"></param>
		/// <param name="securities"></param>
		/// <returns></returns>
		IEnumerable<HistoryMyTrade> GetHistoryTrades(DateTime from, DateTime to, IEnumerable<string> accounts, IEnumerable<string> securities);

		#endregion

		#region TryGetters

		/// <summary>
		/// Получить заявку по внешнему идентификатору в контексте счета.
		/// </summary>
		/// <param name="accountId"></param>
		/// <param name="extId"></param>
		/// <param name="searchInDb"></param>
		/// <returns></returns>
		Order TryGetOrder(string accountId, long extId, bool searchInDb);

		/// <summary>
		/// Получить сделку по ID сделки и номеру аккаунта.
		/// </summary>
		/// <param name="accountId"></param>
		/// <param name="tradeId"></param>
		/// <param name="searchInDb"></param>
		/// <returns></returns>
		MyTrade TryGetMyTrade(string accountId, string tradeId, bool searchInDb);

		/// <summary>
		/// Получить позицию по идентификаторам аккаунта и инструмента.
		/// </summary>
		/// <param name="accountId"></param>
		/// <param name="securityId"></param>
		/// <returns></returns>
		Position TryGetPosition(string accountId, string securityId);

		#endregion

		#region Portfolio changes

		/// <summary>
		/// Взять историю изменений параметров учетного счета.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <returns></returns>
		IEnumerable<PortfolioChange> GetPortfolioChanges(DateTime from, DateTime to);

		/// <summary>
		/// Сохранить историю изменения учетного счета.
		/// </summary>
		/// <param name="portfolioChange"></param>
		/// <param name="wait"></param>
		void Save(PortfolioChange portfolioChange, bool wait = false);

		/// <summary>
		/// Сохранить состояние параметров учетного счета.
		/// </summary>
		/// <param name="portfolioState"></param>
		/// <param name="wait"></param>
		void Save(PortfolioState portfolioState, bool wait = false);

		#endregion

		#region Securities

		/// <summary>
		/// Загрузить все торговые инструменты.
		/// </summary>
		/// <returns></returns>
		ICollection<Security> LoadAllSecurities();

		/// <summary>
		/// Получить загруженные торговые инструменты.
		/// </summary>
		/// <returns></returns>
		ICollection<Security> GetSecurities();

		/// <summary>
		/// Получить инструментарий по позициям.
		/// </summary>
		/// <returns></returns>
		ICollection<Security> GetPositionSecurities();

		/// <summary>
		/// Взять инструменты по коду и площадке.
		/// </summary>
		/// <param name="code"></param>
		/// <param name="exchange"></param>
		/// <returns></returns>
		IEnumerable<Security> GetSecurities(string code, string exchange);

		/// <summary>
		/// Взять инструменты по площадке.
		/// </summary>
		/// <param name="exchange"></param>
		/// <returns></returns>
		IEnumerable<Security> GetSecuritiesByExchange(string exchange);

		/// <summary>
		/// Взять торговый инструмент по идентификатору.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		Security GetSecurity(string id);

		/// <summary>
		/// Сохранить торговый инструмент.
		/// </summary>
		/// <param name="securities"></param>
		/// <param name="wait"></param>
		void Save(IEnumerable<Security> securities, bool wait = false);

		/// <summary>
		/// Сохранить торговый инструмент.
		/// </summary>
		/// <param name="security"></param>
		/// <param name="wait"></param>
		void Save(Security security, bool wait = false);

		#endregion

		#region Security margins

		/// <summary>
		/// Взять маржу по инструментам.
		/// </summary>
		/// <returns></returns>
		ICollection<SecurityMargin> GetSecurityMargins();

		/// <summary>
		/// Взять маржу по идентификатору инструмента.
		/// </summary>
		/// <param name="securityId"></param>
		/// <returns></returns>
		SecurityMargin TryGetSecurityMargin(string securityId);

		/// <summary>
		/// Сохранить маржу по инструменту.
		/// </summary>
		/// <param name="margin"></param>
		/// <param name="wait"></param>
		void Save(SecurityMargin margin, bool wait = false);

		#endregion

		#region Exchanges

		/// <summary>
		/// Взять список торговых площадок.
		/// </summary>
		/// <returns></returns>
		ICollection<Exchange> GetExchanges();

		/// <summary>
		/// Взять количество инструментов по кодам базового актива.
		/// </summary>
		/// <returns></returns>
		ICollection<InstrumentExchange> GetInstrumentExchanges();

		/// <summary>
		/// Получить информацию по торговой площадке.
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		Exchange GetExchange(string code);


		/// <summary>
		/// Получить информацию по торговой площадке.
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		Exchange TryGetExchange(string code);


		/// <summary>
		/// Получить информацию по инструментам.
		/// </summary>
		/// <param name="instrument"></param>
		/// <returns></returns>
		InstrumentExchange TryGetInstrumentExchange(string instrument);

		/// <summary>
		/// Получить информацию по инструментам и площадке.
		/// </summary>
		/// <param name="instrument"></param>
		/// <param name="code"></param>
		/// <returns></returns>
		Exchange TryGetInstrumentExchange(string instrument, string code);

		/// <summary>
		/// Сохранить информацию по торговой площадке.
		/// </summary>
		/// <param name="exchange"></param>
		/// <param name="wait"></param>
		void Save(Exchange exchange, bool wait = false);

		/// <summary>
		/// Saves the count of instruments for one underlying asset code; wait asks to block until
		/// the write is done.
		/// </summary>
		void Save(InstrumentExchange instrumentExchange, bool wait = false);

		/// <summary>
		///  Удалить информацию по торговой площадке.
		/// </summary>
		/// <param name="exchange"></param>
		void Remove(Exchange exchange);

		/// <summary>
		/// Removes the counts for one underlying asset code, as the Exchange overload does for a
		/// trading venue.
		/// </summary>
		void Remove(InstrumentExchange instrumentExchange);

		#endregion

		#region Users & Roles

		/// <summary>
		/// Получить список ролей.
		/// </summary>
		/// <returns></returns>
		ICollection<UserRole> GetUserRoles();

		/// <summary>
		/// Получить роль по её идентификатору.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		UserRole GetUserRole(long id);

		/// <summary>
		/// Получить роль по её идентификатору или null.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		UserRole TryGetUserRole(long id);

		/// <summary>
		/// Сохранить роль.
		/// </summary>
		/// <param name="role"></param>
		/// <param name="wait"></param>
		void Save(UserRole role, bool wait = false);

		#endregion

		#region Groups		

		/// <summary>
		/// Взять все группы.
		/// </summary>
		/// <returns></returns>
		ICollection<UserGroup> GetUserGroups();
		/// <summary>
		/// Взять подгруппы группы.
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		ICollection<UserGroup> GetUserGroups(UserGroup parent);

		/// <summary>
		/// Взять группу по её идентификатору.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		UserGroup GetUserGroup(long id);

		/// <summary>
		/// Пытается получить группу по её идентификатору.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		UserGroup TryGetUserGroup(long id);

		/// <summary>
		/// Сохранить группу.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="wait"></param>
		void Save(UserGroup group, bool wait = false);

		#endregion

		#region Users

		/// <summary>
		/// Взять пользователей по группе.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		ICollection<User> GetUsers(UserGroup group);

		/// <summary>
		/// Взять учетную запись по логину пользователя.
		/// </summary>
		/// <param name="login"></param>
		/// <returns></returns>
		User GetUser(string login);

		/// <summary>
		/// Взять учетную запись пользователя по идентификатору.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		User GetUser(long id);

		/// <summary>
		/// Сохранить базовые параметры по пользователю.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="wait"></param>
		void Save(User user, bool wait = false);

		#endregion

		#region Commissions

		/// <summary>
		/// Взять группы комиссий для групп пользователей.
		/// </summary>
		/// <returns></returns>
		ICollection<CommissionGroup> GetCommissionGroups(UserGroup group);

		/// <summary>
		/// Попытаться получить комиссию по идентификатору.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		CommissionGroup TryGetCommissionGroup(long id);

		/// <summary>
		/// Попытаться получить комиссию по учетной записи.
		/// </summary>
		/// <param name="portfolio"></param>
		/// <returns></returns>
		CommissionGroup TryGetCommissionGroup(Portfolio portfolio);

		/// <summary>
		/// Сохранить группу комиссий.
		/// </summary>
		/// <param name="commissionGroup"></param>
		/// <param name="wait"></param>
		void Save(CommissionGroup commissionGroup, bool wait = false);

		#endregion

		#region SettingsItems

		/// <summary>
		/// Получить значение параметра с сервера.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		string GetValue(string name);

		/// <summary>
		/// Задать значения параметра.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="wait"></param>
		void SetValue(string name, string value, bool wait = false);

		#endregion

		/// <summary>
		/// Save order.
		/// </summary>
		/// <param name="wait"></param>
		void Save(Order order, bool wait = false);

		/// <summary>
		/// Сохранить сделку учетной записи.
		/// </summary>
		/// <param name="trade"></param>
		/// <param name="wait"></param>
		void Save(MyTrade trade, bool wait = false);

		/// <summary>
		/// Сохранить историческую сделку учетной записи.
		/// </summary>
		/// <param name="trade"></param>
		/// <param name="wait"></param>
		void Save(HistoryMyTrade trade, bool wait = false);

		/// <summary>
		/// Save portfolio.
		/// </summary>
		/// <param name="portfolio"></param>
		/// <param name="extended"></param>
		/// <param name="wait"></param>
		void Save(Portfolio portfolio, bool extended, bool wait = false);

		/// <summary>
		/// Save position.
		/// </summary>
		/// <param name="position"></param>
		/// <param name="wait"></param>
		void Save(Position position, bool wait = false);

		/// <summary>
		/// Удалить сделку из базы данных [после перезаливки трейдов].
		/// </summary>
		/// <param name="trade"></param>
		void Remove(MyTrade trade);

		/// <summary>
		/// Очистить историю торгов.
		/// </summary>
		void ClearHistoryTrades();

		/// <summary>
		/// Очистить загруженные ранее сделки своих заявок.
		/// </summary>
		void ClearMyTrades();

		/// <summary>
		/// Очистить загруженные ранее завки.
		/// </summary>
		void ClearOrders();

		#region Новости

		/// <summary>
		/// Взять новости за период.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <returns></returns>
		IEnumerable<News> GetNews(DateTime from, DateTime to);
		/// <summary>
		/// Selects news for one user; unhandled narrows the result to news not yet handled.
		/// </summary>
		IEnumerable<News> GetNews(User user, bool unhandled);

		/// <summary>
		/// Сохранить новость.
		/// </summary>
		/// <param name="news"></param>
		/// <param name="wait"></param>
		void Save(News news, bool wait = false);

		#endregion

		#region Вьюшки учетных записей
		
		/// <summary>
		/// Взять все вьюшки учетных записей
		/// </summary>
		/// <returns></returns>
		ICollection<PortfolioViewer> GetPortfolioViewers();

		/// <summary>
		/// Попробовать взять вьюшку учетных записей.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		PortfolioViewer TryGetPortfolioViewer(long id);

		/// <summary>
		/// Сохранить вьюшку учетных записей.
		/// </summary>
		/// <param name="viewer"></param>
		/// <param name="wait"></param>
		void Save(PortfolioViewer viewer, bool wait = false);
		#endregion

		/// <summary>
		/// Взять историю серверных ПнЛ.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <returns></returns>
		IEnumerable<ServerPnL> GetServerPnL(DateTime from, DateTime to);

		/// <summary>
		/// Ожидать завершения всех задач.
		/// </summary>
		void Wait();

		/// <summary>
		/// Ждать завершения инициализации задачи.
		/// </summary>
		void WaitInitialized();
	}
}
