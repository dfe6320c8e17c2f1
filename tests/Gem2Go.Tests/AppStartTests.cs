/*
 * Starts the app, cancels its first question, closes the introduction and opens the
 * add-municipality choice, then checks that this choice lists both municipalities the server
 * supplies. Each step runs through AsSoonAsShown.
 */
using Gem2Go.Host;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void StartShowsTheMunicipalityChoiceWithTheServersMunicipalities()
        {
            Start();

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
