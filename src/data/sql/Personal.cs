namespace gem2go.data.sql
{
    /// <summary>
    /// A person's consultation days on the office-hours page: name, phone and hours (HTML). The
    /// server sends it in this shape.
    /// </summary>
    public class Personal
    {
        public string name { get; set; }
        public string tel { get; set; }
        public string zeiten { get; set; }
    }
}
