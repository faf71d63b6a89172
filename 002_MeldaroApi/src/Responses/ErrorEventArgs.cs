/*
 * Carries failure details to error callbacks, built from a response, from explicit values, from a
 * bare message or from an exception.
 */
using System;

namespace Meldaro.Api.Responses
{
    public class ErrorEventArgs
    {
        public int? HttpStatusCode { get; }
        public string Message { get; }
        public string Body { get; }

        public ErrorEventArgs(JsonResponseObject jsonResponse)
        {
            Message = jsonResponse.Message;
            // The enum is cast to its numeric value, e.g. NotFound becomes 404.
            HttpStatusCode = (int)jsonResponse.StatusCode;
            Body = jsonResponse.Body;
        }

        public ErrorEventArgs(int code, string message, string body)
        {
            HttpStatusCode = code;
            Message = message;
            Body = body;
        }

        /// <summary>
        /// Status code and body stay null here.
        /// </summary>
        public ErrorEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Exceptions are reported with status 500 and an empty body.
        /// </summary>
        public ErrorEventArgs(Exception exception)
        {
            Message = exception.Message;
            HttpStatusCode = (int) System.Net.HttpStatusCode.InternalServerError;
            Body = string.Empty;
        }
    }
}
