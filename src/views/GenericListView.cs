using gem2go.data.sql;
using static gem2go.data.Gem2GoHttpConnection;

namespace Gem2Go.views
{
    /// <summary>
    /// A list of a tile's content; its parameter says which tile and function the list shows.
    /// </summary>
    public class GenericListView
    {
        public class GenericListViewParameter
        {
            public bool SearchWithoutFilter { get; set; }
            public Gem2GoFunktion GenericListViewItemFunctions { get; set; }
            public string additionalValue { get; set; }
            public bool hideTopHeader { get; set; }
            public string TitleText { get; set; }
            public string Kategorie { get; set; }
            public menuItem MenuItem { get; set; }
        }
    }
}
