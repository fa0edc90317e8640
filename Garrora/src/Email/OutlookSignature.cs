/*
 * Holds one signature file's name, full path, HTML and the image references found in it;
 * Description drops the extension, so 'Work.htm' gives 'Work'.
 */
using System.Collections.Generic;
using System.IO;

namespace Garrora.Email
{
    public class OutlookSignature
    {
        public string Name;
        public string HTMLContents;
        public string FileName;

        public string Description
        {
            get
            {
                return Path.GetFileNameWithoutExtension(Name);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public List<SignatureFileLocation> SignatureLocations = new List<SignatureFileLocation>();
    }
}
