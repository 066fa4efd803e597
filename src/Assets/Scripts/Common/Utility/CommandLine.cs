using System;
using System.Collections.Generic;

namespace Rugs.XNet.Utility
{
    /// Sealed class to extract command line arguments from different OS platforms.
    public sealed class CmdLineParse
    {
        static Dictionary<string, string> commands = null;
        // Constructor
        public CmdLineParse() { }

        public static Result.eReturnCode ParseCommandLine(string[] args, char separator)
        {
            if (args.Length == 0)
            {
                Result.LogOutput(Result.eLogType.kError, "No command line arguments passed!", CoreBase.eModule.kCore);
                return Result.eReturnCode.kBadParam;
            }

            if (commands == null)
            {
                commands = new Dictionary<string, string>();
            }
            commands.Clear();

            // Loop over the ordered command line and save custom commands
            // so they can be looked up by name later
            for (int i = 1; i < args.Length; ++i)
            {
                string[] word = args[i].Split(separator);
                if (word.Length >= 2)
                    commands.Add(word[0], word[1]);
                else
                    commands.Add(word[0], string.Empty);
            }

            return Result.eReturnCode.kOK;
        }

        public static int GetNumCommands()
        {
            return commands.Count;
        }
        /// <summary>
        /// Scans the command line arguments to see if the command exists.
        /// If it exists it queries the values and sets value.
        /// </summary>
        /// <returns><c>true</c>, if the command was found, <c>false</c> otherwise.</returns>
        /// <param name="command">Command.</param>
        /// <param name="value">Value.</param>
        public static bool TryFindCmdValue(string command, out string value)
        {
            value = string.Empty;
            if (commands == null)
            {
                return false;
            }

            return commands.TryGetValue(command, out value);
        }
    }
}
