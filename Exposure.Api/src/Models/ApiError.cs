/*
 * Holds one numeric code and message, either read from a response's Errors array or built locally.
 */
namespace Exposure.Api.Models
{
    public class ApiError
    {
        public ApiError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; set; }
        public string Message { get; set; }
    }
}
