/*
 * Produces a Windows Remote Assistance invitation by running msra.exe to save an incident file in
 * the temp folder, then emails that file together with its password. The constructor fixes the
 * file path and a random password for each instance. StartAssistance must create the file before
 * RequestAssistance can attach it, because RequestAssistance throws when the file is absent.
 * Failures surface as RAException carrying an raError value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace Garrora
{
    public class RemoteAssistance
    {
        /// <summary>
        /// Sender address for the invitation email.
        /// </summary>
        const String FROM_ADDRSSS = "null@vendor.example";
        const String MSRA_EXECUTABLE = "msra.exe";
        const String MSRA_EXTENSION = ".msrcincident";
        /// <summary>
        /// Multiplied by 1000 to give the 5000 ms passed to WaitForFile.
        /// </summary>
        const int SECONDS_TO_WAIT_FOR_FILE = 5;

        public enum raError
        {
            MSRAFailedToStart,
            MSRAFileNotFound,
            FailedToSendSMTP
        }

        /// <summary>
        /// RAException tags each failure of this class with an raError value.
        /// </summary>
        [Serializable()]
        public class RAException : System.Exception
        {
            private raError _error;

            public raError Error
            {
                get { return _error; }
                set { _error = value; }
            }
        

            public RAException() { }

            /// <summary>
            /// Chains to the three-argument constructor with no inner exception.
            /// </summary>
            public RAException(string message, raError error) : this(message, error, null) { }	

            // This constructor is needed for serialization.
            protected RAException(SerializationInfo info,
               StreamingContext context) { }

            public RAException(string message, raError error, Exception inner) : base(message, inner)
            {
                    _error = error;
            }
        }

        /// <summary>
        /// An empty path short-circuits to false without touching the disk.
        /// </summary>
        private bool FileExists
        {
            get
            {
				if (_requestFile == "") return false;
				return File.Exists(_requestFile);
			}
        }

        private string _requestFile = "";

        private string _ownerCompany = "";

        private string _password = "";

        public RemoteAssistance()
        {
            _ownerCompany = new Garrora.Data.TOwnerCompany().CompanyName;

            // GetTempPath ends with a separator, so the result is a new GUID plus the incident
            // extension inside the temp folder, unique to each instance.
            _requestFile = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + RemoteAssistance.MSRA_EXTENSION;

            // Each instance gets its own random invitation password.
            byte[] passwordBytes = new byte[12];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(passwordBytes);
            // The 12 random bytes become 24 hex characters once the dashes from BitConverter are
            // removed.
            _password = BitConverter.ToString(passwordBytes).Replace("-", "");
        }

        public bool StartAssistance()
        {
            bool success = false;
            string ErrorMessage = "";

            // The path and the password are each quoted after /saveasfile.
            string StartCommand = "/saveasfile \"" + _requestFile + "\"";

            if (String.IsNullOrEmpty(_password) == false)
                StartCommand = StartCommand + " \"" + _password + "\"";

			// Deleting any earlier file means the wait below can only succeed once msra writes a
			// new one.
			if (FileExists) File.Delete(_requestFile);

			success = Utils.RunNormal(RemoteAssistance.MSRA_EXECUTABLE, StartCommand, ref ErrorMessage);

            // The elevated retry happens only for that exact error text; any other failure throws
            // below.
            if (!success && ErrorMessage == "The requested operation requires elevation")
            {
                success = Utils.RunElevated(RemoteAssistance.MSRA_EXECUTABLE, StartCommand, ref ErrorMessage, false);
            }

            if (success)
            {
                // The result becomes whether the file appeared within the wait. If the file is
                // still missing afterwards, the method throws rather than returning false.
                success = Core.cUtils.WaitForFile(_requestFile, RemoteAssistance.SECONDS_TO_WAIT_FOR_FILE * 1000);
            }
            else
                throw new RAException("Windows Remote Assistance failed to start", raError.MSRAFailedToStart);

            if (!FileExists)
                throw new RAException("Remote assistance request file not found after waiting " + RemoteAssistance.SECONDS_TO_WAIT_FOR_FILE.ToString() + " seconds", raError.MSRAFileNotFound);

            return success;
        }

        /// <summary>
        /// Sends email requesting remote assistance
        /// </summary>
        /// <param name="FromTheseGuys">The intended recipient who will receive your Remote Assistance request</param>
        public bool RequestAssistance(eContactMethod MethodOfContact, String FromTheseGuys)
        {
            bool success = false;

            // Only SMTPEmail is handled; any other value returns false without sending.
            switch (MethodOfContact)
            {
                case eContactMethod.SMTPEmail:
                    {
                        if (FileExists)
                        {
							Garrora.Messaging.SMTP SMTP = new Garrora.Messaging.SMTP();
							SMTP.SystemMessage = true;
							SMTP.FromAddress = FROM_ADDRSSS;
							SMTP.ToAddress = FromTheseGuys;
							SMTP.Subject = "Remote Assistance Request from " + _ownerCompany;
							SMTP.Attachments = new System.Collections.Generic.List<System.Net.Mail.Attachment>();
							try
							{
								// An attachment that cannot be opened is rethrown as
								// MSRAFileNotFound with the path and the reason.
								SMTP.Attachments.Add(new System.Net.Mail.Attachment(_requestFile));
							}
							catch (IOException e)
							{
								throw new RAException("Remote assistance request file [" + _requestFile + "] not found or in use [" + e.Message + "]", raError.MSRAFileNotFound);
							}
							SMTP.Message = "Remote assistance request is attached.<br/><br/>";

							// The password goes in the same HTML body as the attached file.
							if (String.IsNullOrEmpty(_password) == false)
								SMTP.Message += "Password is: " + _password;

							SMTP.SendAsHTML = true;

							success = SMTP.Send(false, "", "", "");
							// A failed send throws, so for SMTPEmail this method either returns
							// true or throws.
							if (!success)
							{
								throw new RAException("Cannot sent message using SMTP", raError.FailedToSendSMTP);
							}
						}
                        else
                            throw new RAException("Remote assistance request file not found", raError.MSRAFileNotFound);

                        break;
                    }
            }

            return success;
        }

        public enum eContactMethod
        {
            SMTPEmail
        }
    }
}
