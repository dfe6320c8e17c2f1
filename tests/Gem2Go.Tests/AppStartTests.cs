using System.IO;
using Gem2Go.Host;
using Xunit;

// The app, the connection's ServerUrl and the local database are statics that several test classes
// set: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gem2Go.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void StartShowsTheMunicipalityChoiceWithTheServersMunicipalities()
        {
            Program.Boot(null, Directory.CreateTempSubdirectory().FullName, null);
            Platform.WaitIdle();

            Screen.Answer("Cancel");
            Platform.WaitIdle();
            Screen.Tap("Einführung schließen");
            Platform.WaitIdle();
            Screen.Tap("Gemeinde hinzufügen");
            Platform.WaitIdle();

            string screen = Screen.Show();
            Assert.Contains("Musterdorf", screen);
            Assert.Contains("Beispielstadt", screen);
        }
    }
}
