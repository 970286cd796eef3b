/*
 * Checks that the program runs from the drive it was licensed for. Certification reads the third
 * line of a hidden .ini file at the root of the drive the application runs from. It decodes that
 * line with DataEncryption.Code01_Decode and accepts only if the result equals the identifier
 * DriveDataAccess gives for that drive. Create writes the file, with the encoded identifier on the
 * third line between fixed filler lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace IxdeNo
{
    class License
    {
        #region Fields
        public static string LicenseFileName = "obvemexSys";
        #endregion

        #region Methods
        public static bool Certification()
        {
            // The first two characters of the base directory, such as C: for a folder on drive C.
            // They give both the folder of the license file and the drive whose identifier is
            // compared.
            string driveLetter = AppDomain.CurrentDomain.BaseDirectory.Substring(0, 2);
            string LicenseData = LicenseFile_Read(driveLetter);

            // An empty result, from a missing file or one with fewer than three lines, fails here
            // before decoding, which would throw on an empty string.
            if (LicenseData.Length == 0)
                return false;


            string deriveCode = DataEncryption.Code01_Decode(LicenseData);
            string licenseUserCode = DriveDataAccess.getDriveSerialNumber(driveLetter);

            if (deriveCode == licenseUserCode)
                return true;

            return false;
        }

        /// <summary>
        /// Only the third line, at index 2, carries the license data; a shorter array throws and is
        /// turned into an empty string.
        /// </summary>
        private static string LicenseFile_Read(string driveName)
        {
            string[] fileData = new string[0];

            FileRead(driveName, LicenseFileName, out fileData);

            string filedata;
            try
            {
                filedata = fileData[2];
            }
            catch
            {
                return "";
            }

            return filedata;
        }
        /// <summary>
        /// Grows the array by one element per line read, copying the earlier lines into each new
        /// array. A missing or empty file leaves a one-element array holding null.
        /// </summary>
        private static void FileRead(string strPath, string strFilename, out string[] FileData)
        {

            string strIniFilePath = "\\" + strFilename + ".ini";
            string[] WriteData = new string[1];
            string FilePath = strPath + strIniFilePath;

            if (File.Exists(FilePath))
            {

                StreamReader fileReader = new StreamReader(FilePath, Encoding.Default);
                int loop = 1;

                while (fileReader.Peek() != -1)
                {
                    //読み込んだファイルを一行ずつ読み込む
                    string line = fileReader.ReadLine();

                    WriteData.CopyTo(WriteData = new string[loop], 0);
                    try
                    {
                        WriteData[loop - 1] = line;
                    }
                    catch
                    {
                        WriteData[loop - 1] = "";
                    }
                    loop++;

                }
                fileReader.Close();
            }
            FileData = WriteData;
        }

        #region LicenseFileCreate
        public static void Create(string driveName, string data)
        {
            string[] saveData;

            saveData = new string[5];
            saveData[0] = "Sample Devices Inc. 01";
            saveData[1] = "Do not remove or modify the this file";
            saveData[2] = data;
            saveData[3] = "asgshsfgrjdfgydhdthdfgzdaweravbahsadrtagadfh";
            saveData[4] = "aw3098gak;pw934agfaps0ew493jaosei48aflei";

            FileWrite(driveName, LicenseFileName, saveData);
        }
        /// <summary>
        /// An existing file is deleted first, because Windows refuses to open a hidden file for
        /// overwriting. Any exception while writing is caught and dropped, so a failed write is
        /// silent to the caller.
        /// </summary>
        private static void FileWrite(string strPath, string strFilename, string[] WriteData)
        {

            string strIniFilePath = "\\" + strFilename + ".ini";
            string FilePath = strPath + strIniFilePath;
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }

            try
            {
                StreamWriter SaveWriter = new StreamWriter(FilePath, false, Encoding.Default);

                //書き込むデータ一行ずつ書き込む
                for (int i = 0; i < WriteData.Length; i++)
                {
                    SaveWriter.WriteLine(WriteData[i]);
                }
                SaveWriter.Close();
                // The file is marked hidden only after the writer has been closed.
                File.SetAttributes(
                FilePath,
                System.IO.FileAttributes.Hidden
                );
            }
            catch
            {
            }
        }
        #endregion
        #endregion
    }
}
