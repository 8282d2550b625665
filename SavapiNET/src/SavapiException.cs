using System;

namespace SavapiNET
{
    /// <summary>
    /// Represents an exception that can occure while using SAVAPI.NET.
    /// It contains <see cref="SavapiException.Code"/> property that contains the <see cref="Status"/>.
    /// </summary>
    public class SavapiException : Exception
    {
        /// <summary>
        /// Contains the status of SAVAPI.
        /// </summary>
        public Status Code { get; set; }

        /// <summary>
        /// Stored here and returned by the Message override, because these constructors pass no
        /// message to the base class.
        /// </summary>
        private string message;

        /// <summary>
        /// Creates a new instance of <see cref="SavapiException"/> with the given <paramref name="status"/>.
        /// </summary>
        /// <param name="status">Specify the SAVAPI status, this will be placed in the Code property.</param>
        public SavapiException(Status status)
        {
            Code = status;
            message = "Status: " + status.ToString();
        }

        /// <summary>
        /// Creates a new instance of <see cref="SavapiException"/> with the given <paramref name="status"/>.
        /// adds to the status message <paramref name="message"/>.
        /// </summary>
        /// <param name="message">Custom message to display with the <paramref name="status"/>.</param>
        /// <param name="status">Specify the SAVAPI status, this will be placed in the Code property.</param>
        public SavapiException(string message, Status status)
        {
            Code = status;
            // The custom text is joined to "Status:" with no separator, so callers should end
            // their message with a space or punctuation.
            this.message = message + "Status: " + status.ToString();
        }

        /// <summary>
        /// gets a message that describes the current exception.
        /// </summary>
        public override string Message
        {
            get
            {
                return message;
            }
        }
    }
}
