/*
 * A ListView subclass that adds only an empty constructor.
 */
using Xamarin.Forms;

namespace Gem2Go
{
    public class ListViewCustomSeparator : ListView
    {
        public ListViewCustomSeparator()
        {
        }
    }
}
