/*
 * Carries only a message and an optional inner exception, which the constructors pass straight to
 * Exception without adding state.
 */
using System;

namespace BraviDor.Data.Exceptions
{
    /// <summary>
    ///     Raised when exporting failed, mainly used for generating detailed error messages.
    /// </summary>
    public class FailedExportException : Exception
    {
        public FailedExportException()
        {
        }

        public FailedExportException(string message)
            : base(message)
        {
        }

        public FailedExportException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
