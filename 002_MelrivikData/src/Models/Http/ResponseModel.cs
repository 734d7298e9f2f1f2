using Melrivik.Data.Enums;

namespace Melrivik.Data.Models.Http
{
    /// <summary>
    /// Server reply wrapping a typed value; Value is default(T) when the empty constructor is used.
    /// </summary>
    public class ResponseModel<T>
    {
        public Result Result { get; set; }
        public T Value { get; set; }

        public ResponseModel()
        {
        }

        public ResponseModel(Result result, T value)
        {
            Result = result;
            Value = value;
        }
    }
}
