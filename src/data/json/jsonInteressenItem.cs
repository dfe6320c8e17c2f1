namespace gem2go.data.json
{
    /// <summary>
    /// A topic push messages can be subscribed to (interessenlist; a street's topics in
    /// jsonPushStrassen.interessen): its name, and whether it is the municipality's standard topic
    /// (the general messages, subscribed without a topic number).
    /// </summary>
    public class jsonInteressenItem : jsonDataItem
    {
        public bool isstandard { get; set; }
    }
}
