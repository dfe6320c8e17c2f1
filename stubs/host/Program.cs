// Stand-in for the phone starting the app (the Android activity / iOS app delegate, which can't run here):
// sets up the platform and the content server, then starts App as a platform does and reads the screen's
// commands from standard input.
// dotnet run --project stubs/host -- [--server URL] [--runas NAME] [--independent-gnr N] [--gps LAT,LNG]
//     [--data DIR] [start-url]
using System;
using System.Globalization;
using System.IO;
using gem2go.data;
using Xamarin.Forms;

namespace Gem2Go.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = null;
            string data = null;
            string url = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--server":
                        server = value;
                        i++;
                        break;
                    case "--runas":
                        App.ApplicationRunAs = Enum.Parse<App.AppRunAs>(value, true);
                        i++;
                        break;
                    case "--independent-gnr":
                        App.IndependentGnr = int.Parse(value);
                        i++;
                        break;
                    case "--gps":
                        string[] latLng = value.Split(',');
                        Screen.Gps = (double.Parse(latLng[0], CultureInfo.InvariantCulture), double.Parse(latLng[1], CultureInfo.InvariantCulture));
                        i++;
                        break;
                    case "--data":
                        data = value;
                        i++;
                        break;
                    default:
                        if (args[i].StartsWith("--") || url != null)
                        {
                            Console.Error.WriteLine("usage: [--server URL] [--runas NAME] [--independent-gnr N] [--gps LAT,LNG] [--data DIR] [start-url]");
                            return 2;
                        }
                        url = args[i];
                        break;
                }
            }

            Boot(server, data, url);
            Screen.Run(Console.In);
            return 0;
        }

        // Sets up the platform, the content server (unless server is given) and the local data folder (a
        // new temporary one unless data is given), then starts the app with the link url; tests call it too.
        public static void Boot(string server, string data, string url)
        {
            Platform.Init();
            // The app started before in this process goes to the background first, as a phone's app
            // does before its process ends: its push tag sync loop, which waits on the event that the
            // next start shares, ends with it.
            if (Application.Current != null)
                Platform.Run(() => Application.Current.SendSleep());
            Platform.NewStart();
            Screen.CloseDialogs();
            Gem2GoHttpConnection.ServerUrl = server ?? Gem2Go.Server.ContentServer.Start();
            // The prepaid-card balance service is a route of the content server stand-in.
            Gem2Go.views.shoppingcardView.BalanceInquiryUrl = Gem2GoHttpConnection.ServerUrl.TrimEnd('/') + "/plb/PayLifeBalanceInquiry/";
            // The phone's device id, which the platform projects read from the device and set as its
            // unique id too: one for each start.
            Gem2GoHttpConnection.AppUniqueDeviceId = Gem2GoHttpConnection.AppDeviceId = Guid.NewGuid().ToString("N");
            data = data ?? Path.Combine(Path.GetTempPath(), "gem2go-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            gem2go.data.FileInfo.BaseFolder = data;
            SqlDatabase.DatabasePath = Path.Combine(data, "gem2go.db3");
            // A phone's screen in dp, which the layout sizes are taken from.
            LayoutSettings.appContainerWidth = 360;
            LayoutSettings.appContainerHeight = 640;
            Console.WriteLine("server " + Gem2GoHttpConnection.ServerUrl + ", data " + data);

            try
            {
                Platform.Run(() => Start(url));
            }
            catch (Exception e)
            {
                Platform.Report(e);
            }
        }

        // As a platform starts the app: delegates, App, the link it was started with, the start event.
        static void Start(string url)
        {
            AppDelegates.Set();
            var app = new App();
            Application.Current = app;
            Screen.OpenUrl = app.loadContentFromUrl;
            app.loadContentFromUrl(url);
            app.SendStart();
        }
    }
}
