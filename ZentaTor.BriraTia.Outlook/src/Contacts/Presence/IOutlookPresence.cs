namespace ZentaTor.BriraTia.Outlook.Contacts.Presence
{

    /// <summary>
    /// Encapsulates the presence bits that are relevant to our 
    /// implementation of presence event logic.
    /// </summary>
    public interface IOutlookPresence
    {
        /// <summary>
        /// May differ from the raw state, which is also exposed below.
        /// </summary>
        OutlookPresenceEnumeration PresenceState { get; }

        /// <summary>
        /// Start plus Duration gives the end used by the finished checks, for example 09:00 plus 30
        /// minutes finishes at 09:30.
        /// </summary>
        System.DateTime Start { get;}
        System.TimeSpan Duration{ get;}
        string Subject { get;}

        /// <summary>
        /// Convenience should use independant values when possible.
        /// </summary>
        bool IsFinished();

        /// <summary>
        /// Convenience should use independant values when possible.
        /// </summary>
        bool IsFinished(System.DateTime by_time);
        /// <summary>
        /// Convenience should use independant values when possible.
        /// </summary>
        bool IsStarted();

        /// <summary>
        /// Convenience should use independant values when possible.
        /// </summary>
        bool IsStarted(System.DateTime by_time);

        /// <summary>
        /// The state as stored, before any adjustment by start or finish time.
        /// </summary>
        OutlookPresenceEnumeration GetRawPresenceState();
    }
}
