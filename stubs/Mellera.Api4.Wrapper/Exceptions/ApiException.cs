// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;

namespace Mellera.Api4.Wrapper.Exceptions
{
    /// <summary>An error answer of the server.</summary>
    public class ApiException : Exception
    {
        public ApiException(StatusCode statusCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        public StatusCode StatusCode { get; }
    }
}
