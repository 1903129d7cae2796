/*
 * Toolbar control that uses the main view model as its DataContext and gives its about sub-control
 * its own AboutControlModel, assigned once InitializeComponent has created PART_AboutControl.
 */
using System.Windows.Controls;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.ControlModels;

namespace BradaRa.Client.Controls
{
    public sealed partial class Toolbar : UserControl
    {
        #region Fields

        AboutControlModel _aboutControlModel = null;

        #endregion

        #region Constructors

        public Toolbar()
        {
            _aboutControlModel = new AboutControlModel();

            InitializeComponent();
            DataContext = MainViewModel.Instance;

            PART_AboutControl.DataContext = _aboutControlModel;
        }

        #endregion
    }
}
