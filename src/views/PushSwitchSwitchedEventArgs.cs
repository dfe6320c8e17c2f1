/*
 * Carries the new boolean state reported when a push switch is switched.
 */
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class PushSwitchSwitchedEventArgs
    {
        public bool NewState { get; set; }
    }
}
