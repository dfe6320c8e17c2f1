/*
 * Shows a WikitudeRender view carrying the given map pins and, when one is supplied, a pin-click
 * callback. Each LoadDetailData call replaces the content with a new renderer.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;

namespace Gem2Go.views
{
    public class wikitudeView : ViewContainer
    {
        public wikitudeView() : base()
        {
            // Clipping keeps the renderer from drawing outside this container's bounds.
            this.IsClippedToBounds = true;

        }


        public void LoadDetailData(Gem2GoHttpConnection connection, List<mapViewDataPin> pins, WikitudeRender.PinClickCallback pinClick)
        {
            WikitudeRender view;

            view = new WikitudeRender();
            // With a null callback, the renderer's own PinClick value is left as it is.
            if (pinClick != null)
            {
                view.PinClick = pinClick;
            }
            view.pins = pins;
            this.Content = view;

        }
    }
}
