/*
 * Builds a sign-in form that asks for three choices, a Gast type, a Geschlecht and an Alter, and
 * saves them as local settings. loadDetailData fetches the type lists from the server and then, on
 * the main thread, adds an intro label and three TerminFilter button groups. Each group is
 * preselected from a setting stored earlier in the form "id;text". The submit button reads the
 * selections at click time and saves only when all three have a positive id. After saving it
 * raises Submit on a first start and goes back otherwise; if any choice is missing, the missing
 * groups turn red instead.
 */
using System;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gem2go.data.sql;

namespace Gem2Go.views
{
    /// <summary>
    /// Detail view for the sign-in choices; the constructor flag FirstStart decides whether a
    /// successful submit raises Submit or leaves the view through OnGoBack.
    /// </summary>
    public class userAuthentificationDetailView : MasterDetailView
    {
        public delegate void AuthSubmitDelegate(object sender, System.EventArgs e);
        /// <summary>
        /// Raised only from the click handler, after all three settings and the signIn flag have
        /// been written, and only when FirstStart is true.
        /// </summary>
        public event AuthSubmitDelegate Submit;
        busyIndicatorView busyLoader;
        bool FirstStart;
        /// <summary>
        /// FirstStart defaults to false, so callers that omit it get the go-back behaviour after a
        /// successful submit.
        /// </summary>
        public userAuthentificationDetailView(busyIndicatorView busyLoader,bool FirstStart=false)
            : base()
        {
            this.busyLoader = busyLoader;
            this.FirstStart = FirstStart;

        }
        /// <summary>
        /// The null check lets the view be used with no handler attached. The click handler passes
        /// null as EventArgs, so handlers must not rely on e.
        /// </summary>
        protected void OnAuthSubmit(object sender,EventArgs e)
        {
            if (Submit != null)
            {
                Submit(sender, e);
            }
        }


        public override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Sends no parameters, only the function name taken from data.Funktion, and blocks on
        /// .Result until the list arrives. Nothing is built unless the first entry exists and has
        /// usertyps.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            List<KeyValuePair<string, string>> paramValues = new List<KeyValuePair<string, string>>();

            List<jsonUserAuthentification> auth = connection.getDataList<jsonUserAuthentification>(data.Funktion.ToString(), paramValues.ToArray()).Result;
            if (auth != null && auth.Count > 0 && auth[0].usertyps != null)
            {
                // All view construction happens inside this main-thread callback, because the data
                // load above may run on another thread.
                Device.BeginInvokeOnMainThread(() =>
                {



                    LoadStartElements(null, AppResourceTexts.frmLogin, null, false, false);

                    int selectedIndex = 1;
                    bool foundValue = false;
                    // The stored value has the form "id;text", as written by the click handler.
                    // Only the part before the first ';' is parsed. A missing, empty or
                    // non-numeric setting leaves aktTyp at 0, because TryParse outputs 0 when it
                    // fails.
                    string aktuellGastTyp = SqlDatabase.getSetting<string>(0, userSetting.SettingType.setUserAuthTypGast, "");
                    int aktTyp = 0;
                    // Split always returns at least one element, so for a non-null string this
                    // check passes and index 0 is safe.
                    if (aktuellGastTyp != null && aktuellGastTyp.Split(';').Length > 0)
                    {
                        int.TryParse(aktuellGastTyp.Split(';')[0], out aktTyp);
                    }
                    List<TerminFilter.FilterButton> filProfTyp = new List<TerminFilter.FilterButton>();
                    // selectedIndex becomes the 1-based position of the stored type, or 0 if it is
                    // absent. For example, with typids 5, 7, 9 and aktTyp 7, it goes 1 → 2 at 5,
                    // then stops counting at 7, giving 2.
                    foreach (jsonAuthentificationTyp typ in auth[0].usertyps)
                    {
                        if (!foundValue && typ.typid != aktTyp)
                        {
                            selectedIndex++;
                        }
                        else
                        {
                            foundValue = true;
                        }
                        // Every server type becomes a button, whatever the match result, with
                        // typid as its value.
                        filProfTyp.Add(new TerminFilter.FilterButton(typ.bez, typ.typid, true));


                    }
                    if (!foundValue)
                    { selectedIndex = 0; }
                    TextLabel info = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                    info.LineBreakMode = LineBreakMode.WordWrap;
                    // The resource text holds the two characters backslash and n. They are turned
                    // into real line breaks here.
                    info.Text = AppResourceTexts.userLoginIntro.Replace("\\n", System.Environment.NewLine);
                    addContainer(MasterDetailView.ContainerType.Content, info);


                    TextLabel lblGastTyp = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                    lblGastTyp.Text = AppResourceTexts.lblGastTyp;
                    addContainer(MasterDetailView.ContainerType.Content, lblGastTyp);

                    TerminFilter filterGastTyp = new TerminFilter();

                    View TypGastView;


                    // The out parameter supplies the view that is placed into the grid below. The
                    // preselection is applied only for a positive stored id, so 0 leaves the group
                    // unselected.
                    filterGastTyp.GetTerminFilter(filProfTyp, out TypGastView,null, true);
                    if (aktTyp > 0)
                    { filterGastTyp.SelectedValue = aktTyp; }
                    ScrollView ScrollierViewFilterGastTyp = new ScrollView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = ScrollOrientation.Horizontal
                    };
                    // A single star-width column. This grid is the element whose background the
                    // click handler colours white or red to flag a missing choice.
                    Grid gridMainGastTyp = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitionCollection()
                                                  {
                                                      new ColumnDefinition{
                                                     Width = GridLength.Star
                                                 }, },
                        ColumnSpacing = 0
                    };




                    StackLayout myGastTyp = new StackLayout() { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop)), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
                    myGastTyp.Children.Add(TypGastView);

                    gridMainGastTyp.Children.Add(myGastTyp, 0, 0);


                    addContainer(MasterDetailView.ContainerType.Content, gridMainGastTyp, true);




                    // Same "id;text" parsing as the Gast type, read from the Geschlecht setting.
                    string aktuellGeschlechtTyp = SqlDatabase.getSetting<string>(0, userSetting.SettingType.setUserAuthGeschlecht, "");
                    int aktGesTyp = 0;
                    if (aktuellGeschlechtTyp != null && aktuellGeschlechtTyp.Split(';').Length > 0)
                    {
                        int.TryParse(aktuellGeschlechtTyp.Split(';')[0], out aktGesTyp);
                    }
                    // Unlike the other two groups, these buttons are fixed in the app with values
                    // 1 and 2, not loaded from the server.
                    List<TerminFilter.FilterButton> filGenderTyp = new List<TerminFilter.FilterButton>();

                    filGenderTyp.Add(new TerminFilter.FilterButton(AppResourceTexts.lblMaennlich, 1, true));
                    filGenderTyp.Add(new TerminFilter.FilterButton(AppResourceTexts.lblWeiblich, 2, true));


                    TextLabel lblGeschlechtTyp = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                    lblGeschlechtTyp.Text = AppResourceTexts.lblGeschlecht;
                    addContainer(MasterDetailView.ContainerType.Content, lblGeschlechtTyp);

                    TerminFilter filterGeschlechtTyp = new TerminFilter();

                    View TypGeschlechtView;


                    filterGeschlechtTyp.GetTerminFilter(filGenderTyp, out TypGeschlechtView,null, true);
                    if (aktGesTyp > 0)
                    { filterGeschlechtTyp.SelectedValue = aktGesTyp; }
                    ScrollView ScrollierViewFilterGeschlechtTyp = new ScrollView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = ScrollOrientation.Horizontal
                    };
                    Grid gridMainGeschlechtTyp = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitionCollection()
                                                  {
                                                      new ColumnDefinition{
                                                     Width = GridLength.Star
                                                 }, },
                        ColumnSpacing = 0
                    };

                    StackLayout myGeschlechtTyp = new StackLayout() { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop)), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
                    myGeschlechtTyp.Children.Add(TypGeschlechtView);

                    gridMainGeschlechtTyp.Children.Add(myGeschlechtTyp, 0, 0);

                    addContainer(MasterDetailView.ContainerType.Content, gridMainGeschlechtTyp, true);


                    // The Alter buttons come from auth[0].userages. A null list yields an empty
                    // group, and then no positive id can be chosen, so submit can never succeed.
                    List<TerminFilter.FilterButton> filProfAlterTyp = new List<TerminFilter.FilterButton>();
                    // Same "id;text" parsing as above, read from the Alter setting.
                    string aktuellAlterTyp = SqlDatabase.getSetting<string>(0, userSetting.SettingType.setUserAuthAlter, "");
                    int aktAlterTyp = 0;
                    if (aktuellAlterTyp != null && aktuellAlterTyp.Split(';').Length > 0)
                    {
                        int.TryParse(aktuellAlterTyp.Split(';')[0], out aktAlterTyp);
                    }
                    if (auth[0].userages != null)
                    foreach (jsonAuthentificationTyp typ in auth[0].userages)
                    {
                        filProfAlterTyp.Add(new TerminFilter.FilterButton(typ.bez, typ.typid, true));

                    }
                    TextLabel lblAlterTyp = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                    lblAlterTyp.Text = AppResourceTexts.lblAlter;
                    addContainer(MasterDetailView.ContainerType.Content, lblAlterTyp);


                    TerminFilter filterAlterTyp = new TerminFilter();

                    View TypAlterView;


                    filterAlterTyp.GetTerminFilter(filProfAlterTyp, out TypAlterView, null, true);
                    if (aktAlterTyp > 0)
                    { filterAlterTyp.SelectedValue = aktAlterTyp; }
                    ScrollView ScrollierViewAlterTyp = new ScrollView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = ScrollOrientation.Horizontal
                    };
                    // Built like the other two grids, with an explicit zero padding added. It is
                    // also coloured by the click handler.
                    Grid gridMainAlterTyp = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitionCollection()
                                                  {
                                                      new ColumnDefinition{
                                                     Width = GridLength.Star
                                                 }, },
                        ColumnSpacing = 0,
                        Padding = new Thickness(0, 0, 0, 0)
                    };

                    StackLayout myAlter = new StackLayout() { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop)), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
                    myAlter.Children.Add(TypAlterView);

                    gridMainAlterTyp.Children.Add(myAlter, 0, 0);

                    addContainer(MasterDetailView.ContainerType.Content, gridMainAlterTyp, true);

                    StackLayout authFormSubmitLayout = new StackLayout();
                    // The submit button sits in its own container of type FormInput, separate from
                    // the Content containers above.
                    addContainer(MasterDetailView.ContainerType.FormInput, authFormSubmitLayout, true);


                    Button FormAuthSubmit = LayoutSettings.getLayoutButton();
                    FormAuthSubmit.Text = AppResourceTexts.frmLogin;
                    // Each lookup finds the button whose value equals the group's current
                    // SelectedValue, or null when nothing is selected or nothing matches. These
                    // first results reflect only the preselection at build time.
                    TerminFilter.FilterButton btnAlterTyp = filterAlterTyp.ItemsSource.FirstOrDefault(w => filterAlterTyp.SelectedValue != null && (int)w.Value == (int)filterAlterTyp.SelectedValue);
                    TerminFilter.FilterButton btnGastTyp = filterGastTyp.ItemsSource.FirstOrDefault(w => filterGastTyp.SelectedValue != null && (int)w.Value == (int)filterGastTyp.SelectedValue);
                    TerminFilter.FilterButton btnGeschlechtTyp = filterGeschlechtTyp.ItemsSource.FirstOrDefault(w => filterGeschlechtTyp.SelectedValue != null && (int)w.Value == (int)filterGeschlechtTyp.SelectedValue);
                    // Every click starts from white and re-reads all three selections, so the
                    // lookups reflect what the user chose since the form was built.
                    FormAuthSubmit.Clicked += async (sender, e) =>
                    {
                        gridMainGastTyp.BackgroundColor = Color.White;
                        gridMainGeschlechtTyp.BackgroundColor = Color.White;
                        gridMainAlterTyp.BackgroundColor = Color.White;

                        int newGastTyp = 0;
                        string newGastTypBez = "";
                        int newGeschlechtTyp = 0;
                        string newGeschlechtTypBez = "";
                        int newAlterTyp = 0;
                        string newAlterTypBez = "";

                        // The lambdas reassign the same captured variables used at build time, so
                        // the restore task below sees these newer values if it runs after a click.
                        btnGastTyp = filterGastTyp.ItemsSource.FirstOrDefault(w => filterGastTyp.SelectedValue != null && (int)w.Value == (int)filterGastTyp.SelectedValue);
                        btnGeschlechtTyp = filterGeschlechtTyp.ItemsSource.FirstOrDefault(w => filterGeschlechtTyp.SelectedValue != null && (int)w.Value == (int)filterGeschlechtTyp.SelectedValue);
                        btnAlterTyp = filterAlterTyp.ItemsSource.FirstOrDefault(w => filterAlterTyp.SelectedValue != null && (int)w.Value == (int)filterAlterTyp.SelectedValue);

                        // Ids stay 0 and texts stay empty for any group without a selected button.
                        // A 0 id fails the check below.
                        if (btnGastTyp != null)
                        {
                            newGastTyp = (int)btnGastTyp.Value;
                            newGastTypBez = btnGastTyp.Text;
                        }

                        if (btnGeschlechtTyp != null)
                        {
                            newGeschlechtTyp = (int)btnGeschlechtTyp.Value;
                            newGeschlechtTypBez = btnGeschlechtTyp.Text;
                        }

                        if (btnAlterTyp != null)
                        {
                            newAlterTyp = (int)btnAlterTyp.Value;
                            newAlterTypBez = btnAlterTyp.Text;
                        }



                        // All three ids must be positive before anything is written. A partial
                        // selection changes no setting.
                        if (newAlterTyp > 0 && newGastTyp > 0 && newGeschlechtTyp > 0)
                        {
                            // Each value is stored as "id;text". That is the format the parsing at
                            // the top of the method expects when the form is shown again.
                            SqlDatabase.setSetting<string>(0, userSetting.SettingType.setUserAuthTypGast, newGastTyp.ToString()+";"+newGastTypBez);
                            SqlDatabase.setSetting<string>(0, userSetting.SettingType.setUserAuthGeschlecht, newGeschlechtTyp.ToString() + ";" + newGeschlechtTypBez);
                            SqlDatabase.setSetting<string>(0, userSetting.SettingType.setUserAuthAlter, newAlterTyp.ToString() + ";" + newAlterTypBez);
                            // The signIn flag is set only after the three choices are stored. A
                            // new PiwikTracking is then assigned to MainPage.piwikTracker.
                            SqlDatabase.setSetting<bool>(0, userSetting.SettingType.signIn, true);
                            MainPage.piwikTracker = new PiwikTracking(true);

                            if (FirstStart)
                            {
                                // Passes this as sender and null as EventArgs; the Submit handler
                                // takes over after the first-start sign-in.
                                OnAuthSubmit(this, null);
                            }
                            else
                            {
                                //close popup
                                OnGoBack(e);

                            }

                        }
                        else
                        {
                            // Only the groups whose id is still 0 turn red. For example, with Gast
                            // and Alter chosen but no Geschlecht, only the middle grid is red.
                            gridMainGastTyp.BackgroundColor = (newGastTyp > 0) ? Color.White : Color.Red;
                            gridMainGeschlechtTyp.BackgroundColor = (newGeschlechtTyp > 0) ? Color.White : Color.Red;
                            gridMainAlterTyp.BackgroundColor = (newAlterTyp > 0) ? Color.White : Color.Red;
                        }




                    };
                    authFormSubmitLayout.Children.Add(FormAuthSubmit);


                    // Created and then started right away by Start. It waits 250 ms off the
                    // calling thread, then posts one main-thread callback for each of the three
                    // captured button variables that is not null.
                    Task TaskRestore = new Task(async () =>
                    {
                        await Task.Delay(250);

                        if (btnGastTyp != null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                            });
                        }

                        if (btnGeschlechtTyp != null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                            });

                        }

                        if (btnAlterTyp != null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                            });

                        }
                    });
                    TaskRestore.Start();
                });
            }
        }

    }
}
