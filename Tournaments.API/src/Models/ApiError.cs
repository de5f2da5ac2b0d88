namespace Tournaments.API.Models
{
    /// <summary>
    /// Object mapping to the <see cref="ApiError"/> object returned from the API as a a Json
    /// </summary>
    public class ApiError
    {
        /// <summary>
        /// Constructs an <see cref="ApiError"/>
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="message">Error message</param>
        public ApiError(int code, string message)
        {
            // Matches the Code and Message fields that ValidateResponseInternal reads from each
            // entry of Errors.
            Code = code;
            Message = message;
        }

        /// <summary>
        /// Code of the error
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Message of the error
        /// </summary>
        public string Message { get; set; }
    }
}
