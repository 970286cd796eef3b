/*
 * Checks that the settings backup round-trips the shared static CommonData fields through a file.
 * SetAll fills every field from a few inputs, the test saves one set, overwrites the fields with
 * another and reads back. The second test writes a hand-made file with a bad entry and checks how
 * far loading gets. The tests mutate global state, so the "Program" collection keeps xUnit from
 * running them in parallel with others in it.
 */
using System.IO;
using Xunit;

namespace Elrevio.Tests
{
    [Collection("Program")]
    public class SettingsTests
    {
        /// <summary>
        /// Each field is derived from the inputs, so two calls with different values change every
        /// field. For example, 7 gives Left 7.5, Top 8, Width 607, Height 307, GraphDataCount 1007
        /// and, being odd, the "0.00" format.
        /// </summary>
        private static void SetAll(string name, int samplingTime, double scaleMax, CommonData.ModelList model)
        {
            CommonData.TempFolderName = "TempFolder";
            CommonData.Name = name;
            CommonData.ComPortName = "COM" + samplingTime;
            CommonData.SamplingTime = samplingTime;
            CommonData.BackUp_frmMain.Left = samplingTime + 0.5;
            CommonData.BackUp_frmMain.Top = samplingTime + 1;
            CommonData.BackUp_frmMain.Width = samplingTime + 600;
            CommonData.BackUp_frmMain.Height = samplingTime + 300;
            CommonData.BackUp_frmMain.GraphDataCount = samplingTime + 1000;
            CommonData.BackUp_frmMain.GraphCh1_ScaleMax = scaleMax;
            CommonData.BackUp_frmMain.GraphCh1_ScaleMin = -scaleMax;
            CommonData.MeasurementDigit = samplingTime % 2 == 0 ? "0.0" : "0.00";
            CommonData.SelectModel = model;
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            SetAll("Tank", 7, 18.5, CommonData.ModelList.SGSeries);
            CommonData.BackUp.File_Write();
            // Overwriting after the save proves the later values come from the file, not from
            // memory.
            SetAll("Other", 60, 14, CommonData.ModelList.SPSeries);

            Assert.True(CommonData.BackUp.File_Read());

            Assert.Equal("Tank", CommonData.Name);
            Assert.Equal("COM7", CommonData.ComPortName);
            Assert.Equal(7, CommonData.SamplingTime);
            Assert.Equal(7.5, CommonData.BackUp_frmMain.Left);
            Assert.Equal(8, CommonData.BackUp_frmMain.Top);
            Assert.Equal(607, CommonData.BackUp_frmMain.Width);
            Assert.Equal(307, CommonData.BackUp_frmMain.Height);
            Assert.Equal(1007, CommonData.BackUp_frmMain.GraphDataCount);
            Assert.Equal(18.5, CommonData.BackUp_frmMain.GraphCh1_ScaleMax);
            Assert.Equal(-18.5, CommonData.BackUp_frmMain.GraphCh1_ScaleMin);
            // 7 is odd, so SetAll chose "0.00".
            Assert.Equal("0.00", CommonData.MeasurementDigit);
            Assert.Equal(CommonData.ModelList.SGSeries, CommonData.SelectModel);
        }

        [Fact]
        public void AnUnreadableEntryStopsTheLoadingThere()
        {
            SetAll("Before", 60, 14, CommonData.ModelList.SPSeries);
            // Every entry before "SamplingTime=ten" is valid, and "Left=5" follows it.
            File.WriteAllLines(Path.Combine(CommonData.AppPath, "system_P022.ini"),
                new[] { "Temp=TempFolder", "Name=Tank", "ComPortName=COM3", "SamplingTime=ten", "Left=5" });

            CommonData.BackUp.File_Read();

            Assert.Equal("Tank", CommonData.Name);
            Assert.Equal("COM3", CommonData.ComPortName);
            // SamplingTime and the later Left keep SetAll's values of 60 and 60.5, so nothing from
            // the bad line onward was applied.
            Assert.Equal(60, CommonData.SamplingTime);
            Assert.Equal(60.5, CommonData.BackUp_frmMain.Left);
        }
    }
}
