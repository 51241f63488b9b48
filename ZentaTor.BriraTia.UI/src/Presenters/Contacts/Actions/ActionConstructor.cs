using ZentaTor.BriraTia.Host;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    /// <summary>
    /// Builds the action for one facility and entry; ActionFactory keeps one per facility type.
    /// </summary>
    public delegate ActionBase ActionConstructor(ModelActionPair action_pair);
}
