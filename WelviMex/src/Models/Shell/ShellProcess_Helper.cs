/*
 * Supports shell commands: each command is a named handler with help text and a flag for whether
 * it is listed, and an extension method reads one argument from a string array as a given type.
 */
using System;

namespace WelviMex.Models.Shell
{
    public static class ShellProcess_Helper
    {
        /// <summary>
        /// Returns default(T) when the index is outside the array or the conversion fails; for
        /// {"open","5"} with T as int, index 1 gives 5, index 2 gives 0, and "x" at index 1 gives
        /// 0.
        /// </summary>
        public static T GetIntFromParam<T>(this string[] paramaters, int param)
        {
            T value = default(T);
            //Check its worth running command
            if (param >= 0 && param <= paramaters.Length - 1)
            {
                //All checks succeeded
                string param1Str = paramaters[param];
                try
                {
                    value = (T)Convert.ChangeType(param1Str, typeof(T));
                }
                catch { }
            }
            return value;
        }
    }
    public class ShellProcess
    {

        public delegate void ExecuteProcessHandler(ShellCommand command, ShellLogDelegate log);


        public string ProcessName { get; set; }

        public string HelpText { get; private set; }

        public ExecuteProcessHandler Process { get; private set; }

        public bool Advertise { get; set; } = true;

        public ShellProcess(string name, ExecuteProcessHandler process, string helpText)
        {
            ProcessName = name;
            Process = process;
            HelpText = helpText;
        }

        public void Run(ShellCommand command, ShellLogDelegate log)
        {
            // When no handler is set, the call does nothing.
            Process?.Invoke(command, log);
        }
    }
}
