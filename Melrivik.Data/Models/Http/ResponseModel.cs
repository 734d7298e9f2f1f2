/*
 * Wraps a Result together with a typed value. The empty constructor leaves Result at its enum
 * default and Value at default(T).
 */
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models.Http
{
    public class ResponseModel<T>
    {
        public Result Result { get; set; }
        public T Value { get; set; }

        public ResponseModel()
        {
        }

        public ResponseModel(Result result, T value = default)
        {
            Result = result;
            Value = value;
        }
    }
}
