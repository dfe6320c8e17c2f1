using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Gem2Go.Host;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    // People, departments, responsibilities, officials, the town hall's info card and
    // office hours, fees, life situations, administrative procedures and funding programmes, opened
    // from the tiles of stubs/server/data/getGemeindeDetail_99001.xml.
    public class PeopleJobTests
    {
        // What the phone was asked to do: calls (number and name), mails, saved contacts, opened
        // addresses.
        class Phone
        {
            public readonly List<string> Calls = new List<string>();
            public readonly List<string> Mails = new List<string>();
            public readonly List<ContactData> Contacts = new List<ContactData>();
            public readonly List<string> Opened = new List<string>();
        }

        // Starts on Musterdorf's start page, answering its questions, and opens the tile from the
        // menu; returns what the phone is asked from then on.
        static Phone OpenTile(string tile)
        {
            AppDriver.OpenTile(99001, tile);
            var phone = new Phone();
            Platform.Run(() =>
            {
                var dial = App.GetPhoneDialer;
                var mail = App.GetEmailLaucher;
                var save = App.GetContactManager;
                var open = App.GetUriLauncher;
                App.GetPhoneDialer = (number, name) => { phone.Calls.Add(number + " " + name); dial(number, name); };
                App.GetEmailLaucher = address => { phone.Mails.Add(address); mail(address); };
                App.GetContactManager = contact => { phone.Contacts.Add(contact); save(contact); };
                App.GetUriLauncher = uri => { phone.Opened.Add(uri); open(uri); };
            });
            return phone;
        }

        static void Tap(string text)
        {
            AsSoonAsShown(() => Screen.Tap(text));
        }

        // The phone's back button, then waits until the screen below shows text.
        static void BackTo(string text)
        {
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            Shows(text);
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            foreach (Element child in ((IElementController)e).LogicalChildren)
            {
                yield return child;
                foreach (Element d in Descendants(child))
                    yield return d;
            }
        }

        // Taps entry in the open drop-down list (which lies over the page; the rows below it show
        // the same texts).
        static void PickEntry(string entry)
        {
            AsSoonAsShown(() => Platform.Run(() =>
            {
                ListView list = Descendants(Application.Current.MainPage).OfType<ListView>()
                    .Single(l => l.IsVisible && l.ItemsSource is List<ListBoxHelper.ListBoxEntry>);
                int i = ((List<ListBoxHelper.ListBoxEntry>)list.ItemsSource).FindIndex(e => e.Text == entry);
                Assert.True(i >= 0, entry);
                list.NotifyRowTapped(i, list.TemplatedItems[i]);
            }));
        }

        // The screen once it shows text.
        static string ShownWith(string text)
        {
            string screen = null;
            AsSoonAsShown(() => Assert.Contains(text, screen = Screen.Show()));
            return screen;
        }

        // People list -> person: call, mail, save the contact.
        [Fact]
        public void PersonPageCallsMailsAndSavesTheContact()
        {
            Phone phone = OpenTile("Ansprechpersonen");
            Shows("Mag. Anna Berger", "Bürgermeisterin", "Josef Huber", "Eva Lang");
            Tap("Mag. Anna Berger");
            Shows("Liste Musterdorf", "Zimmer 12", "Sprechstunde: Dienstag 17 bis 19 Uhr", "Telefon 2: +43 664 1234567");

            Tap("Anrufen");
            Tap("E-Mail");
            Tap("Kontakt speichern");
            Assert.Contains("Möchten Sie Anna Berger in Ihren Kontakten speichern?", ShownWith("dialog: Hinweis"));
            AsSoonAsShown(() => Screen.Answer("Yes"));

            AsSoonAsShown(() => Assert.Single(phone.Contacts));
            Assert.Equal(new[] { "+433112445510 Mag. Anna Berger" }, phone.Calls);
            Assert.Equal(new[] { "buergermeisterin@musterdorf.example" }, phone.Mails);
            Assert.Equal("Berger", phone.Contacts[0].Nachname);
        }

        // Departments list -> department with its staff and links; responsibilities list ->
        // responsibility with its persons and forms (file or web).
        [Fact]
        public void DepartmentShowsStaffAndLinksAndResponsibilityItsPersonsAndForms()
        {
            OpenTile("Abteilungen");
            Tap("Bauamt");
            Shows("Ing. Thomas Wagner", "Leiter Bauamt", "Maria Gruber, BEd", "Sachbearbeiterin Bauamt", "Bauansuchen online", "Zimmer: 4");
            Tap("Maria Gruber, BEd");
            Shows("maria.gruber@musterdorf.example");
            BackTo("Adresse");

            Phone phone = OpenTile("Zuständigkeiten");
            Tap("Meldeamt: Hauptwohnsitz anmelden");
            Shows("Mitarbeiter", "Eva Lang", "Formulare", "Meldeformulare");
            Assert.DoesNotContain("Leere Gruppe", Screen.Show()); // a form group without forms
            Tap("Meldezettel (PDF)");
            Assert.Contains("„Meldezettel (PDF)“ (60 KB)", ShownWith("dialog: Datei"));
            AsSoonAsShown(() => Screen.Answer("Download"));
            Tap("Online-Anmeldung");

            AsSoonAsShown(() => Assert.Equal(new[] { "https://musterdorf.example/system/getdocument.ashx?id=811", "https://formulare.musterdorf.example/anmeldung" }, phone.Opened));
        }

        // Officials list -> official; the town hall's info card; office hours.
        [Fact]
        public void OfficialInfoCardAndOfficeHoursShowTheirPages()
        {
            OpenTile("Gemeindeführung");
            Shows("Mag. Anna Berger", "Josef Huber");
            Assert.DoesNotContain("Gemeindekassier", Screen.Show()); // a role nobody holds
            Tap("Josef Huber");
            Shows("Vizebürgermeister");
            BackTo("Mag. Anna Berger");
            BackTo("AKTUELLES");

            Tap("Gemeindeamt");
            Shows("Gemeindeamt Musterdorf", "Parteienverkehr", "Jetzt geöffnet", "Montag bis Freitag 8 bis 12 Uhr", "Telefon 1: +43 3112 4455", "UID: ATU00000000");
            BackTo("AKTUELLES");

            Tap("Öffnungszeiten");
            Shows("Öffnungszeiten Gemeindeamt", "Donnerstag auch 14 bis 18 Uhr", "Sprechtage", "Telefon: +43 3112 4455-10", "Notar Dr. Klaus Rainer", "Jeden ersten Montag im Monat");
        }

        // Fees as a tree -> fee.
        [Fact]
        public void FeeListOpensAFee()
        {
            Phone phone = OpenTile("Gebühren");
            Tap("Kanalgebühr");

            Shows("Gebühr netto", "2,10 € pro m³", "Gebühr brutto", "2,00 €", "Die Kanalgebühr wird vierteljährlich", "Ing. Thomas Wagner");
            Tap("Datei");
            AsSoonAsShown(() => Screen.Answer("Download"));
            AsSoonAsShown(() => Assert.Equal(new[] { "https://musterdorf.example/gebuehren/kanal.pdf" }, phone.Opened));
        }

        // Life situations -> situation with its sub-pages.
        [Fact]
        public void LifeSituationOpensItsSubPages()
        {
            OpenTile("Lebenslagen");
            Tap("Hausbau");
            Shows("Vom Grundstück zum Eigenheim.");

            Tap("Das Bauansuchen");
            Shows("Das Bauansuchen ist mit den Bauplänen beim Bauamt einzureichen.");
            Tap("Zurück zur Übersicht");
            Shows("Vom Grundstück zum Eigenheim (Übersicht).");
        }

        // Administrative procedures with the category filter -> procedure, which opens its
        // online form.
        [Fact]
        public void ProcedureOfACategoryOpensItsOnlineForm()
        {
            Phone phone = OpenTile("Amtswege");
            Shows("Kategorie", "Wohnsitz anmelden", "Bauanzeige einbringen");
            Tap("Alle");
            PickEntry("Bauen und Wohnen");
            AsSoonAsShown(() => Assert.DoesNotContain("Wohnsitz anmelden", Screen.Show()));

            Tap("Bauanzeige einbringen");

            AsSoonAsShown(() => Assert.Equal(new[] { "https://amtswege.example/musterdorf/bauanzeige" }, phone.Opened));
        }

        // Funding programmes -> programme with its file, contacts and forms.
        [Fact]
        public void FundingProgrammeShowsFilesContactsAndForms()
        {
            Phone phone = OpenTile("Förderungen");
            Tap("Solarförderung");
            Shows("100 Euro je kWp", "Ing. Thomas Wagner", "Eva Lang", "Antrag", "Förderantrag online");

            Tap("Förderantrag (PDF)");
            Assert.Contains("„Förderantrag (PDF)“ (45 KB)", ShownWith("dialog: Datei"));
            AsSoonAsShown(() => Screen.Answer("Download"));
            Tap("Eva Lang");
            Shows("amtsleitung@musterdorf.example");

            Assert.Equal(new[] { "https://musterdorf.example/system/GetDocument.ashx?id=901" }, phone.Opened);
        }

        // Rule: a person's page offers a call (the landline, else the mobile), a mail when there is
        // an address, and hands name, titles, phones, mail and address to the contact manager.
        [Theory]
        [InlineData("Mag. Anna Berger", "+433112445510", "buergermeisterin@musterdorf.example", "Mag.|Anna|Berger||+43 3112 4455-10|+43 664 1234567|buergermeisterin@musterdorf.example|Hauptplatz 1|8999|Musterdorf")]
        [InlineData("Eva Lang", "+436647654321", "amtsleitung@musterdorf.example", "|Eva|Lang|||+43 664 7654321|amtsleitung@musterdorf.example|||")]
        [InlineData("Josef Huber", "+433112445511", null, "|Josef|Huber||+43 3112 4455-11|||||")]
        public void PersonActionsHandThePersonsDataToThePhone(string person, string dialled, string mail, string contact)
        {
            Phone phone = OpenTile("Ansprechpersonen");
            Tap(person);
            Shows("Kontakt speichern");

            Tap("Anrufen");
            if (mail != null)
                Tap("E-Mail");
            else
                Assert.DoesNotContain("(Symbol für E-Mail)", Screen.Show());
            Tap("Kontakt speichern");
            AsSoonAsShown(() => Screen.Answer("Yes"));

            AsSoonAsShown(() => Assert.Single(phone.Contacts));
            Assert.Equal(new[] { dialled + " " + person }, phone.Calls);
            Assert.Equal(mail == null ? new string[0] : new[] { mail }, phone.Mails);
            ContactData c = phone.Contacts[0];
            Assert.Equal(contact.Split('|').Select(v => v.Trim()), new[] { c.TitelVorangestellt, c.Vorname, c.Nachname, c.TitelNachgestellt, c.Telefon1, c.Mobile, c.EMail, c.Strasse, c.Plz, c.Ort }.Select(v => v ?? ""));
        }

        // Rule: the fee tree's levels. A fee opens its page (amounts with ",00" where the fee asks
        // for decimals), an entry that only points to a responsibility opens that responsibility,
        // and a person of a fee opens the official's page.
        [Theory]
        [InlineData("Hundeabgabe", null, "Abgabe pro Hund und Jahr|45 €")]
        [InlineData("Meldebestätigung", null, "Meldeamt: Hauptwohnsitz anmelden|Die Anmeldung erfolgt binnen drei Tagen")]
        [InlineData("Kanalgebühr", "Ing. Thomas Wagner", "Ing. Thomas Wagner")]
        public void FeeTreeOpensFeesResponsibilitiesAndOfficials(string fee, string then, string shown)
        {
            OpenTile("Gebühren");
            Tap(fee);
            if (then != null)
            {
                Shows("Gebühr netto");
                Tap(then);
            }

            Shows(shown.Split('|'));
            Assert.DoesNotContain("Gebühr netto", Screen.Show());
        }

        // Rule: a responsibility's further information opens a web address in the browser and
        // another responsibility in the app; an entry without a target does nothing.
        [Theory]
        [InlineData("Meldegesetz (Rechtsinformation)", "https://recht.example/meldegesetz", null)]
        [InlineData("Zuzugsbonus beantragen", null, "Familien, die nach Musterdorf ziehen, erhalten 500 Euro.")]
        [InlineData("Hinweis ohne Ziel", null, null)]
        public void FurtherInformationOpensWebOrResponsibility(string entry, string opened, string shown)
        {
            Phone phone = OpenTile("Zuständigkeiten");
            Tap("Meldeamt: Hauptwohnsitz anmelden");
            Shows("Weitere Informationen");

            Tap(entry);

            if (shown != null)
                Shows(shown);
            Platform.WaitIdle();
            Thread.Sleep(300);
            Assert.Equal(opened == null ? new string[0] : new[] { opened }, phone.Opened);
            if (shown == null)
                Assert.Contains("Weitere Informationen", Screen.Show());
        }

        // Rule: the procedures' category filter ("Alle" first, categories by name) shows the
        // procedures of the chosen category; a procedure without a form link opens nothing.
        [Theory]
        [InlineData("Meldewesen", "Wohnsitz anmelden|Hund anmelden", "Hund anmelden", "https://amtswege.example/musterdorf/hund-anmelden")]
        [InlineData("Abfall", "Sperrmüll bestellen (nur im Amt)", "Sperrmüll bestellen (nur im Amt)", null)]
        public void ProcedureCategoryFilterShowsThatCategorysProcedures(string category, string shown, string tap, string opened)
        {
            Phone phone = OpenTile("Amtswege");
            Shows("Kategorie");
            Tap("Alle");
            AsSoonAsShown(() =>
            {
                // the filter's entries: a row each, "Alle" first
                string[] rows = Screen.Show().Split('\n').Where(l => l.StartsWith("- ") && !l.Contains("|")).Select(l => l.Substring(2).Trim()).ToArray();
                Assert.Equal(new[] { "Alle", "Abfall", "Bauen und Wohnen", "Meldewesen" }, rows);
            });
            PickEntry(category);

            AsSoonAsShown(() =>
            {
                // a procedure's row shows "Bild für TITLE | TITLE | CATEGORY"
                string[] rows = Screen.Show().Split('\n').Where(l => l.StartsWith("- ") && l.Contains("|")).Select(l => l.Split(" | ")[1]).ToArray();
                Assert.Equal(shown.Split('|'), rows);
            });
            Tap(tap);
            Platform.WaitIdle();
            Thread.Sleep(300);
            Assert.Equal(opened == null ? new string[0] : new[] { opened }, phone.Opened);
        }
    }
}
