namespace ZentaTor.BriraTia.LANCTE.Error
{
	using System;

	/// <summary>
	/// An error related to a Presence service association with the LANCTE provider.
	/// </summary>
	public class LancteError : Exception
	{
        #region Public Methods

        /// <summary>
        /// Constructs a new LancteError.
        /// </summary>
        /// <param name="message">A message describing the error.</param>
        public LancteError(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructs a lance error to hold a wrapped exception while providing a message.
        /// </summary>
        /// <param name="message">The message describing the error.</param>
        /// <param name="wrapped_exception">The exception that was caught and wrapped within an event instance.</param>
        public LancteError(string message, Exception wrapped_exception)
            : base(message, wrapped_exception)
        {
        }
        #endregion
    }
}
