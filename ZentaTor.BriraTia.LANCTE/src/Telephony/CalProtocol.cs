namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    /// <summary>
    /// Call-control protocol values the facility passes as the priority of its device requests.
    /// They share priority 0 with the call requests, so the service keeps all of them in the
    /// order they were made.
    /// </summary>
    public static class CalProtocol
    {
        public enum CheckFacilities
        {
            AUDIO = 0
        }

        public enum Release
        {
            USER = 0
        }
    }
}
