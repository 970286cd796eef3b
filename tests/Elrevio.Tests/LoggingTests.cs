using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Elrevio.Tests
{
    [Collection("Program")]
    public class LoggingTests
    {
        [Fact]
        public void LoggingWritesTheHeaderOnceThenRowsAndPublishesNumberedReadOnlyFiles()
        {
            string[] lines = ProgramFixture.LogFor(TimeSpan.FromSeconds(3.5), "Csv");

            Assert.Equal("Time,Measure,,Temperature,,", lines[0]);
            Assert.True(lines.Length >= 3, "expected at least two rows, got " + (lines.Length - 1));
            Assert.DoesNotContain(lines[0], lines.Skip(1));

            CommonData.LoggingStart();
            ProgramFixture.Pump(TimeSpan.FromSeconds(2), () => false);
            CommonData.LoggingStop();
            ProgramFixture.PublishedFile("Csv_" + CommonData.ModelName + "_" + DateTime.Now.ToString("yyMMdd") + "-02.csv");
        }

        [Fact]
        public void FilesLeftInTheTempFolderArePublishedAtStart()
        {
            string tempFolder = Path.Combine(Path.GetTempPath(), CommonData.TempFolderName);
            Directory.CreateDirectory(tempFolder);
            string leftName = "Left_" + Guid.NewGuid().ToString("N") + ".csv";
            File.WriteAllText(Path.Combine(tempFolder, leftName), "Time,\n");

            CommonData.TempFolderCreate();

            string published = ProgramFixture.PublishedFile(leftName.Replace(".csv", "-01.csv"));
            Assert.Equal("Time,\n", File.ReadAllText(published));
            Assert.False(File.Exists(Path.Combine(tempFolder, leftName)));
            FileManager.DeleteFile(published);
        }
    }
}
