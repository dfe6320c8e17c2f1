namespace gem2go.data.sql
{
    /// <summary>
    /// The languages the app can switch to.
    /// </summary>
    public enum LanguageCode
    {
        de,
        it
    }

    /// <summary>
    /// A row of the language list: the language's name, flag picture and code, and whether it
    /// is the language the app shows now.
    /// </summary>
    public class languageItem
    {
        public string Language { get; set; }
        public string Image { get; set; }
        public LanguageCode LangId { get; set; }
        public bool IsActive { get; set; }
    }
}
