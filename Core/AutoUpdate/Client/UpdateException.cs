using System;
using System.Net;

namespace SIMULTAN.AutoUpdate.Client
{
    /// <summary>
    /// Thrown when the update server answers a request with an error
    /// </summary>
    public class UpdateException : Exception
    {
        /// <summary>
        /// The HTTP status of the answer, e.g. <see cref="HttpStatusCode.NotFound"/> for an unknown plugin or version
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Creates a new exception
        /// </summary>
        /// <param name="statusCode">The HTTP status of the answer</param>
        /// <param name="message">What went wrong</param>
        /// <param name="innerException">The error of the request</param>
        public UpdateException(HttpStatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.StatusCode = statusCode;
        }
    }
}
