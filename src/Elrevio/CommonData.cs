/*
 * Holds the application's shared state as static members. These include user settings, window and
 * graph geometry, and the single Communication and CSVLogging instances that the rest of the
 * program reaches through this class. Device readings are not stored here; the measurement, unit
 * and model properties read them on each access from the communication object's current data
 * block. Initialize must run first, because it hooks the logger's data request to
 * Logging_DataRequest and creates BackUp, which stays null until then. After that, each logging
 * tick builds a row from the live readings and raises DataLogged.
 */
using System;
using System.Windows;

namespace Elrevio
{
    static class CommonData
    {

        #region [ Fields ]
        public static string Name = "";
        public static int SamplingTime = 60;
        public static string ComPortName = "";
        public static string MeasurementDigit = "0.000";
        /// <summary>
        /// Created when the class is first used and reached only through the members below, which
        /// start, stop and feed it.
        /// </summary>
        private static CSVLogging Logging = new CSVLogging();
        public static Communication Com1 = new Communication();
        public static int SlaveAddress = 1;

        public enum ModelList
        {
            SPSeries = 0,
            SCSeries = 1,
            SGSeries = 2,
            None = 3
        }

        public static ModelList SelectModel = ModelList.SPSeries;

        #endregion

        #region ■Communication

        #region [ Properties ]
        public static int TotalErrorCount
        {
            get { return Com1.TotalErrorCount; }
        }

        public static int TotalCommunicationCount
        {
            get { return Com1.TotalCommunicationCount; }
        }
        #endregion
        #endregion

        #region ■BackUp_frmMain ▽
        /// <summary>
        /// Serves only as a container for static fields, so the program has one shared set of
        /// window position, size and graph settings. The defaults give a 640 by 360 window plotting
        /// 1800 points on a 0 to 14 scale.
        /// </summary>
        public struct BackUp_frmMain
        {
            public static double Left = 0.0;
            public static double Top = 0.0;
            public static double Width = 640.0;
            public static double Height = 360.0;
            public static int GraphDataCount = 1800;
            public static double GraphCh1_ScaleMax = 14.0;
            public static double GraphCh1_ScaleMin = 0.0;
        }

        #endregion

        /// <summary>
        /// ProjectNo is set before BackUp is built, so the settings file is named system_ plus that
        /// code plus .ini and sits in the application's base folder. Call this once, because each
        /// call adds another DataRequest handler.
        /// </summary>
        public static void Initialize()
        {

            Logging.DataRequest += new MyDataRequestEventHandler(Logging_DataRequest);
            ProjectNo = "P022";
            BackUp = new BackUpData(AppPath, "system_" + ProjectNo + ".ini");

        }

        public static BackUpData BackUp;

        #region "■Main window"

        #region [ Properties ]
        /// <summary>
        /// Reaches through Com1 to the data block on every read, so the value always comes from the
        /// block held there now, including a fresh block after JallevanCOM.Clear.
        /// </summary>
        public static double MeasurementValue
        {
            get { return Com1._jallevanCOM.DataBlock.MeasurementValue;}
        }

        public static string MeasurementUnit
        {
            get { return Com1._jallevanCOM.DataBlock.MeasurementUnit; }
        }

        public static double TemperatureValue
        {
            get { return Com1._jallevanCOM.DataBlock.TemperatureValue; }
        }
        public static string TemperatureUnit
        {
            get { return Com1._jallevanCOM.DataBlock.TemperatureUnit; }
        }
        public static string ModelName
        {
            get { return Com1._jallevanCOM.DataBlock.ModelName; }
        }
        public static DateTime StartTime
        {
            get { return Logging.StartDate; }
        }
        public static Boolean IsLogging
        {
            get { return Logging.IsLogging; }
        }
        public static Boolean IsCommunication
        {
            get { return Com1.IsRunning; }
        }

        /// <summary>
        /// Any nonzero code counts as an error, negative codes included.
        /// </summary>
        public static Boolean IsCommunicationError
        {
            get { if (CommunicationErrorCode == 0) return false; else return true; }
        }

        public static int CommunicationErrorCode
        {
            get { return Com1.ErrorCode; }
        }



        /// <summary>
        /// Codes 0 and the 1000 to 1030 values listed here have fixed texts. Any other code, such
        /// as 5, becomes the words Slave Errorcode followed by that number. Every text is padded
        /// with a space on both sides.
        /// </summary>
        public static string GetErrorMessage()
        {
            string returnValue;
            int errorCode = CommunicationErrorCode;

            switch (errorCode)
            {
                case 0:
                    returnValue = " Normal ";
                    break;
                case 1000:
                    returnValue = " COM Port property illegal ";
                    break;
                case 1010:
                    returnValue = " COM Port does not open ";
                    break;
                case 1011:
                    returnValue = " COM Port illegal ";
                    break;
                case 1012:
                    returnValue = " COM Port opened ";
                    break;
                case 1020:
                    returnValue = " Send data illegal ";
                    break;
                case 1021:
                    returnValue = " Receive data illegal ";
                    break;
                case 1022:
                    returnValue = " Receive timeout ";
                    break;
                case 1030:
                    returnValue = " Communication busy ";
                    break;
                default:
                    returnValue = " Slave Errorcode : " + CommunicationErrorCode.ToString() + " ";
                    break;
            }

            return returnValue;

        }

        #endregion


        #region [ Public Method ]

        public static void LoggingStart()
        {
            // Name, model name and a six-digit year-month-day date are joined by underscores.
            // Until the device has sent its model name, ModelName is the data block's default
            // dash.
            string loggingFileName = CommonData.Name + "_" + ModelName + "_" + DateTime.Now.ToString("yyMMdd") + ".csv";
            Logging.Start(SamplingTime, loggingFileName);
        }

        public static void LoggingStop()
        {
            Logging.Stop();
        }
        #endregion
        #region [ Event method ]
        /// <summary>
        /// Builds one five-column row: the time, the measurement with three decimals (0.5 becomes
        /// 0.500), its unit, the temperature with one decimal (25.34 becomes 25.3) and its unit.
        /// The unit columns have empty headers. DataLogged is raised after the row is passed to the
        /// logger.
        /// </summary>
        private static void Logging_DataRequest(DateTime nowTime)
        {
            string[] name = new string[] { "Time", "Measure", "", "Temperature", "" };
            string[] data = new string[] { DateTime.Now.ToLongTimeString(), MeasurementValue.ToString("#0.000"), MeasurementUnit, TemperatureValue.ToString("#0.0"), TemperatureUnit };

            Logging.SetData(name, data);
            if (DataLogged != null)
                DataLogged();
        }
        #endregion


        #region ▽[ Delegate ]

        public static event MyEventHandler DataLogged;
        #endregion
        #endregion

        #region ■TempFolder control
        /// <summary>
        /// The application's base directory, which Initialize uses as the folder for the settings
        /// file.
        /// </summary>
        public static string AppPath 
        {
            get 
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
        public static string TempFolderName = "TempFolder";
        public static string ProjectNo = "NoName";

        /// <summary>
        /// Both methods run FileManager.TempFileCheck before creating or deleting the temp folder.
        /// </summary>
        public static void TempFolderCreate()
        {
            FileManager.TempFileCheck();
            FileManager.TempFolderCreate();
        }
        public static void TempFolderDelete()
        {
            FileManager.TempFileCheck();
            FileManager.TempFolderDelete();
        }

        #endregion

    }
}
