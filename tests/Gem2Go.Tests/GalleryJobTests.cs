using System;
using System.Diagnostics;
using System.Threading;
using Gem2Go.Host;
using Gem2Go.views;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// Photo galleries and videos of Musterdorf (tiles of getGemeindeDetail_99001.xml,
    /// content of stubs/server/data/FotogalerieList.json, FotogalerieView.json, fotoinfo.json,
    /// videoList.json, videoView.json).
    /// </summary>
    public class GalleryJobTests
    {
        // Opens the Dorffest gallery and its photo full screen.
        static void OpenPhoto(string photo)
        {
            OpenTile(99001, "Fotogalerie");
            AsSoonAsShown(() => Screen.Tap("Fotos vom Dorffest"));
            AsSoonAsShown(() => Screen.Tap(photo));
            Shows("(Vollbild schließen)");
        }

        // A horizontal swipe over the full-screen photo: to the left (forward) or to the right.
        static void Swipe(bool forward)
        {
            AsSoonAsShown(() => Screen.Swipe(forward));
        }

        [Fact]
        public void GalleryListOpensAGalleryAndItsPhotosFullScreen()
        {
            OpenTile(99001, "Fotogalerie");
            Shows("Fotos vom Dorffest | 16.08.2026", "Winterwanderung", "Baustelle Radweg | 02.11.2026");

            AsSoonAsShown(() => Screen.Tap("Fotos vom Dorffest"));
            string gallery = Shows("Drei Tage lang feierte Musterdorf sein Dorffest am Hauptplatz: mit Blasmusik, Kinderprogramm, ...",
                "Mehr", "(Festzug am Hauptplatz)", "(Kinderprogramm im Pfarrgarten)", "(Feuerwerk zum Abschluss)");
            Assert.DoesNotContain("Foto ohne Vorschaubild", gallery);

            // the text expands
            AsSoonAsShown(() => Screen.Tap("Mehr"));
            Assert.DoesNotContain("Mehr", Shows("und einem großen Feuerwerk zum Abschluss."));

            // full screen with the photo's info, next and previous, back to the gallery
            AsSoonAsShown(() => Screen.Tap("Festzug am Hauptplatz"));
            Shows("(Festzug mit Musikkapelle am Hauptplatz)", "Der Festzug zieht über den Hauptplatz", "© Foto: Anna Beispiel");
            Swipe(true);
            Shows("(Kinderprogramm im Pfarrgarten)", "Kinderschminken im Pfarrgarten", "© Gemeinde Musterdorf");
            Swipe(false);
            Shows("Der Festzug zieht über den Hauptplatz");
            AsSoonAsShown(() => Screen.Tap("Vollbild schließen"));
            Assert.DoesNotContain("Vollbild schließen", Shows("(Festzug am Hauptplatz)", "(Feuerwerk zum Abschluss)"));
        }

        [Fact]
        public void ZoomedPhotoStaysWhileSwipedAndZoomsBackOut()
        {
            OpenPhoto("Festzug am Hauptplatz");
            Shows("Der Festzug zieht über den Hauptplatz");

            AsSoonAsShown(() => Screen.Tap("Festzug mit Musikkapelle am Hauptplatz")); // double tap: zoom in
            Swipe(true);
            Shows("Der Festzug zieht über den Hauptplatz");

            AsSoonAsShown(() => Screen.Tap("Festzug mit Musikkapelle am Hauptplatz")); // zoom out
            Swipe(true);
            Shows("Kinderschminken im Pfarrgarten");
        }

        // Rule: next and previous stop at the ends of the gallery.
        [Theory]
        [InlineData("Festzug am Hauptplatz", false, "Der Festzug zieht über den Hauptplatz")]
        [InlineData("Feuerwerk zum Abschluss", true, "(Feuerwerk zum Abschluss)")]
        public void NextAndPreviousStopAtTheEnds(string photo, bool forward, string stays)
        {
            OpenPhoto(photo);
            Shows(stays);

            Swipe(forward);

            Shows(stays);
            // the other way goes on, past the photo without a thumbnail (not in the gallery)
            Swipe(!forward);
            Shows("Kinderschminken im Pfarrgarten");
        }

        // Rule: only photos the server serves through getimage have an info (title, copyright).
        [Fact]
        public void PhotoWithoutServerInfoShowsNoInfo()
        {
            OpenPhoto("Feuerwerk zum Abschluss");

            string screen = Shows("(Feuerwerk zum Abschluss)");
            Assert.DoesNotContain("©", screen);
        }

        [Fact]
        public void VideoListOpensAVideoInThePlayer()
        {
            OpenTile(99001, "Videos");
            Shows("Imagefilm Musterdorf | 20.05.2026", "Dorffest-Rückblick");

            AsSoonAsShown(() => Screen.Tap("Imagefilm Musterdorf"));

            Shows("video: https://musterdorf.example/videos/imagefilm.mp4", "web: Musterdorf in drei Minuten: Natur, Vereine und Wirtschaft.");
        }

        // Branch: a video entry without an address has no player, only its text.
        [Fact]
        public void VideoWithoutAddressShowsNoPlayer()
        {
            OpenTile(99001, "Videos");

            AsSoonAsShown(() => Screen.Tap("Gemeinderatssitzung (Aufzeichnung folgt)"));

            Assert.DoesNotContain("video:", Shows("web: Die Aufzeichnung der Sitzung vom 12. Dezember folgt in Kürze."));
        }
    }
}
