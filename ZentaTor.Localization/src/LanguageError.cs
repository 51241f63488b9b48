/*
 * Exception type through which localization loading and lookup failures are reported.
 */
using System;

namespace ZentaTor.Localization
{
	public class LanguageError : Exception
	{
        public LanguageError(string message) : base(message) {}
	}
}
