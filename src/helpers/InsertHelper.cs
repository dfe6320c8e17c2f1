using gem2go.data.json;

namespace Gem2Go.helpers
{
    /// <summary>
    /// Helpers for filling a page frame from server records.
    /// </summary>
    public static class InsertHelper
    {
        /// <summary>
        /// Turns one server record into the item a page frame shows.
        /// </summary>
        public delegate T JFunc<T>(jsonDataItem item);
    }
}
