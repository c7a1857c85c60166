// Replacement for NetworkCommsDotNet.CommsException (see NetworkComms.cs): thrown when listening or sending fails.
using System;

namespace NetworkCommsDotNet
{
    public class CommsException : Exception
    {
        public CommsException(string message) : base(message)
        {
        }

        public CommsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
