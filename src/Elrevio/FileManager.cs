/*
 * Handles settings files and measurement CSV files on disk. Measurement rows are first appended to
 * a folder under the system temp path, held in the static TempFolderPath. Publish later moves a
 * finished file beside the executable under a numbered name and marks it read-only. FilePublish
 * runs Publish on a background thread, one at a time. TempFileCheck publishes any files left in
 * the temp folder. Settings files are read as key=value lines, and only the values are kept, in
 * line order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Threading;

namespace Elrevio
{
    public class FileManager
    {
        /// <summary>
        /// Empty until TempFolderCreate or TempFileCheck sets it. Write_CSV creates the folder when
        /// it is still empty, while Publish uses it as it stands.
        /// </summary>
        public static string TempFolderPath = "";
        /// <summary>
        /// ApplicationPathを返す
        /// </summary>
        public static string AppPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

//*************************************************************************************************
        /// <summary>
        /// 読み込みデータ及び設定ファイルを読み込む
        /// </summary>
        /// <param name="strPath">設定ファイルパス（記載無しで本体に保存しているパスを使用する）</param>
        /// <param name="strFilename">設定ファイル名（記載無しでCommonData.cs登録のファイル名を記載する）</param>
        /// <returns>設定ファイルの読込み結果</returns>
        public bool Read_SettingFile(string strPath, string strFilename, out List<String> FileData)
        {
            bool blnSetting = false;
            
            string strFilePath;
            strFilePath = strPath + "\\" + strFilename;

            List<String> tmpFileData = new List<String>();
            if (File.Exists(strFilePath))
            {
                blnSetting = true;
                StreamReader sr = new StreamReader(strFilePath,Encoding.Default);
                // ファイル終端まで処理を繰り返す
                while (sr.Peek() != -1)
                {
                    // Splits at the first '=' only, so "Key=a=b" yields "a=b". A line without '='
                    // gives a single element, and the caught index error stores "" so every line
                    // still takes one slot in the list.
                    string[] arrData = sr.ReadLine().Split(new char[] { '=' }, 2);
                    try
                    {
                        tmpFileData.Add(arrData[1]);
                    }
                    catch
                    {
                        tmpFileData.Add("");
                    }
                }

                sr.Close();
            }
            else
            {
                // 設定ファイルがなかった場合
                blnSetting = false;
            }

            // When the file is missing the method returns false with an empty list.
            FileData = tmpFileData;
            return blnSetting;
        }
        //*************************************************************************************************
        /// <summary>
        /// 設定ファイルを書き込む
        /// </summary>
        /// <param name="strPath">設定ファイルパス</param>
        /// <param name="strFilename">設定ファイル名</param>
        /// <param name="WriteData">書きこみデータ</param>
        public void Write_SettingFile(string strPath, string strFilename, List<string> WriteData)
        {
            string strFilePath;
            strFilePath = strPath + "\\" + strFilename;
            try
            {
                // Overwrites the whole file with one line per item. Any exception is swallowed, so
                // the caller cannot tell that the write failed.
                using (StreamWriter sw = new StreamWriter(strFilePath,false,Encoding.Default))
                {
                    for(int i = 0;i < WriteData.Count;++i)
                    {
                        sw.WriteLine(WriteData[i]);
                    }
                }
            }
            catch
            {
                // エラーの時処理無し
            }
        }
        /// <summary>
        /// データリスト書きこみ
        /// </summary>
        /// <param name="strFilename">ファイル名</param>
        /// <param name="ItemName">項目名</param>
        /// <param name="WriteData">書きこみデータ</param>
        public static void Write_CSV(string strFilename, string[] ItemName, string[] WriteData)
        {
            //Tempフォルダがなければ作成する
            if (TempFolderPath == "")
                TempFolderCreate();
            //Tempフォルダに計測データファイルを書き込む

                string strFilePath;
                strFilePath = TempFolderPath + "\\" + strFilename;
                int intLength;
                // The column count comes from WriteData, and the header loop uses the same count,
                // so ItemName must have at least that many entries.
                intLength = WriteData.Length;

                //　文字列を連結して書き出す　　
                string strWriteData = "";
                bool blnHead = false;

                // The header is written only when the file does not exist yet, which means once
                // per file, including each new day's file.
                if (File.Exists(strFilePath))
                {
                    blnHead = false;
                }
                else
                {
                    blnHead = true;
                }

                StreamWriter sw;
                if (blnHead)
                {
                    sw = new StreamWriter(strFilePath,true,Encoding.Default);

                    // コメントの保存
                    for (int i = 0; i < intLength; i++)
                    {
                        strWriteData += ItemName[i] + ",";
                    }
                    sw.WriteLine(strWriteData);
                }
                else
                {
                    sw = new StreamWriter(strFilePath, true, Encoding.Default);
                }

                // データの保存
                strWriteData = "";
                for (int i = 0; i < intLength; i++)
                {
                    // Every field is followed by a comma, so ["1.2", "3.4"] becomes "1.2,3.4,"
                    // with a trailing comma.
                    strWriteData += WriteData[i] + ",";
                }
                sw.WriteLine(strWriteData);

                // The writer is closed after each row, so the file is not held open between
                // samples.
                sw.Close();
        }
//*************************************************************************************************
        /// <summary>
        /// ファイル削除　ファイル属性变更
        /// </summary>
        /// <param name="strFilePath">ファイルパス</param>
        public static void DeleteFile(string strFilePath)
        {
            // FileInfo.Delete refuses read-only files, so the attribute is reset to Normal first.
            // Published files are read-only.
            FileInfo fi = new FileInfo(strFilePath);
            //もし属性に読み取り専用が含まれていたら属性を変更 Normalにしてから消す
            if (fi.Exists &&
                 (fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                fi.Attributes = FileAttributes.Normal;
            }
            fi.Delete();
        }
        /// <summary>
        /// テンポラリーファイルを確定する
        /// </summary>
        public static void TempFileCheck()
        {
            // Sets TempFolderPath only when the folder already exists, then publishes each
            // leftover file beside the executable.
            String tmpPath = GetTempFolderPath();

            tmpPath = tmpPath + "\\" + CommonData.TempFolderName;

            if (Directory.Exists(tmpPath))
            {
                //目的フォルダIN
                TempFolderPath = tmpPath;

                foreach (string fi in Directory.GetFiles(tmpPath))
                {
                    // Only the file name is passed on; Publish adds the folders itself.
                    Publish(Path.GetFileName(fi));
                }
            }
        }
        /// <summary>
        /// テンプォラリ用フォルダを作成する
        /// </summary>
        public static void TempFolderCreate()
        {
            String tmpPath = GetTempFolderPath();

            tmpPath = tmpPath + "\\" + CommonData.TempFolderName;
            if (!Directory.Exists(tmpPath))
            {
                Directory.CreateDirectory(tmpPath);
            }
            // Set whether or not the folder already existed, so later writes and publishes use
            // this path.
            TempFolderPath = tmpPath;
        }
        /// <summary>
        /// テンポラリーフォルダを削除
        /// </summary>
        public static void TempFolderDelete()
        {
            // Any error during the delete is ignored and the folder is left in place.
            if (Directory.Exists(TempFolderPath))
            {
                try
                {
                    //フォルダの削除
                    Directory.Delete(TempFolderPath, true);
                }
                catch
                {
                    //エラーで削除できない場合はそのままとする
                    ;
                }
            }
        }
        /// <summary>
        /// テンポラリーフォルダパスを取得する
        /// </summary>
        /// <returns></returns>
        private static string GetTempFolderPath()
        {
            String tmpPath;
            tmpPath = Path.GetTempPath();

            if (!Directory.Exists(tmpPath))
            {
                try
                {
                    //デフォルトのtmpフォルダが確認できなければテンポラリフォルダを作成する
                    Directory.CreateDirectory(tmpPath);
                }
                catch
                {
                    //ルートを最低限のものとする
                    tmpPath = "C:\\";
                }
            }

            return tmpPath;
        }
        /// <summary>
        /// テンポラリーファイルを確定
        /// </summary>
        /// <param name="strFileName">ファイル名</param>
        public static void Publish(string strFileName)
        {
            string strTemPath = TempFolderPath + "\\" + strFileName;
            // Returns without doing anything when no row was ever written, for example when Stop
            // comes before the first sample.
            if (!File.Exists(strTemPath))
                return;
            //ファイル属性を変更
            File.SetAttributes(strTemPath,FileAttributes.Normal);

            // The plain name is never used. The first candidate is already numbered "-01".
            string tmpFile = GetFileName(AppPath, strFileName);
            string strPath = AppPath + "\\" + tmpFile;
            File.Move(strTemPath, strPath);
            // Marked read-only after the move, and DeleteFile clears this mark before deleting.
            File.SetAttributes(strPath, FileAttributes.ReadOnly);
        }
        /// <summary>
        /// 同じフォルダにあるファイル名と被らないように末尾に(数字）ように変更
        /// </summary>
        /// <param name="strPath"></param>
        /// <param name="strFileName"></param>
        /// <returns>被らないように修正されたファイル名</returns>
        public static string GetFileName(string strPath, string strFileName)
        {
            // Treats the last four characters as the extension, so the name needs at least four
            // characters. For example, "data.csv" gives "data-01.csv", or "data-02.csv" if that
            // exists. Past 99 the "#00" format gives three digits, such as "data-100.csv".
            string tmpFileName = "";
            for (int i = 1;i < 99999;i++)
            {
                tmpFileName = strFileName.Substring(0, strFileName.Length - 4);
                tmpFileName = tmpFileName + "-" + i.ToString("#00");
                tmpFileName += strFileName.Substring(strFileName.Length - 4);

                if (!File.Exists(strPath + "\\" + tmpFileName))
                    break;
            }
            return tmpFileName;
        }
        /// <summary>
        /// Shared between FilePublish and Create. They hold the last publish thread and the name it
        /// should move.
        /// </summary>
        static Thread _Thread;
        static string _FileName;

        /// <summary>
        /// Waits for the previous publish thread to finish before starting a new one, so only one
        /// move runs at a time and each thread has read its own file name.
        /// </summary>
        public static void FilePublish(string strFileName)
        {
            if (_Thread != null)
            {
                // Blocks the caller, whether the sampling timer thread or Stop's caller, until the
                // previous move has finished.
                _Thread.Join();
            }

            _FileName = strFileName;

            // _FileName is assigned before Start, so Create reads the name meant for this thread.
            _Thread = new Thread(new ThreadStart(Create));
            _Thread.Start();
        }
        private static void Create()
        {
            Publish(_FileName);
        }
        public FileManager()
        {
        }
    }
}
