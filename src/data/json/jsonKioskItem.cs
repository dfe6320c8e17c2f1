namespace gem2go.data.json
{
    /// <summary>
    /// One picture a kiosk timeline entry shows (the slideshow form of a notice or a gallery
    /// photo): the picture, its alternative text, its name and the file (a PDF opens on a tap).
    /// </summary>
    public class jsonKioskItem : jsonDataItem
    {
    }
}
