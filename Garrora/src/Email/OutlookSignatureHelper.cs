/*
 * Reads Outlook signature .htm files from the Signatures folder under the roaming application data
 * folder, decodes them and wraps each in an OutlookSignature. ParseHTMLForImages records the src
 * path of each img tag in a signature's SignatureLocations. ReplaceSrcWithContentID then rewrites
 * those paths as cid: references, so parsing must run first. GetSignature, and
 * LoadOutlookSignatures with parse set, do both in that order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Garrora.Data;
using System.Security.Policy;
using System.ServiceProcess;

namespace Garrora.Email
{
    /// <summary>
    /// Helper Class for getting Outlook Signatures
    /// </summary>
    public class OutlookSignatureHelper
    {
        public readonly string MicrosoftSignatureFolder = @"\Microsoft\Signatures";
        private readonly string HTML_IMG_TAG = "<img";
        private string mimeType = "data:image/{0};base64";

        /// <summary>
        /// MRoaming Application Folder
        /// </summary>
        public string SigntureFolder
        {
            get
            {
                // Appends the relative folder to the current user's roaming application data path.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + MicrosoftSignatureFolder;
            }
        }

        /// <summary>
        /// Matches by file name without extension and parses images only for the match. A new set
        /// of objects is built on every call, and null is returned when no name matches.
        /// </summary>
        public OutlookSignature GetSignature(string name)
        {
            List<OutlookSignature> signtures = LoadOutlookSignatures();

            foreach (OutlookSignature signture in signtures)
            {
                if (signture.Description == name)
                {
                    ParseHTMLForImages(signture);
                    if (signture.SignatureLocations.Count > 0)
                    {
                        ReplaceSrcWithContentID(signture);
                    }

                    return signture;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads all Outlook Signatures
        /// </summary>
        /// <returns></returns>
        public List<OutlookSignature> LoadOutlookSignatures(bool parse = false)
        {
            List<OutlookSignature> signtures = new List<OutlookSignature>();

            if (Directory.Exists(SigntureFolder))
            {
                DirectoryInfo directory = new DirectoryInfo(SigntureFolder);
                // Only .htm files directly in the folder are read; subfolders are not searched.
                FileInfo[] files = directory.GetFiles("*.htm");
                if (files.Length > 0)
                {
                    foreach (FileInfo file in files)
                    {
                        byte[] bytes;
                        using (FileStream fs = file.OpenRead())
                        {
                            fs.Seek(0, SeekOrigin.Begin);

                            // The whole file is read into one buffer sized to the stream length.
                            bytes = new byte[fs.Length];
                            fs.Read(bytes, 0, (int)fs.Length);
                        }

                        string fileContents = DecodeSignatureBytes(bytes);

                        OutlookSignature signature = new OutlookSignature();
                        signature.Name = file.Name;
                        signature.HTMLContents = fileContents;
                        signature.FileName = file.FullName;
                        signtures.Add(signature);

                        if (parse)
                        {
                            ParseHTMLForImages(signature);
                            if (signature.SignatureLocations.Count > 0)
                            {
                                ReplaceSrcWithContentID(signature);
                            }
                        }
                    }
                }
            }

            return signtures;
        }

        /// <summary>
        /// Replaces every occurrence of each recorded path with cid: plus its file name, so
        /// 'Work_files/image001.png' becomes 'cid:image001.png'. Nothing changes if the signature
        /// folder does not exist.
        /// </summary>
        public void ReplaceSrcWithContentID(OutlookSignature signture)
        {
            if (Directory.Exists(SigntureFolder))
            {
                for (int x = 0; x < signture.SignatureLocations.Count; x++)
                {
                    string newEntry = "";
                    newEntry = newEntry + "cid:" + Path.GetFileName(signture.SignatureLocations[x].File);
                    signture.HTMLContents = signture.HTMLContents.Replace(signture.SignatureLocations[x].File, newEntry);
                }
            }
        }

        public void ParseHTMLForImages(OutlookSignature signature)
        {
            try
            {
                string text = signature.HTMLContents;
                //<img width=288 height=88 id="Picture_x0020_1" src="Signtures_Images/image001.jpg">
                List<string> imageSrcTags = new List<string>();
                List<int> indexOfImgTags = new List<int>();
                if (text.Contains(HTML_IMG_TAG))
                {
                    // Each search restarts just after the previous match, collecting the position
                    // of every '<img', matched case-sensitively.
                    int fromIndex = 0;
                    while (text.IndexOf(HTML_IMG_TAG, fromIndex) != -1)
                    {
                        int indexOfImg = text.IndexOf(HTML_IMG_TAG, fromIndex);
                        indexOfImgTags.Add(indexOfImg);
                        fromIndex = indexOfImg + HTML_IMG_TAG.Length;
                    }
                }

                for (int x = 0; x < indexOfImgTags.Count; x++)
                {
                    int startIndex = indexOfImgTags[x];
                    // The tag is taken to end at the first '>' after its start, and a tag with no
                    // '>' is skipped.
                    int endIndex = text.IndexOf(">", startIndex);

                    if (endIndex > startIndex && endIndex < text.Length)
                    {
                        string imgHtmlTag = text.Substring(startIndex, (endIndex + 1) - startIndex);
                        imageSrcTags.Add(imgHtmlTag);
                    }
                }

                foreach (string imgSrc in imageSrcTags)
                {
                    // Assumes a quoted value: the path starts two characters after '=' and runs to
                    // the next double quote, so src="a/b.png" yields a/b.png.
                    int indexOfSrcWord = imgSrc.IndexOf("src");
                    int equalIndex = imgSrc.IndexOf("=", indexOfSrcWord);
                    int closingQuotesIndex = imgSrc.IndexOf("\"", equalIndex + 2);

                    if (closingQuotesIndex > equalIndex)
                    {
                        string imgSrcPath = imgSrc.Substring(equalIndex + 2, (closingQuotesIndex - (equalIndex + 2)));
                        // FileAndLocation resolves the relative path against the signature folder.
                        string imgStringPath = Path.Combine(SigntureFolder, imgSrcPath);

                        // StartIndex is relative to the tag string, not the whole HTML, and
                        // EndIndex holds the path's length.
                        signature.SignatureLocations.Add(new SignatureFileLocation()
                        {
                            File = imgSrcPath,
                            FileAndLocation = imgStringPath,
                            StartIndex = equalIndex + 2,
                            EndIndex = (closingQuotesIndex - (equalIndex + 2))
                        });
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception is written to the audit log and parsing stops, keeping the
                // locations already added.
                TAudit.Write(TConst.AuditType.General, x.ToString());
            }
        }

        private static string DecodeSignatureBytes(byte[] bytes)
        {
            try
            {
                // Strict UTF-8 decoding throws on invalid bytes; a leading byte order mark
                // survives GetString, so it is trimmed.
                return new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
            }
            catch (DecoderFallbackException)
            {
                // Files that are not valid UTF-8 are decoded with the platform's default encoding
                // instead.
                return Encoding.Default.GetString(bytes);
            }
        }
    }

}
