namespace ZentaTor.BriraTia.Outlook.Contacts.Patterns
{
    /// <summary>
    /// Callback called by outlook contacts in their implementation of the accept pattern
    /// </summary>
    public interface IOutlookAssembly_ContactEntryVisitor :  ZentaTor.BriraTia.Model.Patterns.IVisitor
    {
        /// <summary>
        /// Overload resolution picks the method by the concrete entry type, so every new entry type
        /// needs its own overload here.
        /// </summary>
        void Visit(OutlookPresenceContactEntry AContactEntry);
        void Visit(OutlookServicePresenceContactEntry AContactEntry);
        void Visit(OutlookEmailContactEntry AContactEntry);
    }
}
