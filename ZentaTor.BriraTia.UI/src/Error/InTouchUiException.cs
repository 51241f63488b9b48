/*
 * Exception for user interface errors, with a message and optionally the causing exception.
 */
using System;

namespace ZentaTor.BriraTia.UI.Error
{
	public class InTouchUiException :
		System.Exception
	{
		public InTouchUiException( string message ) :
			base( message )
		{
		}

		public InTouchUiException( string message, Exception inner_exception ) :
			base( message, inner_exception )
		{
		}
	}
}
