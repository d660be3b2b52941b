/*
 * Message-only Exception subclass, a separate type that catch clauses can single out.
 */
using System;

namespace Core
{
    internal class ParseException : Exception
    {
        public ParseException(string message) : base(message)
        {
        }
    }
}
