/*
 * Exception subclass whose only constructor passes a message to Exception.
 */
using System;

namespace Core
{
    internal class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
