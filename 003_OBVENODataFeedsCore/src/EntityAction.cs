/*
 * Lists actions on users, groups, roles, exchanges, commission groups, margins, portfolios,
 * orders, news, server settings and connectors. Each shown member carries a display-order number
 * and a localized name key. Integer values and display order are set separately, so the order of
 * declaration matches neither.
 */
namespace OBVENO.DataFeedsCore
{
	using System.ComponentModel;
	using Utils.Common.Localization;
	using OBVENO.DataFeedsCore.Properties;

	/// <summary>
	/// A member with no explicit value takes the previous member's value plus one. Inserting or
	/// moving such a line shifts its integer and the integers of the members after it, up to the
	/// next explicit value.
	/// </summary>
	public enum EntityAction
	{
		/// <summary>
		/// Logon and Logout are still valid values. Components that honour Browsable hide them, and
		/// they have no display order or name.
		/// </summary>
		[Browsable(false)]
		Logon = 0,
		[Browsable(false)]
		Logout = 1,
		/// <summary>
		/// UserAdd, UserChange and UserRemove get 2, 3 and 4 because they follow Logout = 1.
		/// </summary>
		[EnumOrder(30), LocalizedDisplayName(typeof(Resources), "UserAdd")]
		UserAdd,
		[EnumOrder(40), LocalizedDisplayName(typeof(Resources), "UserChange")]
		UserChange,
		[EnumOrder(50), LocalizedDisplayName(typeof(Resources), "UserRemove")]
		UserRemove,
		/// <summary>
		/// UserLock and UserKick are fixed at 29 and 30, yet they are displayed straight after the
		/// user entries.
		/// </summary>
		[EnumOrder(60), LocalizedDisplayName(typeof(Resources), "UserLock")]
		UserLock = 29,
		[EnumOrder(70), LocalizedDisplayName(typeof(Resources), "UserKick")]
		UserKick = 30,
		/// <summary>
		/// Numbering falls back to 5. UserGroupAdd through ExchangeRemove run from 5 to 13, and no
		/// member has 14, 15 or 16.
		/// </summary>
		[EnumOrder(80), LocalizedDisplayName(typeof(Resources), "UserGroupAdd")]
		UserGroupAdd = 5,
		[EnumOrder(90), LocalizedDisplayName(typeof(Resources), "UserGroupChange")]
		UserGroupChange,
		[EnumOrder(100), LocalizedDisplayName(typeof(Resources), "UserGroupRemove")]
		UserGroupRemove,
		[EnumOrder(110), LocalizedDisplayName(typeof(Resources), "UserRoleAdd")]
		UserRoleAdd,
		[EnumOrder(120), LocalizedDisplayName(typeof(Resources), "UserRoleChange")]
		UserRoleChange,
		[EnumOrder(130), LocalizedDisplayName(typeof(Resources), "UserRoleRemove")]
		UserRoleRemove,
		[EnumOrder(140), LocalizedDisplayName(typeof(Resources), "ExchangeAdd")]
		ExchangeAdd,
		[EnumOrder(150), LocalizedDisplayName(typeof(Resources), "ExchangeChange")]
		ExchangeChange,
		[EnumOrder(160), LocalizedDisplayName(typeof(Resources), "ExchangeRemove")]
		ExchangeRemove,
		/// <summary>
		/// From here on every member has an explicit value, so reordering these lines changes no
		/// integer.
		/// </summary>
		[EnumOrder(100), LocalizedDisplayName(typeof(Resources), "CommissionGroupAdd")]
		CommissionGroupAdd = 17,
		[EnumOrder(210), LocalizedDisplayName(typeof(Resources), "CommissionGroupChange")]
		CommissionGroupChange = 18,
		[EnumOrder(220), LocalizedDisplayName(typeof(Resources), "CommissionGroupRemove")]
		CommissionGroupRemove = 19,
		[EnumOrder(230), LocalizedDisplayName(typeof(Resources), "SecurityMarginAdd")]
		SecurityMarginAdd = 20,
		[EnumOrder(240), LocalizedDisplayName(typeof(Resources), "SecurityMarginChange")]
		SecurityMarginChange = 21,
		[EnumOrder(250), LocalizedDisplayName(typeof(Resources), "SecurityMarginRemove")]
		SecurityMarginRemove = 22,
		[EnumOrder(260), LocalizedDisplayName(typeof(Resources), "PortfolioAdd")]
		PortfolioAdd = 23,
		[EnumOrder(270), LocalizedDisplayName(typeof(Resources), "PortfolioChange")]
		PortfolioChange = 32,
		[EnumOrder(280), LocalizedDisplayName(typeof(Resources), "PortfolioValue")]
		PortfolioValue = 24,
		[EnumOrder(290), LocalizedDisplayName(typeof(Resources), "PortfolioLock")]
		PortfolioLock = 25,
		[EnumOrder(300), LocalizedDisplayName(typeof(Resources), "OrderRegister")]
		OrderRegister = 26,
		[EnumOrder(310), LocalizedDisplayName(typeof(Resources), "OrderMove")]
		OrderMove = 27,
		[EnumOrder(320), LocalizedDisplayName(typeof(Resources), "OrderCancel")]
		OrderCancel = 28,
		[EnumOrder(330), LocalizedDisplayName(typeof(Resources), "NewsSend")]
		NewsSend = 31,
		[EnumOrder(340), LocalizedDisplayName(typeof(Resources), "ServerSettings")]
		ServerSettings = 33,
		[EnumOrder(350), LocalizedDisplayName(typeof(Resources), "RequestStatistics")]
		RequestStatistics = 34,
		[EnumOrder(360), LocalizedDisplayName(typeof(Resources), "OrderCancelled")]
		OrderCancelled = 35,
		[EnumOrder(370), LocalizedDisplayName(typeof(Resources), "OrderMatched")]
		OrderMatched = 36,
		[EnumOrder(380), LocalizedDisplayName(typeof(Resources), "ServerPnL")]
		ServerPnL = 37,
		/// <summary>
		/// PortfolioSuspend (291) and the later 292, 293 and 295 entries are listed between
		/// PortfolioLock (290) and OrderRegister (300).
		/// </summary>
		[EnumOrder(291), LocalizedDisplayName(typeof(Resources), "PortfolioSuspend")]
		PortfolioSuspend = 38,
		[EnumOrder(292), LocalizedDisplayName(typeof(Resources), "PortfolioViewerAdd")]
		PortfolioViewerAdd = 39,
		[EnumOrder(400), LocalizedDisplayName(typeof(Resources), "ConnectorAdd")]
		ConnectorAdd = 40,
		[EnumOrder(410), LocalizedDisplayName(typeof(Resources), "ConnectorChange")]
		ConnectorChange = 41,
		[EnumOrder(420), LocalizedDisplayName(typeof(Resources), "ConnectorRemove")]
		ConnectorRemove = 42,
		[EnumOrder(430), LocalizedDisplayName(typeof(Resources), "ConnectorEnable")]
		ConnectorEnable = 43,
		[EnumOrder(293), LocalizedDisplayName(typeof(Resources), "PortfolioViewerRemove")]
		PortfolioViewerRemove = 44,
		[EnumOrder(295), LocalizedDisplayName(typeof(Resources), "Trading")]
		TradeAllowed = 45
	}
}
