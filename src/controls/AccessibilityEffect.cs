using Xamarin.Forms;

namespace Gem2Go
{
    /// <summary>
    /// Puts elements into the accessibility tree and names them for screen readers, through the
    /// Xamarin.Forms AutomationProperties.
    /// </summary>
    public static class AccessibilityEffect
    {
        public static void SetInAccessibleTree(BindableObject element, bool value)
        {
            AutomationProperties.SetIsInAccessibleTree(element, value);
        }

        public static void SetAccessibilityLabel(BindableObject element, string value)
        {
            AutomationProperties.SetName(element, value);
        }
    }
}
