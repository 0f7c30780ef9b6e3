namespace EsirDriver.Modeli
{
    /// <summary>
    /// Ordered by severity, so a filter can keep messages with <c>&gt;=</c>.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }
}
