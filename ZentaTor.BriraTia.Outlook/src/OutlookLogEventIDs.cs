/*
 * Event ID numbers for this assembly's log entries, grouped into ranges by area as the comments
 * mark. The class is abstract and holds only constants, so it is used without an instance. New IDs
 * should keep to their area's range and stay unique.
 */
namespace ZentaTor.BriraTia.Outlook
{
    abstract class OutlookLogEventIDs
    {
        /// <summary>
        /// IDs 0 to 2 are general and not tied to one area. BadProgramming is the one the scheduler
        /// logs when it is built without a service.
        /// </summary>
        public const int GeneralInformation = 0;
        public const int GeneralFailure = 1;
        public const int BadProgramming = 2;

        // 0100-0199 WorkQueue
        public const int WorkQueue_Failed_to_enqueue = 100;
        public const int WorkQueue_Failed_to_dequeue = 101;
        public const int WorkQueue_Item_queued_after_queue_stopped = 102;

        // 0200-0299 Conversation

        // 0300-0399 Service notification and events
        
        // 0900-0999 Service 
        
        // 1800-1899 ContactAcquisition notification and events

        // 1900-1999 ContactAcquisition 
        public const int Contact_Acquisition_MessageStore_Advise_failed = 1900;
        public const int Contact_Acquisition_MessageStore_GetProps_Failed = 1901;
        public const int Contact_Acquisition_MessageStore_Exception_While_Opening = 1902;
        public const int Contact_Acquisition_MessageStore_Error_Opening = 1903;
        public const int Contact_Acquisition_OOM_Item_Events_Failed = 1904;

        // 2000-2999 Calendar Mining
        public const int Calendar_Mining_Cant_find_contact = 2000;
        public const int Calendar_Mining_Exception_During_Update_Event = 2001;

        // 5000-5999 Configuration
        public const int Calendar_Mining_Serializing_IDs = 5000;




    }
}
