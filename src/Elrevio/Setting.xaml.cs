/*
 * Settings window that loads the tag name, the available COM ports, the sampling time and the
 * number format from CommonData into its controls. On OK it writes them back after trimming and
 * clamping. The tag name is cut to 12 characters. The sampling time is reduced to its digit
 * characters and clamped to 1 through 9999. A changed port name makes CommonData.Com1 reapply its
 * serial settings. Cancel closes without writing anything. Text boxes select their whole text when
 * focused by keyboard or by mouse.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.IO.Ports;

namespace Elrevio
{
    /// <summary>
    /// Setting.xaml の相互作用ロジック
    /// </summary>
    public partial class Setting : Window
    {
        const int SAMPLINGTIME_MAX = 9999;
        const int SAMPLINGTIME_MIN = 1;

        public Setting()
        {
            InitializeComponent();

            this.Width = 256;
            this.Height = 360;

            GetValue();
        }
//*************************************************************************************************
        private void GetValue()
        {
            txtTagName.Text = CommonData.Name;
            // Fills the port list before the saved port name is put into the combo box.
            subSerialPortSearch();
            cmbComPort.Text = CommonData.ComPortName;
            txtSamplingTime.Text = CommonData.SamplingTime.ToString();
            txtSamplingTime.ToolTip = "Length: " + SAMPLINGTIME_MIN.ToString() + " - " + SAMPLINGTIME_MAX.ToString();

            cmbDigit.Items.Clear();
            cmbDigit.Items.Add("0");
            cmbDigit.Items.Add("0.0");
            cmbDigit.Items.Add("0.00");
            cmbDigit.Items.Add("0.000");

            // Any stored format that is not one of the four items falls back to the first item,
            // "0".
            switch (CommonData.MeasurementDigit)
            {
                case "0":
                    cmbDigit.SelectedIndex = 0;
                    break;
                case "0.0":
                    cmbDigit.SelectedIndex = 1;
                    break;
                case "0.00":
                    cmbDigit.SelectedIndex = 2;
                    break;
                case "0.000":
                    cmbDigit.SelectedIndex = 3;
                    break;

                default:
                    cmbDigit.SelectedIndex = 0;
                    break;
            }
        }
        private void subSerialPortSearch()
        {
            //COMポート番号検索処理
            cmbComPort.Items.Clear();
            try
            {
                // Any exception here is ignored, leaving the port list empty.
                string[] Ports = SerialPort.GetPortNames();
                foreach (string Port in Ports)
                {
                    cmbComPort.Items.Add(Port);
                }
            }
            catch { }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SetValue();
            Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void SetValue()
        {
            subSetValue_Name();
            bool comChanged = subSetValue_ComPortName();
            subSetValue_SamplingTime();

            // The selected text itself, such as "0.00", is stored as the format string.
            CommonData.MeasurementDigit = cmbDigit.Text;

            if (comChanged)
            {
                // Passes the current model unchanged, so the model's serial values are applied
                // again and the link reconnects on the new port over the next timer ticks.
                CommonData.Com1.SetComSetting(CommonData.ComPortName, CommonData.SlaveAddress, CommonData.SelectModel);
            }
        }
        private void subSetValue_Name()
        {
            string strName = txtTagName.Text;
            if (strName.Length > 12)
                strName = strName.Substring(0, 12);
            CommonData.Name = strName;
        }
        private bool subSetValue_ComPortName()
        {
            // Case-sensitive comparison, so only a different port name triggers the reconnect.
            if (!CommonData.ComPortName.Equals(cmbComPort.Text))
            {
                CommonData.ComPortName = cmbComPort.Text;
                return true;
            }
            return false;
        }
        private void subSetValue_SamplingTime()
        {
            // int.Parse cannot fail here, because InputDataCheck always returns a formatted
            // integer.
            CommonData.SamplingTime = int.Parse(InputDataCheck(txtSamplingTime.Text, SAMPLINGTIME_MIN, SAMPLINGTIME_MAX));
        }

        private void txtSamplingTime_LostFocus(object sender, RoutedEventArgs e)
        {
            // Rewrites the box right away so the user sees the clamped number before pressing OK.
            txtSamplingTime.Text = InputDataCheck(txtSamplingTime.Text, SAMPLINGTIME_MIN, SAMPLINGTIME_MAX);
        }
        /// <summary>
        /// InputDataCheck
        /// </summary>
        /// <param name="CheckData">チェック対象文字列</param>
        /// <param name="MinValue"></param>
        /// <param name="MaxValue"></param>
        /// <returns></returns>
        public static string InputDataCheck(string CheckData, int MinValue, int MaxValue)
        {
            int OutputValue = 0;

            // For example, "12a3" gives 123, "" gives 0 and is raised to 1, "99999" is lowered to
            // 9999, and "-5" gives 5 because the minus sign is dropped.
            OutputValue = OnlyInt(CheckData);

            if (OutputValue < MinValue)
            {
                OutputValue = MinValue;
            }
            if (OutputValue > MaxValue)
            {
                OutputValue = MaxValue;
            }
            return OutputValue.ToString();
        }
        /// <summary>
        /// 文字列中の数値を整数で返す
        /// </summary>
        /// <param name="StringData">目的文字列</param>
        /// <returns>文字列中の数値</returns>
        private static int OnlyInt(string StringData)
        {
            int Length = StringData.Length;
            string AlterString = "";
            int IntAlterString = 0;
            if (Length > 0)
            {
                int digit = 0;
                for (int i = 0; i < Length; i++)
                {
                    // Keeps only characters that parse on their own as a digit. Signs, spaces and
                    // decimal points are discarded.
                    if (int.TryParse(StringData[i].ToString(), out digit))
                    {
                        AlterString += StringData[i].ToString();
                    }
                }
            }

            if (AlterString.Length > 0)
            {
                // A string of digits too long for an int becomes int.MaxValue, so "12345678901"
                // ends up clamped to 9999.
                if (!int.TryParse(AlterString, out IntAlterString))
                    IntAlterString = int.MaxValue;
            }

            return IntAlterString;
        }
//*************************************************************************************************
        /// <summary>
        /// テキストボックスにフォーカスされたら、その文字列を選択状態にしてTabキー対応とマウスポインタ対応
        /// </summary>
        private void Window_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = e.NewFocus as TextBox;

            if (tb != null)
                tb.SelectAll();
        }
        /// <summary >
        /// マウスクリックしたときも全て選択
        /// </summary>
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Matches the exact TextBox type only. Marking the click handled keeps the mouse press
            // from placing the caret and undoing the SelectAll done on focus.
            if (e.Source.GetType().Equals(typeof(System.Windows.Controls.TextBox)))
            {
                System.Windows.Controls.TextBox txt = (System.Windows.Controls.TextBox)e.Source;
                if (!txt.IsFocused)
                {
                    txt.Focus();
                    e.Handled = true;
                }
            }
        }
    }
}
