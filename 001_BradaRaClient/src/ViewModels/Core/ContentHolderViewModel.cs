/*
 * Holds one child view model in Content and manages its lifetime when it is replaced. The outgoing
 * child gets OnNavigationLeave and then Dispose. The new child is stored and gets
 * OnNavigationEnter, and then the OnContentModify hook and the change notification run. Setting
 * the same instance again does nothing, and null is allowed on either side.
 */
namespace BradaRa.Client.ViewModels.Core
{
    public abstract class ContentHolderViewModel : BaseViewModel
    {
        #region Fields
        protected BaseViewModel _content;
        #endregion

        #region Properties
        public BaseViewModel Content
        {
            get { return _content; }
            set
            {
                if (_content != value)
                {
                    _content?.OnNavigationLeave();
                    // The old child is disposed once it is replaced, so it should not be set as
                    // Content again afterwards.
                    _content?.Dispose();
                    _content = value;
                    _content?.OnNavigationEnter();
                    OnContentModify();
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Constructors
        public ContentHolderViewModel()
            : base()
        {

        }
        #endregion

        #region Virtual methods
        protected virtual void OnContentModify()
        {
        }
        #endregion
    }
}
