/*
 * Enumerates four kinds of block property: read-write, read-only, write-only and histogram.
 */
using System.Windows;
using ScpiUtils;
using System.Windows.Markup;

namespace ConfigEditor
{
    public enum BlockPropertyType
    {
        ReadWrite,
        ReadOnly,
        WriteOnly,
        Histogram
    }
}
