using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Gem2Go.Host;
using Xunit;

// The app, the connection's ServerUrl and the local database are statics that several test classes
// set: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gem2Go.Tests
{
    public class AppStartTests
    {
        // Does what a user does once the screen shows it: retries step until it goes through (the app
        // loads in the background), at most 30 seconds.
        static void AsSoonAsShown(Action step)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Platform.WaitIdle();
                try
                {
                    step();
                    return;
                }
                catch (Exception) when (clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public void StartShowsTheMunicipalityChoiceWithTheServersMunicipalities()
        {
            Program.Boot(null, Directory.CreateTempSubdirectory().FullName, null);

            AsSoonAsShown(() => Screen.Answer("Cancel"));
            AsSoonAsShown(() => Screen.Tap("Einführung schließen"));
            AsSoonAsShown(() => Screen.Tap("Gemeinde hinzufügen"));

            AsSoonAsShown(() =>
            {
                string screen = Screen.Show();
                Assert.Contains("Musterdorf", screen);
                Assert.Contains("Beispielstadt", screen);
            });
        }
    }
}
