/*
 * Checks PC-library jobs with the default Computer Braille table: opening .txt and .brf files,
 * replacing or renaming on a duplicate name, removing, saving, storing the translation mode,
 * back-translating device files, reading malformed database rows, and broken table files. restart
 * rebuilds FileManager's list from the database, so a test can tell which changes were stored
 * rather than only held in memory. DeviceFile stands for a file downloaded from a reader by
 * writing its braille where addDeviceFile reads it. withTableFile swaps a table file and always
 * restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using MelleZo;
using Xunit;

namespace MelleZo.Tests
{
    /// <summary>
    /// The PC-library jobs with the shipped Computer Braille table (method 1, table 1, the default).
    /// </summary>
    [Collection("program")]
    public class PcLibraryTests
    {
        private readonly ProgramFixture program;

        public PcLibraryTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// List.Find returns null when no entry has the GUID, which is what the removal tests
        /// assert.
        /// </summary>
        private static InterialFile find(string guid)
        {
            return FileManager.getInstance().getLocalList().Find(f => f.getGuid() == guid);
        }

        /// <summary>
        /// Loads FileManager from the database rows as program start does, so only what was written
        /// to the database survives.
        /// </summary>
        private static void restart()
        {
            FileManager.getInstance().init(DBManager.getInstance().getFileList());
        }

        [Fact]
        public void OpenTxt_CopiesTranslatesAndListsAgainAfterRestart()
        {
            string source = ProgramFixture.SourceFile("Notes.txt", "Ab c\r\nxy");

            InterialFile file = FileManager.getInstance().addNewFile(source, TranslationDicManager.DefaultID);

            Assert.Equal("Ab c\r\nxy", File.ReadAllText(PathManager.interialFile(file.getGuid())));
            // "Ab c\r\nxy" becomes 1,3,0,9, then a single 0xFF for "\r\n", then 45,61. The text
            // copy keeps the source as written.
            Assert.Equal(new byte[] { 1, 3, 0, 9, 0xFF, 45, 61 }, File.ReadAllBytes(PathManager.translatedFile(file.getGuid())));
            Assert.Equal(new byte[] { 29, 21, 30, 17, 14, 40, 30, 45, 30 }, file.getTranslatedNameArray());

            restart();
            InterialFile listed = find(file.getGuid());
            Assert.Equal("Notes.txt", listed.Name);
            // Eight characters: A, b, space, c, CR, LF, x, y.
            Assert.Equal(8, listed.FileSize);
            Assert.Equal(file.ModificationDate, listed.ModificationDate);
            // The listing rebuilt from the database must give back the same date and translated
            // name as the file returned by addNewFile.
            Assert.Equal(file.getTranslatedName(), listed.getTranslatedName());
        }

        [Fact]
        public void OpenBrf_DropsCrAndMarksLinesAndPages()
        {
            string source = ProgramFixture.SourceFile("page.brf", "ab\r\ncd\fe");

            InterialFile file = FileManager.getInstance().addNewFile(source, TranslationDicManager.DefaultID);

            // For .brf, "\r\n" collapses to one 0xFF and the form feed becomes 0xFF,0xF6,0xFF.
            // Traced: a=1, b=3, 0xFF, c=9, d=25, 0xFF 0xF6 0xFF, e=17.
            Assert.Equal(new byte[] { 1, 3, 0xFF, 9, 25, 0xFF, 0xF6, 0xFF, 17 }, File.ReadAllBytes(PathManager.translatedFile(file.getGuid())));
        }

        [Fact]
        public void NameAlreadyThere_ReplacedOrKeptUnderNewName()
        {
            string first = ProgramFixture.SourceFile("twice.txt", "old");
            InterialFile old = FileManager.getInstance().addNewFile(first, TranslationDicManager.DefaultID);
            // SourceFile creates a new folder on each call, so the second "twice.txt" has its own
            // path but the same name.
            string second = ProgramFixture.SourceFile("twice.txt", "new");

            // Replacing drops the old entry and its text file and gives the new content a new
            // GUID. Keeping both stores the second file as "twice_1.txt".
            InterialFile replaced = FileManager.getInstance().addNewFileRelplace(second, TranslationDicManager.DefaultID);
            InterialFile kept = FileManager.getInstance().addNewFileWithNewName(second, TranslationDicManager.DefaultID);

            Assert.Null(find(old.getGuid()));
            Assert.False(File.Exists(PathManager.interialFile(old.getGuid())));
            Assert.Equal("new", File.ReadAllText(PathManager.interialFile(replaced.getGuid())));
            Assert.Equal("twice_1.txt", kept.Name);
            // After restart the old GUID must still be absent and both new entries present,
            // showing that the database was updated as well.
            restart();
            Assert.Null(find(old.getGuid()));
            Assert.NotNull(find(replaced.getGuid()));
            Assert.NotNull(find(kept.getGuid()));
        }

        [Fact]
        public void RemovePcFiles_GoneFromListDatabaseAndDisk()
        {
            InterialFile file = FileManager.getInstance().addNewFile(ProgramFixture.SourceFile("gone.txt", "x"), TranslationDicManager.DefaultID);

            // After removal the file must be gone from the in-memory list, from both stored files
            // and, after restart, from the database.
            RemoveFilesOperation.getInstance().RemoveFiles(new List<InterialFile> { file }, 1);

            Assert.Null(find(file.getGuid()));
            Assert.False(File.Exists(PathManager.interialFile(file.getGuid())));
            Assert.False(File.Exists(PathManager.translatedFile(file.getGuid())));
            restart();
            Assert.Null(find(file.getGuid()));
        }

        [Fact]
        public void Save_WritesTheTextAtTheChosenPath()
        {
            InterialFile file = FileManager.getInstance().addNewFile(ProgramFixture.SourceFile("kept.txt", "saved text"), TranslationDicManager.DefaultID);
            // A fresh temp folder, so the target path cannot already exist.
            string target = Path.Combine(Directory.CreateTempSubdirectory("save").FullName, file.Name);

            FileManager.getInstance().saveFile(file, target);

            Assert.Equal("saved text", File.ReadAllText(target));
        }

        [Fact]
        public void TranslationMode_SavedAndReadBack()
        {
            // Arguments are method, table, tag and always-ask, in the order the getters read them
            // back after Deserialize.
            TranslateModeSerializer.getInstance().Serialize(2, 1, 0, false);
            TranslateModeSerializer.getInstance().Deserialize();
            Assert.Equal(2, TranslateModeSerializer.getInstance().getSaveMethod());
            Assert.Equal(1, TranslateModeSerializer.getInstance().getSaveTable());
            Assert.Equal(0, TranslateModeSerializer.getInstance().getSaveTag());
            Assert.False(TranslateModeSerializer.getInstance().getAlwaysAsk());

            // Ends by storing method 1 with always-ask set, so the saved mode is back on the
            // default method for later tests.
            TranslateModeSerializer.getInstance().Serialize(1, 1, 0, true);
            TranslateModeSerializer.getInstance().Deserialize();
            Assert.Equal(1, TranslateModeSerializer.getInstance().getSaveMethod());
            Assert.True(TranslateModeSerializer.getInstance().getAlwaysAsk());
        }

        /// <summary>A file as a reader listing gives it, its braille in the tmp file.</summary>
        internal static InterialFile DeviceFile(string name, TranslatorID translatorID, byte[] braille)
        {
            // "N" formats the GUID as 32 hex digits with no hyphens, and that string also names
            // the tmp file addDeviceFile reads.
            byte[] guid = Encoding.ASCII.GetBytes(Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(PathManager.tmpFile(Encoding.ASCII.GetString(guid)), braille);
            return new InterialFile(guid, name, new byte[] { 1 }, translatorID, DateTime.Now, braille.Length, 1);
        }

        [Fact]
        public void DeviceFile_BackTranslatedIntoTheLibrary()
        {
            // Traced: .txt cells 1,3,0,9,0xFF,45 give "ab c\r\nx". The .brf cells 0xFF,0xF6,0xFF
            // give a form feed, and a lone 0xFF gives "\r\n".
            InterialFile txt = DeviceFile("song.txt", new TranslatorID(1, 1, 0), new byte[] { 1, 3, 0, 9, 0xFF, 45 });
            InterialFile brf = DeviceFile("song.brf", new TranslatorID(1, 1, 0), new byte[] { 1, 0xFF, 0xF6, 0xFF, 3, 0xFF, 9 });

            Assert.True(FileManager.getInstance().addDeviceFile(txt));
            Assert.True(FileManager.getInstance().addDeviceFile(brf));

            Assert.Equal("ab c\r\nx", File.ReadAllText(PathManager.interialFile(txt.getGuid())));
            Assert.Equal("a\fb\r\nc", File.ReadAllText(PathManager.interialFile(brf.getGuid())));
            Assert.NotNull(find(txt.getGuid()));
            // Adding a file whose GUID is already in the library returns false.
            Assert.False(FileManager.getInstance().addDeviceFile(txt));
        }

        /// <summary>
        /// Writes a row straight into the database with status 70000 and translator ID -1. Reading
        /// it back must give status 1 and translator number 0, while the date string is kept
        /// unchanged.
        /// </summary>
        [Fact]
        public void StoredRow_UnreadableStatusAndTranslatorIdFallBack()
        {
            string guid = Guid.NewGuid().ToString("N");
            // The text file is written first, so the row points at an existing file.
            File.WriteAllText(PathManager.interialFile(guid), "row");
            using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + PathManager.dbPath("dbFiles.sqlite") + ";Version=3;"))
            {
                cnn.Open();
                // No column list is given, so the values must follow the table's column order,
                // with the date bound to both date columns.
                SQLiteCommand command = new SQLiteCommand("insert into fileList values (@guid, @path, @status, @id, @name, @braille, @date, @date)", cnn);
                command.Parameters.AddWithValue("@guid", guid);
                command.Parameters.AddWithValue("@path", "");
                command.Parameters.AddWithValue("@status", 70000);
                command.Parameters.AddWithValue("@id", -1);
                command.Parameters.AddWithValue("@name", "row.txt");
                command.Parameters.AddWithValue("@braille", "01");
                command.Parameters.AddWithValue("@date", "2024-01-02 03:04:05");
                command.ExecuteNonQuery();
            }

            InterialFile row = DBManager.getInstance().getFileList().Find(f => f.getGuid() == guid);

            Assert.Equal(1, row.getStatus());
            Assert.Equal(0u, row.getTranslatorID().toNumber());
            Assert.Equal("2024-01-02 03:04:05", row.ModificationDate);
        }

        /// <summary>Replaces a shipped table file for one action, then restores it.</summary>
        private static void withTableFile(string name, string content, Action action)
        {
            string path = PathManager.computerTable(name);
            string saved = File.ReadAllText(path);
            try
            {
                if (content == null)
                    File.Delete(path);
                else
                    File.WriteAllText(path, content);
                TranslationDicManager.getInstance().init();
                action();
            }
            finally
            {
                File.WriteAllText(path, saved);
                TranslationDicManager.getInstance().init();
            }
        }

        [Fact]
        public void ComputerTables_UnparsableIdAndMissingTableFile()
        {
            // A table id that does not parse as a number ("one") is read as 0, and a file opened
            // under it gets the single-cell name { 0 }.
            withTableFile("List.xml", "<List><Lang><name>Computer Braille</name><id>one</id></Lang></List>", () =>
            {
                Assert.Equal(0, TranslationDicManager.getInstance().getMethod(TranslationDicManager.TranslateMethods.tm_Computer).getTables()[0].ID);
                InterialFile file = FileManager.getInstance().addNewFile(ProgramFixture.SourceFile("noid.txt", "ab"), TranslationDicManager.DefaultID);
                Assert.Equal(new byte[] { 0 }, file.getTranslatedNameArray());
            });

            // With the table file deleted, each character becomes 0 while "\n" still becomes 0xFF,
            // so "ab\nc" gives 0,0,0xFF,0.
            withTableFile("t01t.txt", null, () =>
            {
                InterialFile file = FileManager.getInstance().addNewFile(ProgramFixture.SourceFile("notable.txt", "ab\nc"), TranslationDicManager.DefaultID);
                Assert.Equal(new byte[] { 0, 0, 0xFF, 0 }, File.ReadAllBytes(PathManager.translatedFile(file.getGuid())));
            });
        }
    }
}
