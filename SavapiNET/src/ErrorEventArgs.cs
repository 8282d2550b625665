using System;
using System.Runtime.InteropServices;

namespace SavapiNET
{
    /// <summary>
    /// Describes an error that occurred with the SDK.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Describes an error with status and an error type so that
        /// the callback's handler can decide to stop scanning or
        /// to restart the service.
        /// </summary>
        public ErrorData ErrorData { get; private set; }

        /// <summary>
        /// The exception with which the SDK was terminating.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Initializes the event arguments.
        /// </summary>
        /// <param name="callbackData"></param>
        internal ErrorEventArgs(CallbackData callbackData)
        {
            // Only ERROR_REPORT callbacks carry ErrorData; other types would be marshalled with
            // the wrong layout.
            if (callbackData.Type != CallbackTypes.ErrorReport)
            {
                throw new ArgumentException();
            }

            ErrorData = (ErrorData)Marshal.PtrToStructure(
                callbackData.Data.Error, typeof(ErrorData));
        }

        /// <summary>
        /// Initializes the event arguments.
        /// </summary>
        /// <param name="errorData"></param>
        /// <param name="ex"></param>
        internal ErrorEventArgs(ErrorData errorData, Exception ex)
        {
            // This form wraps a managed exception, which then takes precedence in ErrorCode.
            ErrorData = errorData;
            Exception = ex;
        }

        /// <summary>
        /// Returns the ErrorCode, which combines both severity and error code
        /// in a human readable format.
        /// </summary>
        public string ErrorCode
        {
            get
            {
                // A managed exception overrides the SDK code, so its message is shown instead.
                if (Exception != null)
                    return Exception.Message;

                // The same numeric code means different things by level, so it is read through the
                // enum that belongs to that level.
                switch (ErrorData.ErrorLevel)
                {
                    case ErrorLevel.Error:
                        return ((Status)ErrorData.Code).ToString();
                    case ErrorLevel.Warning:
                        return ((ScanWarnings)ErrorData.Code).ToString();
                    case ErrorLevel.Info:
                        return ((ScanInfo)ErrorData.Code).ToString();
                    default:
                        // An unknown level gives an empty string instead of a misleading name.
                        return string.Empty;
                }
            }
        }
    }
}
