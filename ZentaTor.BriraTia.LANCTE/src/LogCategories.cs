using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.LANCTE
{
    /// <summary>
    /// LANCTE Log Categories
    /// </summary>
    [EventLogCategoryAttribute]
    public enum LogCategories : short
    {
        /// <summary>
        /// Represents an APIBUG type of event and is used for logging abnormalities that indicates a fault in the Core Telephony API component.        
        /// </summary> 
        ApiBug = 0,
        /// <summary>
        /// Represents an SERVICEBUG type of event and is used for logging abnormalities that indicates a fault in the Operating System system service specific to CTE.        
        /// </summary> 
        ServiceBug = 1, 
        /// <summary>
        /// Represents an SERVICEFAILURE type of event and is used for logging abnormalities that indicates a CTE system level failure; e.g. either a IPC network failure or a BCM connection failure.
        /// <s>        
        /// This error must result in a system shutdown, although an administrator may elect to keep the system running with the affected component disabled.
        /// </s>        
        /// </summary> 
        ServiceFailure = 2,        
        /// <summary>
        /// Represents an FACILITYPERMANENTERROR type of event and is used for logging abnormalities that indicates a CTE facility level failure;
        /// <s>        
        /// means an error that compromises the integrity of the system but allows it to remain running.        
        /// </s>
        /// </summary> 
        FacilityPermanentError = 3,       
        /// <summary>
        /// Represents an FACILITYFAILURE type of event and is used for logging abnormalities that indicates a CTE facility level failure; e.g for example a CSTA command timeout.
        /// <s>        
        /// Most CTE APIs are asynchronous: they accept the request and return immediately with a TransactionId. The request is then sent to the BCM over the PSTN. The application will then wait for 
        /// a response.
        /// If the desired response does not arrive within a certain period, the Core Telephony framework will generate a synthesized EventFailure event with the reason code CteBCMTimeout to synchronize the application with the transaction (i.e. release the TransactionId).
        /// This error does not compromise the integrity of the system.        
        /// </s>        
        /// </summary> 
        FacilityFailure = 4,                       
        /// <summary>
        /// Represents an FACILITYWARNING type of event and is used for logging abnormalities that indicates a CTE facility level failure; 
        /// <s>        
        /// Error that does not affect the integrity of the system and does not directly affect the application, but may indicate that part of the system is not functioning by design.
        /// For example, when a call is monitored and exists already in a monitored state.
        /// </s>        
        /// </summary> 
        FacilityWarning = 5,
        /// <summary>
        /// Represents an INFO type of event and is used for logging informational anomalies that occur during normal system operation.
        /// </summary>
        Info = 6,

        // Other names the code uses for these categories.
        APPLICATION = ServiceBug, Startup = ServiceBug, Other = FacilityFailure, Telephony = Info, UiActionSourceLANCTE = Info
    }
}
