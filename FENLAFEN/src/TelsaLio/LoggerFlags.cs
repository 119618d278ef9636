namespace TelsaLio
{
    /// <summary>
    /// The kind of a logged line.
    /// </summary>
    public enum LoggerFlags
    {
        LogSerial,
        Exception
    }
}
