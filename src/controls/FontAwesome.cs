namespace Gem2Go
{
    /// <summary>
    /// Glyphs of the Font Awesome 5 icon fonts (Light, Regular, Solid, Brands) that the labels
    /// with a FontAwesome CustomFont show; each constant is the icon's code point.
    /// </summary>
    public static class FontAwesome
    {
        public const string FAAfrika = "\uf57c";             // globe-africa
        public const string FAAngleDown = "\uf107";          // angle-down
        public const string FAAngleRight = "\uf105";         // angle-right
        public const string FAAward = "\uf559";              // award
        public const string FABars = "\uf0c9";               // bars
        public const string FABell = "\uf0f3";               // bell
        public const string FABinoculars = "\uf1e5";         // binoculars
        public const string FACalendar = "\uf133";           // calendar
        public const string FACamera = "\uf030";             // camera
        public const string FACheckCircle = "\uf058";        // check-circle
        public const string FACheckSquare = "\uf14a";        // check-square
        public const string FAChevronCircleDown = "\uf13a";  // chevron-circle-down
        public const string FAChevronDown = "\uf078";        // chevron-down
        public const string FACircle = "\uf111";             // circle
        public const string FACog = "\uf013";                // cog
        public const string FACopy = "\uf0c5";               // copy
        public const string FACopyright = "\uf1f9";          // copyright
        public const string FAEnvelope = "\uf0e0";           // envelope
        public const string FAExclamationTriangle = "\uf071"; // exclamation-triangle
        public const string FAEye = "\uf06e";                // eye
        public const string FAFacebookSquare = "\uf082";     // facebook-square (Brands)
        public const string FAFemale = "\uf182";             // female
        public const string FAFileDownload = "\uf56d";       // file-download
        public const string FAGlobe = "\uf0ac";              // globe
        public const string FAHandshakeO = "\uf2b5";         // handshake (Regular: outlined)
        public const string FAHome = "\uf015";               // home
        public const string FAHomeHeart = "\uf4c9";          // home-heart
        public const string FAInfo = "\uf129";               // info
        public const string FALightbulbO = "\uf0eb";         // lightbulb (Regular: outlined)
        public const string FALocation = "\uf601";           // location
        public const string FALongArrowLeft = "\uf177";      // long-arrow-left
        public const string FAMale = "\uf183";               // male
        public const string FAMap = "\uf279";                // map
        public const string FAMapAlt = "\uf5a0";             // map-marked-alt
        public const string FAMapMarkerAlt = "\uf3c5";       // map-marker-alt
        public const string FAMinusCircle = "\uf056";        // minus-circle
        public const string FAPhone = "\uf095";              // phone
        public const string FAPlay = "\uf04b";               // play
        public const string FAPlus = "\uf067";               // plus
        public const string FAPlusCircle = "\uf055";         // plus-circle
        public const string FAQrcode = "\uf029";             // qrcode
        public const string FAQuestion = "\uf128";           // question
        public const string FARoad = "\uf018";               // road
        public const string FASearch = "\uf002";             // search
        public const string FASearchMinus = "\uf010";        // search-minus
        public const string FASignIn = "\uf090";             // sign-in
        public const string FASignOut = "\uf08b";            // sign-out
        public const string FASliders = "\uf1de";            // sliders-h
        public const string FASquare = "\uf0c8";             // square
        public const string FAStar = "\uf005";               // star
        public const string FAStop = "\uf04d";               // stop
        public const string FATimes = "\uf00d";              // times
        public const string FATimesCircle = "\uf057";        // times-circle
        public const string FAUndo = "\uf0e2";               // undo
        public const string FAUserCog = "\uf4fe";            // user-cog
        public const string FAUserSecret = "\uf21b";         // user-secret
        public const string FAVial = "\uf492";               // vial
        public const string FAWifi = "\uf1eb";               // wifi
        public const string FAWifiSlash = "\uf6ac";          // wifi-slash
    }
}
