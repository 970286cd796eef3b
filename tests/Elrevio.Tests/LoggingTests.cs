/*
 * Logging tests sharing the Program fixture with the meter tests, so the static CommonData state
 * is initialised once and these tests do not run in parallel with them. They check that a logged
 * CSV starts with one header followed by rows, and that stopping publishes it into AppPath
 * read-only with a numbered suffix. A second session on the same day takes the next number, and a
 * change of date splits the log into one file per day. Files left in the temp folder are published
 * when it is created.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Elrevio.Tests
{
    [Collection("Program")]
    public class LoggingTests
    {
        [Fact]
        public void LoggingWritesTheHeaderOnceThenRowsAndPublishesNumberedReadOnlyFiles()
        {
            // With a one-second sampling time, 3.5 s of logging gives at least two rows.
            string[] lines = ProgramFixture.LogFor(TimeSpan.FromSeconds(3.5), "Csv");

            // The empty header cells sit over the unit columns that follow the measurement and the
            // temperature in each row.
            Assert.Equal("Time,Measure,,Temperature,,", lines[0]);
            Assert.True(lines.Length >= 3, "expected at least two rows, got " + (lines.Length - 1));
            Assert.DoesNotContain(lines[0], lines.Skip(1));

            // A second session on the same day under the same name must be published with the
            // suffix -02.
            CommonData.LoggingStart();
            ProgramFixture.Pump(TimeSpan.FromSeconds(2), () => false);
            CommonData.LoggingStop();
            ProgramFixture.PublishedFile("Csv_" + CommonData.ModelName + "_" + DateTime.Now.ToString("yyMMdd") + "-02.csv");
        }

        [Fact]
        public void ANewDayPublishesTheDaysFileAndGoesOnInOneNamedForTheNewDay()
        {
            // Removing earlier Day files lets the numbering start again at -01.
            foreach (string old in Directory.GetFiles(CommonData.AppPath, "Day_*.csv"))
                FileManager.DeleteFile(old);
            CommonData.Name = "Day";
            // 00:00:00 is the only multiple, and the timer skips it: rows come from the calls below.
            CommonData.SamplingTime = 86400;
            // Fetches the private static logger and its non-public Sampling method, so the test
            // can feed it timestamps directly instead of waiting for the clock.
            object logging = typeof(CommonData).GetField("Logging", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            MethodInfo sampling = typeof(CSVLogging).GetMethod("Sampling", BindingFlags.NonPublic | BindingFlags.Instance);
            DateTime today = DateTime.Now;

            CommonData.LoggingStart();
            sampling.Invoke(logging, new object[] { today });
            sampling.Invoke(logging, new object[] { today.AddDays(1) });
            CommonData.LoggingStop();

            string prefix = "Day_" + CommonData.ModelName + "_";
            // Each day's file holds the header and the single row sampled on that day.
            Assert.Equal(2, File.ReadAllLines(ProgramFixture.PublishedFile(prefix + today.ToString("yyMMdd") + "-01.csv")).Length);
            Assert.Equal(2, File.ReadAllLines(ProgramFixture.PublishedFile(prefix + today.AddDays(1).ToString("yyMMdd") + "-01.csv")).Length);
        }

        [Fact]
        public void TwoPublishesInARowMoveBothFiles()
        {
            // Makes sure the temp folder exists before files are written straight into it.
            CommonData.TempFolderCreate();
            string[] names = { "First_" + Guid.NewGuid().ToString("N") + ".csv", "Second_" + Guid.NewGuid().ToString("N") + ".csv" };
            foreach (string name in names)
                File.WriteAllText(Path.Combine(FileManager.TempFolderPath, name), "Time,\n");

            FileManager.FilePublish(names[0]);
            FileManager.FilePublish(names[1]);

            // PublishedFile waits for each -01 file and asserts that it exists, which checks that
            // the second publish did not lose the first.
            foreach (string name in names)
                FileManager.DeleteFile(ProgramFixture.PublishedFile(name.Replace(".csv", "-01.csv")));
        }

        [Fact]
        public void FilesLeftInTheTempFolderArePublishedAtStart()
        {
            // Puts a file in the temp folder before TempFolderCreate runs, as if an earlier
            // session had left it there.
            string tempFolder = Path.Combine(Path.GetTempPath(), CommonData.TempFolderName);
            Directory.CreateDirectory(tempFolder);
            string leftName = "Left_" + Guid.NewGuid().ToString("N") + ".csv";
            File.WriteAllText(Path.Combine(tempFolder, leftName), "Time,\n");

            CommonData.TempFolderCreate();

            string published = ProgramFixture.PublishedFile(leftName.Replace(".csv", "-01.csv"));
            Assert.Equal("Time,\n", File.ReadAllText(published));
            // The leftover is moved, not copied.
            Assert.False(File.Exists(Path.Combine(tempFolder, leftName)));
            FileManager.DeleteFile(published);
        }
    }
}
