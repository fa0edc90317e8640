namespace Garrora.Email
{
    /// <summary>
    /// What a send reports back: the server's reply when it went, the reason when it did not.
    /// </summary>
    public class TMessageResponse
    {
        public string Error { get; set; }
        public string ResponseMessage { get; set; }
    }
}
