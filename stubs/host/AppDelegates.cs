// Stand-in for the phone platform's side of App (the Android and iOS projects set these delegates; neither
// can run here): every delegate on App that the app calls. Dialogs go to the screen and wait for the
// answer command; permissions are granted; GPS, photos and beacons come from the screen's commands;
// launchers print what they would open or save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using gem2go.data;
using Xamarin.Forms;

namespace Gem2Go.Host
{
    public static class AppDelegates
    {
        public static void Set()
        {
            App.IsAnimationEnabled = () => false;
            App.IsConnectedFast = () => true;
            App.IsPushEnabled = () => true;
            App.SDKVersion = () => 33;
            // Granted already: true at once; the callback is only for the answer to a prompt.
            App.CheckPermission = (permissions, enableToast, callback) => true;
            App.GetMessageBoxDialog = (title, text, buttons, callback) =>
            {
                string[] names = Enum.GetValues<App.MessageBoxButtons>()
                    .Where(b => b != App.MessageBoxButtons.None && buttons.HasFlag(b))
                    .Select(b => b.ToString()).ToArray();
                Screen.Ask(title, text, names, answer => callback?.Invoke(null, new App.MessageBoxResult
                {
                    ButtonClicked = Enum.Parse<App.MessageBoxButtons>(answer)
                }));
            };
            App.SendPopupMessage = () => Console.WriteLine("popup: no GPS position");
            App.SetScreenOrientation = allowLandscape => { };
            App.CloseKeyboard = () => { };
            App.ReloadInitialization = () => { };
            App.ChangeLanguage = language =>
            {
                App.CurrentLanguage = language;
                AppResourceTexts.Culture = new CultureInfo(language == App.Language.Italian ? "it" : "de");
            };

            App.GetGpsLocation = fresh => Screen.Gps == null ? null : new App.GpsLocation
            {
                lat = Screen.Gps.Value.Lat,
                lng = Screen.Gps.Value.Lng,
                accuracy = App.GpsAccurracy.Good
            };
            App.AddGpsListener = () => { };
            App.RemoveGpsListener = () => { };
            App.EnableDisableLocationBackground = enable => { };
            App.AddBeaconListener = () => { };
            App.RemoveBeaconListener = () => { };
            App.GetBeacons = () => Screen.Beacons.ToDictionary(b => b.Key, b => new Beacon { Id = b.Key, Distance = b.Value, LastSeen = DateTime.Now });

            App.GetFotoLauncher = (allowMultiSelect, callback) => Photo(callback);
            App.GetCameraLauncher = callback => Photo(callback);

            App.GetUriLauncher = uri => Console.WriteLine("open web: " + uri);
            App.GetPhoneDialer = (phoneNumber, callToName) => Console.WriteLine("call: " + callToName + " " + phoneNumber);
            App.GetEmailLaucher = mailAdr => Console.WriteLine("mail to: " + mailAdr);
            App.GetContactManager = contact => Console.WriteLine("save contact: " + string.Join(", ", new[]
            {
                contact.getCombinedName(), contact.Telefon1, contact.Mobile, contact.EMail, contact.Web,
                contact.Strasse + " " + contact.Hausnummer, contact.Plz + " " + contact.Ort
            }.Where(s => !string.IsNullOrWhiteSpace(s))));
            App.GetCalendarManager = cal => Console.WriteLine("save calendar entry: " + cal.Titel + ", " + cal.Ort + ", "
                + string.Join("; ", (cal.Daten ?? new gem2go.data.json.VeranstaltungDatum[0]).Select(d => d.ToString()))
                + ", reminder " + cal.RemindTimeMinutes + " min before");
            App.GetUserCalender = () => new Dictionary<string, string> { { "1", "Kalender" } };
            App.SendLocalNotificaton = (message, link) => Console.WriteLine("notification: " + message + " (open " + link + ")");
            App.DirektRedirect = link => ((App)Application.Current).loadContentFromUrl(link);
            App.RateApp = () => Console.WriteLine("open web: the app's store page to rate it");
            App.RedirectToBatteryOptimization = () => Console.WriteLine("open settings: battery optimization");
            App.CalculateWidth = (text, fontSize) => (int)Math.Ceiling((text ?? "").Length * fontSize * 0.55);
        }

        // The photo picker and the camera hand over the file the photo command named.
        static void Photo(App.FotoLauncherCallback callback)
        {
            if (Screen.PhotoPath == null)
            {
                Console.WriteLine("no photo chosen: name one with the photo command first");
                return;
            }
            Console.WriteLine("photo: " + Screen.PhotoPath);
            var photo = new App.FotoData
            {
                FileName = Path.GetFileName(Screen.PhotoPath),
                msFileData = new MemoryStream(File.ReadAllBytes(Screen.PhotoPath))
            };
            Device.BeginInvokeOnMainThread(() => callback(new[] { photo }));
        }
    }
}
