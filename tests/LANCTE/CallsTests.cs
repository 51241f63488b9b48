/*
 * Drives outgoing, incoming, diverted, held, transferred and failing calls, plus DND and
 * forwarding, through the telephony facility, and checks the states each call passes through.
 * CallsFixture builds the service and facility once for the whole class on a dedicated STA thread
 * that runs a message loop. Under a lock on itself, it records each announced call, that call's
 * state changes, missed calls and facility errors. Tests act on the facility through OnMain, drive
 * the far ends directly through Switch.Instance, and poll with Wait until the recorded states show
 * the expected outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using BcmSwitch;
using clr_CteApi;
using ZentaTor.BriraTia.Conf;
using Xunit;
using ZentaTor.BriraTia.LANCTE.Contacts;
using ZentaTor.BriraTia.LANCTE.MissedCalls;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using S = ZentaTor.BriraTia.LANCTE.Telephony.LANCTECallState;

namespace ZentaTor.Tests.LANCTE
{
    /// <summary>
    /// The LANCTE service and telephony facility as the host builds them (service on the main
    /// thread's dispatcher, facility on the service), with the user's extension 4050, against the
    /// switch stand-in and its sample dial plan (4050, 4051, 5095 answering by itself). A thread of
    /// its own plays the main thread: it runs the message loop that serves the dispatcher.
    /// </summary>
    public sealed class CallsFixture : IDisposable
    {
        /// <summary>
        /// Mine is the only configured extension and the only local line added. Other and Outside
        /// are far ends that the tests dial or that ring in from the switch side.
        /// </summary>
        public const string Mine = "4050", Other = "4051", Outside = "0555123456";
        /// <summary>
        /// Dispatcher, Service and Facility are assigned on Main before `ready` is set, so the
        /// constructor and tests read them only after WaitOne returns.
        /// </summary>
        public Dispatcher Dispatcher;
        public LancteService Service;
        public LANCTETelephonyFacility Facility;
        public readonly Thread Main;
        /// <summary>
        /// Listed holds each call announced in a non-closed state, in announcement order, and
        /// NextCall indexes it with a count taken before the action. Removed holds calls announced
        /// again in ClosedState.
        /// </summary>
        public readonly List<LANCTECall> Listed = new List<LANCTECall>(), Removed = new List<LANCTECall>();
        /// <summary>
        /// Maps each listed call to every state it reported afterwards, in order. Repeats are kept,
        /// which the failed-transfer tests rely on when they count ActiveCallState twice.
        /// </summary>
        public readonly Dictionary<LANCTECall, List<S>> States = new Dictionary<LANCTECall, List<S>>();
        public readonly List<string> Missed = new List<string>();
        public readonly List<clr_CteError> FacilityErrors = new List<clr_CteError>();
        /// <summary>
        /// Becomes true if any list or state event runs on a thread other than Main. Only |= writes
        /// it, so once set it stays set for the fixture's life.
        /// </summary>
        public bool OffMainThread;
        /// <summary>
        /// The switch address the configuration held before the fixture replaced it; Dispose puts
        /// it back.
        /// </summary>
        readonly string _address;

        public CallsFixture()
        {
            // Walks up from the test binary's directory, one parent at a time, until a directory
            // holds stubs/BcmSwitch/dialplan.txt.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "BcmSwitch", "dialplan.txt")))
                dir = Path.GetDirectoryName(dir);
            // The switch reads its dial plan path from this environment variable.
            Environment.SetEnvironmentVariable(Switch.DialPlanSetting, Path.Combine(dir, "stubs", "BcmSwitch", "dialplan.txt"));
            // Edits the shared configuration so the service connects over loopback with 4050 as
            // its only extension. Dispose restores the address but not the extension list.
            LANCTESection settings = (LANCTESection)PhoneStarConfiguration.Instance;
            _address = settings.BcmIpAddress;
            settings.BcmIpAddress = "127.0.0.1";
            settings.Extensions.Clear();
            settings.Extensions.Add(Mine);
            // Set once everything on Main is built and subscribed, so the constructor never
            // touches Service or Facility before they exist.
            ManualResetEvent ready = new ManualResetEvent(false);
            Main = new Thread(() =>
            {
                // Dispatcher.CurrentDispatcher creates the dispatcher bound to this thread. The
                // service is given it, and OnMain invokes on it.
                Dispatcher = Dispatcher.CurrentDispatcher;
                Service = new LancteService(Dispatcher);
                Facility = new LANCTETelephonyFacility(Service);
                LANCTEContactProvider contacts = new LANCTEContactProvider(Service);
                contacts.MyContactFacility = Facility;
                // Missed collects each remote number the listener reports. IncomingCallIsAnswered
                // compares the count before and after its call.
                new LANCTEMissedCallsListener(Facility).MissedCall += (s, e) => Missed.Add(e.RemoteNumber);
                // Subscribed before Service.Initialize, so no call listed after start-up escapes
                // the record.
                Facility.CallListChanged += _callListChanged;
                Facility.ErrorEnablingDND += (s, e) => FacilityErrors.Add(e.ReturnCode);
                Facility.ErrorDisablingDND += (s, e) => FacilityErrors.Add(e.ReturnCode);
                Facility.ErrorEnablingCallForward += (s, e) => FacilityErrors.Add(e.ReturnCode);
                Facility.ErrorDisablingCallForward += (s, e) => FacilityErrors.Add(e.ReturnCode);
                // Registers 4050 as the user's line before the service is initialized.
                Facility.AddLocalExtension(Number(Mine));
                Service.Initialize();
                contacts.Initialize();
                ready.Set();
                // Application.Run keeps pumping messages on this thread until
                // Application.ExitThread in Dispose. That loop is what lets Dispatcher.Invoke
                // calls from the test thread run here.
                Application.Run();
            });
            // A background thread, so the process can exit even if the message loop is still
            // running.
            Main.IsBackground = true;
            // The WinForms message loop and the dispatcher run on a single-threaded apartment.
            Main.SetApartmentState(ApartmentState.STA);
            Main.Start();
            ready.WaitOne();
            // Start-up completes asynchronously. The constructor polls until the service is
            // Available and the facility has a device for 4050, failing after Wait's default 8000
            // ms.
            Assert.True(Wait(() => Service.Status == ServiceAvailabilityStatus.Available && Facility.GetBcmDevice(Number(Mine)) != null));
        }

        /// <summary>
        /// A call announced in ClosedState goes to Removed and gets no handler. Any other call gets
        /// an empty state list and a StateChanged handler that appends each new state. The lock
        /// guards the collections against the test thread reading them while events add to them.
        /// </summary>
        void _callListChanged(object sender, LANCTECallEventArgs e)
        {
            OffMainThread |= Thread.CurrentThread != Main;
            lock (this)
            {
                if (e.Call.State == S.ClosedState)
                {
                    Removed.Add(e.Call);
                    return;
                }
                Listed.Add(e.Call);
                // The list is created before the subscription below, so the handler's indexer
                // lookup finds an entry for its call.
                States[e.Call] = new List<S>();
            }
            e.Call.StateChanged += (s, a) =>
            {
                OffMainThread |= Thread.CurrentThread != Main;
                lock (this)
                    States[(LANCTECall)s].Add(a.NewState);
            };
        }

        /// <summary>
        /// A number entry with no contact attached, the form the facility's methods take.
        /// </summary>
        public static PhoneNumberContactEntry Number(string n)
        {
            return new PhoneNumberContactEntry(null, n);
        }

        /// <summary>
        /// Polls every 10 ms until condition is true, or returns false once timeoutMs has passed;
        /// callers wrap it in Assert.True. With the default 8000 that is at most about 800 polls.
        /// </summary>
        public static bool Wait(Func<bool> condition, int timeoutMs = 8000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Runs the action on the main thread, as the program's user interface does.</summary>
        public T OnMain<T>(Func<T> f)
        {
            T result = default(T);
            // Dispatcher.Invoke blocks until f has run on Main, so result is assigned before it is
            // returned, and an exception from f comes back to the caller.
            Dispatcher.Invoke(new Action(() => result = f()));
            return result;
        }

        public bool Reaches(ILANCTECall call, S state)
        {
            // Looks at the whole recorded history, not the current state, so a state reached and
            // then left still counts.
            return Wait(() => { lock (this) return States.ContainsKey((LANCTECall)call) && States[(LANCTECall)call].Contains(state); });
        }

        /// <summary>Waits for the next incoming or outgoing call that the facility lists.</summary>
        public LANCTECall NextCall(int seen)
        {
            // seen is the count taken before the action, so Listed[seen] is the first call
            // announced after it. If two arrive, the earlier one is returned.
            Assert.True(Wait(() => { lock (this) return Listed.Count > seen; }));
            lock (this)
                return Listed[seen];
        }

        public int Seen { get { lock (this) return Listed.Count; } }

        public void Dispose()
        {
            // Uninitializes the service and ends the message loop on Main itself, then restores
            // the address on the test thread.
            Dispatcher.Invoke(new Action(() => { Service.UnInitialize(); Application.ExitThread(); }));
            ((LANCTESection)PhoneStarConfiguration.Instance).BcmIpAddress = _address;
        }
    }

    /// <summary>
    /// Joins the "Settings" collection, so xunit does not run these tests in parallel with other
    /// classes that edit the same configuration.
    /// </summary>
    [Collection("Settings")]
    public class CallsTests : IClassFixture<CallsFixture>
    {
        /// <summary>
        /// One fixture serves every test in the class, so recorded lists grow across tests. Tests
        /// therefore compare against counts taken at their own start.
        /// </summary>
        readonly CallsFixture _f;

        public CallsTests(CallsFixture f)
        {
            _f = f;
        }

        /// <summary>
        /// Places a call from 4050 on Main, then checks that the returned object is exactly the
        /// call listed next and that it reached OutgoingCallState.
        /// </summary>
        ILANCTECall _dial(string number)
        {
            int seen = _f.Seen;
            ILANCTECall call = _f.OnMain(() => _f.Facility.MakeCall(CallsFixture.Number(CallsFixture.Mine), CallsFixture.Number(number)));
            Assert.Same(call, _f.NextCall(seen));
            Assert.True(_f.Reaches(call, S.OutgoingCallState));
            return call;
        }

        /// <summary>
        /// Has the far end call 4050 on the switch, then waits for the facility to list the new
        /// call and show it as incoming.
        /// </summary>
        LANCTECall _ring(string from)
        {
            int seen = _f.Seen;
            Assert.Equal(Code.OKAY, Switch.Instance.Call(from, CallsFixture.Mine));
            LANCTECall call = _f.NextCall(seen);
            Assert.True(_f.Reaches(call, S.IncomingCallState));
            return call;
        }

        /// <summary>
        /// A finished call must report Terminated and Closed, be announced again as closed, and
        /// leave the static AllCalls list. Reaches does not check the order of the two states.
        /// </summary>
        void _endsAndCloses(ILANCTECall call)
        {
            Assert.True(_f.Reaches(call, S.TerminatedCallState));
            Assert.True(_f.Reaches(call, S.ClosedState));
            Assert.True(CallsFixture.Wait(() => { lock (_f) return _f.Removed.Contains((LANCTECall)call); }));
            Assert.DoesNotContain(call, LANCTECall.AllCalls);
        }

        [Theory]
        [InlineData(CallsFixture.Other)]
        [InlineData(CallsFixture.Outside)]
        public void CallIsPlacedAnsweredAndHungUp(string number)
        {
            ILANCTECall call = _dial(number);
            Assert.Equal(CallDirection.Outgoing, call.Direction);
            Assert.Equal(Code.OKAY, Switch.Instance.Answer(number));
            Assert.True(_f.Reaches(call, S.ActiveCallState));
            // The lambda returns 0 only because OnMain needs a result.
            _f.OnMain(() => { call.Hangup(); return 0; });
            _endsAndCloses(call);
            // Checks that every list and state event so far in the fixture's life arrived on the
            // main thread.
            Assert.False(_f.OffMainThread);
        }

        [Fact]
        public void IncomingCallIsAnswered()
        {
            int missed = _f.Missed.Count;
            LANCTECall call = _ring(CallsFixture.Outside);
            Assert.Equal(CallDirection.Incoming, call.Direction);
            _f.OnMain(() => { call.Answer(); return 0; });
            Assert.True(_f.Reaches(call, S.ActiveCallState));
            Switch.Instance.HangUp(CallsFixture.Outside);
            _endsAndCloses(call);
            Assert.Equal(clr_CteError.CTE_NO_ERROR, call.LastError);
            // An answered call must not be reported missed, so the count stays what it was before
            // the ring.
            Assert.Equal(missed, _f.Missed.Count);
        }

        [Fact]
        public void IncomingCallIsDiverted()
        {
            LANCTECall call = _ring(CallsFixture.Outside);
            _f.OnMain(() => { call.Divert(CallsFixture.Number(CallsFixture.Other)); return 0; });
            _endsAndCloses(call);
            // After the divert the switch rings Other, which can then answer; the call on 4050 is
            // already closed by this point.
            Assert.Equal(Code.OKAY, Switch.Instance.Answer(CallsFixture.Other));
            Switch.Instance.HangUp(CallsFixture.Other);
        }

        [Fact]
        public void UnansweredCallIsMissed()
        {
            // A caller number no other test uses, so Contains cannot be satisfied by an earlier
            // test's missed call.
            const string caller = "0555000111";
            LANCTECall call = _ring(caller);
            Switch.Instance.HangUp(caller);
            _endsAndCloses(call);
            Assert.Contains(caller, _f.Missed);
        }

        [Fact]
        public void HoldAndUnhold()
        {
            ILANCTECall call = _dial(CallsFixture.Other);
            Switch.Instance.Answer(CallsFixture.Other);
            Assert.True(_f.Reaches(call, S.ActiveCallState));
            _f.OnMain(() => { call.Hold(); return 0; });
            Assert.True(_f.Reaches(call, S.HeldCallState));
            _f.OnMain(() => { call.Unhold(); return 0; });
            // Checks the current state rather than Reaches, because ActiveCallState is already in
            // the history from before the hold.
            Assert.True(CallsFixture.Wait(() => call.State == S.ActiveCallState));
            Switch.Instance.HangUp(CallsFixture.Other);
            _endsAndCloses(call);
        }

        [Fact]
        public void BlindTransfer()
        {
            LANCTECall call = _ring(CallsFixture.Outside);
            _f.OnMain(() => { call.Answer(); return 0; });
            Assert.True(_f.Reaches(call, S.ActiveCallState));
            _f.OnMain(() => { call.BlindTransfer(CallsFixture.Number(CallsFixture.Other)); return 0; });
            _endsAndCloses(call);
            // Other answers the transferred call, and hanging up the outside party succeeding
            // shows it was still in a call.
            Assert.Equal(Code.OKAY, Switch.Instance.Answer(CallsFixture.Other));
            Assert.Equal(Code.OKAY, Switch.Instance.HangUp(CallsFixture.Outside));
        }

        [Fact]
        public void ConsultativeTransferJoinsTwoCalls()
        {
            LANCTECall first = _ring(CallsFixture.Outside);
            _f.OnMain(() => { first.Answer(); return 0; });
            Assert.True(_f.Reaches(first, S.ActiveCallState));
            ILANCTECall second = _dial(CallsFixture.Other);
            // Dialling a second call while the first is active puts the first on hold.
            Assert.True(_f.Reaches(first, S.HeldCallState));
            Switch.Instance.Answer(CallsFixture.Other);
            Assert.True(_f.Reaches(second, S.ActiveCallState));
            _f.OnMain(() => { second.ConsultativeTransfer(first); return 0; });
            _endsAndCloses(first);
            _endsAndCloses(second);
            // the two far ends talk to each other
            Assert.Equal(Code.OKAY, Switch.Instance.HangUp(CallsFixture.Other));
            // Once Other has hung up the joined call, hanging up the outside end must fail. That
            // shows both far ends were in the one call.
            Assert.NotEqual(0, Switch.Instance.HangUp(CallsFixture.Outside));
        }

        [Fact]
        public void AbortClosesAtOnce()
        {
            LANCTECall call = _ring(CallsFixture.Outside);
            _f.OnMain(() => { call.AbortImmediately(); return 0; });
            Assert.True(_f.Reaches(call, S.ClosedState));
            // Aborting goes straight to Closed without passing through Terminated.
            Assert.DoesNotContain(S.TerminatedCallState, _f.States[call]);
            Switch.Instance.HangUp(CallsFixture.Outside);
        }

        [Fact]
        public void DialingAnUnknownNumberEndsTheCallWithTheSwitchError()
        {
            int seen = _f.Seen;
            ILANCTECall call = _f.OnMain(() => _f.Facility.MakeCall(CallsFixture.Number(CallsFixture.Mine), CallsFixture.Number("4999")));
            _endsAndCloses(call);
            // The switch rejects 4999, so the call never reaches Outgoing and closes carrying
            // me_BAD_DN.
            Assert.DoesNotContain(S.OutgoingCallState, _f.States[(LANCTECall)call]);
            Assert.Equal(clr_CteError.me_BAD_DN, call.LastError);
        }

        [Fact]
        public void FailedBlindTransferStaysActive()
        {
            ILANCTECall call = _dial(CallsFixture.Other);
            Switch.Instance.Answer(CallsFixture.Other);
            Assert.True(_f.Reaches(call, S.ActiveCallState));
            // Transferring to the user's own extension is refused. The call records an error and
            // reports Active a second time, which the count of two checks.
            _f.OnMain(() => { call.BlindTransfer(CallsFixture.Number(CallsFixture.Mine)); return 0; });
            Assert.True(CallsFixture.Wait(() => call.LastError != clr_CteError.CTE_NO_ERROR));
            Assert.True(CallsFixture.Wait(() => _f.States[(LANCTECall)call].Count(s => s == S.ActiveCallState) == 2));
            Assert.Equal(S.ActiveCallState, call.State);
            Switch.Instance.HangUp(CallsFixture.Other);
            _endsAndCloses(call);
        }

        [Fact]
        public void FailedConsultativeTransferStaysActive()
        {
            ILANCTECall call = _dial(CallsFixture.Other);
            Switch.Instance.Answer(CallsFixture.Other);
            Assert.True(_f.Reaches(call, S.ActiveCallState));
            // the switch refuses to join a call with itself
            _f.OnMain(() => { call.ConsultativeTransfer(call); return 0; });
            Assert.True(CallsFixture.Wait(() => call.LastError != clr_CteError.CTE_NO_ERROR));
            Assert.True(CallsFixture.Wait(() => _f.States[(LANCTECall)call].Count(s => s == S.ActiveCallState) == 2));
            Switch.Instance.HangUp(CallsFixture.Other);
            _endsAndCloses(call);
        }

        [Fact]
        public void DialTheSwitchNeverAnswersTimesOutAndEndsTheCallWithATimeoutError()
        {
            // Makes the switch leave MakeCall requests unanswered, so the facility's own timeout
            // ends the call. The finally resets it so later tests get answers again.
            Switch.Instance.Unanswered = Request.MakeCall;
            try
            {
                ILANCTECall call = _f.OnMain(() => _f.Facility.MakeCall(CallsFixture.Number(CallsFixture.Mine), CallsFixture.Number(CallsFixture.Other)));
                _endsAndCloses(call);
                Assert.DoesNotContain(S.OutgoingCallState, _f.States[(LANCTECall)call]);
                Assert.Equal(clr_CteError.me_RESPONSE_TIMEOUT, call.LastError);
            }
            finally
            {
                Switch.Instance.Unanswered = null;
            }
        }

        [Fact]
        public void BusyFarEndIsTheCallsLastError()
        {
            // Two calls from other numbers to Other leave it busy, so the dialled call ends up
            // with BUSY.
            Switch.Instance.Call(CallsFixture.Outside, CallsFixture.Other);
            Switch.Instance.Call("0555000222", CallsFixture.Other);
            ILANCTECall call = _dial(CallsFixture.Other);
            Assert.True(CallsFixture.Wait(() => call.LastError == clr_CteError.BUSY));
            _f.OnMain(() => { call.Hangup(); return 0; });
            _endsAndCloses(call);
            // Releases Other on the switch before later tests dial it.
            Switch.Instance.HangUp(CallsFixture.Other);
        }

        [Fact]
        public void DoNotDisturbAndForwardingGoThroughTheirWorkflows()
        {
            // Subscribes to the device directly, so the test sees the switch's confirmation events
            // and not only the facility's requests.
            BcmDevice device = _f.Facility.GetBcmDevice(CallsFixture.Number(CallsFixture.Mine));
            List<string> seen = new List<string>();
            device.DndEvent += (s, e) => { lock (seen) seen.Add("dnd" + e.State); };
            device.EnableCallForwardEvent += (s, e) => { lock (seen) seen.Add("fwd" + e.Dn); };
            device.DisableCallForwardEvent += (s, e) => { lock (seen) seen.Add("fwd off"); };
            Func<string, bool> saw = x => CallsFixture.Wait(() => { lock (seen) return seen.Contains(x); });

            // EnableDND returns a non-empty Guid for the started request. DndEvent then reports
            // state 1, and state 0 after disabling.
            Assert.NotEqual(Guid.Empty, _f.OnMain(() => _f.Facility.EnableDND(CallsFixture.Number(CallsFixture.Mine))));
            Assert.True(saw("dnd1"));
            _f.OnMain(() => _f.Facility.DisableDND(CallsFixture.Number(CallsFixture.Mine)));
            Assert.True(saw("dnd0"));
            _f.OnMain(() => _f.Facility.EnableCallForward(CallsFixture.Number(CallsFixture.Mine), CallsFixture.Number(CallsFixture.Other)));
            Assert.True(saw("fwd" + CallsFixture.Other));
            _f.OnMain(() => _f.Facility.DisableCallForward(CallsFixture.Number(CallsFixture.Mine), CallsFixture.Number(CallsFixture.Other)));
            Assert.True(saw("fwd off"));
            // None of the four requests raised a facility error event.
            Assert.Empty(_f.FacilityErrors);
        }

        [Fact]
        public void SwitchRefusingForwardingRaisesTheFacilitysErrorEvent()
        {
            // Forwarding is off whenever this runs, because the other test turns it off again. The
            // switch therefore refuses the request and the error event fires.
            _f.OnMain(() => _f.Facility.DisableCallForward(CallsFixture.Number(CallsFixture.Mine), CallsFixture.Number(CallsFixture.Other)));
            Assert.True(CallsFixture.Wait(() => _f.FacilityErrors.Count > 0));
            // Empties the shared list, so the other test's Assert.Empty still holds if it runs
            // afterwards.
            _f.FacilityErrors.Clear();
        }
    }
}
