/*
 * Log severity levels ranked by value, from Debug at -1 up to Fatal at 3.
 */
namespace Utilities
{
    public enum Verbosity
    {
        Debug = -1,
        Info = 0,
        Warn = 1,
        Error = 2,
        Fatal = 3
    }
}
