/*
 * Dialog for the upper and lower scale values of the Y axis. Each text box is filtered to numeric
 * characters, parsed and clamped to -999.999 through 999.999 when it loses focus, and again when
 * OK is pressed. OK then raises DataChanged with the maximum first and the minimum second, and
 * closes the window. Cancel closes without raising the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrevio
{
    /// <summary>
    /// Window_AxisYSet.xaml の相互作用ロジック
    /// </summary>
    public partial class Window_AxisYSet : Window
    {
        const double VALUE_MAX = 999.999;
        const double VALUE_MIN = -999.999;

        /// <summary>
        /// デリゲートを使用した自作イベント宣言
        /// </summary>
        public event MyEventHandlerScaleChange DataChanged;

        public Window_AxisYSet(double scaleMax,double scaleMin)
        {
            // コンポーネントの初期化
            InitializeComponent();

            this.Width = 256;
            this.Height = 192;

            // Focus is set before the texts are filled, and Window_PreviewGotKeyboardFocus selects
            // the text of any box as it receives focus.
            Text_Max.Focus();
            Text_Max.Text = scaleMax.ToString();
            Text_Min.Text = scaleMin.ToString();
        }
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Both boxes are checked again here, so a value still being typed is filtered and
            // clamped before it is parsed below.
            subInputData_Check(ref Text_Max, VALUE_MIN, VALUE_MAX);
            subInputData_Check(ref Text_Min, VALUE_MIN, VALUE_MAX);
            if (DataChanged != null)
                DataChanged(double.Parse(Text_Max.Text),double.Parse(Text_Min.Text));
            Close();
        }
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Text_Max_LostFocus(object sender, RoutedEventArgs e)
        {
            subInputData_Check(ref Text_Max, VALUE_MIN, VALUE_MAX);
        }
        private void Text_Min_LostFocus(object sender, RoutedEventArgs e)
        {
            subInputData_Check(ref Text_Min, VALUE_MIN, VALUE_MAX);
        }
        private void subInputData_Check(ref TextBox txt, double minValue, double maxValue)
        {
            //小数点以下3桁対応
            double tmpValue = StringToDouble(txt.Text);

            double inputValue = fncLengthCheck(tmpValue, minValue, maxValue);
            // The clamped value is written back as parsed, without rounding. For example, "1000"
            // becomes "999.999" and "12.34567" stays as it is.
            txt.Text = inputValue.ToString();
        }
        private double fncLengthCheck(double InData, double MinData, double MaxData)
        {
            // Values inside the range pass through unchanged. For example, -1200 becomes -999.999.
            double OutValue = InData;
            if (OutValue > MaxData)
                OutValue = MaxData;
            else if (OutValue < MinData)
                OutValue = MinData;
            return OutValue;
        }
        private double StringToDouble(string Data)
        {
            string strValue = "";
            int intAscii = 0;
            double value;
            foreach (char s in Data)
            {
                intAscii = s;
                // Keeps ASCII digits, '.', '+' and '-'. For example, "12,5x" gives "125" and
                // "-3.5abc" gives "-3.5".
                if (48 <= intAscii && intAscii <= 57 || intAscii == 46 || intAscii == 43 || intAscii == 45)
                {
                    strValue += s.ToString();
                }
            }

            if (!double.TryParse(strValue, out value))
            {
                // Text that still does not parse, such as "1-2" or "", becomes 0.
                value = 0;
            }

            return value;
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
            // Same select-all handling as the settings window. Marking the click handled keeps the
            // mouse press from moving the caret after focus has selected the text.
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
