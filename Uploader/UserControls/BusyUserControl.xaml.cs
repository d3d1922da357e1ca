/*
 * Code-behind for a XAML-defined busy control; its constructor only loads the markup, with no
 * further logic.
 */
using System.Windows.Controls;

namespace Uploader.UserControls
{
    /// <summary>
    /// Interaction logic for BusyUserControl.xaml
    /// </summary>

    public partial class BusyUserControl : UserControl
    {
        #region Constructor

        public BusyUserControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
