using System;
using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.Model.MissedCalls
{
    public interface IMissedCall
    {
        DateTime TimeOfCall { get; }
        string RemoteName { get; }
        string RemoteNumber { get; }
        string ContactUniqueIdentifier { get; }

        /// <summary>
        /// The caller's contact in the root contact provider, or null when unknown.
        /// </summary>
        IContact LookupContact();

        IMissedCallProviderFunctions ProviderFunctions { get; }
    }
}
