using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using clr_CteApi;
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Model.Facilities.Telephony;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.LANCTE.Contacts;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Service.ApiCalls;
using ZentaTor.BriraTia.LANCTE.Service.Queue;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;
using ZentaTor.BriraTia.LogUtils;
using Windows = System.Windows;
using WinForms = System.Windows.Forms;
using Zentator = ZentaTor.BriraTia.LANCTE;

namespace ZentaTor.BriraTia.LANCTE.Service
{
    #region BcmDeviceEventArgs

    /// <summary>
    /// Signals completion of an asynchronous request identified by its transaction id.
    /// </summary>
    public delegate void AsyncCallResultHandler( int transaction_id );

    /// <summary>
    /// Kind of change reported when the set of devices changes.
    /// </summary>
    public enum BcmDeviceListOperation
    {
        Added,
        Removed,
        /// <summary>
        /// The device stays in the list but this user's authorization for it changed.
        /// </summary>
        PermissionChanged,
    }

    /// <summary>
    /// Request status of a device: idle, waiting for a reply, or a reply never came.
    /// </summary>
    public enum BcmDeviceState
    {
        Idle,
        Transacting,
        /// <summary>
        /// A request got no reply in time.
        /// </summary>
        Timeout
    }

    /// <summary>
    /// Presence shown for an extension; each device has one value at a time.
    /// </summary>
    public enum BcmDevicePresenceState
    {
        Idle,
        DoNotDisturb,
        Forwarded,
        Ringing,
        OnCall,
        /// <summary>
        /// A call is waiting besides the current one.
        /// </summary>
        CallWait,
        /// <summary>
        /// Presence cannot be determined, for example when the device is not monitored.
        /// </summary>
        Unavailable
    }

    #endregion BcmDeviceEventArgs






    #region IBcmDeviceNotifications

    /// <summary>
    /// Device notification - internal interface used for handling CTE callbackss
    /// </summary>
    /// <remarks>
    /// General architecture overview:
    /// 
    /// Handling of API responses/callbacks recieved from P.O.
    /// Response signaling - this is our implementation:
    /// * LANCTE recieves a response about e.g. the call state being changed
    /// * it sends out .NET event PrimaryChanged
    /// * a LANCTEPresenceCompund listens to that event and fires an wf event
    /// * the ContactSelectActivity - the input list state listens to that wf event
    /// * finally it updates the visual panes
    ///     
    /// Important! again: BcmDevices must be shared bewteen multiple BcmDevicePresence facilities!
    /// Important! notice that the queue_name is a generic identifier (like a Token or so)
    /// </remarks>
    public interface IBcmDeviceNotifications
    {        
        /// <summary>
        /// Extension number identifying the device on the phone system.
        /// </summary>
        string Extension
        {
            get;            
        }

        /// <summary>
        /// True while presence monitoring of the device is active.
        /// </summary>
        bool IsDeviceMonitored
        {
            get;
        }

        /// <summary>
        /// Device id used for monitoring; only meaningful while monitored.
        /// </summary>
        int MonitorDeviceId
        {
            get;
        }

        /// <summary>
        /// Device id used for acquire and call control.
        /// </summary>
        int AcquireDeviceId
        {
            get;
        }

        #region IO Synch

        /// <summary>
        /// Replies to monitor start and stop; these change IsDeviceMonitored.
        /// </summary>
        void MonitorDeviceBeginResponseHandler( DeviceIdResponseArgs e );
        void MonitorDeviceEndResponseHandler( DeviceIdResponseArgs e );

        #endregion IO Sync


        #region IO Async
            
        /// <summary>
        /// Each handler receives the reply to one earlier asynchronous request and ends that
        /// transaction.
        /// </summary>
        void AcquireResponseHandler( DeviceInfoResponseArgs e );        
        void AnswerCallResponseHandler( CallIdResponseArgs e );
        void DisableCallForwardResponseHandler( DeviceIdResponseArgs e );  
        void DisconnectCallResponseHandler( CallIdResponseArgs e );
        void EnableCallForwardResponseHandler( DeviceIdResponseArgs e );        
        void HoldCallResponseHandler( HoldCallResponseArgs e );        
        void JoinCallsResponseHandler( DeviceIdResponseArgs e );
        void MakeCallResponseHandler( CallIdResponseArgs e );                
        void QueryCallReponseHandler( QueryCallResponseArgs e );
        void QueryDeviceResponseHandler( QueryDeviceResponseArgs e );        
        void RedirectCallResponseHandler( CallIdResponseArgs e );
        void ReleaseResponseHandler( DeviceIdResponseArgs e );
        void SetDndResponseHandler( DeviceIdResponseArgs e );
        void TransferCallResponseHandler( CallIdResponseArgs e );
        void ToggleDeviceMonitorStatusResponseHandler( ToggleMonitorDeviceStatusResponseArgs e );
        void UnholdCallResponseHandler( CallIdResponseArgs e );

        #endregion IO Async


        #region CteCP Device Events

        /// <summary>
        /// Authorization for this user changed; false means the device can no longer be used.
        /// </summary>
        void OnPermissionChanged( bool authorized_for_this_user );

        #endregion CteCP Device Events



        #region CteCP Call Events

        
        /// <summary>
        /// Call events arrive unsolicited from the phone system and update call and presence state.
        /// </summary>
        void OnCallForward( CPCallForwardEventArgs e );               
        void OnCallInfo( CPCallInfoEventArgs e );
        void OnConference( CteCPTwoCallIdEventArgs e );
        void OnConnected( CteCPReasonEventArgs e );
        void OnDigit( CPDigitEventArgs e );
        void OnDisconnect( CteCPReasonEventArgs e );
        void OnDnisInfo( CPDnisInfoEventArgs e );
        void OnHold( CteCPCallIdEventArgs e );
        void OnInitiated( CteCPCallInfoEventArgs e );
        void OnMuteStatus( CPMuteStatusEventArgs e );
        void OnNotify( CteCPReasonAndCallDnEventArgs e );
        void OnOffered( CPOfferedEventArgs e );
        void OnOriginated( CteCPReasonAndCallInfoEventArgs e );
        void OnReject( CPRejectEventArgs e );
        void OnUnhold( CteCPCallIdEventArgs e );


        #endregion CteCP Call Events



        
        #region CteCP Device Events


        /// <summary>
        /// Device wide changes of do not disturb and forwarding, which drive the DoNotDisturb and
        /// Forwarded presence states.
        /// </summary>
        void OnDeviceDoNotDisturb( CteDevStateEventArgs e );
        void OnDeviceEnableCallForward( CteDevDnEventArgs e );
        void OnDeviceDisableCallForward( CteDeviceEventArgsBase e );
        void OnTransferImmed( CteCPTwoCallIdEventArgs e );


        #endregion CteCP Device Events


        #region CteCP Call Info Events

        /// <summary>
        /// Status changes at the remote party of a call.
        /// </summary>
        void OnFarEndStatus( CteCPReasonAndCallDnEventArgs e );

        #endregion CteCP Call Info Events

    }







     #endregion IBcmDeviceNotifications








    #region IBcmDevice

    /// <summary>
    /// IBcmDevice - a facilty representing an extensinon.
    /// <para>
    /// The device encapsulates the "set" of related CTE api calls we have which are managment
    /// and "runtime" related calls, but not telephony set of calls. 
    /// The idea is that the "phone" device operates the implementation of those management related call sets
    /// and hides the details of performing them under certain conditions (holding device when it detects primary change)
    /// or while waiting for the public interface calls/propert reads/events/others to finish processing first. The idea is to use this object
    /// within a lightweight user layer directly, so we need a "single thread" logic here (no concurrency)
    /// </para>
    /// <para>
    /// Here you should take a note about exception handling. Never return bools saying that there was an exception, if it was something irregular (unless it is requested)
    /// - throw a LancteException here...    
    /// </para>
    /// </summary>
    public interface IBcmDevicePresence
    {
        /// <summary>
        /// Whether a consumer wants presence monitoring; devices are shared, so one consumer's wish
        /// does not end another's.
        /// </summary>
        bool PresenceMonitoringIsDesired { get; set; }

        /// <summary>
        /// Asks for monitoring more strongly than PresenceMonitoringIsDesired.
        /// </summary>
        void PresenceMonitoringIsHighlyDesired();
        
        BcmDevicePresenceState State { get; }
        /// <summary>
        /// All calls known on the device; WaitingCalls holds those waiting and PrimaryCall the
        /// current one.
        /// </summary>
        IEnumerable<clr_QueryCall> Calls { get; }
        IEnumerable<clr_QueryCall> WaitingCalls { get; }
        clr_QueryCall PrimaryCall { get; }

        bool DoNotDisturb { get; }
        /// <summary>
        /// Forward target while forwarding is on.
        /// </summary>
        String ForwardedAddress { get; }

        /// <summary>
        /// Raised whenever presence, calls, do not disturb or forwarding change.
        /// </summary>
        event EventHandler Changed;

    }
    #endregion IBcmDevice







    #region ITransactionHandle

    /// <summary>
    /// Transaction handle.
    /// </summary>
    /// <remarks>
    /// We would normally use .NET exception handling to tell our Telephony 
    /// facility layer users about exceptional errors, and use this handle
    /// to postpone response delivery due to the async nature of the CTE api.
    /// We can't do that since that would possibly block that client (workflow instance)
    /// which sent the request. Instead, we decided to issue a transaction and wait
    /// for the actual result, deferring the exception handling (async error handling)
    /// to post-transaction time. 
    /// 
    /// </remarks>
    public interface ITransactionHandle
    {
        /// <summary>
        /// Token rather, the one and the only one given to observer of this handle to
        /// recognize this handle. Facility users will need this one to correlate a class from
        /// the Facility namespace table with their events.
        /// </summary>
        int TransactionId
        {
            // Stays the same for the life of the transaction so replies can be matched to it.
            get;
        }


        /// <summary>
        /// Resumes the transaction.
        /// </summary>
        void Resume(); 
    }

    #endregion ITransactionHandle














    #region ILANCTEService



    /// <summary>
    /// Reason the service failed to start; NoError when it started.
    /// </summary>
    public enum LancteServiceError
    {
        /// <summary>
        /// (0) all ok
        /// </summary>
        NoError = 0,
        /// <summary>
        /// (1) great validity for this error
        /// </summary>
        BcmConnectionFailure = 1,
        /// <summary>
        /// (2) API corrupted, or other initialization error
        /// </summary>
        CteApiCorrupted = 2,        

        /// <summary>
        /// (3) service does not have a licences for any device
        /// </summary>
        NoLicence = 3,

        /// <summary>
        /// (4) service didn't give us any permissions at all
        /// </summary>
        NoPermissions = 4,

        /// <summary>
        /// (5) service didn't give us any permissions for available devices
        /// </summary>
        NoPermissionsForAvailableDevices = 5,

        /// <summary>
        /// (6) no extension is configured in the settings, and the BCM lists none
        /// </summary>
        NoConfiguredLines = 6
    };






    /// <summary>
    /// Runs one queued work item of the service.
    /// </summary>
    internal delegate void WorkItemInvoker( LancteService.WorkItem workItem );


    /// <summary>
    /// Service that owns the shared BcmDevice objects and reports changes in the device list.
    /// </summary>
    public interface ILANCTEService : IThirdPartyService
    {
        /// <summary>
        /// Result of the last initialization attempt.
        /// </summary>
        LancteServiceError LastInitializationError
        {
            get;
        }


        BcmDevice[] BcmDevices
        {
            // All devices this service manages.
            get;
        }



        /// <summary>
        /// Raised when a device is added, removed or its permission changes.
        /// </summary>
        event EventHandler<BcmDeviceEventArgs> BcmDeviceListChanged;

    }


    #endregion ILANCTEService
}
