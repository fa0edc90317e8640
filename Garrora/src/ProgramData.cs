using System;
using System.IO;

namespace Garrora
{
    /// <summary>
    /// Small files kept for every user of the machine, in the common application data folder,
    /// under the same folder name UserAppData uses in each user's own.
    /// </summary>
    public class ProgramData
    {
        const string PROGRAMDATA_SUBDIR = @"Garrora Service";

        public class ProgramDataException : Exception
        {
            public ProgramDataException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        static string FilePath(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PROGRAMDATA_SUBDIR, fileName);
        }

        public static bool Exists(string fileName)
        {
            return File.Exists(FilePath(fileName));
        }

        public static void Clear(string fileName)
        {
            try
            {
                if (Exists(fileName))
                    File.Delete(FilePath(fileName));
            }
            catch (Exception ex)
            {
                throw new ProgramDataException("Cannot delete " + FilePath(fileName), ex);
            }
        }

        public static string Read(string fileName)
        {
            try
            {
                return File.ReadAllText(FilePath(fileName));
            }
            catch (Exception ex)
            {
                throw new ProgramDataException("Cannot read " + FilePath(fileName), ex);
            }
        }

        public static void Write(string fileName, string text)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath(fileName)));
                File.WriteAllText(FilePath(fileName), text);
            }
            catch (Exception ex)
            {
                throw new ProgramDataException("Cannot write " + FilePath(fileName), ex);
            }
        }

        /// <summary>
        /// Written in the current culture, as it is read back with Convert.ToDateTime.
        /// </summary>
        public static void Write(string fileName, DateTime value)
        {
            Write(fileName, value.ToString());
        }
    }
}
