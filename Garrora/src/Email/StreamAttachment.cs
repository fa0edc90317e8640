using System.IO;

namespace Garrora.Email
{
    /// <summary>
    /// An attachment held in memory. The stream belongs to the caller, who disposes it.
    /// </summary>
    public class StreamAttachment
    {
        public Stream Stream { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
    }
}
