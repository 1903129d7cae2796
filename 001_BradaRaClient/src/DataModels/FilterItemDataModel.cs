/*
 * Wraps a value as a checkable filter entry that starts selected and can run a refresh callback
 * when it is toggled; sorting compares the ToString texts of the wrapped values.
 */
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class FilterItemDataModel<T> : BaseDataModel<T>, IComparable<FilterItemDataModel<T>>
    {
        private bool _isSelected;
        private Action _refreshAction;	// Action appelée quand on coche la case

        public T Data
        {
            get { return _data; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if(_isSelected!=value)
                {
                    _isSelected=value;
                    OnPropertyChanged(nameof(IsSelected));
                    _refreshAction?.Invoke();
                }
            }
        }

        public FilterItemDataModel(T data, Action refreshAction) : base(data)
        {
            _isSelected=true;
            _refreshAction=refreshAction;
        }

        public int CompareTo(FilterItemDataModel<T>? other)
        {
            return Data.ToString().CompareTo(other.Data.ToString());
        }

        /// <summary>
        /// Sets the flag and always raises the notification, but never runs the refresh action. A
        /// caller changing many items this way must trigger the refresh itself afterwards.
        /// </summary>
        public void SetSelection(bool state)
        {
            _isSelected=state;
            OnPropertyChanged(nameof(IsSelected));
        }

    }
}
