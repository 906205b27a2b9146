/*
 * Logging levels Debug through Off, with Inherit as the zero default.
 */
namespace Utils.Common.Logging
{
    public enum LoggingLevel
    {
        Inherit,
        Debug,
        Info,
        Warning,
        Error,
        Off
    }
}
