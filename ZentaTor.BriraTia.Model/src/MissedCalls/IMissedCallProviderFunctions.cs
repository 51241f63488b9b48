namespace ZentaTor.BriraTia.Model.MissedCalls
{
    /// <summary>
    /// What the missed calls provider needs of a missed call to save it.
    /// </summary>
    public interface IMissedCallProviderFunctions
    {
        MissedCall SerializationObject { get; }
    }
}
