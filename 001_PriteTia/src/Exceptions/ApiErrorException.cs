using System;

namespace PriteTia.Exceptions
{
    /// <summary>
    /// A failure whose message can be shown to the user as it is.
    /// </summary>
    public class ApiErrorException : Exception
    {
        public ApiErrorException(string message) : base(message)
        {
        }

        public ApiErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
