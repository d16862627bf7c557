/*
 * Side, left or right, on which an icon is placed; Left has value 0, so it is the default.
 */
namespace Util.AutoComplete_TextBox
{
    public enum IconPlacement
    {
        Left,
        Right
    }
}
