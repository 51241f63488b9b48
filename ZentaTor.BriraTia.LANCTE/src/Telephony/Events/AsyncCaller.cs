namespace ZentaTor.BriraTia.LANCTE.Telephony.Events
{
    /// <summary>
    /// LANCTE Event Handler delegate - 
    /// </summary>
    /// <param name="wf_instance_id"></param>
    /// <param name="queue_name"></param>
    public delegate void AsyncCaller( System.Guid wf_instance_id, System.IComparable queue_name );
}
