namespace ZentaTor.BriraTia.Model.Contacts
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Serialization;
    using ZentaTor.BriraTia.LogUtils;
    /// <summary>
    /// a class designed to have its serialiser configured once
    /// </summary>
    internal class ContactListSerializerFactory : IContactListSerializerFactory
    {
        /// <summary>
        /// the large collection of all types to encapsulate
        /// </summary>
        private HashSet<Type> _registeredTypes = new HashSet<Type>();

        /// <summary>
        /// Create a serialiser.
        /// </summary>
        /// <remarks>
        /// Returns null if the serialiser could not be created
        /// </remarks>
        public System.Xml.Serialization.XmlSerializer CreateContactListSerializer()
        {
            // Null is returned on failure, so callers must treat null as meaning caching is
            // skipped.
            XmlSerializer retval = null;
            try
            {
                // this generates errors because it tries to resolve
                // and compile dlls which may not be available in the memory space
                retval = new XmlSerializer(typeof(List<ContactBase>), _registeredTypes.ToArray());
            }
            catch (Exception ex )
            {
                InTouchApplicationLog.WriteEntry("CreateContactListSerializer failed, caching operations will be skipped: " + ex, LogDetailLevel.Normal, InTouchLogCategory.Contacts, InTouchEventIdOperation.Error, EventLogEntryType.Warning);
            }
            return retval;
        }

        /// <summary>
        /// Warn the serialiser factory that an inherited contact type may need a serialiser constructed
        /// </summary>
        /// <param name="type">the type of the inherited class</param>
        /// <remarks>
        /// NOTE - ContactDiagnostics are not persisted and thus don't need to be registered
        /// </remarks>
        public void RegisterTypeForSerialization(Type type)
        {
            // Null types are ignored, and registering the same type twice has no effect because
            // the store is a set.
            if (type != null)
            {
                _registeredTypes.Add(type);
            }
        }
    }
}
