namespace ZentaTor.BriraTia.Outlook.Contacts.Patterns
{

    /// <summary>
    /// Callback called by outlook contacts in their implementation of the accept pattern
    /// </summary>
  public interface IOutlookServicePresenceContactEntryVisitor
    {
      /// <summary>
      /// Called once for each service presence entry that accepts this visitor.
      /// </summary>
      void Visit(IOutlookServicePresenceContactEntry entry);
    }
}
