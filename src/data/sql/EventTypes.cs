namespace gem2go.data.sql
{
    /// <summary>
    /// The push types (pushTags.FunktionTypId) that come back to the app as events.
    /// </summary>
    public enum EventTypes
    {
        /// <summary>
        /// A reminder of a date (calendar and event reminders).
        /// </summary>
        Reminder = 7165
    }
}
