using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Gem2Go.Host;
using Gem2Go.views;
using Xamarin.Forms;
using Xunit;

// The app, the connection's ServerUrl and the local database are statics that several test classes
// set: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gem2Go.Tests
{
    /// <summary>
    /// Drives the app on the phone stand-in as a user does.
    /// </summary>
    static class AppDriver
    {
        static readonly FieldInfo sliding = typeof(MainPage).GetField("_userTapped", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Starts the app with a new local data folder and its own content server; url is the link the
        /// phone starts it with (null: a normal start).
        /// </summary>
        public static void Start(string url = null)
        {
            Program.Boot(null, Directory.CreateTempSubdirectory().FullName, url);
        }

        /// <summary>
        /// Does what a user does once the screen shows it and stands still: retries step until it goes
        /// through (the app loads in the background), at most 30 seconds.
        /// </summary>
        public static void AsSoonAsShown(Action step)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    // the app ignores taps while a page or panel slides
                    Platform.WaitIdle();
                    Assert.False(Platform.Run(() => Application.Current?.MainPage is MainPage page && (bool)sliding.GetValue(page)));
                    step();
                    return;
                }
                catch (Exception) when (clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Waits until the screen shows every text (at most 30 seconds) and returns it.
        /// </summary>
        public static string Shows(params string[] texts)
        {
            string screen = null;
            AsSoonAsShown(() =>
            {
                screen = Screen.Show();
                foreach (string text in texts)
                    Assert.True(screen.Contains(text), "not shown: " + text + "\n" + screen);
            });
            return screen;
        }

        /// <summary>
        /// Starts on the municipality's start page, answers its questions and opens the tile from the menu.
        /// </summary>
        public static void OpenTile(int gnr, string tile)
        {
            Start("gem2go://home?gnr=" + gnr);
            ShownAfterTheStartQuestions("Entdecken");
            // the menu opens once the busy indicator has gone
            AsSoonAsShown(() => Assert.DoesNotContain("Bitte warten", Screen.Show()));
            AsSoonAsShown(() => Screen.Tap("Entdecken"));
            AsSoonAsShown(() => Screen.Tap(tile));
        }

        /// <summary>
        /// Answers the start's questions (location, push) with no and pages through the help overlay
        /// until the screen shows text (at most 30 seconds); returns the screen.
        /// </summary>
        public static string ShownAfterTheStartQuestions(string text)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Platform.WaitIdle();
                string screen = Screen.Show();
                string firstDialog = screen.StartsWith("dialog:") ? screen.Split('\n')[2] : null;
                if (firstDialog != null && firstDialog.Contains("[No]"))
                    Screen.Answer("No");
                else if (firstDialog != null && firstDialog.Contains("[Cancel]"))
                    Screen.Answer("Cancel");
                else if (screen.Contains("(Hinweis schließen)"))
                    Screen.Tap("Hinweis schließen");
                else if (screen.Contains(text))
                    return screen;
                else if (clock.Elapsed > TimeSpan.FromSeconds(30))
                    Assert.Contains(text, screen);
                else
                    Thread.Sleep(200);
            }
        }
    }
}
