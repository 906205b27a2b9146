/*
 * Enumerates logger configuration kinds; AppConfig is zero, the default.
 */
namespace Utils.Common.Logging
{
    public enum LoggerConfigurationTypes
    {
        AppConfig,
        XmlConfig,
        FileAppender
    }
}
