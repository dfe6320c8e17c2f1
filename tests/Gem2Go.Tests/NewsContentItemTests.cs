/*
 * Checks how the content item classes turn server records into display values, without starting
 * the app. The checks cover dates shown day first, subtitles with or without a format, file rows
 * with name and type, office info fallbacks, photo credits, gallery images, and lists that are
 * never null. Most tests build the json record in code and pass it to loadFromJson on a new item.
 * The funding and preloaded-news tests go through JSON text, so the server's field names are
 * checked as well. As the fee test shows, the first argument of loadFromJson is handed on as the
 * Gnr of nested persons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using gem2go.data.json;
using gem2go.data.sql;
using Newtonsoft.Json;
using Xunit;

namespace Gem2Go.Tests
{
    public class NewsContentItemTests
    {
        /// <summary>
        /// Every expected date string below is this date written day first: two-digit day,
        /// two-digit month and four-digit year, separated by dots.
        /// </summary>
        static readonly DateTime Datum = new DateTime(2024, 3, 5);

        [Theory]
        [InlineData(null, "05.03.2024")]
        [InlineData("Veröffentlicht am {0}", "Veröffentlicht am 05.03.2024")]
        public void NewsSubTitleIsTheDateInItsFormat(string format, string expected)
        {
            // SubTitleFormat is set before loadFromJson. With a null format the subtitle is the
            // bare date; otherwise the date fills {0} of the format.
            var news = new newsItem { SubTitleFormat = format };
            news.loadFromJson(1, true, new jsonNewsListItem { bez = "News", datum = Datum });
            Assert.Equal(expected, news.SubTitle);

            var undated = new newsItem { SubTitleFormat = format };
            // A record without a date gives a null, hidden subtitle whatever the format, so no
            // format text appears around a missing date.
            undated.loadFromJson(1, true, new jsonNewsListItem { bez = "News" });
            Assert.Null(undated.SubTitle);
            Assert.False(undated.SubTitleVisible);
        }

        [Fact]
        public void DatesShowDayFirstAndNothingWithoutDate()
        {
            var presse = new presseinfoItem();
            presse.loadFromJson(1, true, new jsonPresseinfoListItem { datum = Datum });
            var archiv = new archivItem();
            archiv.loadFromJson(1, false, new jsonArchivListItem { datum = Datum });
            var zeitung = new zeitungItem();
            zeitung.loadFromJson(1, true, new jsonZeitungListItem { datum = Datum });
            var video = new videoItem();
            video.loadFromJson(1, true, new jsonVideoItem { datum = Datum });
            var galerie = new fotogalerieItem();
            galerie.loadFromJson(1, true, new jsonFotogalerieListItem { datum = Datum });
            var undated = new presseinfoItem();
            undated.loadFromJson(1, false, new jsonPresseinfoListItem());

            // presseinfoItem exposes the formatted date both as datum and as SubTitle. The other
            // item types are checked through one of the two.
            Assert.Equal("05.03.2024", presse.datum);
            Assert.Equal("05.03.2024", presse.SubTitle);
            Assert.Equal("05.03.2024", archiv.datum);
            Assert.Equal("05.03.2024", zeitung.SubTitle);
            Assert.Equal("05.03.2024", video.SubTitle);
            Assert.Equal("05.03.2024", galerie.SubTitle);
            // A record without a date leaves datum null rather than a formatted default date.
            Assert.Null(undated.datum);
        }

        [Theory]
        [InlineData("Satzung", "https://x.example/a.pdf", ".pdf", "120 KB", "Satzung", "PDF, 120 KB")]
        [InlineData(null, "https://x.example/a.pdf", null, "120 KB", "https://x.example/a.pdf", "120 KB")]
        [InlineData("Plan", "https://x.example/p.docx", ".docx", null, "Plan", "DOCX")]
        [InlineData("Plan", "https://x.example/p", null, null, "Plan", null)]
        public void FileRowShowsNameOrAddressAndTypeWithSize(string bez, string url, string ext, string size, string title, string subTitle)
        {
            // Title is dateibez, or the address when dateibez is null. SubTitle is the extension
            // in upper case without its dot, then ", " and the size. Either part is dropped when
            // missing, and with both missing SubTitle is null. For example, ".pdf" and "120 KB"
            // give "PDF, 120 KB".
            var datei = new dateiItem { dateibez = bez, datei = url, dateisize = size, fileextenstion = ext };
            Assert.Equal(title, datei.Title);
            Assert.Equal(subTitle, datei.SubTitle);
        }

        [Fact]
        public void FaqQuestionIsNeverNullAndItsChangeUpdatesTheTitle()
        {
            var faq = new faqItem();
            // A record with no question gives an empty string, not null.
            faq.loadFromJson(1, true, new jsonFaqListItem());
            Assert.Equal("", faq.Bezeichnung);

            var changed = new List<string>();
            faq.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Setting Bezeichnung changes Title as well and raises PropertyChanged for Title, so a
            // view bound to Title refreshes.
            faq.Bezeichnung = string.Format("Was kann {0}?", "Gem2Go");
            Assert.Equal("Was kann Gem2Go?", faq.Title);
            Assert.Contains(nameof(itemBase.Title), changed);
        }

        [Fact]
        public void FeeRowKnowsItsResponsibilityAndPersonsAreNeverNull()
        {
            var row = new gebuehrItem();
            // A list row keeps nurzustaendigkeit and zustaendigkeitonr. A record without personen
            // gives an empty list, not null.
            row.loadFromJson(1, true, new jsonGebuehrListItem { nurzustaendigkeit = true, zustaendigkeitonr = 42 });
            var detail = new gebuehrItem();
            detail.loadFromJson(7, false, new jsonGebuehrListItem
            {
                shownachkomma = true,
                personen = new List<jsonPersonListItem> { new jsonPersonListItem { vorname = "Anna", nachname = "Muster" } }
            });

            Assert.True(row.nurzustaendigkeit);
            Assert.Equal(42, row.zustaendigkeitOnr);
            Assert.Empty(row.personen);
            Assert.True(detail.shownachkomma);
            // Each nested person takes the number passed to loadFromJson (7 here) as its Gnr.
            Assert.Equal(7, Assert.Single(detail.personen).Gnr);
        }

        [Fact]
        public void FundingReadsPersonsAndNestedFormGroupsFromTheServerRecord()
        {
            // formulare is nested two levels deep: a group has its own bezeichnung and a formulare
            // list of files, each with url, dateisize and dateiextension.
            var json = JsonConvert.DeserializeObject<jsonFoerderungListItem>(
                "{\"bez\":\"Solar\",\"personen\":[{\"nachname\":\"Muster\"}]," +
                "\"formulare\":[{\"bezeichnung\":\"Antrag\",\"formulare\":[{\"bezeichnung\":\"Antrag A\",\"url\":\"https://x.example/getdocument.ashx?id=1\",\"dateisize\":\"80 KB\",\"dateiextension\":\".pdf\"}]}]}");
            var foerderung = new foerderungItem();
            foerderung.loadFromJson(1, false, json);

            Assert.Single(foerderung.personen);
            var gruppe = Assert.Single(foerderung.formulare);
            Assert.Equal("Antrag", gruppe.Bezeichnung);
            var formular = Assert.Single(gruppe.formulare);
            Assert.Equal("https://x.example/getdocument.ashx?id=1", formular.Url);
            Assert.Equal("80 KB", formular.Dateisize);
            Assert.Equal(".pdf", formular.Dateiextension);
        }

        [Theory]
        [InlineData(null, Oeffnungsstatus.NotSet)]
        [InlineData(true, Oeffnungsstatus.Open)]
        [InlineData(false, Oeffnungsstatus.Closed)]
        public void OfficeOpenStateComesFromTheServer(bool? geoeffnet, Oeffnungsstatus expected)
        {
            // A nullable geoeffnet maps to three states, and null becomes NotSet rather than
            // Closed.
            var info = new gemeindeinfoItem();
            info.loadFromJson(1, false, new jsonGemeindeInfo { geoeffnet = geoeffnet });
            Assert.Equal(expected, info.Oeffnungsstatus);
        }

        [Fact]
        public void OfficeTitleHeadingAndPositionFallBack()
        {
            var info = new gemeindeinfoItem();
            info.loadFromJson(1, false, new jsonGemeindeInfo { amtsbez = "Gemeindeamt", bez = "Musterdorf", latitude = 47.1 });
            var nameless = new gemeindeinfoItem();
            nameless.loadFromJson(1, false, new jsonGemeindeInfo { bez = "Musterdorf", oeffnungszeitenue = "Amtsstunden" });

            // With amtsbez set, Title is amtsbez, a space and bez; without it, Title is bez alone.
            Assert.Equal("Gemeindeamt Musterdorf", info.Title);
            Assert.Equal("Musterdorf", nameless.Title);
            // An empty opening hours heading falls back to the lblOpenTimes resource text.
            Assert.Equal(AppResourceTexts.lblOpenTimes, info.Oeffnungszeitenue);
            Assert.Equal("Amtsstunden", nameless.Oeffnungszeitenue);
            Assert.Equal(47.1, info.Latitude);
            // A longitude missing from the record reads NaN rather than 0, so a missing position
            // can be told apart from a real 0.
            Assert.True(double.IsNaN(info.Longitude));
        }

        [Theory]
        [InlineData("Max Muster", "© Max Muster")]
        [InlineData("© Max Muster", "© Max Muster")]
        [InlineData(null, null)]
        public void PhotoCreditShowsCopyrightBehindTheSign(string copyright, string expected)
        {
            var foto = new fotoinfoItem();
            foto.loadFromJson(1, true, new jsonFotoInfo { foto = "https://x.example/getimage.ashx?id=1", altbez = "Kirche", copyright = copyright });
            Assert.Equal(expected, foto.SubTitle);
            Assert.Equal("Kirche", foto.Title);
        }

        [Fact]
        public void MunicipalityPhotosBecomeCreditRowsOrStayNull()
        {
            var gemeinde = new gemeindefotoItem();
            // The null entry in fotos is dropped and the other entries keep their order. onrgnr
            // arrives as text and is read as an int.
            gemeinde.loadFromJson(1, true, new jsonGemeindeFotos
            {
                onrgnr = "99001",
                fotos = new List<jsonFotoInfo> { new jsonFotoInfo { foto = "a" }, null, new jsonFotoInfo { foto = "b" } }
            });
            var empty = new gemeindefotoItem();
            empty.loadFromJson(1, true, new jsonGemeindeFotos());

            Assert.Equal(new List<string> { "a", "b" }, gemeinde.fotos.ConvertAll(f => f.foto));
            Assert.Equal(99001, gemeinde.onrGnrAsInt);
            // A record without fotos leaves the list null rather than empty.
            Assert.Null(empty.fotos);
        }

        [Fact]
        public void GalleryPhotoFallsBackToFotoAndHasTextNeverNull()
        {
            var photo = new fotogalerieItem { Foto = "https://x.example/big.jpg" };
            var galerie = new fotogalerieItem();
            galerie.loadFromJson(1, true, new jsonFotogalerieListItem { foto = "big", thumbnail = "small" });

            // With no thumbnail, Image falls back to Foto. With a thumbnail set, Image is the
            // thumbnail. An unset GalleryText reads as "".
            Assert.Equal("https://x.example/big.jpg", photo.Image);
            Assert.Equal("", photo.GalleryText);
            Assert.Equal("small", galerie.Image);
        }

        [Fact]
        public void PreloadedNewsKeepsTheServerRecord()
        {
            var content = new newsContentItem();
            content.loadFromJson(1, true, new jsonNewsListItem { onr = "5", bez = "News", isrss = 1 });
            // JsonData keeps the whole server record as JSON, so deserializing it returns the
            // original field values.
            var record = JsonConvert.DeserializeObject<jsonNewsListItem>(content.JsonData);

            Assert.Equal("News", content.Title);
            Assert.Equal("5", record.onr);
            Assert.Equal(1, record.isrss);
        }
    }
}
