/*
 * An immutable outcome value built through two factories: Create() gives success with a null
 * message, and Create(error) gives failure with that text. A default instance reads as failure
 * with no message.
 */
namespace NORSAVEX.ViewModel
{
    public struct ResultEntity
    {
        public bool IsSuccess { get; }

        public string ErrorMessage { get; }

        private ResultEntity(bool success, string exception)
        {
            this.IsSuccess = success;
            this.ErrorMessage = exception;
        }

        public static ResultEntity Create(string error)
        {
            return new ResultEntity(false, error);
        }

        public static ResultEntity Create()
        {
            return new ResultEntity(true, null);
        }
    }
}
