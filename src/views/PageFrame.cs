using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using gem2go.data.json;
using gem2go.data.sql;
using Gem2Go.helpers;

namespace Gem2Go.views
{
    /// <summary>
    /// A frame of a detail page: getFrame gives the numbered frame of a page, getContent makes the
    /// view it shows, setItemSource or setPage fills that view, and setFrame puts it into the
    /// detail view. The content stays hidden until the caller shows it.
    /// </summary>
    public class PageFrame
    {
        public enum FrameType
        {
            header
        }

        private Dictionary<int, PageFrame> frames = new Dictionary<int, PageFrame>();

        public View Content { get; private set; }

        /// <summary>
        /// The frame with the given number on this page; it is made on first use.
        /// </summary>
        public PageFrame getFrame(int number)
        {
            PageFrame frame;
            if (!frames.TryGetValue(number, out frame))
            {
                frame = new PageFrame();
                frames.Add(number, frame);
            }
            return frame;
        }

        /// <summary>
        /// Makes a new hidden content view of type T. A web view given navigateTo hands its links to
        /// it. How the frame is laid out is decided by setFrame.
        /// </summary>
        public PageFrame getContent<T>(StackOrientation orientation = StackOrientation.Vertical, int frameType = (int)FrameType.header, WebViewRender.NavigateTo navigateTo = null) where T : View, new()
        {
            Content = new T() { IsVisible = false };
            if (navigateTo != null && Content is WebViewRender)
            {
                ((WebViewRender)Content).AllowLinkKlick = true;
                ((WebViewRender)Content).OnNavigateTo += navigateTo;
            }
            return this;
        }

        /// <summary>
        /// Shows the texts of the records in the web view content, in list order; parse turns each
        /// record into its entry, and records it gives no entry for are left out.
        /// </summary>
        public PageFrame setItemSource<TItem>(List<TItem> items, InsertHelper.JFunc<sqlResultItem> parse) where TItem : jsonDataItem
        {
            StringBuilder html = new StringBuilder();
            if (items != null)
            {
                foreach (TItem item in items)
                {
                    sqlResultItem entry = parse(item);
                    if (entry != null)
                        html.Append(entry.Text);
                }
            }
            ((WebViewRender)Content).HtmlBodyContent = html.ToString();
            return this;
        }

        /// <summary>
        /// Shows the text (HTML) of a text page in the web view content.
        /// </summary>
        public PageFrame setPage(textItem page)
        {
            ((WebViewRender)Content).HtmlBodyContent = page.Text;
            return this;
        }

        /// <summary>
        /// Puts the frame into the detail view. A header frame first shows the title of the source
        /// item, if there is one, as the page header.
        /// </summary>
        public PageFrame setFrame(MasterDetailView view, FrameType type, itemBase sourceItem, StackOrientation orientation)
        {
            if (type == FrameType.header && sourceItem != null)
                view.LoadStartElements(null, sourceItem.Title);
            view.addContainer(MasterDetailView.ContainerType.FullWidth, new StackLayout() { Orientation = orientation, Children = { Content } });
            return this;
        }
    }
}
