/*
 * Holds the file-level steps of installing an update: the install folder check, command-line
 * quoting, and the replacement of the running file that keeps a backup of it.
 */
using System;
using System.IO;

namespace MMORPGTycoon2LiveTrainer
{
    static class UpdateInstaller
    {
        /// <summary>
        /// Throws unless the folder exists and is not the system's shared temp folder.
        /// </summary>
        internal static void ValidateDirectory(String directory)
        {
            Func<String, String> full = path => Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!Directory.Exists(directory) || String.Equals(full(directory), full(Path.GetTempPath()), StringComparison.OrdinalIgnoreCase)) throw new IOException("Not a valid install folder: " + directory);
        }

        internal static String Quote(String argument)
        {
            if (argument.Contains("\"")) throw new ArgumentException("An argument must not hold a double quote: " + argument);
            return "\"" + argument + "\"";
        }

        /// <summary>
        /// Throws, changing nothing, when the backup already exists, so an earlier backup is never
        /// overwritten.
        /// </summary>
        internal static void ReplaceWithBackup(String staged, String target, String backup)
        {
            if (File.Exists(backup)) throw new IOException("The backup file already exists: " + backup);
            File.Replace(staged, target, backup);
        }
    }
}
