/*
 * Wraps an API call result. A new response starts out successful. SetError sets Success to false
 * and stores a Fault with the caller's code, the exception and the message of its innermost
 * exception. The generic subclass adds a typed Payload.
 */
using System;

namespace VellaZo.PhoneBook.Models
{
    public class ApiResponse
    {
        public ApiResponse()
        {
            Success = true;
        }

        public bool Success { get; set; }
        public Fault FaultInfo { get; set; }

        public void SetError(Exception e, string code)
        {
            Success = false;
            FaultInfo = new Fault
            {
                Code = code,
                Message = e?.GetBaseException()?.Message,
                Error = e
            };
        }
    }

    public class ApiResponse<T> : ApiResponse
    {
        public ApiResponse()
            : base()
        {
        }

        public T Payload { get; set; }
    }
    public class Fault
    {
        public string Code { get; set; }

        public Exception Error { get; set; }

        public string Message { get; set; }
    }
}
