namespace ZentaTor.BriraTia.Model.Contacts
{
    public interface IPhoneNumberContactEntry : ISimpleContactEntry
    {
        string RawPhoneNumber { get; }

        /// <summary>
        /// The number to dial: the stored override, else the number translated by the dialing rules.
        /// </summary>
        string DialablePhoneNumber { get; }
        bool IsOverridden { get; }
        string FullCanonicalPhoneNumber { get; }

        bool OverrideDialablePhoneNumber(string ANewNumber);
        void ClearOverridenPhoneNumber();
        bool MatchesPhoneNumber(IPhoneNumberContactEntry APhoneNumberContactEntry);
    }
}
