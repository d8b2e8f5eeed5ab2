using System;

namespace Messaging.Messages
{
    /// <summary>An exception to show in the error dialog.</summary>
    public class ShowException
    {
        public Exception Exception { get; set; }
    }
}
