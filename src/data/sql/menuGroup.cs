namespace gem2go.data.sql
{
    /// <summary>
    /// A group of a municipality's menu tiles, kept in the local database; the tiles name it by
    /// its Reihung (menuItem.GruppeReihung). Reihung 0 holds the top tiles.
    /// </summary>
    public class menuGroup
    {
        public int Gnr { get; set; }
        public int Reihung { get; set; }
        public string Bez { get; set; }

        /// <summary>
        /// The group name's colour as hex text; empty for the default.
        /// </summary>
        public string MenuTextColor { get; set; }
    }
}
