namespace Messaging
{
    /// <summary>
    /// How much a log line matters: a line is written when its level is at or below the log's level,
    /// so Always is always written and Info only at the most detailed setting.
    /// </summary>
    public enum Verbosity
    {
        Always = 0,
        Critical = 1,
        Error = 2,
        // HardwareLibrary spells this level in lower case.
        error = Error,
        Exceptions = 3,
        BASIC = 4,
        Minimal = 5,
        Normal = 6,
        Default = 7,
        Info = 8
    }
}
