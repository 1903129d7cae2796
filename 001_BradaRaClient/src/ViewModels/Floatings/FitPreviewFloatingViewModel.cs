/*
 * Floating view model that carries a file name for display. Its constructor anchors it to the
 * bottom-right corner with an offset of 20 on both axes. Filename raises a change notification
 * only when the new value differs from the old one.
 */
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.ViewModels.Floatings
{
    public sealed class FitPreviewFloatingViewModel : FloatingViewModel
    {
        private string _filename;

        #region Properties
        public string Filename
        {
            get { return _filename;}
            set
            {
                if (_filename != value)
                {
                    _filename = value;
                    OnPropertyChanged("Filename");
                }
            }
        }
        #endregion

        public FitPreviewFloatingViewModel()
        {
            HorizontalAlignment = FloatingHorizontalAlignments.Right;
            VerticalAlignment = FloatingVerticalAlignments.Bottom;
            VerticalOffset = 20;
            HorizontalOffset = 20;
        }
    }
}
