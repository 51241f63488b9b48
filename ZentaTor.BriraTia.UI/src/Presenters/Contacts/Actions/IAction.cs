/*
 * A single operation that a caller runs through a parameterless Invoke.
 */
namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public interface IAction
    {
        void Invoke();
    }
}
