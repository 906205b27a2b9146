using System;

namespace Utils.Common.Logging
{
    /// <summary>
    /// Интерфейс провайдера настроек
    /// </summary>
    public interface ISettingsSource<TSettings>
    {
        /// <summary>
        /// Назначает настройки
        /// </summary>
        void SetSourceSettings(TSettings settings);

        /// <summary>
        /// Ищет настройки в источнике
        /// </summary>
        TSettings SearchSettingsById(Guid settingsId);
    }
}
