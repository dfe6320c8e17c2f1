using System.Collections.ObjectModel;

namespace gem2go.data.sql
{
    /// <summary>
    /// A group of a grouped list (a calendar type's dates, a municipality's photo credits): the
    /// items under a heading (Title).
    /// </summary>
    public class groupItem : ObservableCollection<itemBase>
    {
        public groupItem(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }
}
