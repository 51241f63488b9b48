/*
 * Lets callers ask whether an object's events currently have any subscribers.
 */
namespace ZentaTor.BriraTia.UI.Controls
{
    public interface IEventSubscriptionDiagnostics
    {
        bool HasSubscribers{ get;}        
    }
}
