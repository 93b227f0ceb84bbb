/*
 * A single software entry shown as a grid of text boxes; SoftPanel fills the boxes, and a button
 * copies the first download URL to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;


namespace SoftwareDownload
{
    /// <summary>
    /// SoftInfo.xaml 的交互逻辑
    /// </summary>
    public partial class SoftInfo : Grid
    {
        public SoftInfo()
        {
            InitializeComponent();

            // Clears any text the markup set, so fields SoftPanel does not fill stay blank.
            softName.Clear();
            softFile.Clear();
            softEdition.Clear();
            softSHA1.Clear();
            softUrl1.Clear();
            softUrl2.Clear();
        }

        public string S_Name
        {
            set { softName.Text = value; }
        }

        private void buttonCopyUrl1_Click(object sender, RoutedEventArgs e)
        {
            // Clipboard errors are swallowed, so when copying fails no message appears.
            try
            {
                Clipboard.SetText(softUrl1.Text);
                MessageBox.Show("复制成功，您可以粘贴到下载器下载了", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch
            {
            }
        }
    }
}
