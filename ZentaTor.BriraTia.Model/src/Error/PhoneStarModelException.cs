/*
 * Exception for model-layer errors; both constructors just pass their arguments to Exception.
 */
using System;

namespace ZentaTor.BriraTia.Model.Error
{
	public class PhoneStarModelException : Exception
	{
		public PhoneStarModelException(string message) : base(message) { }
		/// <summary>
		/// The second argument becomes InnerException, so the original error and its stack trace
		/// are kept.
		/// </summary>
		public PhoneStarModelException(string message, Exception wrapped_exception) : base(message, wrapped_exception) { }
	}	
}
