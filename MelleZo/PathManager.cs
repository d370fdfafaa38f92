/*
 * Builds file-system paths for the program. Per-user data lives in a two-level folder under the
 * roaming application-data folder, with Files, Translated and Tmp subfolders. Braille tables and
 * the log file resolve relative to the working directory. init creates the per-user folders, so it
 * should run before files are written through interialFile, translatedFile or tmpFile, because
 * those only combine strings and never check that folders exist.
 */
using System;
using System.IO;
using System.Linq;

namespace MelleZo
{
    class PathManager
    {
        // a class that contains the path to the directories of the various files
        // it also contain some helper methods for obtainig the full path of a file from some subdirectory, and intializations method for the directories
        private const String MainPaht_P1 = "CALVANIA";
        private const String MainPaht_P2 = "FTM";

        private const String MainPaht_Files = "Files";
        private const String MainPaht_Translated = "Translated";
        private const String MainPaht_Tmp = "Tmp";

        private const string logFile = "FTLog.txt";
        public static String mainPath()
        {
            // Every per-user helper builds on this root and recomputes it on each call, so
            // changing either part moves all per-user files.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), MainPaht_P1, MainPaht_P2);
        }

        public static String interialFile(String file)
        {
            return Path.Combine(mainPath(), MainPaht_Files, file);
        }

        public static String translatedFile(String file)
        {
            return Path.Combine(mainPath(), MainPaht_Translated, file);
        }

        public static String tmpFile(String file)
        {
            return Path.Combine(mainPath(), MainPaht_Tmp, file);
        }

        public static String computerTable(String tableName)
        {
            // The ".\\" prefix makes table paths relative to the current working directory rather
            // than the executable's folder, so lookups depend on where the process starts.
            return Path.Combine(".\\", "Tables", "cb", tableName);
        }
        public static String DuxburyTable(String tableName)
        {
            return Path.Combine(".\\", "Tables", "db", tableName);
        }

        public static String LogFilePath()
        {
            return Path.Combine(".\\",logFile);
        }

        public static String dbPath(String dbName)
        {
            // Databases sit directly in the root, beside the three subfolders.
            return Path.Combine(mainPath(), dbName);
        }

        public static void init()
        {
            // CreateDirectory also creates missing parents and does nothing for an existing
            // folder, so these checks only skip redundant calls.
            if (!Directory.Exists(mainPath()))
            {
                Directory.CreateDirectory(mainPath());
            }
            if (!Directory.Exists(Path.Combine(mainPath(), MainPaht_Files)))
            {
                Directory.CreateDirectory(Path.Combine(mainPath(), MainPaht_Files));
            }
            if (!Directory.Exists(Path.Combine(mainPath(), MainPaht_Translated)))
            {
                Directory.CreateDirectory(Path.Combine(mainPath(), MainPaht_Translated));
            }
            if (!Directory.Exists(Path.Combine(mainPath(), MainPaht_Tmp)))
            {
                Directory.CreateDirectory(Path.Combine(mainPath(), MainPaht_Tmp));
            }
        }
    }
}
