namespace ZentaTor.BriraTia.Outlook.Contacts.Patterns
{

    /// <summary>
    /// Callback called by outlook contacts in their implementation of the accept pattern
    /// </summary>
  public interface IOutlookPresenceContactEntryVisitor
    {
      /// <summary>
      /// Called once for each presence entry that accepts this visitor.
      /// </summary>
      void Visit(IOutlookPresenceContactEntry entry);
    }
}
