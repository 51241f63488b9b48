using System;
using System.Collections.Concurrent;

namespace ZentaTor.BriraTia.Host.HostConfiguration
{
    /// <summary>
    /// Represents internal dependency node error
    /// </summary>
    public class DependencyNodeError
    {
        #region Data members
        private ServiceErrorClassification _errorClass;
        private Exception _unhandledError;
        #endregion

        #region Probes
        /// <summary>
        /// Check classification of the error
        /// </summary>
        public ServiceErrorClassification ErrorClass
        {
            get { return _errorClass; }
        }

        /// <summary>
        /// Check error represented. May return null, if no error was encountered
        /// </summary>
        public Exception Error
        {
            get { return _unhandledError; }
        }
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Create the internal error instance
        /// </summary>
        /// <param name="error_class">Classification of the error</param>
        /// <param name="unhandled_error">Unhandled error instance to be stored, if any</param>
        public DependencyNodeError(ServiceErrorClassification error_class, Exception unhandled_error)
        {
            // The rule is that an exception is stored exactly when the class is
            // UnhandledException; any other combination is rejected.
            if (error_class == ServiceErrorClassification.UnhandledException && unhandled_error == null)
                throw new ArgumentException("unhandled_error must be specified when error_class is " + error_class);

            if (error_class != ServiceErrorClassification.UnhandledException && unhandled_error != null)
                throw new ArgumentException("unhanled_error must be null when error class is " + error_class);

            // Error is therefore null for every classification except UnhandledException.
            _unhandledError = unhandled_error;
            _errorClass = error_class;
        }
        #endregion
    }
}
