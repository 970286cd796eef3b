/*
 * Polls a serial device through a JallevanCOM object, driven by a 50 ms DispatcherTimer on the UI
 * thread. Each tick that finds the link idle does one thing. It either acts on a pending stop or a
 * settings change by disconnecting, reconnects a closed port, or sends the next command from the
 * read list. JallevanCOM's completion callback advances the list index, counts errors and raises
 * this class's Completed. After repeated consecutive failures the callback moves
 * CommonData.SelectModel to another model and applies that model's serial settings, which the next
 * ticks use to reconnect.
 */
using System;
using System.Windows.Threading;
using System.IO.Ports;

using ValleVan;

namespace Elrevio
{
    class Communication
    {
        DispatcherTimer ControlTimer;
        const int INTERVAL_TIME = 50;                 //50ms = 20Hz
        public JallevanCOM _jallevanCOM = new JallevanCOM();
        /// <summary>
        /// Stop only sets this flag, and the disconnect happens on a tick where no transfer is in
        /// progress.
        /// </summary>
        private bool _RequestComStop = false;
        private int _SlaveAddress = 1;

        private string _ComPortName = "COM1";
        private int _ComBaudrate = 9600;
        private Parity _ComParity = Parity.Even;
        private int _ComDataBits = 8;
        private StopBits _ComStopBits = StopBits.One;

        /// <summary>
        /// Set by SetComSetting. The next idle tick disconnects, and the tick after that reconnects
        /// with the new port values.
        /// </summary>
        public bool _Request_ComSettingChange = false;

        /// <summary>
        /// 0 means normal. GetErrorMessage gives text for 1000 to 1030 and treats any other value
        /// as an error code from the slave.
        /// </summary>
        public int ErrorCode = 0;
        private int _ErrorCount = 0;
        /// <summary>
        /// _ErrorCount rises 0, 1, 2, 3, 4 on the first five failures in a row. The fifth finds 4
        /// &gt; 3 and switches model. The count is not reset then, so each further failure switches
        /// again until a success clears it.
        /// </summary>
        private const int ERROR_COUNT_SET = 3;

        public int TotalErrorCount = 0;
        public int TotalCommunicationCount = 0;

        /// <summary>
        /// The list that callers edit. SetReadRequest replaces it with a new array instead of
        /// changing it in place.
        /// </summary>
        private JallevanCOM.ReadCommandList[] _RequestRCL;
        /// <summary>
        /// The list used for sending, taken from _RequestRCL on each tick. A change to the request
        /// list therefore takes effect only at the next tick.
        /// </summary>
        private JallevanCOM.ReadCommandList[] _RCL;
        /// <summary>
        /// Index into _RCL. It rises on every completion, whether the command succeeded or failed,
        /// and wraps in SubReadRequest.
        /// </summary>
        private int _comListStep = 0;
        //*************************************************************************************************
        //　インスタンス作成時に一度のみ実行
        //*************************************************************************************************
        public Communication()
        {
            //各インスタンスのイベントを取得
            _jallevanCOM.Completed += new CompleteEventHandler(JallevanCOM_Completed);
            //DispatcherTimerのインスタンス化
            ControlTimer = new DispatcherTimer();
            ControlTimer.Interval = TimeSpan.FromMilliseconds(INTERVAL_TIME);
            ControlTimer.Tick += new EventHandler(ControlTimer_Tick);
        }
        /// <summary>
        /// 通信開始
        /// </summary>
        public void Start()
        {
            _RequestComStop = false;
            // Clears any pending stop, so a Stop followed by Start before the next tick keeps the
            // connection open.
            if (!ControlTimer.IsEnabled) ControlTimer.Start();
        }
        /// <summary>
        /// 通信停止
        /// </summary>
        public void Stop()
        {
            // Has no effect when the timer is not running, so no stop flag is left behind to fire
            // on a later Start.
            if (ControlTimer.IsEnabled) _RequestComStop = true;
        }
        /// <summary>
        /// 機種変更に伴ってCOM通信設定
        /// </summary>
        /// <param name="portName">通信ポート</param>
        /// <param name="slaveAddress">スレーブアドレス</param>
        /// <param name="selectModel">機種</param>
        public void SetComSetting(string portName, int slaveAddress, CommonData.ModelList selectModel)
        {
            _ComPortName = portName;
            _SlaveAddress = slaveAddress;
            // The switch has no default, so ModelList.None keeps the previous serial values and
            // only the port and address change.
            switch (selectModel)
            {
                case CommonData.ModelList.SPSeries :
                    _ComBaudrate = 9600;
                    _ComParity = Parity.None;
                    _ComDataBits = 8;
                    _ComStopBits = StopBits.Two;
                    break;
                case CommonData.ModelList.SCSeries:
                    _ComBaudrate = 19200;
                    _ComParity = Parity.Even;
                    _ComDataBits = 8;
                    _ComStopBits = StopBits.One;
                    break;
                case CommonData.ModelList.SGSeries:
                    _ComBaudrate = 19200;
                    _ComParity = Parity.Even;
                    _ComDataBits = 8;
                    _ComStopBits = StopBits.One;
                    break;
            }
            _Request_ComSettingChange = true;
        }
        //*************************************************************************************************
        //　周期50msで配置したタイマーイベント
        //*************************************************************************************************
        void ControlTimer_Tick(object sender, EventArgs e)
        {
            // Skips the whole tick while a request is still in progress, so stop and settings
            // requests wait until the line is idle.
            if (_jallevanCOM.IsBusy) return;
            
            if (_RequestComStop)
            {
                _jallevanCOM.Disconnect();
                _RequestComStop = false;

                //タマイマー止める
                ControlTimer.Stop();

                return;
            }
            if (_Request_ComSettingChange)
            {
                _jallevanCOM.Disconnect();
                _Request_ComSettingChange = false;
                // Returns here so the port stays closed until the next tick, where ComConnect
                // reopens it with the new values.
                return;
            }

            if (!_jallevanCOM.IsOpen)
            {
                // A failed connect stores its code and is tried again on every tick. It does not
                // go through the consecutive-error count.
                int ret = ComConnect();
                if (ret != 0)
                {
                    ErrorCode = ret;
                    return;
                }
            }

            if (_jallevanCOM.IsOpen)
            {
                // Counted even when the read list is empty and no request goes out.
                TotalCommunicationCount++;
                SubReadRequest();
            }
        }
        /// <summary>
        /// 機器計測中？
        /// </summary>
        public bool IsRunning
        {
            get
            {
                bool ret = false;
                // The non-short-circuit & evaluates both sides. The result is true once the port
                // is open and a list snapshot exists, even one of length zero.
                if (_jallevanCOM.IsOpen & _RCL != null)
                {
                    ret = true;
                }
                return ret;
            }
        }
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        /// <returns></returns>
        public string GetErrorMessage()
        {
            string msg;

            switch(ErrorCode)
            {
                case 0:
                    msg = " Normal ";
                    break;
                case 1000:  //COM Port property illegal
                    msg = " COM Port property illegal ";
                    break;
                case 1010:  //COM Port does not open
                    msg = " COM Port does not open ";
                    break;
                case 1011:  //COM Port illegal
                    msg = " COM Port illegal ";
                    break;
                case 1012:  //COM Port opened
                    msg = " COM Port opened ";
                    break;
                case 1020:  //Send data illegal
                    msg = " Send data illegal ";
                    break;
                case 1021:  //Receive data illegal
                    msg = " Receive data illegal ";
                    break;
                case 1022:  //Receive timeout
                    msg = " Receive timeout ";
                    break;
                case 1030:  //Communication busy
                    msg = " Communication busy ";
                    break;
                default:    //Slave errorcode
                    msg = " Slave Errorcode : " + ErrorCode.ToString() + " ";
                    break;
            }

            return msg;
        }

        public event MyEventHandler Completed;
        private void JallevanCOM_Completed(int errorCode)
        {
            // Advanced on failure too, so a failed command is not repeated and the next command in
            // the list is sent.
            _comListStep++;

            if (errorCode == 0)
            {
                _ErrorCount = 0;
                ErrorCode = 0;
            }
            else
            {
                if(_ErrorCount > ERROR_COUNT_SET)
                {
                    ErrorCode = errorCode;
                    // The model moves from None to SCSeries, then SGSeries, then SPSeries, and
                    // stays on SPSeries after that.
                    if (CommonData.SelectModel == CommonData.ModelList.None)
                        CommonData.SelectModel = CommonData.ModelList.SCSeries;
                    else if (CommonData.SelectModel == CommonData.ModelList.SCSeries)
                        CommonData.SelectModel = CommonData.ModelList.SGSeries;
                    else if (CommonData.SelectModel == CommonData.ModelList.SGSeries)
                        CommonData.SelectModel = CommonData.ModelList.SPSeries;
                    else
                        CommonData.SelectModel = CommonData.ModelList.SPSeries;
                    // Raises the settings-change flag, so the following ticks disconnect and
                    // reconnect with this model's baud rate, parity and stop bits.
                    SetComSetting(_ComPortName, _SlaveAddress, CommonData.SelectModel);
                }
                else
                {
                    _ErrorCount++;
                }
                TotalErrorCount++;
            }

            if(Completed != null)
            {
                Completed();
            }
        }
        /// <summary>
        /// COM接続（取り込み動作判定用）
        /// </summary>
        /// <returns></returns>
        private int ComConnect()
        {
            // These values are set before every connect attempt, including reconnects after a
            // settings change.
            _jallevanCOM.ReceiveWaitIntervalTime = 100;
            _jallevanCOM.CommunicationTimeout = 500;
            return _jallevanCOM.Connect(_ComPortName, _ComBaudrate, _ComParity, _ComDataBits, _ComStopBits);
        }
        /// <summary>
        /// 読み込みリクエストの追加
        /// </summary>
        /// <param name="RequestCommand"></param>
        public void SetReadRequest(JallevanCOM.ReadCommandList RequestCommand)
        {
            JallevanCOM.ReadCommandList[] RCL;
            // A list whose first entry is NONE counts as empty and is replaced. For example, [A]
            // plus B gives [A, B], and [NONE] plus B gives [B].
            if (_RequestRCL == null || _RequestRCL[0] == JallevanCOM.ReadCommandList.NONE)
            {
                RCL = new JallevanCOM.ReadCommandList[1];
                RCL[0] = RequestCommand;
            }
            else
            {
                int Count = _RequestRCL.Length + 1;
                RCL = new JallevanCOM.ReadCommandList[Count];
                Array.Copy(_RequestRCL, RCL, _RequestRCL.Length);

                RCL[Count - 1] = RequestCommand;
            }

            _RequestRCL = RCL;
        }
        /// <summary>
        /// 読込みクリア
        /// </summary>
        public void ClearReadRequest()
        {
            // With no list, SubReadRequest sends nothing and IsRunning turns false after the next
            // tick.
            _RequestRCL = null;
        }
        /// <summary>
        /// 通信リクエスト（周期）
        /// </summary>
        private void SubReadRequest()
        {
            //読込みリストに変更があった場合のエラー回避
            _RCL = _RequestRCL;

            //計測動作を停止している場合は抜け出す
            if (_RCL == null) return;

            if (_RCL.Length == 0) return;

            //step値をリセットする
            if ((_RCL.Length - 1) < _comListStep)
                _comListStep = 0;

            // Before this send the index wraps to 0. For example, with three commands the index
            // goes 0, 1, 2, the completion that follows makes it 3, and it is reset. A list that
            // shrank below the index also restarts at 0.
            _jallevanCOM.Request(_SlaveAddress, _RCL[_comListStep]);
        }
    }
}
