/*
 * Builds a tap-to-open selection control from text/value entries, and supplies a fixed list of
 * reminder offsets. getListBox returns two views through out parameters: a grid showing the
 * current entry's text and a chevron icon, and a separate list of the entries that the caller must
 * place itself. The list keeps the label in its Tag, so its selection handlers can write the
 * chosen text back and hide the list. Tapping the grid or the label shows the list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;

namespace Gem2Go
{
    public class ListBoxHelper
    {
        /// <summary>
        /// Filter values that stand for no single entry: Undefined (never chosen) and AllActive
        /// (the "Alle" entry).
        /// </summary>
        public enum ListBoxSpecialEntrys
        {
            Undefined = -1,
            AllActive = 0
        }

        /// <summary>
        /// One row of a list: Text is what the label and cells show, while Value reaches each
        /// cell's Tag through binding and is never displayed.
        /// </summary>
        public class ListBoxEntry
        {
            /// <summary>
            /// Returns or sets the value for this entry.
            /// </summary>
            public Object Value { get; set; }
            /// <summary>
            /// Returns or sets the displayable value for this entry.
            /// </summary>
            public string Text { get; set; }          
        }

        /// <summary>
        /// Values are negated minute offsets that match their texts, so "1h" is -60, the day entry
        /// is -1440 (24 × 60) and the week entry is -10080 (7 × 1440). The last entry uses
        /// Int32.MinValue, which differs from every offset. Each call builds a new list.
        /// </summary>
        public static List<ListBoxEntry> getDefaultReminderList()
        { 
            return new List<ListBoxHelper.ListBoxEntry>{
                new ListBoxHelper.ListBoxEntry{ Text = "0min", Value = 0 },
                new ListBoxHelper.ListBoxEntry{ Text = "5min", Value = -5},
                new ListBoxHelper.ListBoxEntry{ Text = "10 min", Value = -10 },
                new ListBoxHelper.ListBoxEntry{ Text = "15min", Value = -15 },
                new ListBoxHelper.ListBoxEntry{ Text = "30min", Value = -30 },
                new ListBoxHelper.ListBoxEntry{ Text = "1h", Value = -60 },
                DeviceExtensions.OnPlatform(
                    new ListBoxHelper.ListBoxEntry{ Text = "12h", Value = -720 }, 
                    new ListBoxHelper.ListBoxEntry{ Text = "12h", Value = -720 }, 
                    new ListBoxHelper.ListBoxEntry{ Text = "18h", Value = -1080 }), 
                new ListBoxHelper.ListBoxEntry{ Text = AppResourceTexts.lblReminderDay, Value = -1440 },
                new ListBoxHelper.ListBoxEntry{ Text = AppResourceTexts.lblReminderWeek, Value = -10080 },
                new ListBoxHelper.ListBoxEntry{ Text = AppResourceTexts.lblReminderNone, Value = Int32.MinValue }
            };  
        }

        /// <summary>
        /// A ListView with a spare Tag; getListBox stores the label there so that handlers can
        /// reach it from the event sender.
        /// </summary>
        public class myListView : ListView
        {
            public object Tag { get; set;}
        }

        /// <summary>
        /// An index outside the items shows the first entry's text but leaves the list with no
        /// selection, and null or empty items leave the label text unset. The layout bounds set on
        /// the list take effect only if the caller puts it in an AbsoluteLayout.
        /// </summary>
        public static void getListBox(int selectedIndex, List<ListBoxEntry> items, out View lblDetailViewContainer, out ListView lvListView, bool allowLineBreak = false, string ddAltText = null, bool closeOnTapped = false, LayoutSettings.LabelLayout lblLayout = LayoutSettings.LabelLayout.LabelFilterActionLarger)
        { 
            TextLabel lblDetailView =  LayoutSettings.getLayoutLabel(lblLayout);            
            lblDetailView.VerticalTextAlignment = TextAlignment.Center;
            lblDetailView.VerticalOptions = LayoutOptions.Center;
            lblDetailView.LineBreakMode = allowLineBreak ? LineBreakMode.WordWrap : LineBreakMode.NoWrap;

            if (items != null)
            {
                // Example: with three items, index 1 shows the second text, while 5 or -1 fall
                // through to the first item's text.
                if (selectedIndex >= 0 && selectedIndex < items.Count)
                {
                    lblDetailView.Text = items[selectedIndex].Text;
                }
                else if (items.Count > 0)
                {
                    lblDetailView.Text = items.FirstOrDefault().Text;
                }
            }

            // Starts visible until the hide that is posted at the end of the method runs on the
            // main thread.
            var lvList = new myListView
            {   
                BackgroundColor = Color.White,
                IsVisible = true, //Show only on click on dropdown
                Tag = lblDetailView
            };

            if (Device.RuntimePlatform != Device.iOS)
            {               
                AbsoluteLayout.SetLayoutBounds(lvList, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(lvList, AbsoluteLayoutFlags.All);                
            }

            lvList.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DropDownItem);

            lvList.ItemTemplate = new DataTemplate(() =>
            {
                Grid gridcontent = new Grid();
                gridcontent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                gridcontent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                TextLabel lblVal = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDropDownItem);
                // Each row's label binds to the entry's Text.
                lblVal.SetBinding(Label.TextProperty, "Text");

                AbsoluteLayout.SetLayoutBounds(lblVal, new Rectangle(0, .5, -1, -1));
                AbsoluteLayout.SetLayoutFlags(lblVal, AbsoluteLayoutFlags.YProportional);

                gridcontent.Children.Add(new AbsoluteLayout
                {
                    Children = { lblVal }
                }, 1, 0);  

                var cell = new ViewCellListItem
                {
                    View = gridcontent                        
                };
                // Exposes the entry's Value on the cell, which is why the cell type needs a
                // bindable Tag.
                cell.SetBinding(ViewCellListItem.TagProperty, "Value");
                return cell;
            });

            lvList.ItemsSource = items;
            // Set before the handlers are attached, so the initial selection does not trigger the
            // text update and hide below.
            lvList.SelectedItem = (items != null && selectedIndex >= 0 && selectedIndex < items.Count ? items[selectedIndex] : null);

            lvList.ItemSelected += (sender, e) =>
            {
                // Runs the label update and the hide on the main thread, reading the label from
                // the sender's Tag.
                Task.Run(() =>
                    {
                        Device.BeginInvokeOnMainThread(() => {                             
                            ((Label)((myListView)sender).Tag).Text = (e.SelectedItem as ListBoxEntry).Text; 
                            ((ListView)sender).IsVisible = false; 
                        }); 
                    });
            };

            // ItemTapped also fires when the already selected entry is tapped again, which raises
            // no ItemSelected, so such a tap can also close the list.
            if (closeOnTapped)
            {
                lvList.ItemTapped += (sender, e) =>
                {                    
                    Task.Run(() => {
                        Device.BeginInvokeOnMainThread(() => { 
                            ((Label)((myListView)sender).Tag).Text = (e.Item as ListBoxEntry).Text;
                            ((ListView)sender).IsVisible = false; }); 
                    });
                };
            }

            var tapGestureRecognizer = new TapGestureRecognizer();

            // The list is passed as the command parameter, so the Tapped handler reads it from the
            // event's Parameter.
            tapGestureRecognizer.CommandParameter = lvList;
            tapGestureRecognizer.Tapped += (sender, e) => 
            {
                
                ((ListView)(((TappedEventArgs)e).Parameter)).IsVisible = true;
                
                // On iOS the height is the row count times RowHeight, for example the 10 reminder
                // entries at a row height of 40 give 400, and the fill bounds are applied only
                // then.
                if (Device.RuntimePlatform == Device.iOS && ((ListView)(((TappedEventArgs)e).Parameter)).ItemsSource != null)
                {
                    lvList.MinimumHeightRequest = lvList.HeightRequest = ((List<ListBoxEntry>)((ListView)(((TappedEventArgs)e).Parameter)).ItemsSource).Count * ((ListView)(((TappedEventArgs)e).Parameter)).RowHeight;
                    AbsoluteLayout.SetLayoutBounds(lvList, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(lvList, AbsoluteLayoutFlags.All); 
                }
            };
            lblDetailView.GestureRecognizers.Add(tapGestureRecognizer);

            // An auto-width column holds the label and a star column holds the icon; the same tap
            // recognizer is added to both the label and this grid.
            Grid gridWithListBoxes = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition()
                },
                ColumnSpacing = 4,
                VerticalOptions = LayoutOptions.Center
            };
            gridWithListBoxes.Children.Add(lblDetailView, 0, 0);

            // With ddAltText "Kategorie" the result is spriconfor, a space, "Kategorie", ". " and
            // sprclickforselect; null or empty input uses spricon instead.
            if (!String.IsNullOrEmpty(ddAltText))
            { ddAltText = AppResourceTexts.spriconfor + " " + ddAltText + ". " + AppResourceTexts.sprclickforselect; }
            else 
            { ddAltText = AppResourceTexts.spricon + ". " + AppResourceTexts.sprclickforselect; }
            
            var selectIcon =  LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIcon);
            // The IxraLio variant uses a solid chevron at 1.35 times the label font size, for
            // example 27 for a 20-point label, plus a bottom margin of 5; the other variant uses a
            // circled chevron at the label's size.
            if (App.ApplicationRunAs == App.AppRunAs.IxraLio)
            {
                selectIcon = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeSolidListIcon);
                selectIcon.Text = FontAwesome.FAChevronDown;
                selectIcon.HeightRequest = selectIcon.WidthRequest = selectIcon.CustomFontSize = lblDetailView.CustomFontSize * 1.35;
                selectIcon.VerticalOptions = LayoutOptions.Center;
                selectIcon.Margin = new Thickness(0, 0, 0, 5);
            }
            else
            {
                selectIcon.Text = FontAwesome.FAChevronCircleDown;
                selectIcon.HeightRequest = selectIcon.WidthRequest = selectIcon.CustomFontSize = lblDetailView.CustomFontSize;
            }
            selectIcon.AltText = ddAltText;
            gridWithListBoxes.Children.Add(new AbsoluteLayout { VerticalOptions = LayoutOptions.Center, Children = { selectIcon } }, 1, 0);
            gridWithListBoxes.GestureRecognizers.Add(tapGestureRecognizer);
            lblDetailViewContainer = gridWithListBoxes;

            //List box view must be hidden on start
            Task.Factory.StartNew(() => { Device.BeginInvokeOnMainThread(() => { lvList.IsVisible = false; }); });
                        
            lvListView = lvList;

        }



        /// <summary>
        /// A cell whose bindable Tag receives each entry's Value through the item template binding.
        /// </summary>
        public class ViewCellListItem : ViewCell
        {
            public static readonly BindableProperty TagProperty = BindableProperty.Create(nameof(Tag), typeof(object), typeof(ViewCellListItem), null);
           
            public object Tag
            {
                get { return GetValue(TagProperty); }
                set { SetValue(TagProperty, value); }
            }
        }

        /// <summary>
        /// Has the same bindable Tag shape as ViewCellListItem, but getListBox does not use it.
        /// </summary>
        public class ViewCellHeaderItem : ViewCell
        {
            public static readonly BindableProperty TagProperty = BindableProperty.Create(nameof(Tag), typeof(object), typeof(ViewCellListItem), null);

            public object Tag
            {
                get { return GetValue(TagProperty); }
                set { SetValue(TagProperty, value); }
            }
        }

        public class ViewCellLang : ViewCellListItem
        {   
        }
    }
}
