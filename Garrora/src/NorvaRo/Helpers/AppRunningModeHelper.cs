/*
 * Works out which application running mode a file selects. The file holds an MD5 digest as hex
 * text, and it is compared with the digest of a fixed salt plus each known mode's name. A missing
 * file falls back to Standalone with MissingFile. A digest matching no mode also falls back to
 * Standalone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace NorvaRo.Helpers
{
    public static class AppRunningModeHelper
    {

		private static eApplicationRunningMode RunningModeFromHash(string hash)
		{
			List<eApplicationRunningMode> checkModes = new List<eApplicationRunningMode>() {
				eApplicationRunningMode.Client,
				eApplicationRunningMode.Field,
				eApplicationRunningMode.Server,
				eApplicationRunningMode.Standalone
			};

			using ( MD5 md5 = MD5.Create() ) {
				foreach ( eApplicationRunningMode mode in checkModes ) {
					// The digest input is the salt followed by the enum name, e.g. the salt then
					// "Server". The match is exact text, so upper-case hex in the file would not
					// match.
					string testHash = GetMd5Hash(md5, "MODE_HASH_SALT_PLACEHOLDER" + mode.ToString() );
					if ( hash == testHash ) {
						return mode;
					}
				}
			}

			return eApplicationRunningMode.Standalone;
		}

		public class ModeHashFileResult {
			public eResult Result { get; private set; }

			public eApplicationRunningMode RunningMode { get; private set; }

			public ModeHashFileResult ( eResult result, eApplicationRunningMode runningMode ) {
				this.Result = result;
				this.RunningMode = runningMode;
			}
		}

		public enum eResult
		{
			OK, MissingFile, InvalidHash
		}

		public static ModeHashFileResult RunningModeFromHashFile ( string filename ) {
			if ( File.Exists(filename) == false ) {
				return new ModeHashFileResult(eResult.MissingFile, eApplicationRunningMode.Standalone);
			}

			// Trimming strips surrounding whitespace, such as a trailing newline, before the
			// comparison.
			string hash = File.ReadAllText(filename).Trim();
			eApplicationRunningMode mode = RunningModeFromHash(hash);
			return new ModeHashFileResult(eResult.OK, mode);
		}

		private static string GetMd5Hash(MD5 md5Hash, string input)
		{
			var data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

			var sBuilder = new StringBuilder();

			for (var i = 0; i < data.Length; i++)
			{
				// "x2" gives two lowercase hex digits per byte, so MD5's 16 bytes become a
				// 32-character string.
				sBuilder.Append(data[i].ToString("x2"));
			}

			return sBuilder.ToString();
		}
	}
}
