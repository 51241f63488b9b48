using System;
using System.Workflow.Activities;
using clr_CteApi;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities.Telephony;
using ZentaTor.BriraTia.LANCTE.Telephony.Events;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    /// <summary>
    /// A single call driven by a state machine workflow; the methods send commands into it.
    /// </summary>
    public interface ILANCTECall
    {        
        /// <summary>
        /// Current state of the call's workflow.
        /// </summary>
        LANCTECallState State { get; }

        StateMachineWorkflowInstance WorkflowInstance { get; }

        void Hangup();
       

   
        #region Transfer Capabilities

        /// <summary>
        /// Hands the call to a number without talking to it first.
        /// </summary>
        void BlindTransfer( IPhoneNumberContactEntry to_number );


        /// <summary>
        /// Joins this call with another existing call after consulting it.
        /// </summary>
        void ConsultativeTransfer( ILANCTECall to_call );

        #endregion Transfer Capabilities


        #region Command Controls

       
        /// <summary>
        /// Sends digits as tones on the connected call.
        /// </summary>
        void SendDTMF( char[] chars );


        void Hold();

        void Unhold();


        void Answer();


        void Divert( IPhoneNumberContactEntry to_number );




        /// <summary>
        /// Immediatelly sends TerminatCall and suppresses
        /// all future TerminatCall-s in this workflow instance..
        /// </summary>
        void AbortImmediately();

        #endregion Command Controls


        /// <summary>
        /// Last error from the phone system for this call.
        /// </summary>
        clr_CteApi.clr_CteError LastError { get; }



        event EventHandler<CallStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Raised when call details change without a state change.
        /// </summary>
        event EventHandler Updated;



        /// <summary>
        /// Returns the currently available capabilities
        /// </summary>
        TelephonyCapability[] CurrentCapabilities
        {
            get;
        }

        /// <summary>
        /// Here returns a non formatted number
        /// </summary>
        /// 
        /// <returns></returns>        
        IPhoneNumberContactEntry RemoteNumber { get; }



        /// <summary>
        /// Returns a non formatted variable - string which can be used to obtain a ... from address book formatter
        /// </summary>
        /// <returns></returns>
        string RemoteName { get; }



        /// <summary>
        /// Here return a non formatted number
        /// </summary>
        /// <returns></returns>
        string CallNumber { get; }



        /// <summary>
        /// Conferenced marks a call joined to others rather than plainly incoming or outgoing.
        /// </summary>
        CallDirection Direction { get; }





    }
    #region Enums
    /// <summary>
    /// Direction of a call as seen from this device.
    /// </summary>
    public enum CallDirection
    {
        Incoming,
        Outgoing,
        Conferenced    
    };

    /// <summary>
    /// States of the call workflow; the Init events choose the first one.
    /// </summary>
    public enum LANCTECallState
    {
        InitialState,
        OutgoingCallState,
        OutgoingHeldCallState,
        IncomingCallState,
        ActiveCallState,
        HeldCallState,
        TerminatedCallState,
        /// <summary>
        /// Closed state doesn't need to exist
        /// but we keep it only for formality
        /// </summary>
        ClosedState
    }


    


    
    #endregion



}
