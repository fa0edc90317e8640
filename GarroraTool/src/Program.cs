/*
 * Sets a machine-wide system GUID through CertificationRegistryLocalMachine and reports the
 * outcome only through the process exit code. Main re-splits every command-line argument with
 * SplitArgs, then takes the first token as the command and drops it from a parameter list. The
 * command either writes a new GUID when none is stored, writes one unconditionally, or is
 * rejected. Write failures give 5, unknown commands 2, and any other exception 1.
 */
using Core.Certification.Registry;
using System;
using System.Collections.Generic;


namespace GarroraTool
{
    class Program
    {
        //https://docs.microsoft.com/pl-pl/windows/desktop/Debug/system-error-codes

        private const int SUCCESS = 0;
        private const int INCORRECT_FUNCTION = 1;
        private const int CANNOT_FIND_FILE_SPECIFIED = 2;
        private const int CANNOT_FIND_PATH_SPECIFIED = 3;
        private const int CANNOT_OPEN_THE_FILE = 4;
        private const int ACCESS_DENIED = 5;

        static void Main(string[] args)
        {

            int exitCode = SUCCESS;

            try
            {
                List<string> arguments = new List<string>();
                // Each argument is split again on unquoted spaces, so one argument "A B" becomes
                // two tokens before the command is chosen.
                foreach (string arg in args)
                {
                    arguments.AddRange(SplitArgs(arg));
                }

                List<string> parameters = new List<string>();
                parameters.AddRange(arguments);

                // With no arguments this throws. The outer catch turns it into a failing exit
                // code.
                parameters.RemoveAt(0);

                // Matching is exact and case-sensitive, so "setsystemguid" falls to default.
                switch (arguments[0])
                {
                    case "SETSYSTEMGUIDIFBLANK":

                        var localMachine = new CertificationRegistryLocalMachine();

                        // An existing GUID is kept and the command still reports SUCCESS.
                        if (string.IsNullOrEmpty(localMachine.SystemGUID))
                        {
                            // A failed write reports ACCESS_DENIED.
                            try
                            {
                                localMachine.SystemGUID = Guid.NewGuid().ToString();
                            }
                            catch { exitCode = ACCESS_DENIED; break; }
                        }

                        exitCode = SUCCESS;
                        break;

                    case "SETSYSTEMGUID":

                        var machine = new CertificationRegistryLocalMachine();
                        try
                        {
                            // Unlike the previous case, any stored GUID is replaced.
                            machine.SystemGUID = Guid.NewGuid().ToString();
                            exitCode = SUCCESS;
                        }
                        catch { exitCode = ACCESS_DENIED; break; }

                        // This runs only after the write succeeded, so the caller sees
                        // SUCCESS here.
                        exitCode = SUCCESS;
                        break;
                    default:

                        exitCode = CANNOT_FIND_FILE_SPECIFIED;
                        break;
                }
                
            }
            catch (Exception)
            {
                // Also covers a failure when constructing the registry object or reading
                // SystemGUID.
                exitCode = INCORRECT_FUNCTION;
            }

            // Main returns void, so this value becomes the process result.
            Environment.ExitCode = exitCode;
        }

        /// <summary>
        /// Quote characters toggle quoting and are dropped; for example, a "b c" d yields a, b c,
        /// d. Each unquoted space ends a token even when it is empty, so "a  b" yields a, an empty
        /// token, and b.
        /// </summary>
        private static List<string> SplitArgs(string s)
        {
            List<string> parts = new List<string>();

            bool inQuote=false;
            string current = "";

            foreach (char c in s)
            {
                if (c == '\"')
                {
                    inQuote = !inQuote;
                }
                else if (c == ' ')
                {
                    if (inQuote)
                    {
                        current += c;
                    }
                    else
                    {
                        parts.Add(current);
                        current = "";
                    }
                }
                else
                {
                    current += c;
                }
                
            }

            // The last token is added only if it is non-empty, so a trailing space adds nothing.
            if (!string.IsNullOrEmpty(current))
            {
                parts.Add(current);
                current = "";
            }

            return parts;
        }
    }
}
