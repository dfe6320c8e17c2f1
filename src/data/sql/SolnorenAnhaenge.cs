namespace gem2go.data.sql
{
    /// <summary>
    /// An attachment of a SOLNOREN document: display name, file address and file type. The
    /// server sends it in this shape.
    /// </summary>
    public class SolnorenAnhaenge
    {
        public string Bezeichnung { get; set; }
        public string Datei { get; set; }
        public string DateiTyp { get; set; }
    }
}
