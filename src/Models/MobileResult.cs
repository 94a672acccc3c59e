/*
 * Result wrapper whose IsSuccess defaults to true unless a caller sets it false.
 */
namespace ellefen.Models
{
    public class MobileResult
    {
        public bool IsSuccess { get; set; } = true;
        public string Message { get; set; }
        public object Data { get; set; }
    }
}
