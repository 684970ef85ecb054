/*
 * Exception type with the three standard Exception constructors and no added state, marked
 * serializable.
 */
using System;

namespace Belleria.Utilities.Exceptions
{
    [Serializable]
    public class PKException : Exception
    {
        public PKException()
        {
        }

        public PKException(string message) : base(message)
        {
        }

        public PKException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
