/*
 * Options for coercing a time value; None comes first, so an unset field of this type equals None.
 */
namespace Util
{
    public enum TimeCoercionMode
    {
        None,
        ToNext,
        ToNearest,
        ToLower,
        ToUpper
    }
}
