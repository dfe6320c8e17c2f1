using SQLite;

namespace gem2go.data.sql
{
    /// <summary>
    /// One stored setting: its value as text, global (Gnr 0) or for one municipality.
    /// Read and written through SqlDatabase.getSetting / setSetting.
    /// </summary>
    public class userSetting
    {
        /// <summary>
        /// The settings the app keeps. Stored by name, so the names are the keys; some differ
        /// only in case (MapType/MAPTYPE, SchnitzeljagdUserName/SchnitzelJagdUserName) and are
        /// separate settings.
        /// </summary>
        [StoreAsText]
        public enum SettingType
        {
            AfterAppInstall,
            AllowGpsDistance,
            ANFRAGEFRMANSCHRIFT,
            ANFRAGEFRMEMAIL,
            ANFRAGEFRMSENDER,
            ANFRAGEFRMTELEFON,
            appCacheDisabled,
            AppOpenedNotRatedCount,
            AppStartCount,
            Authentified,
            BeaconServicesEnabled,
            CalendarId,
            CalledFormGmdFilterValue,
            CardControlNr,
            CardDateCheck,
            CardNr,
            currentHnr,
            currentStrasse,
            end_of_ratingdate,
            Gem2Go_Kataster_IndexSelectedGemeinde,
            helpOverlayViewActive,
            HilfeOverlayAngezeigt,
            HintBeaconScannerAutomatic,
            ifAppVersion,
            InsertHomeGemeinde,
            KioskMode,
            lastGemeindeFilter,
            LastUsedFilterGNR,
            lastUsedGemeindeFilterThemenGnr,
            LastUsedPostitionGemeinde,
            LicensedOnrForLicensedVersion,
            ListLastFilterGemeindeGnr,
            LoggedInEmail,
            LoggedInNickName,
            mainFontSkaleFaktor,
            MapLayout,
            MapType,
            MAPTYPE,
            MapWithGps,
            passwort,
            rasterCard,
            RateAppEnabled,
            rateReminderViewActive,
            SchnitzeljagdIcon,
            schnitzeljagdname,
            SchnitzeljagdStatus,
            SchnitzelJagdUserId,
            SchnitzeljagdUserKey,
            SchnitzeljagdUserName,
            SchnitzelJagdUserName,
            SEARCH_UMKREIS,
            seriennummer,
            setSchnitzeljagdEmail,
            setSchnitzeljagdHandyNummer,
            settingCacheReviews,
            settingPlattformObject,
            settingReasonObject,
            settingTransportationTypeObject,
            setUserAuthAlter,
            setUserAuthGeschlecht,
            setUserAuthTypGast,
            ShowOverlayOnStartup,
            showRatingDialog,
            signIn,
            SnUserBiv,
            SnUserPwd,
            SSHNotifyFilter,
            Startseite_abgerufen,
            UniCornContestEnabled,
            UserEMail,
            userkey,
            UserName,
            veranstaltungslisteFilter
        }

        [Indexed(Name = "userSettingKey", Order = 1, Unique = true)]
        public int Gnr { get; set; }

        [Column("SettingType"), Indexed(Name = "userSettingKey", Order = 2, Unique = true)]
        public SettingType Type { get; set; }

        /// <summary>
        /// The value as invariant text (DateTime in the round-trip format).
        /// </summary>
        public string Value { get; set; }
    }
}
