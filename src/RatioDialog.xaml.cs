/*
 * A modal dialog for editing two integer ratios: a numerator and denominator for X and for Y, or
 * for angle and radius, chosen by the AdjType. The constructor fills the four boxes and enables
 * only the groups that type uses. OK sets DialogResult to true and Cancel to false, and GetValues
 * parses all four boxes into a tuple.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace OfficeShapeTool
{
    /// <summary>
    /// RatioDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class RatioDialog : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RatioDialog(AdjType type, int numeX, int denomX, int numeY, int denomY)
        {
            InitializeComponent();

            try
            {
                // Only the three width/height types get direction headers; TypeA, TypeR, TypeAR
                // and TypeOther all get the angle and radius headers.
                if (type == AdjType.TypeX || type == AdjType.TypeY || type == AdjType.TypeXY)
                {
                    GroupBox1.Header = "横方向";
                    GroupBox2.Header = "縦方向";
                }
                else
                {
                    GroupBox1.Header = "角度";
                    GroupBox2.Header = "半径";
                }

                TextBox1.Text = numeX.ToString();
                TextBox2.Text = denomX.ToString();
                TextBox3.Text = numeY.ToString();
                TextBox4.Text = denomY.ToString();

                // 横幅を使用しないものは非活性
                GroupBox1.IsEnabled = false;
                // Both groups start disabled and grey, and the checks below re-enable them, so
                // TypeOther leaves both disabled, TypeA enables only group 1 and TypeAR enables
                // both.
                GroupBox1.Background = SystemColors.ControlBrush;

                // 縦幅を使用しないものは非活性
                GroupBox2.IsEnabled = false;
                GroupBox2.Background = SystemColors.ControlBrush;

                // 横幅有効無効判定
                if (type == AdjType.TypeX || type == AdjType.TypeXY || type == AdjType.TypeA || type == AdjType.TypeAR)
                {
                    GroupBox1.IsEnabled = true;
                    // A null background drops the grey brush so the group box looks normal again.
                    GroupBox1.Background = null;
                }

                // 高さ有効無効判定
                if (type == AdjType.TypeY || type == AdjType.TypeXY || type == AdjType.TypeR || type == AdjType.TypeAR)
                {
                    GroupBox2.IsEnabled = true;
                    GroupBox2.Background = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 値取得
        /// </summary>
        /// <returns></returns>
        public (int numeX, int denomX, int numeY, int denomY) GetValues()
        {
            try
            {
                // The input filter allows a minus sign at any position, so text such as "1-" or an
                // empty box reaches int.Parse and throws, which the catch below handles.
                int _numeX = int.Parse(TextBox1.Text);
                int _denomX = int.Parse(TextBox2.Text);
                int _numeY = int.Parse(TextBox3.Text);
                int _denomY = int.Parse(TextBox4.Text);
                return (_numeX, _denomX, _numeY, _denomY);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                // All four values set to -1 signal that at least one box did not parse.
                return (-1, -1, -1, -1);
            }
        }

        /// <summary>
        /// テキストボックス 半角数値のみ入力可
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each piece of typed text is accepted only if it contains an ASCII digit or a minus
            // sign; otherwise it is marked handled and never reaches the box.
            e.Handled = new Regex("[0-9\\-]").IsMatch(e.Text) == false;
        }

        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
