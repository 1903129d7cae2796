/*
 * Wraps one filter record (DataFilter) with an edit-copy pattern. Edit opens a second instance
 * over a clone as Modify. Apply adds or updates the record through the source commands and adopts
 * the result, and Discard drops the copy. A new filter is made with the parameterless constructor,
 * which opens the copy at once and sets Creation so that Apply adds instead of updating.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.DataModels;
using BradaRa.Common;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.DataModels
{
    public sealed class SourceFilterDataModel 
        : BaseDataModel<DataFilter>, IEditable
    {
        private bool _isSelected;

        private bool _creation;

        private SourceFilterDataModel _modify;

        public string Code
        {
            get { return _data.Code; }
            set 
            {
                if (_data.Code != value)
                {
                    _data.Code = value;
                    OnPropertyChanged(nameof(Code));
                }
            }
        }

        public bool Creation
        {
            get { return _creation;}
            private set
            {
                if (_creation != value)
                {
                    _creation = value;
                    OnPropertyChanged(nameof(Creation));
                }
            }
        }

        /// <summary>
        /// A change also sends SiteSelectionChanged with this instance as the message.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    SignalManager.SendSignal("SiteSelectionChanged", this);
                }
            }
        }

        public SourceFilterDataModel Modify
        {
            get { return _modify;}
            private set
            {
                if (_modify != value)
                {
                    _modify = value; 
                    OnPropertyChanged(nameof(Modify));
                }
            }
        }

        public string Name
        {
            get { return _data.Name; }
            set 
            {
                if (_data.Name != value)
                {
                    _data.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Creation mode: an empty record plus an edit copy opened at once.
        /// </summary>
        public SourceFilterDataModel()
            : base(new DataFilter())
        {
            _isSelected = true;
            _creation = true;
            _modify = null;


            Edit();
        }

        /// <summary>
        /// Existing record; there is no edit copy until Edit is called.
        /// </summary>
        public SourceFilterDataModel(DataFilter data)
            : base(data)
        {
            _isSelected = true;
            _creation = false;
            _modify = null;
        }

        /// <summary>
        /// Does nothing without an open edit.
        /// </summary>
        public void Apply()
        {
            if (_modify == null)
            {
                return;
            }

            if (_creation == true)
            {
                // Only Code and Name are passed; the returned data replaces the empty record.
                _data = MainViewModel.Instance.Source.Commands.FilterAdd(_modify.Code,
                                                                         _modify.Name);
            }
            else
            {
                MainViewModel.Instance.Source.Commands.FilterUpdate(_modify.GetData());
                // The copy's data object is adopted as this instance's data.
                _data = _modify.GetData();

            }

            // After this, further Apply calls on the same instance update rather than add.
            Creation = false;
            Modify?.Dispose();
            Modify = null;

            // _data was swapped without the setters, so bindings are refreshed here.
            OnPropertyChanged(nameof(Code));
            OnPropertyChanged(nameof(Name));
        }

        /// <summary>
        /// Clears the copy reference so the next Edit clones _data afresh; _data itself is left
        /// untouched.
        /// </summary>
        public void Discard()
        {
            Modify = null;
        }

        /// <summary>
        /// Keeps an already open copy instead of replacing it.
        /// </summary>
        public void Edit()
        {
            if (_modify != null)
            {
                return;
            }

            Modify = new SourceFilterDataModel(_data.Clone());
        }

        protected override void OnDispose()
        {
            if (_modify != null)
            {
                _modify.Dispose();
                _modify = null;
            }
        }
    }
}
