/*
 * Splits a stored command line on spaces, treating the first token as the process name and every
 * later token as an argument.
 */
using System;
using System.Collections.Generic;

namespace WelviMex.Models.Shell
{
    public class ShellCommand
    {
        public string CommandString { get; set; }

        public List<string> GetCommandArgs()
        {
            var list = new List<string>();
            if (!string.IsNullOrWhiteSpace(CommandString))
            {
                string[] parts = CommandString.Split(new Char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

                // Starts at 1 to skip the process name; for example, "git  commit -m" gives
                // ["commit", "-m"], and RemoveEmptyEntries drops the double space.
                for (int i = 1; i < parts.Length; i++)
                {
                    list.Add(parts[i].Trim());
                }
            }
            return list;
        }

        public string GetProcessName()
        {
            if (!string.IsNullOrWhiteSpace(CommandString))
            {
                string[] parts = CommandString.Split(new Char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length > 0)
                {
                    return parts[0].Trim();
                }
            }
            // Null, empty or whitespace-only input gives an empty string, not null.
            return "";
        }
    }
}
