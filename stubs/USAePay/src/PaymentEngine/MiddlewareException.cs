// Stand-in (not the vendor's SDK): the error the terminal middleware stand-in raises or passes to
// its error callbacks.
using System;

namespace PaymentEngine
{
    public class MiddlewareException : Exception
    {
        public MiddlewareException(string message) : base(message)
        {
        }
    }
}
