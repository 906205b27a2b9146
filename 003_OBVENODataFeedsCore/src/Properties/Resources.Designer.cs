namespace OBVENO.DataFeedsCore.Properties {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OBVENO.DataFeedsCore.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Убыток.
        /// </summary>
        internal static string AvgLoss {
            get {
                return ResourceManager.GetString("AvgLoss", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Среднее.
        /// </summary>
        internal static string AvgPnL {
            get {
                return ResourceManager.GetString("AvgPnL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прибыль.
        /// </summary>
        internal static string AvgProfit {
            get {
                return ResourceManager.GetString("AvgProfit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код.
        /// </summary>
        internal static string Code {
            get {
                return ResourceManager.GetString("Code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Commission.
        /// </summary>
        internal static string Commission {
            get {
                return ResourceManager.GetString("Commission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на CommissionGroupAdd.
        /// </summary>
        internal static string CommissionGroupAdd {
            get {
                return ResourceManager.GetString("CommissionGroupAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на CommissionGroupChange.
        /// </summary>
        internal static string CommissionGroupChange {
            get {
                return ResourceManager.GetString("CommissionGroupChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на CommissionGroupRemove.
        /// </summary>
        internal static string CommissionGroupRemove {
            get {
                return ResourceManager.GetString("CommissionGroupRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общее.
        /// </summary>
        internal static string Common {
            get {
                return ResourceManager.GetString("Common", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ConnectorAdd.
        /// </summary>
        internal static string ConnectorAdd {
            get {
                return ResourceManager.GetString("ConnectorAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ConnectorChange.
        /// </summary>
        internal static string ConnectorChange {
            get {
                return ResourceManager.GetString("ConnectorChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ConnectorEnable.
        /// </summary>
        internal static string ConnectorEnable {
            get {
                return ResourceManager.GetString("ConnectorEnable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ConnectorRemove.
        /// </summary>
        internal static string ConnectorRemove {
            get {
                return ResourceManager.GetString("ConnectorRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конвертировать время торгов в местное.
        /// </summary>
        internal static string ConvertTradeTimeToLocal {
            get {
                return ResourceManager.GetString("ConvertTradeTimeToLocal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Страна.
        /// </summary>
        internal static string Country {
            get {
                return ResourceManager.GetString("Country", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на День.
        /// </summary>
        internal static string EndDay {
            get {
                return ResourceManager.GetString("EndDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время до.
        /// </summary>
        internal static string EndTime {
            get {
                return ResourceManager.GetString("EndTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Биржа.
        /// </summary>
        internal static string Exchange {
            get {
                return ResourceManager.GetString("Exchange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ExchangeAdd.
        /// </summary>
        internal static string ExchangeAdd {
            get {
                return ResourceManager.GetString("ExchangeAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ExchangeChange.
        /// </summary>
        internal static string ExchangeChange {
            get {
                return ResourceManager.GetString("ExchangeChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код биржи.
        /// </summary>
        internal static string ExchangeCode {
            get {
                return ResourceManager.GetString("ExchangeCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ExchangeRemove.
        /// </summary>
        internal static string ExchangeRemove {
            get {
                return ResourceManager.GetString("ExchangeRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IncreaseBalance.
        /// </summary>
        internal static string IncreaseBalance {
            get {
                return ResourceManager.GetString("IncreaseBalance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Инструмент.
        /// </summary>
        internal static string Instrument {
            get {
                return ResourceManager.GetString("Instrument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Убыточные дни.
        /// </summary>
        internal static string LossDays {
            get {
                return ResourceManager.GetString("LossDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Убыток.
        /// </summary>
        internal static string LossPnL {
            get {
                return ResourceManager.GetString("LossPnL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Убыточные сделки.
        /// </summary>
        internal static string LossTrades {
            get {
                return ResourceManager.GetString("LossTrades", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Макс. просадка.
        /// </summary>
        internal static string MaxDrawdown {
            get {
                return ResourceManager.GetString("MaxDrawdown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Макс. отн. просадка.
        /// </summary>
        internal static string MaxRelativeDrawdown {
            get {
                return ResourceManager.GetString("MaxRelativeDrawdown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя.
        /// </summary>
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на NewsSend.
        /// </summary>
        internal static string NewsSend {
            get {
                return ResourceManager.GetString("NewsSend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на OrderCancel.
        /// </summary>
        internal static string OrderCancel {
            get {
                return ResourceManager.GetString("OrderCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на OrderCancelled.
        /// </summary>
        internal static string OrderCancelled {
            get {
                return ResourceManager.GetString("OrderCancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на OrderMatched.
        /// </summary>
        internal static string OrderMatched {
            get {
                return ResourceManager.GetString("OrderMatched", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на OrderMove.
        /// </summary>
        internal static string OrderMove {
            get {
                return ResourceManager.GetString("OrderMove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подавать заявки.
        /// </summary>
        internal static string OrderRegister {
            get {
                return ResourceManager.GetString("OrderRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PortfolioAdd.
        /// </summary>
        internal static string PortfolioAdd {
            get {
                return ResourceManager.GetString("PortfolioAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PortfolioChange.
        /// </summary>
        internal static string PortfolioChange {
            get {
                return ResourceManager.GetString("PortfolioChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PortfolioLock.
        /// </summary>
        internal static string PortfolioLock {
            get {
                return ResourceManager.GetString("PortfolioLock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PortfolioSuspend.
        /// </summary>
        internal static string PortfolioSuspend {
            get {
                return ResourceManager.GetString("PortfolioSuspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PortfolioValue.
        /// </summary>
        internal static string PortfolioValue {
            get {
                return ResourceManager.GetString("PortfolioValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PortfolioViewerAdd.
        /// </summary>
        internal static string PortfolioViewerAdd {
            get {
                return ResourceManager.GetString("PortfolioViewerAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PortfolioViewerRemove.
        /// </summary>
        internal static string PortfolioViewerRemove {
            get {
                return ResourceManager.GetString("PortfolioViewerRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прибыльные дни.
        /// </summary>
        internal static string ProfitDays {
            get {
                return ResourceManager.GetString("ProfitDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профит фактор.
        /// </summary>
        internal static string ProfitFactor {
            get {
                return ResourceManager.GetString("ProfitFactor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прибыль.
        /// </summary>
        internal static string ProfitPnL {
            get {
                return ResourceManager.GetString("ProfitPnL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прибыльные сделки.
        /// </summary>
        internal static string ProfitTrades {
            get {
                return ResourceManager.GetString("ProfitTrades", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фактор восстановления.
        /// </summary>
        internal static string RecoveryFactor {
            get {
                return ResourceManager.GetString("RecoveryFactor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ReduceBalance.
        /// </summary>
        internal static string ReduceBalance {
            get {
                return ResourceManager.GetString("ReduceBalance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрашивать статистику с сервера.
        /// </summary>
        internal static string RequestStatistics {
            get {
                return ResourceManager.GetString("RequestStatistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на SecurityMarginAdd.
        /// </summary>
        internal static string SecurityMarginAdd {
            get {
                return ResourceManager.GetString("SecurityMarginAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на SecurityMarginChange.
        /// </summary>
        internal static string SecurityMarginChange {
            get {
                return ResourceManager.GetString("SecurityMarginChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на SecurityMarginRemove.
        /// </summary>
        internal static string SecurityMarginRemove {
            get {
                return ResourceManager.GetString("SecurityMarginRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ServerPnL.
        /// </summary>
        internal static string ServerPnL {
            get {
                return ResourceManager.GetString("ServerPnL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ServerSettings.
        /// </summary>
        internal static string ServerSettings {
            get {
                return ResourceManager.GetString("ServerSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на День.
        /// </summary>
        internal static string StartDay {
            get {
                return ResourceManager.GetString("StartDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время с.
        /// </summary>
        internal static string StartTime {
            get {
                return ResourceManager.GetString("StartTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на TimeFrom.
        /// </summary>
        internal static string TimeFrom {
            get {
                return ResourceManager.GetString("TimeFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на TimeTo.
        /// </summary>
        internal static string TimeTo {
            get {
                return ResourceManager.GetString("TimeTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Таймзона.
        /// </summary>
        internal static string TimeZone {
            get {
                return ResourceManager.GetString("TimeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Всего дней.
        /// </summary>
        internal static string TotalDays {
            get {
                return ResourceManager.GetString("TotalDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Итог.
        /// </summary>
        internal static string TotalPnL {
            get {
                return ResourceManager.GetString("TotalPnL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Всего сделок.
        /// </summary>
        internal static string TotalTrades {
            get {
                return ResourceManager.GetString("TotalTrades", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Трейдинг.
        /// </summary>
        internal static string Trading {
            get {
                return ResourceManager.GetString("Trading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserAdd.
        /// </summary>
        internal static string UserAdd {
            get {
                return ResourceManager.GetString("UserAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserChange.
        /// </summary>
        internal static string UserChange {
            get {
                return ResourceManager.GetString("UserChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserGroupAdd.
        /// </summary>
        internal static string UserGroupAdd {
            get {
                return ResourceManager.GetString("UserGroupAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserGroupChange.
        /// </summary>
        internal static string UserGroupChange {
            get {
                return ResourceManager.GetString("UserGroupChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserGroupRemove.
        /// </summary>
        internal static string UserGroupRemove {
            get {
                return ResourceManager.GetString("UserGroupRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserKick.
        /// </summary>
        internal static string UserKick {
            get {
                return ResourceManager.GetString("UserKick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserLock.
        /// </summary>
        internal static string UserLock {
            get {
                return ResourceManager.GetString("UserLock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserRemove.
        /// </summary>
        internal static string UserRemove {
            get {
                return ResourceManager.GetString("UserRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserRoleAdd.
        /// </summary>
        internal static string UserRoleAdd {
            get {
                return ResourceManager.GetString("UserRoleAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserRoleChange.
        /// </summary>
        internal static string UserRoleChange {
            get {
                return ResourceManager.GetString("UserRoleChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на UserRoleRemove.
        /// </summary>
        internal static string UserRoleRemove {
            get {
                return ResourceManager.GetString("UserRoleRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Рабочее время.
        /// </summary>
        internal static string WorkingTimes {
            get {
                return ResourceManager.GetString("WorkingTimes", resourceCulture);
            }
        }
    }
}
