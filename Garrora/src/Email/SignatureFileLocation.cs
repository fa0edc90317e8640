/*
 * One image reference found in a signature's HTML, with its relative and full paths and its
 * positions.
 */
namespace Garrora.Email
{
    public class SignatureFileLocation
    {
        public int StartIndex;
        public int EndIndex;
        public string File;
        public string FileAndLocation;
        public int Height;
        public int Width;
    }
}
