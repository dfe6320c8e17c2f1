using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Gem2Go
{
    /// <summary>
    /// A row (or column) of filter buttons of which one is selected: the period filter of the
    /// event list, the theme filters of the map, route and POI lists, the choices of the login
    /// form. Tapping a button, or setting SelectedValue, selects the button with that Value,
    /// highlights it and raises FilterChanged with that button as SelectedItem.
    /// </summary>
    public class TerminFilter
    {
        /// <summary>
        /// The periods of the event filter; the value is the Value of its button.
        /// </summary>
        public enum FilterType
        {
            Today = 0,
            _2Days = 1,
            Wochenende = 2
        }

        /// <summary>
        /// A filter button: its text and the value it stands for. fillWidth lets it take the whole
        /// width of its column.
        /// </summary>
        public class FilterButton : Button
        {
            public object Value { get; set; }

            public FilterButton(string text, int value, bool fillWidth = false)
            {
                Text = text;
                Value = value;
                BorderWidth = 1;
                if (fillWidth)
                    HorizontalOptions = LayoutOptions.FillAndExpand;
            }
        }

        private object _selectedValue;

        public event EventHandler<SelectedItemChangedEventArgs> FilterChanged;

        public List<FilterButton> ItemsSource { get; private set; } = new List<FilterButton>();

        public object SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                _selectedValue = value;
                FilterButton selected = markSelected();
                if (selected != null)
                    FilterChanged?.Invoke(this, new SelectedItemChangedEventArgs(selected, ItemsSource.IndexOf(selected)));
            }
        }

        /// <summary>
        /// Builds the filter view (a Grid of the buttons, side by side or, with vertical, one
        /// under the other) and marks the button whose Value is selectedValue, without raising
        /// FilterChanged.
        /// </summary>
        public void GetTerminFilter(List<FilterButton> buttons, out View filterView, object selectedValue = null, bool vertical = false)
        {
            ItemsSource = buttons;
            _selectedValue = selectedValue;

            double buttonHeight = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DropDownItem);
            Grid grid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 5,
                MinimumHeightRequest = buttonHeight
            };
            for (int i = 0; i < buttons.Count; i++)
            {
                FilterButton button = buttons[i];
                button.HeightRequest = buttonHeight;
                button.Clicked += (s, e) => SelectedValue = button.Value;
                if (vertical)
                    grid.Children.Add(button, 0, i);
                else
                    grid.Children.Add(button, i, 0);
            }
            markSelected();
            filterView = grid;
        }

        /// <summary>
        /// Shows the button whose Value equals SelectedValue as active and all others as inactive;
        /// returns that button, or null when none has the value.
        /// </summary>
        private FilterButton markSelected()
        {
            FilterButton selected = ItemsSource.FirstOrDefault(b => _selectedValue != null && Equals(b.Value, _selectedValue));
            foreach (FilterButton button in ItemsSource)
            {
                bool active = button == selected;
                button.BackgroundColor = active ? LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.ActionButtonFillColor) : Color.White;
                button.TextColor = active ? LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.TerminFilterAktivTextColor) : Color.Black;
                button.BorderColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.ActionButtonFillColor);
            }
            return selected;
        }
    }
}
