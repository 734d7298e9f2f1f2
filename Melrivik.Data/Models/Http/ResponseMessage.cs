/*
 * Pairs a Result value with a message.
 */
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models.Http
{
    public class ResponseMessage
    {
        public Result Result { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// The message defaults to an empty string.
        /// </summary>
        public ResponseMessage(Result result, string message = "")
        {
            Result = result;
            Message = message;
        }

        /// <summary>
        /// Starts as Failure with a null Message, so an instance whose Result is never set reads as
        /// a failure.
        /// </summary>
        public ResponseMessage()
        {
            Result = Result.Failure;
        }
    }
}
