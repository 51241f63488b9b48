namespace ZentaTor.BriraTia.Model.Facilities
{
    /// <summary>
    /// What a facility of a service offers. Chat has no menu of its own.
    /// </summary>
    public enum FacilityType
    {
        Telephony,
        Email,
        InstantMessaging,
        Scheduler,
        SMS,
        Teleconference,
        Licensing,
        Chat
    }
}
