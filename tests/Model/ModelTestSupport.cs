/*
 * Runs each test body on one long-lived background STA thread that takes queued work in order. The
 * caller blocks until the body finishes and receives any exception it threw. Bodies get that
 * thread's dispatcher, so every model object they build captures the same dispatcher. The test
 * doubles include a service whose status a test sets, a provider filled by hand, a single-pool
 * directory and a listener that raises missed calls on demand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.MissedCalls;
using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.Tests.Model
{
    /// <summary>
    /// The model's "main thread" in these tests: one long-lived thread, so every dispatcher the model
    /// captures (including the shared dialing translation manager's) is one that the tests pump.
    /// </summary>
    public static class ModelThread
    {
        /// <summary>
        /// Test bodies are queued here and taken only by the thread started in the static
        /// constructor, so they run one after another.
        /// </summary>
        private static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

        static ModelThread()
        {
            // CompleteAdding is never called, so the loop waits for more work for the life of the
            // process. Marking the thread as background keeps it from holding the process open.
            var thread = new Thread(() => { foreach (var a in _work.GetConsumingEnumerable()) a(); });
            thread.IsBackground = true;
            // WinForms windows, such as the LANCTE test window, need an STA thread, and the
            // apartment must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action<Dispatcher> body)
        {
            Exception error = null;
            var done = new ManualResetEvent(false);
            _work.Add(() =>
            {
                // The thread never changes, so CurrentDispatcher returns the same dispatcher to
                // every body.
                try { body(Dispatcher.CurrentDispatcher); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            // The caller waits here, so a body must never wait on the calling thread.
            done.WaitOne();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    public class TestService : ThirdPartyServiceBase
    {
        /// <summary>
        /// The status is set through the base class when the service is built. SetStatus lets a
        /// test change it later.
        /// </summary>
        public TestService(Dispatcher dispatcher, ServiceAvailabilityStatus status) : base(dispatcher) { Status = status; }
        public override string FriendlyNameID { get { return "Test"; } }
        public override string InternalServiceName { get { return "Test"; } }
        public void SetStatus(ServiceAvailabilityStatus status) { Status = status; }
    }

    /// <summary>
    /// A provider holding whatever contacts a test gives it.
    /// </summary>
    public class TestContactProvider : ContactProviderBase
    {
        private readonly ContactProviderType _type;

        public TestContactProvider(IThirdPartyService service, ContactProviderType type) : base(service) { _type = type; }
        public override ContactProviderType Type { get { return _type; } }
        public override IContact MyContact { get { return null; } }
        public override void RegisterTypesForSerialization(IContactListSerializerFactory serializer_factory) { }
        protected override void ParentService_AvailabilityStatusChanged(ServiceAvailabilityStatus AOldStatus, ServiceAvailabilityStatus ANewStatus) { }

        /// <summary>
        /// Builds a contact with one phone entry and adds it to MonitoredContacts. The entry is
        /// given c and isn't stored here.
        /// </summary>
        public UnassociatedContact Add(string id, string first, string surname, string phone)
        {
            var c = new UnassociatedContact(this, id);
            c.Name.FirstName = first;
            c.Name.Surname = surname;
            new PhoneNumberContactEntry(c, phone);
            MonitoredContacts.Add(c);
            return c;
        }

        /// <summary>
        /// Passes a full list to the base class's handling of a complete contact list from the
        /// service.
        /// </summary>
        public void CompleteList(IEnumerable<IContact> contacts) { CompleteContactListAquiredFromService(contacts); }
    }

    public class TestDirectory : SinglePoolContactDirectory
    {
        public TestDirectory(IThirdPartyService service) : base(service) { }
        public override string UniqueNonLocalizedName_NoSpaces { get { return "Test"; } }
        public override string Name { get { return "Test directory"; } }
    }

    public class TestMissedCallListener : IMissedCallListener
    {
        public event EventHandler<MissedCallEventArgs> MissedCall;
        /// <summary>
        /// MissedCall is raised without a null check, so the listener must be added to a provider
        /// before Report is called.
        /// </summary>
        public void Report(string number, string name) { MissedCall(this, new MissedCallEventArgs(number, name)); }
    }
}
