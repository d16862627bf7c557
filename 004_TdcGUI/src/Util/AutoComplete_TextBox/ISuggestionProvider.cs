/*
 * Contract that returns suggestions for a filter string as a non-generic IEnumerable, so items may
 * be of any type.
 */
using System.Collections;

namespace Util.AutoComplete_TextBox
{
    public interface ISuggestionProvider
    {
        IEnumerable GetSuggestions(string filter);
    }
}
