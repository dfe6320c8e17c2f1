namespace gem2go.data.json
{
    /// <summary>
    /// The server's answer to a write: status (for the kiosk player licence, the licensed object
    /// number; 0 when refused) and whether the write succeeded.
    /// </summary>
    public class jsonStatusResponse : jsonDataItem
    {
        public int status { get; set; }
        public bool success { get; set; }
    }
}
