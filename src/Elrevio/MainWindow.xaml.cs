/*
 * Main window of the meter program. The constructor exits the process when licence certification
 * fails, then restores the saved window geometry, creates the temp folder, builds a graph with one
 * visible channel and starts Com1 with four queued read requests. A one-second DispatcherTimer
 * copies the values held in CommonData into the labels and appends one graph point. The buttons
 * start or stop logging and open modal dialogs. The Y-axis dialog reports a new scale through its
 * DataChanged event, which updates both the saved settings and the graph. Closing stops the timer,
 * logging and communication, saves the geometry and settings, and deletes the temp folder.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using ValleVan;

namespace Elrevio
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Interval in milliseconds; each tick appends one graph point, so the graph's x-axis
        /// counts ticks and changing this value changes the time each point spans.
        /// </summary>
        const int DISPLAY_INTERVAL_TIME = 1000;       //1s = one graph point a second
        DispatcherTimer DisplayTimer;
        private IxdeNo.Graph _graph;

        public MainWindow()
        {
            InitializeComponent();

            // Nothing starts without a valid licence.
            if (!IxdeNo.License.Certification())
            {
                MessageBox.Show("No valid licence was found for this computer.", "Elrevio");
                // Exit ends the process from inside the constructor, so the window is never shown
                // and nothing below runs.
                Environment.Exit(0);
            }

            // Must run before anything reads BackUp_frmMain: the geometry below and the graph's
            // data count and scale in subGraphInitialize come from the file just read.
            CommonData.BackUp.File_Read();
            this.Left = CommonData.BackUp_frmMain.Left;
            this.Top = CommonData.BackUp_frmMain.Top;
            this.Width = CommonData.BackUp_frmMain.Width;
            this.Height = CommonData.BackUp_frmMain.Height;

            // Created before communication starts and before the user can press the logging
            // button; the tests show that files left over in this folder are published at this
            // call.
            CommonData.TempFolderCreate();

            // The graph must exist before the timer starts, because every tick writes to
            // _graph.ChData[0].
            subGraphInitialize();
            subCommunicationStart();

            //DispatcherTimerのインスタンス化
            DisplayTimer = new DispatcherTimer();
            DisplayTimer.Interval = TimeSpan.FromMilliseconds(DISPLAY_INTERVAL_TIME);
            DisplayTimer.Tick += new EventHandler(DisplayTimer_Tick);
            // DispatcherTimer ticks on the UI thread, so the handler can set label content
            // directly without marshalling.
            DisplayTimer.Start();
        }

        #region [ Private Method ]
        private void subGraphInitialize()
        {
            // Only ChData[0] is configured, fed and rescaled anywhere in this window.
            _graph = new IxdeNo.Graph(1, CommonData.BackUp_frmMain.GraphDataCount);
            _graph.ChData[0].Visible = true;
            _graph.ChData[0].ScaleMax = CommonData.BackUp_frmMain.GraphCh1_ScaleMax;
            _graph.ChData[0].ScaleMin = CommonData.BackUp_frmMain.GraphCh1_ScaleMin;
            _graph.GridLineVisible = true;
            // The graph draws into its own panel, which is placed as the only child of the
            // bdrGraph element.
            bdrGraph.Child = _graph.GraphPanel;
        }
        private void subCommunicationStart()
        {
            // The settings must be set before Start. The four read requests are queued in this
            // order, and the test fixture repeats the same sequence to reproduce this start-up.
            CommonData.Com1.SetComSetting(CommonData.ComPortName, CommonData.SlaveAddress, CommonData.SelectModel);
            CommonData.Com1.SetReadRequest(JallevanCOM.ReadCommandList.ModelName);
            CommonData.Com1.SetReadRequest(JallevanCOM.ReadCommandList.MeasurementUnit);
            CommonData.Com1.SetReadRequest(JallevanCOM.ReadCommandList.MeasurementValue);
            CommonData.Com1.SetReadRequest(JallevanCOM.ReadCommandList.TemperatureValue);
            CommonData.Com1.Start();
        }
        #endregion

        #region [ Event Method ]
        //*************************************************************************************************
        //　周期1sで表示とグラフを更新
        //*************************************************************************************************
        void DisplayTimer_Tick(object sender, EventArgs e)
        {
            // The tick only reads CommonData and never talks to the meter. In the status label, a
            // communication error message takes precedence over Communicating, and Connecting is
            // shown when neither flag is set.
            lblTagName.Content = CommonData.Name;
            lblModelName.Content = CommonData.ModelName;
            lblMeasurementValue.Content = CommonData.MeasurementValue.ToString(CommonData.MeasurementDigit);
            lblMeasurementUnit.Content = CommonData.MeasurementUnit;
            lblTemperatureValue.Content = CommonData.TemperatureValue.ToString("#0.0");
            lblTemperatureUnit.Content = CommonData.TemperatureUnit;

            //通信状態
            if (CommonData.IsCommunicationError)
                lblCommunication.Content = CommonData.GetErrorMessage();
            else if (CommonData.IsCommunication)
                lblCommunication.Content = " Communicating ";
            else
                lblCommunication.Content = " Connecting ";

            //記録状態
            if (CommonData.IsLogging)
                lblLogging.Content = " Logging since " + CommonData.StartTime.ToString("yyyy/MM/dd HH:mm:ss") + " ";
            else
                lblLogging.Content = " Logging stopped ";

            // Appends whatever MeasurementValue holds at this tick, regardless of the
            // communication state.
            _graph.ChData[0].Value.Add(CommonData.MeasurementValue);
            _graph.Refresh();
        }
        private void btnLoggingStart_Click(object sender, RoutedEventArgs e)
        {
            CommonData.LoggingStart();
        }
        private void btnLoggingStop_Click(object sender, RoutedEventArgs e)
        {
            CommonData.LoggingStop();
        }
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            Setting setting = new Setting();
            setting.Owner = this;
            // ShowDialog blocks this handler but runs a nested dispatcher loop, so DisplayTimer
            // keeps ticking while the dialog is open.
            setting.ShowDialog();
        }
        private void btnAxisY_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the saved scale.
            Window_AxisYSet axisYSet = new Window_AxisYSet(CommonData.BackUp_frmMain.GraphCh1_ScaleMax, CommonData.BackUp_frmMain.GraphCh1_ScaleMin);
            axisYSet.Owner = this;
            // The handler is attached before ShowDialog, so any change the dialog raises while
            // open reaches the graph at once.
            axisYSet.DataChanged += new MyEventHandlerScaleChange(AxisYSet_DataChanged);
            axisYSet.ShowDialog();
        }
        private void AxisYSet_DataChanged(double scaleMax, double scaleMin)
        {
            // Storing the scale in BackUp_frmMain lets File_Write at closing save it, and the next
            // start reads it back in subGraphInitialize.
            CommonData.BackUp_frmMain.GraphCh1_ScaleMax = scaleMax;
            CommonData.BackUp_frmMain.GraphCh1_ScaleMin = scaleMin;
            _graph.ChData[0].ScaleMax = scaleMax;
            _graph.ChData[0].ScaleMin = scaleMin;
            _graph.Refresh();
        }
        private void btnVersion_Click(object sender, RoutedEventArgs e)
        {
            Version version = new Version();
            version.Owner = this;
            version.ShowDialog();
        }
        /// <summary>
        /// 終了時に記録と通信を止め、設定を保存する
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The timer stops first so no tick runs during shutdown. Logging stops before
            // communication, and the temp folder is deleted only after logging has stopped and the
            // settings file has been written.
            DisplayTimer.Stop();
            CommonData.LoggingStop();
            CommonData.Com1.Stop();

            CommonData.BackUp_frmMain.Left = this.Left;
            CommonData.BackUp_frmMain.Top = this.Top;
            CommonData.BackUp_frmMain.Width = this.Width;
            CommonData.BackUp_frmMain.Height = this.Height;
            CommonData.BackUp.File_Write();

            CommonData.TempFolderDelete();
        }
        #endregion
    }
}
