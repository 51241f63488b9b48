using System;

namespace ZentaTor.BriraTia.LANCTE.Telephony.Events
{
    /// <summary>
    /// A call workflow moved from one state to another.
    /// </summary>
    [Serializable]
    public class CallStateChangedEventArgs : EventArgs
    {
        public CallStateChangedEventArgs(Guid wf_instance_id, LANCTECallState old_state, LANCTECallState new_state)
        {
            this._workflowInstanceId = wf_instance_id;
            this._oldState = old_state;
            this._newState = new_state;
        }

        private readonly Guid _workflowInstanceId;
        private readonly LANCTECallState _oldState;
        private readonly LANCTECallState _newState;

        public Guid WorkflowInstanceId
        {
            get { return _workflowInstanceId; }
        }

        public LANCTECallState OldState
        {
            get { return _oldState; }
        }

        public LANCTECallState NewState
        {
            get { return _newState; }
        }
    }

    /// <summary>
    /// A call joined or left the call list.
    /// </summary>
    public class LANCTECallEventArgs : EventArgs
    {
        public LANCTECallEventArgs(LANCTECall call)
        {
            this._call = call;
        }

        private readonly LANCTECall _call;

        public LANCTECall Call
        {
            get { return _call; }
        }
    }

    /// <summary>
    /// A facility workflow (do-not-disturb, call forwarding) got an error code from the switch.
    /// </summary>
    public class AsyncOperationResultEventArgs : EventArgs
    {
        public AsyncOperationResultEventArgs(Guid wf_instance_id, clr_CteApi.clr_CteError return_code)
        {
            this._returnCode = return_code;
        }

        private readonly clr_CteApi.clr_CteError _returnCode;

        public clr_CteApi.clr_CteError ReturnCode
        {
            get { return _returnCode; }
        }
    }
}
