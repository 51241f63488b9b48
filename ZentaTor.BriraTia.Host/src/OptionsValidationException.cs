/*
 * An exception for options validation failures. It pairs the readable message with a separate
 * message identifier and can wrap the underlying exception as its inner exception.
 */
namespace ZentaTor.BriraTia.Host
{
    using System;

    public class OptionsValidationException : Exception
    {
        private string _messageId;

        public OptionsValidationException(string messageId, string message)
            : base(message)
        {
            _messageId = messageId;
        }

        public OptionsValidationException(string messageId, string message, Exception wrappedException)
            : base(message, wrappedException)
        {
            _messageId = messageId;
        }

        public string MessageId
        {
            get
            {
                return _messageId;
            }
        }
    }
}
