using MA.Misc;
using Xunit;

namespace MA.Tests
{
    public class ErrorManagerTests
    {
        /// <summary>
        /// This is the same path ErrorManager writes to: the folder of the assembly holding
        /// ErrorManager.
        /// </summary>
        public static readonly string LogFile = Path.Combine(Path.GetDirectoryName(typeof(ErrorManager).Assembly.Location), "ErrorLog.txt");

        [Fact]
        public void AnErrorIsAppendedToTheLogAndCleanLogEmptiesIt()
        {
            // Cleaned first so the pattern can anchor at the start of the file.
            ErrorManager.CleanLog();

            new ErrorManager(1, "   at First.Place()", "first error");
            new ErrorManager(1, "   at Second.Place()", "second error");

            string log = File.ReadAllText(LogFile);
            // \r?\n accepts either newline, and .* skips the second entry's time.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \[1\] first error\r?\n   at First\.Place\(\)\r?\n.*\[1\] second error\r?\n   at Second\.Place\(\)\r?\n$", log);

            ErrorManager.CleanLog();
            Assert.Equal("", File.ReadAllText(LogFile));
        }
    }
}
