/*
 * Saves and restores the application's settings as an ordered list of lines in one settings file
 * inside a given folder. The settings live in CommonData's static fields. File_Write collects the
 * current values into a list and passes it to FileManager for writing. File_Read has FileManager
 * read the list back and copies each entry into CommonData by its position. Both work on the same
 * shared static state, so a later read restores whatever CommonData held at write time.
 */
using System;
using System.Collections.Generic;

namespace Elrevio
{
    class BackUpData
    {
        #region Fields
        /// <summary>
        /// Both fields are set by the constructor and passed unchanged to every FileManager call.
        /// </summary>
        private string _FileName = "-";
        private string _Path = "";
        #endregion
        #region [ Constructor ]
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="fileName">Name of the settings file</param>
        public BackUpData(string path, string fileName)
        {
            _Path = path;
            _FileName = fileName;
        }

        #endregion

        #region [ Public Method ]

        /// <summary>
        /// Returns false when reading the file or applying its values throws, and true otherwise.
        /// File_ReadDataSet catches its own parse errors and stops quietly, so a file with too few
        /// or bad entries still returns true, with only the leading settings applied.
        /// </summary>
        public bool File_Read()
        {
            List<string> dataList;
            FileManager fileIO = new FileManager();

            try
            {
                fileIO.Read_SettingFile(_Path, _FileName, out dataList);
                File_ReadDataSet(dataList);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Values are taken by position, so this sequence and the one in File_WriteDataSet must
        /// stay in step. Adding an entry to one without giving it the same place in the other
        /// shifts every later value onto the wrong setting.
        /// </summary>
        private void File_ReadDataSet(List<string> dataList)
        {
            int loop = 0;
            // Each step ends the whole method at the first missing or unparsable entry, leaving
            // that setting and all later ones at their current values. For example, a list of
            // three entries sets the folder, name and port and leaves SamplingTime unchanged.
            try { CommonData.TempFolderName = dataList[loop]; }
            catch { return; }
            loop = loop + 1;
            try { CommonData.Name = dataList[loop]; }
            catch { return; }
            loop = loop + 1;
            try { CommonData.ComPortName = dataList[loop]; }
            catch { return; }
            loop = loop + 1;
            // Numbers are parsed with the current culture, the same culture ToString uses when
            // File_WriteDataSet writes them.
            try { CommonData.SamplingTime = int.Parse(dataList[loop]); }
            catch { return; }
            loop = loop + 1;
            try { CommonData.BackUp_frmMain.Left = double.Parse(dataList[loop]); }
            catch { return; }
            loop = loop + 1;
            try { CommonData.BackUp_frmMain.Top = double.Parse(dataList[loop]); }
            catch { return; }
            loop = loop + 1;
            try { CommonData.BackUp_frmMain.Width = double.Parse(dataList[loop]); }
            catch { return; }
            loop = loop + 1;
            try { CommonData.BackUp_frmMain.Height = double.Parse(dataList[loop]); }
            catch { return; }
            loop = loop + 1;
            try { CommonData.BackUp_frmMain.GraphDataCount = int.Parse(dataList[loop]); }
            catch { return; }
            loop = loop + 1;
            try { CommonData.BackUp_frmMain.GraphCh1_ScaleMax = double.Parse(dataList[loop]); }
            catch { return; }
            loop = loop + 1;
            try { CommonData.BackUp_frmMain.GraphCh1_ScaleMin = double.Parse(dataList[loop]); }
            catch { return; }
            loop = loop + 1;
            try { CommonData.MeasurementDigit = dataList[loop]; }
            catch { return; }
            loop = loop + 1;
            // Enum.Parse accepts the member name that File_WriteDataSet writes, such as SCSeries,
            // and throws on unknown text, which ends reading at this point.
            try { CommonData.SelectModel = (CommonData.ModelList)Enum.Parse(typeof(CommonData.ModelList), dataList[loop]); }
            catch { return; }
            loop = loop + 1;
            
        }

        /// <summary>
        /// Has no exception handling, so a failure inside FileManager's write reaches the caller.
        /// </summary>
        public void File_Write()
        {
            FileManager fileIO = new FileManager();
            List<string> dataList;

            File_WriteDataSet(out dataList);
            fileIO.Write_SettingFile(_Path, _FileName, dataList);
        }
        /// <summary>
        /// Each line is written as a key, an equals sign and the value, in the order
        /// File_ReadDataSet reads them back.
        /// </summary>
        private void File_WriteDataSet(out List<string> dataList)
        {
            dataList = new List<string>();
            dataList.Add("Temp=" + CommonData.TempFolderName);
            dataList.Add("Name=" + CommonData.Name);
            dataList.Add("ComPortName=" + CommonData.ComPortName);
            dataList.Add("SamplingTime=" + CommonData.SamplingTime.ToString());
            dataList.Add("Left=" + CommonData.BackUp_frmMain.Left.ToString());
            dataList.Add("Top=" + CommonData.BackUp_frmMain.Top.ToString());
            dataList.Add("Width=" + CommonData.BackUp_frmMain.Width.ToString());
            dataList.Add("Height=" + CommonData.BackUp_frmMain.Height.ToString());
            dataList.Add("GraphDataCount=" + CommonData.BackUp_frmMain.GraphDataCount.ToString());
            dataList.Add("GraphCh1ScaleMax=" + CommonData.BackUp_frmMain.GraphCh1_ScaleMax.ToString());
            dataList.Add("GraphCh1ScaleMin=" + CommonData.BackUp_frmMain.GraphCh1_ScaleMin.ToString());
            dataList.Add("MeasurementDigit=" + CommonData.MeasurementDigit);
            dataList.Add("SelectModel=" + CommonData.SelectModel.ToString());
            
            
            
        }
        #endregion
    }



}
