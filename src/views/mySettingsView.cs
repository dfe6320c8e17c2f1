/*
 * Builds a settings screen with two blocks: a "Müllkalenderfilter" where choosing a street fills a
 * house-number list, and a set of contact entry fields under a form-prefill heading.
 * loadDetailData blocks on the connection until the street list arrives, then posts all control
 * building to the main thread with Device.BeginInvokeOnMainThread. Each picker's caption view goes
 * into a grid inside the stack, while its list view goes into alRootLayout. The finished stack
 * goes to addContainer as a FormInput container. isInputInvalid checks one input against a regular
 * expression and colours it red or transparent to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;

namespace Gem2Go.views
{
    public class mySettingsView : MasterDetailView
    {
        /// <summary>
        /// Set through the out parameter of ListBoxHelper.getListBox; the code below casts it to a
        /// Grid whose first child is a TextLabel, so a view of another shape would throw
        /// InvalidCastException.
        /// </summary>
        private View lblMuellStrasse;
        private View lblMuellHnr;
        /// <summary>
        /// The entry fields are assigned only inside the main-thread callback of loadDetailData, so
        /// they stay null until that callback has run.
        /// </summary>
        private EntryRender entryName;
        private EntryRender entryStrasse;
        private EntryRender entryHnr;
        private EntryRender entryPlz;
        private EntryRender entryOrt;
        private EntryRender entryEMail;
        private EntryRender entryTelefon;
        public mySettingsView(busyIndicatorView biv) : base(biv)
        {
        }
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Reading .Result blocks the calling thread until the request finishes; the function
            // name is the enum member's ToString text, with no extra parameters.
            List<jsonMuellkalenderStrassen> strassenListe = connection.getDataList<jsonMuellkalenderStrassen>(Gem2GoHttpConnection.Gem2GoFunktion.settingsMuelllKalender.ToString(), null).Result;

            Device.BeginInvokeOnMainThread(() =>
            {
                ListView lvStrasse, lvHnr;
                TextLabel label;
                StackLayout stackLayout = new StackLayout();

                label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                label.Text = "Müllkalenderfilter";
                stackLayout.Children.Add(label);

                // The Auto column sizes to the widest caption label, and the second, star-sized
                // column takes the remaining width for the picker.
                Grid grid = new Grid()
                {
                    ColumnDefinitions = { new ColumnDefinition() { Width = GridLength.Auto }, new ColumnDefinition() }
                };

                label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListHeader);
                label.Text = "Strasse";
                grid.Children.Add(label, 0, 0);

                // Each street becomes one entry showing bezWithFraktion, with onrAsInt as its
                // Value; the selection handler below matches on that same Value to find the street
                // again.
                ListBoxHelper.getListBox(-1, strassenListe.Select(sl => new ListBoxHelper.ListBoxEntry() { Text = sl.bezWithFraktion, Value = sl.onrAsInt }).ToList(),
                    out lblMuellStrasse, out lvStrasse, false, label.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                grid.Children.Add(lblMuellStrasse, 1, 0);

                // Only the picker's caption sits in the grid; its list view is added to
                // alRootLayout, outside the stack handed to addContainer.
                alRootLayout.Children.Add(lvStrasse);

                ((TextLabel)((Grid)lblMuellStrasse).Children[0]).Text = "<Bitte wählen>";
                LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListHeader, (TextLabel)((Grid)lblMuellStrasse).Children[0]);

                label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListHeader);
                label.Text = "Hausnummer";
                grid.Children.Add(label, 0, 1);

                // Passing null entries leaves the house-number list empty until a street is
                // selected.
                ListBoxHelper.getListBox(-1, null, out lblMuellHnr, out lvHnr, false, label.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                grid.Children.Add(lblMuellHnr, 1, 1);

                alRootLayout.Children.Add(lvHnr);

                ((TextLabel)((Grid)lblMuellHnr).Children[0]).Text = "<Bitte wählen>";
                LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListHeader, (TextLabel)((Grid)lblMuellHnr).Children[0]);

                // Each selection replaces lvHnr.ItemsSource as a whole, so numbers from the
                // previous street are dropped; e.g. choosing an entry whose Value is 42 lists the
                // hnrs of the street whose onrAsInt is 42.
                lvStrasse.ItemSelected += (object lv, SelectedItemChangedEventArgs e) =>
                {
                    jsonMuellkalenderStrassen jsonItem = strassenListe.Where(x => x.onrAsInt == (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value).FirstOrDefault();

                    lvHnr.ItemsSource = jsonItem.hnrs.Select(hnl => new ListBoxHelper.ListBoxEntry() { Text = hnl.bez, Value = hnl.onrAsInt }).ToList();

                };

                stackLayout.Children.Add(grid);
                stackLayout.Children.Add(LayoutSettings.getLayoutLine());

                label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                label.Text = "Daten zur Vorbefüllung von Formularen";
                stackLayout.Children.Add(label);

                // The placeholders show sample values only; the entries start empty.
                entryName = new EntryRender() { Placeholder = "Ihr Name", TextColor = Color.Black };

                entryStrasse = new EntryRender() { Placeholder = "Musterstrasse", TextColor = Color.Black };
                entryHnr = new EntryRender() { Placeholder = "1a", TextColor = Color.Black };

                entryPlz = new EntryRender() { Placeholder = "1234", TextColor = Color.Black };
                entryOrt = new EntryRender() { Placeholder = "Musterhausen", TextColor = Color.Black };

                entryTelefon = new EntryRender() { Placeholder = "+43 1234 56789-0", TextColor = Color.Black };
                entryEMail = new EntryRender() { Placeholder = "muster@beispielgemeinde.example", TextColor = Color.Black };

                label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                label.Text = AppResourceTexts.frmName;
                stackLayout.Children.Add(label);
                stackLayout.Children.Add(entryName);

                label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                label.Text = AppResourceTexts.frmAnschrift;
                stackLayout.Children.Add(label);

                // Street and house number share one row: the street entry's Auto column sizes to
                // its content and the house number takes the rest; grid3 does the same for
                // postcode and town.
                Grid grid2 = new Grid()
                {
                    ColumnDefinitions = { new ColumnDefinition() { Width = GridLength.Auto }, new ColumnDefinition() }
                };

                grid2.Children.Add(entryStrasse, 0, 0);
                grid2.Children.Add(entryHnr, 1, 0);

                stackLayout.Children.Add(grid2);

                Grid grid3 = new Grid()
                {
                    ColumnDefinitions = { new ColumnDefinition() { Width = GridLength.Auto }, new ColumnDefinition() }
                };

                grid3.Children.Add(entryPlz, 0, 0);
                grid3.Children.Add(entryOrt, 1, 0);

                stackLayout.Children.Add(grid3);

                label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                label.Text = AppResourceTexts.frmEMail;
                stackLayout.Children.Add(label);
                stackLayout.Children.Add(entryEMail);

                label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                label.Text = AppResourceTexts.frmTelefon;
                stackLayout.Children.Add(label);
                stackLayout.Children.Add(entryTelefon);

                // This runs last, so the base class receives the stack only after every block has
                // been added to it.
                this.addContainer(ContainerType.FormInput, stackLayout, true, false, null, null);
            });
        }


        /// <summary>
        /// Returns true when the input is invalid. Text is read and trimmed only from an Editor or
        /// an EntryRender, so any other InputView leaves Value null and always counts as invalid.
        /// </summary>
        private bool isInputInvalid(InputView input, string validationExpression, out string Value)
        {
            Value = null;

            if (input is Editor && !String.IsNullOrEmpty(((Editor)input).Text))
            {
                Value = ((Editor)input).Text.Trim();
            }
            if (input is EntryRender && !String.IsNullOrEmpty(((EntryRender)input).Text))
            {
                Value = ((EntryRender)input).Text.Trim();
            }

            // Whitespace-only text trims to empty and fails. IsMatch also succeeds on a partial
            // match unless the pattern is anchored; e.g. " 1234 " against ^\d{4}$ gives Value
            // "1234", which matches, so the background turns transparent and the method returns
            // false.
            if (String.IsNullOrEmpty(Value) || !System.Text.RegularExpressions.Regex.IsMatch(Value, validationExpression))
            {
                input.BackgroundColor = Color.Red;
                return true;
            }

            input.BackgroundColor = Color.Transparent;

            return false;
        }
    }
}
