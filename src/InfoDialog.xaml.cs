/*
 * Shows an about window whose name and version labels are filled from the running assembly's
 * metadata when the window is built; the OK button only closes it.
 */
using System.Reflection;
using System.Windows;

namespace OfficeShapeTool
{
    /// <summary>
    /// InfoDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class InfoDialog : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InfoDialog()
        {
            // Must run first, because the named labels set below exist only after the XAML is
            // loaded.
            InitializeComponent();

            // プログラム名とバージョンはアセンブリから取得
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            LabelName.Content = name.Name;
            LabelVersion.Content = "バージョン " + name.Version.ToString();
        }

        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // モードレスで表示されるため、DialogResultは設定せずに閉じる
            Close();
        }
    }
}
