/*
 * Carries the BlockProperty that a property change or histogram request concerns.
 */
using System;

namespace ConfigEditor
{
    public class BlockPropertyEventArgs : EventArgs
    {
        public BlockPropertyEventArgs(BlockProperty property)
        {
            Property = property;
        }

        public BlockProperty Property { get; private set; }
    }
}
