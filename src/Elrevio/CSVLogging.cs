/*
 * Writes one CSV row per sampling period while logging is on. A 100 ms timer turns the clock into
 * seconds since midnight, and when that count is a multiple of SamplingTime it raises DataRequest
 * so a handler can refresh the row with SetData. The row is then appended through
 * FileManager.Write_CSV. Start fixes the file name and the yyMMdd text used for the daily
 * rollover. Stop and each date change hand the current file to FileManager.FilePublish. HeaderName
 * is read when a file is first created, so SetData should run before the first sample.
 */
using System;
using System.Timers;

namespace Elrevio
{
    class CSVLogging
    {
        Timer tmrSampling;
        /// <summary>
        /// Second of the day that was last sampled. Several 100 ms ticks fall inside the same
        /// second, and this value lets only the first of them write a row.
        /// </summary>
        int _sampledTime = 0;

        /// <summary>
        /// The yyMMdd text of the current file's date. ChangeDateCheck swaps it for the new date
        /// inside FileName, so the rename only happens if FileName contains this text.
        /// </summary>
        string _SamplingDate = "";

        public CSVLogging()
        {
            SamplingTime = 0;
            FileName = "";
            StartDate = new DateTime();
            LoggingData = new string[1] { "" };
            // The timer is built here disabled, and Start builds a fresh one before starting it.
            tmrSampling_Initialize();
        }

        /// <summary>
        /// Does nothing while already logging, so a second Start keeps the first file name and
        /// sampling time.
        /// </summary>
        public void Start(int samplingTime, string fileName)
        {
            //記録していない場合
            if (!IsLogging)
            {
                //取り込み時間
                SamplingTime = samplingTime;
                //ファイル名
                FileName = fileName;
                //開始時刻
                StartDate = DateTime.Now;
                //ファイル名の日付
                _SamplingDate = StartDate.ToString("yyMMdd");
                //データ取り込み用タイマーの設定
                tmrSampling_Initialize();
                // This timer raises Elapsed on a thread-pool thread, so sampling, the DataRequest
                // handlers and file writes all run off the UI thread.
                tmrSampling.Start();

                IsLogging = true;
            }
        }
        /// <summary>
        /// Stops the timer first so no row is written after the file is handed to the background
        /// publish thread.
        /// </summary>
        public void Stop()
        {
            //記録中の場合、停止する
            if (IsLogging)
            {
                //データ取り込み用タイマーの停止
                tmrSampling.Stop();

                //ファイル確定
                FileManager.FilePublish(FileName);

                IsLogging = false;
            }
        }
        /// <summary>
        /// CSVデータのヘッダー
        /// </summary>
        public string[] HeaderName { get; private set; }
        /// <summary>
        /// CSVデータの格納用配列
        /// </summary>
        public string[] LoggingData { get; private set; }
        /// <summary>
        /// Keeps the given arrays as they are, without copying them. Write_CSV uses LoggingData's
        /// length for the column count, so headerName needs at least that many entries.
        /// </summary>
        public void SetData(string[] headerName, string[] data)
        {
            HeaderName = headerName;
            LoggingData = data;
        }
        /// <summary>
        /// 取り込み時間
        /// </summary>
        public int SamplingTime { get; private set; }
        /// <summary>
        /// CSVファイル名
        /// </summary>
        public string FileName { get; private set; }

        public bool IsLogging { get; private set; }
        public DateTime StartDate { get; private set; }
        /// <summary>
        /// Initialize
        /// データ取込み用タイマーの初期化
        /// </summary>
        private void tmrSampling_Initialize()
        {
            _sampledTime = 0;
            tmrSampling = new Timer();
            tmrSampling.AutoReset = true;
            //100ms周期で取込み時間を確認する
            tmrSampling.Interval = 100;
            //無効な状態で開始
            tmrSampling.Enabled = false;
            //取込み時間経過後の動作
            tmrSampling.Elapsed += new ElapsedEventHandler(tmrSampling_Elapsed);
        }
        /// <summary>
        /// Raised on the timer thread just before each row is written, with the time of the sample.
        /// </summary>
        public event MyDataRequestEventHandler DataRequest;
        private void tmrSampling_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime dayStart = DateTime.Now.Date;
            DateTime dayNow = DateTime.Now;
            // Whole seconds since local midnight, with the fraction dropped. For example,
            // 13:00:07.4 gives 46807.
            int nowTime = (int)dayNow.Subtract(dayStart).TotalSeconds;

            // SamplingTime must be nonzero here, and Start sets it before the timer runs. For
            // example, with SamplingTime 60 rows fall at 13:00:00, 13:01:00 and so on, aligned to
            // the clock rather than to the moment Start was called.
            int remainder = nowTime % SamplingTime;

            // Both tests are needed. The remainder picks the second, and the comparison stops the
            // next ticks in that same second from writing it again.
            if (_sampledTime != nowTime && remainder == 0)
            {
                _sampledTime = nowTime;
                Sampling(DateTime.Now);
            }
        }
        private void Sampling(DateTime nowTime)
        {
            if (DataRequest != null)
            {
                // Handlers run synchronously, so data set in them is already in LoggingData when
                // the row is written below.
                DataRequest(nowTime);
            }

            //ファイル名変更
            ChangeDateCheck(nowTime);

            FileManager.Write_CSV(FileName, HeaderName, LoggingData);
        }
        private void ChangeDateCheck(DateTime nowTime)
        {
            string date = nowTime.ToString("yyMMdd");

            // On a new day the current file is moved out of the temp folder before this row is
            // written, and the rows go on in a new file named for the new day.
            if (_SamplingDate != date)
            {
                //ファイル名確定
                FileManager.FilePublish(FileName);
                // Replace changes every occurrence of the old date text in the name. The renamed
                // file does not exist yet, so Write_CSV starts it with a header row.
                FileName = FileName.Replace(_SamplingDate, date);
            }

            _SamplingDate = date;
        }
    }
}
