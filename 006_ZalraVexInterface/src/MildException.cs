using System;

namespace ZalraVex.Interface
{
    /// <summary>A failure the screens report to the user as it is, not as a crash.</summary>
    public class MildException : Exception
    {
        public MildException(string message) : base(message)
        {
        }
    }
}
