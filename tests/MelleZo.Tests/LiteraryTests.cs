/*
 * Checks the Literary Braille method end to end: the listed methods, translating an opened text
 * file and its name, back-translating files as a reader hands them over, failure with tables that
 * are not loaded, a grade 1 round trip, and direct translator calls. Every test shares the
 * collection's ProgramFixture, so the folders, database and tables are set up once beforehand and
 * the singleton managers carry state from one test to the next.
 */
using System.IO;
using System.Linq;
using MelleZo;
using Xunit;

namespace MelleZo.Tests
{
    /// <summary>
    /// The Literary Braille method (method 2) through the brltrn stand-in and its tables: table 1
    /// plain, table 2 grade 1 with Computerid 1.
    /// </summary>
    [Collection("program")]
    public class LiteraryTests
    {
        private readonly ProgramFixture program;

        /// <summary>
        /// xUnit passes in the single fixture instance shared by the "program" collection, so
        /// constructing this class does not start the program again.
        /// </summary>
        public LiteraryTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void TranslationMode_ListsBothMethods()
        {
            // The order is checked as well as the names: Computer Braille comes first with ID 1,
            // then Literary Braille with ID 2.
            Assert.Equal(new[] { "Computer Braille", "Literary Braille" }, TranslationDicManager.getInstance().getMethods().Select(m => m.Name));
            Assert.Equal(new[] { 1, 2 }, TranslationDicManager.getInstance().getMethods().Select(m => m.ID));
        }

        [Fact]
        public void OpenTxt_LiteraryCellsWithLineMarks()
        {
            string source = ProgramFixture.SourceFile("Poem.txt", "Ab c\r\n\r\nxy");

            // TranslatorID(2, 1, 0) selects method 2, table 1.
            InterialFile file = FileManager.getInstance().addNewFile(source, new TranslatorID(2, 1, 0));

            // Traced from the expectation: "A" and "b" give 1 and 3 with no separate capital cell,
            // the space gives 0 and "c" gives 9. Each "\r\n" gives one 0xFF, so the blank line
            // produces two in a row. Then "x" and "y" give 45 and 61.
            Assert.Equal(new byte[] { 1, 3, 0, 9, 0xFF, 0xFF, 45, 61 }, File.ReadAllBytes(PathManager.translatedFile(file.getGuid())));
            Assert.Equal(new byte[] { 15, 21, 17, 13, 40, 30, 45, 30 }, file.getTranslatedNameArray());
        }

        [Fact]
        public void DeviceFile_LiteraryTextComesBack()
        {
            // 0xFF comes back as "\r\n" and the letters come back lower case. The 3300 cells of 1
            // check that a very long line comes back as 3300 'a' characters with no break put into
            // it.
            InterialFile file = PcLibraryTests.DeviceFile("verse.txt", new TranslatorID(2, 1, 0), new byte[] { 1, 3, 0, 9, 0xFF, 45, 61 });
            InterialFile longLine = PcLibraryTests.DeviceFile("long.txt", new TranslatorID(2, 1, 0), Enumerable.Repeat((byte)1, 3300).ToArray());

            FileManager.getInstance().addDeviceFile(file);
            FileManager.getInstance().addDeviceFile(longLine);

            Assert.Equal("ab c\r\nxy", File.ReadAllText(PathManager.interialFile(file.getGuid())));
            Assert.Equal(new string('a', 3300), File.ReadAllText(PathManager.interialFile(longLine.getGuid())));
        }

        /// <summary>
        /// Translators built on "none.txt", a table that is not loaded, must return false in both
        /// directions and leave the braille and text already written for the file byte for byte
        /// unchanged.
        /// </summary>
        [Fact]
        public void TableNotLoaded_TranslateFileFailsAndKeepsTheFiles()
        {
            InterialFile file = FileManager.getInstance().addNewFile(ProgramFixture.SourceFile("kept.txt", "kept"), new TranslatorID(2, 1, 0));
            // Read before the failing calls so any rewrite would show up in the comparison.
            byte[] braille = File.ReadAllBytes(PathManager.translatedFile(file.getGuid()));

            Assert.False(new DBTranslator(new TranslatorID(2, 1, 0), "none.txt", "none.txt", "none.txt", 0, 0).translateFile(file));
            Assert.False(new DBBackTranslator(new TranslatorID(2, 1, 0), "none.txt", "none.txt", "none.txt", 0, 0).translateFile(file));

            Assert.Equal(braille, File.ReadAllBytes(PathManager.translatedFile(file.getGuid())));
            Assert.Equal("kept", File.ReadAllText(PathManager.interialFile(file.getGuid())));
        }

        /// <summary>
        /// Table 2 (grade 1): translating the text and then back-translating the braille it
        /// produced must give back exactly the original, "\r\n" included.
        /// </summary>
        [Fact]
        public void GradeOne_RoundTripsWithoutPrefixOrLoss()
        {
            InterialFile opened = FileManager.getInstance().addNewFile(ProgramFixture.SourceFile("g1.txt", "first line\r\nsecond"), new TranslatorID(2, 2, 0));
            byte[] braille = File.ReadAllBytes(PathManager.translatedFile(opened.getGuid()));
            // The braille produced by the forward translation is fed in as a device file, so the
            // reverse path reads exactly those bytes.
            InterialFile back = PcLibraryTests.DeviceFile("g1back.txt", new TranslatorID(2, 2, 0), braille);

            FileManager.getInstance().addDeviceFile(back);

            Assert.Equal("first line\r\nsecond", File.ReadAllText(PathManager.interialFile(back.getGuid())));
        }

        [Fact]
        public void ComputerIdAboveZero_NamesThroughTheComputerTable()
        {
            // Both builders are asked for method 2, table 2.
            ITranslator translator = TranslatorBuilder.getInstance().getTranslator(new TranslatorID(2, 2, 0));
            IBackTranslator backTranslator = BackTranslatorBuilder.getInstance().GetBackTranslator(new TranslatorID(2, 2, 0));

            // "\n" maps to 0xFF and capital "B" gives cell 3 with no added cell, so the back
            // translation returns "a\nb" in lower case. Both translators are closed at the end.
            Assert.Equal(new byte[] { 1, 0xFF, 3 }, translator.translateText("a\nB"));
            Assert.Equal("a\nb", backTranslator.translateBraille(new byte[] { 1, 0xFF, 3 }));
            translator.close();
            backTranslator.close();
        }
    }
}
