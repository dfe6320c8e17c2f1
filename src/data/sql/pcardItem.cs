using System;
using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A bonus card: what the card page shows for the logged-in user (eUser) — the card text, the
    /// holder's QR code, or for a driver the scanned passenger, the rewards and the open ride.
    /// </summary>
    public class pcardItem : itemBase
    {
        public enum PCardUser
        {
            noUser, isUser, isFahrer
        }

        private string foto;

        public PCardUser eUser { get; set; }
        public string Text { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }

        /// <summary>
        /// 521: female.
        /// </summary>
        public int Geschlecht { get; set; }

        /// <summary>
        /// The card's expiry in local time; DateTime.MinValue when it doesn't expire.
        /// </summary>
        public DateTime AblaufdatumLocalDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The card expired before today.
        /// </summary>
        public bool Abgelaufen
        {
            get { return AblaufdatumLocalDate != DateTime.MinValue && AblaufdatumLocalDate.Date < DateTime.Today; }
        }

        /// <summary>
        /// The passenger a driver scanned; null when there is none.
        /// </summary>
        public List<pcardItem> Fahrgast { get; set; }

        /// <summary>
        /// The rewards a driver can choose from; null when there are none.
        /// </summary>
        public List<praemienItem> Praemien { get; set; }

        /// <summary>
        /// The driver's ride still open on the server, as the device stores it; null when there
        /// is none.
        /// </summary>
        public List<transaktionen> Transaktion { get; set; }

        protected override string getTitle()
        {
            string name = ((Vorname ?? "") + " " + (Nachname ?? "")).Trim();
            return name.Length > 0 ? name : null;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonPcardListItem;
            if (json == null)
                return false;
            eUser = Enum.IsDefined(typeof(PCardUser), json.usertyp) ? (PCardUser)json.usertyp : PCardUser.noUser;
            Text = json.text;
            foto = json.foto;
            Vorname = json.vorname;
            Nachname = json.nachname;
            Geschlecht = json.geschlecht;
            AblaufdatumLocalDate = json.ablaufdatum.HasValue ? toLocal(json.ablaufdatum.Value) : DateTime.MinValue;

            Fahrgast = null;
            if (json.fahrgast != null)
            {
                foreach (var jsonFahrgast in json.fahrgast)
                {
                    if (jsonFahrgast == null)
                        continue;
                    var fahrgast = new pcardItem();
                    fahrgast.loadFromJson(Gnr, false, jsonFahrgast);
                    (Fahrgast = Fahrgast ?? new List<pcardItem>()).Add(fahrgast);
                }
            }

            Praemien = null;
            if (json.praemien != null)
            {
                foreach (var jsonPraemie in json.praemien)
                {
                    if (jsonPraemie == null)
                        continue;
                    var praemie = new praemienItem();
                    praemie.loadFromJson(Gnr, true, jsonPraemie);
                    (Praemien = Praemien ?? new List<praemienItem>()).Add(praemie);
                }
            }

            // An open ride is kept under the driver (UserOnr), as the card page stores its own.
            Transaktion = null;
            if (json.transaktion != null)
            {
                foreach (var t in json.transaktion)
                {
                    if (t == null || string.IsNullOrEmpty(t.transaktionsnummer))
                        continue;
                    (Transaktion = Transaktion ?? new List<transaktionen>()).Add(new transaktionen
                    {
                        Transaktionsnummer = t.transaktionsnummer,
                        Gnr = Gnr,
                        UserOnr = onrAsInt,
                        FahrgastOnr = t.fahrgastonr,
                        Praemie = t.praemie,
                        PraemieBez = t.praemiebez,
                        Transaktionstarted = t.transaktionstarted
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// A time without time zone counts as UTC, as the server sends it.
        /// </summary>
        private static DateTime toLocal(DateTime value)
        {
            return (value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value).ToLocalTime();
        }
    }
}
