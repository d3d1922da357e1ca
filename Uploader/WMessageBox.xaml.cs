/*
 * Confirmation dialog placed by Methods.goToRightBottom. button1 sets DialogResult to true and
 * button2 to false, which closes it and returns that value from ShowDialog to MainWindow.warning.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Uploader
{
    /// <summary>
    /// Interaction logic for WMessageBox.xaml
    /// </summary>

    public partial class WMessageBox : Window
    {
        #region Constructor

        public WMessageBox()
        {
            InitializeComponent();

            Methods.goToRightBottom(this);
        }

        #endregion

        #region Events

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion
    }
}
