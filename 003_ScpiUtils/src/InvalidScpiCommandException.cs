/*
 * Thrown by ScpiCommand's constructor for text with non-ASCII characters.
 */
using System;

namespace ScpiUtils
{
    public class InvalidScpiCommandException : Exception
    {
        public InvalidScpiCommandException() : base()
        {
        }
    }
}
