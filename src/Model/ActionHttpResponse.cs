/*
 * Carries the outcome of an action request: status code text, message and error flag.
 */
namespace EmsMobileApp.Model
{
    public class ActionHttpResponse
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public bool IsError { get; set; }
    }
}
