using System;
using System.Collections.Generic;
using System.Linq;

namespace ZentaTor.BriraTia.Host.HostConfiguration
{
    /// <summary>
    /// Represents stack of dependency node errors
    /// </summary>
    public class DependencyNodeErrorStack
    {
        #region Data members
        private int _stackSize;
        private List<DependencyNodeError> _errors = new List<DependencyNodeError>();
        #endregion

        #region Public commands
        /// <summary>
        /// Add new error to the stack
        /// </summary>
        /// <param name="error"></param>
        public void AddError(DependencyNodeError error)
        {
            // With the newest error at index 0 and a size cap, the stack holds the latest N
            // errors; for example, with size 10, adding an 11th drops the oldest.
            if (error == null)
                throw new NullReferenceException();

            // Last error must be on the top  of list
            _errors.Insert(0, error);

            // Cleanup last few items, if stack size is exceeded
            if (_errors.Count > _stackSize)
                _errors.RemoveAt(_errors.Count - 1);
        }

        /// <summary>
        /// Clear the errors stack
        /// </summary>
        public void Clear()
        {
            _errors.Clear();
        }

        /// <summary>
        /// Get the last error
        /// </summary>
        public DependencyNodeError GetTop()
        {
            // Return last error - return null, if no errors are stored
            DependencyNodeError result = null;
            if (_errors.Count > 0)
                result = _errors[0];


            return result;
        }
        #endregion

        #region Probes
        /// <summary>
        /// Get number of errors stored in the stack
        /// </summary>
        public int ErrorCount
        {
            get { return _errors.Count; }
        }

        /// <summary>
        /// Transponse error list into array
        /// </summary>
        public DependencyNodeError[] ToArray()
        {
            return _errors.ToArray();
        }
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Create the error stack
        /// </summary>
        /// <param name="stack_size">Maximum number of errors kept</param>
        public DependencyNodeErrorStack(int stack_size)
        {
            // A size of zero would let AddError remove the error it has just inserted, so it is
            // rejected.
            if (stack_size <= 0)
                throw new ArgumentException("The stack size must be greater than 0!");

            _stackSize = stack_size;
        }
        #endregion
    }
}
