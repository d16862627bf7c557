/*
 * Exception type with only a parameterless constructor and no added members.
 */
using System;

namespace ConfigEditor
{
    class MixedTypeException : Exception
    {
        public MixedTypeException() : base() { }
    }
}
