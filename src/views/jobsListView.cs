/*
 * Lists jobs downloaded from the server and filters them with a single job-field pick list.
 * loadListData blocks on the download and converts the first result's jobs into jobList. It builds
 * filter entries led by an "all" entry with Value 0. On the main thread it builds the filter row,
 * attaches the selection handler and only then selects the first entry, so Items is filled for the
 * first time through that handler. OnBackButtonPressed closes an open pick list before falling
 * back to the base behavior.
 */
using gem2go.data;
using Gem2Go.views;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class jobsListView : MasterListView
    {
        /// <summary>
        /// Full download; Items receives only the filtered subset.
        /// </summary>
        List<gem2go.data.sql.jobListItem> jobList = null;
        /// <summary>
        /// Stays null until the main-thread block in loadListData creates it, hence the null check
        /// on Back.
        /// </summary>
        ListView lvJobTyp = null;

        public jobsListView() : base(true)
        {

        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.VeranstaltungView_SS;
        }

        public override bool OnBackButtonPressed()
        {
            if (lvJobTyp != null && lvJobTyp.IsVisible)
            {
                lvJobTyp.IsVisible = false;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {            
            // Blocks on Result and reads only jobs[0]. A null or empty result leaves jobList null
            // and adds no filter row.
            var jobs = connection.getDataList<gem2go.data.json.jsonJobs>(data.Funktion.ToString()).Result;
            if (jobs != null && jobs.Count > 0)
            {
                jobList = new List<gem2go.data.sql.jobListItem>();
                foreach (var i in jobs[0].jobs)
                {
                    var item = new gem2go.data.sql.jobListItem();
                    item.loadFromJson(connection.Gnr, true, i);
                    item.loadTypen(jobs[0]);
                    jobList.Add(item);
                }                

                List< ListBoxHelper.ListBoxEntry> jobTypen = new List<ListBoxHelper.ListBoxEntry>();
                jobTypen.Add(new ListBoxHelper.ListBoxEntry
                {
                    Value = 0,
                    Text = AppResourceTexts.lblAlleBerufsfelder
                });
                foreach (var typ in jobs[0].filter)
                {
                    jobTypen.Add(new ListBoxHelper.ListBoxEntry
                    {
                        Value = typ.typid,
                        Text = typ.bez
                    });
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    var grid = new Xamarin.Forms.Grid();
                    grid.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
                    grid.Padding = new Xamarin.Forms.Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));

                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition());

                    View obj;
                    TextLabel lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    lbl.VerticalOptions = LayoutOptions.Center;
                    lbl.Text = AppResourceTexts.lblBerufsfeldFilter;
                    grid.Children.Add(lbl, 0, 0);
                    ListBoxHelper.getListBox(-1, jobTypen, out obj, out lvJobTyp, false, lbl.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    grid.Children.Add(obj, 1, 0);
                    // The pop-up list goes into alRootLayout while obj, its visible control, sits
                    // in the grid.
                    this.alRootLayout.Children.Add(lvJobTyp);                                        
                    var ly = new StackLayout() { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
                    ly.MinimumHeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ActionRow);                    
                    ly.Children.Add(grid);
                    this.addViewBeforeList(ly);
                    // Value 0 shows the first 25 jobs in download order. Any other value shows
                    // every job whose TypIds contains it with no limit; for example, 7 lists all
                    // jobs tagged 7.
                    lvJobTyp.ItemSelected += (object s, SelectedItemChangedEventArgs e) =>
                    {
                        var typ = (int)(e.SelectedItem as ListBoxHelper.ListBoxEntry).Value;
                        this.Items.Clear();
                        foreach (var item in jobList.Where(x => typ == 0 || x.TypIds.Contains(typ)).Take(typ == 0 ? 25 : int.MaxValue))
                        {
                            this.Items.Add(item);
                        }                        
                    };
                    // Set after the handler is attached so the handler runs at once. The list
                    // always starts with the "all" entry, so this is never null.
                    lvJobTyp.SelectedItem = (lvJobTyp.ItemsSource as List<ListBoxHelper.ListBoxEntry>).FirstOrDefault();                             
                });
            }
        }

    }
    
}
