/*
 * Tests Settings against a fresh database: each test instance deletes Settings.db beside the
 * assembly, points HOME at a new temporary folder and constructs Settings, so every test begins
 * with a first run whose folders land under that folder. The tests check the first-run defaults
 * and a second start, congregations with their recordings folders, the mapping from culture and
 * language name to MEPS codes, and per-channel values. Dispose restores HOME and removes the
 * temporary folder.
 */
using MA.Misc;
using Xunit;

// Settings keeps its database path, ErrorManager its log and the tests change the working folder:
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MA.Tests
{
    /// <summary>
    /// Each test starts from a first run on a new Settings.db (beside MA.exe, as the program
    /// names it) with the user's folder and MediaLocation in a temporary folder.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        static readonly string DbFile = Path.GetDirectoryName(typeof(Settings).Assembly.Location) + "\\Settings.db";
        /// <summary>
        /// A new, uniquely named folder for each test instance; xUnit creates one instance per
        /// test, so no test sees another's files.
        /// </summary>
        readonly string temp = Directory.CreateTempSubdirectory().FullName;
        readonly string home = Environment.GetEnvironmentVariable("HOME");
        readonly Settings settings;

        public SettingsTests()
        {
            // Deleting a missing file is not an error, so a first run needs no database here; the
            // delete makes every test start with the first-run defaults.
            File.Delete(DbFile);
            // The first run makes its folders under the user's documents folder, $HOME/Documents here.
            Environment.SetEnvironmentVariable("HOME", Path.Combine(temp, "home"));
            Directory.CreateDirectory(Path.Combine(temp, "home", "Documents"));
            settings = new Settings();
            // Moves media into the temporary folder, so the congregation folders stay inside it
            // and Dispose removes them.
            settings.UpdateSetting("MediaLocation", Path.Combine(temp, "media"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// Reads MediaLocation back from Settings, so with MediaLocation &lt;temp&gt;\media the
        /// name North gives &lt;temp&gt;\media\MA\Recordings\North.
        /// </summary>
        string RecordingsFolder(string name)
        {
            return settings.GetSetting("MediaLocation") + "\\MA\\Recordings\\" + name;
        }

        [Fact]
        public void FirstRunCreatesTheDefaultsAndASecondStartKeepsThem()
        {
            void AssertDefaults(Settings s)
            {
                Assert.Equal(new[] { "English", "Português" }, s.GetAllLanguages());
                Assert.Equal("pt-PT", s.GetCulture("T"));
                Assert.Equal("Ch 16", Settings.GetChannelValue("in16", "Label"));
                Assert.Equal("4", Settings.GetChannelValue("in01", "Max"));
                Assert.Equal("-6", Settings.GetChannelValue("in01", "Min"));
                Assert.Equal("1.0", Settings.GetChannelValue("in01", "Gap"));
                Assert.Equal("Ch 8", Settings.GetChannelValue("out08", "Label"));
                // Output channels have a label but an empty Max, and out09 gives an empty string.
                Assert.Equal("", Settings.GetChannelValue("out08", "Max"));
                Assert.Equal("", Settings.GetChannelValue("out09", "Label"));
                Assert.Equal("BehringerXR", s.GetSetting("VolProtocol"));
                Assert.Equal("True", s.GetSetting("Startup"));
                Assert.Equal("3", s.GetSetting("MonthsToDelete"));
                Assert.Equal("Preset 4", s.GetSetting("PtzPreset4Name"));
                Assert.Equal(FileVersionOfMA(), s.GetSetting("SoftwareVersion"));
            }

            AssertDefaults(settings);
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Assert.StartsWith(temp, documents);
            Assert.True(Directory.Exists(documents + "\\MA\\Recordings\\"));
            Assert.Equal("E", Settings.CurrentCongregationMEPSLanguage);

            // An older stored version for the second start: AssertDefaults then shows it is set
            // back to the assembly's file version, while MediaLocation is kept and English appears
            // only once.
            settings.UpdateSetting("SoftwareVersion", "0.0.0.1");
            var second = new Settings();

            AssertDefaults(second);
            Assert.Equal(Path.Combine(temp, "media"), second.GetSetting("MediaLocation"));
            Assert.Single(second.GetAllLanguages(), "English");
        }

        static string FileVersionOfMA()
        {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(Settings).Assembly.Location).FileVersion;
        }

        [Fact]
        public void CongregationsAreAddedListedAndDeletedWithTheirOwnFolder()
        {
            // InsertCongregation returns 0 on success and 1 for a name already present, even with
            // another language; each added name gets its own recordings folder.
            Assert.Equal(0, settings.InsertCongregation("North", "Português", "1234"));
            Assert.Equal(0, settings.InsertCongregation("South", "English", ""));
            Assert.Equal(1, settings.InsertCongregation("North", "English", ""));
            Assert.True(Directory.Exists(RecordingsFolder("North")));
            Assert.True(Directory.Exists(RecordingsFolder("South")));

            var congregations = settings.GetCongregations();
            Assert.Equal(new[] { "North", "South" }, congregations.Select(c => c.Name));
            Assert.Equal("Português", congregations[0].Language);
            Assert.Equal("1234", congregations[0].Password);
            Assert.Equal("T", settings.GetLanguageMEPSbyName(congregations[0].Language));

            // DeleteCongregation takes the stored Id, removes the congregation and its folder and
            // returns 0; an Id that matches nothing returns 1 and leaves the list unchanged.
            Assert.Equal(0, settings.DeleteCongregation(congregations[1].Id));
            Assert.Equal(new[] { "North" }, settings.GetCongregationNames());
            Assert.False(Directory.Exists(RecordingsFolder("South")));
            Assert.True(Directory.Exists(RecordingsFolder("North")));

            Assert.Equal(1, settings.DeleteCongregation("999"));
            Assert.Equal(new[] { "North" }, settings.GetCongregationNames());
        }

        [Fact]
        public void LanguagesMatchACulturePrefixAndFallBackToEnglish()
        {
            // A culture prefix maps to a MEPS code, so pt gives T; a prefix or name with no match,
            // such as de or Deutsch, falls back to E.
            Assert.Equal("T", settings.GetMepsBySystem("pt"));
            Assert.Equal("E", settings.GetMepsBySystem("en"));
            Assert.Equal("E", settings.GetMepsBySystem("de"));
            Assert.Equal("T", settings.GetLanguageMEPSbyName("Português"));
            Assert.Equal("E", settings.GetLanguageMEPSbyName("Deutsch"));
            Assert.Equal("Translations\\T.xaml", settings.GetTranslationFileByMeps("T"));
        }

        [Fact]
        public void ChannelValuesAreUpdatedPerChannel()
        {
            // Values are kept per channel: changing in07 leaves in08 at its default of 1.0, and
            // Visible defaults to False.
            Settings.UpdateChannelValue("in07", "Gap", "2.5");
            Settings.UpdateChannelValue("out03", "Visible", "True");

            Assert.Equal("2.5", Settings.GetChannelValue("in07", "Gap"));
            Assert.Equal("1.0", Settings.GetChannelValue("in08", "Gap"));
            Assert.Equal("True", Settings.GetChannelValue("out03", "Visible"));
            Assert.Equal("False", Settings.GetChannelValue("in03", "Visible"));
        }
    }
}
