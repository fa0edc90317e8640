using System.IO;

namespace Garrora.MSGraph
{
    /// <summary>
    /// Represents the data you need to add a streaming or byte-stream attachment where there is no file-path
    /// </summary>
    public class MSGraphAttachment
    {
        /// <summary>
        /// Says which of Stream, FilePath or ContentBytes holds the content.
        /// </summary>
        public enum eMSGraphAttachmentType
        {
            FilePathAttachment,
            StreamAttachment,
            BytesAttachment
        }

        public eMSGraphAttachmentType AttachmentType { get; set; }

        public Stream? Stream { get; set; }
        public string? FilePath { get; set; }
        public byte[]? ContentBytes { get; set; }

        public string Name { get; set; }
        public long Size { get; set; }
    }
}
