/*
 * Wraps one equipment record (DataEquipment) for binding, and edits it through a separate copy.
 * Edit wraps a clone of the record in a second instance, exposed as Modify, and the view changes
 * that copy. Apply then either adds a new record or updates the existing one through the source
 * commands and adopts the resulting data, while Discard throws the copy away. The Default and
 * DefaultSeestar flags exclude each other within an instance. Across instances they are kept
 * exclusive by the EquipmentDefaultChanged and EquipmentDefaultSeestarChanged signals that Apply
 * sends and OnSignal handles.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.DataModels;
using BradaRa.Common;
using BradaRa.Common.SourceData;
using System;

namespace BradaRa.Client.DataModels
{
    public sealed class SourceEquipmentDataModel 
        : BaseDataModel<DataEquipment>, IEditable
    {
        private bool _isSelected;

        /// <summary>
        /// True only for an instance built with the parameterless constructor, until Apply has
        /// added its record; Apply uses it to choose between adding and updating.
        /// </summary>
        private bool _creation;

        /// <summary>
        /// Edit copy wrapping a clone of _data, or null when no edit is open; owned by this
        /// instance and disposed by Apply, Discard and OnDispose.
        /// </summary>
        private SourceEquipmentDataModel _modify;

        /// <summary>
        /// Setting this true clears DefaultSeestar. The recursion stops because the DefaultSeestar
        /// setter only acts on a change, and setting it false never touches Default back. Example:
        /// Default going false to true raises Default, then DefaultSeestar going true to false
        /// raises DefaultSeestar.
        /// </summary>
        public bool Default
        {
            get { return _data.Default; }
            set
            {
                if (_data.Default != value)
                {
                    _data.Default = value;
                    OnPropertyChanged(nameof(Default));

                    if (_data.Default == true)
                    {
                        DefaultSeestar = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Default: setting this true clears Default.
        /// </summary>
        public bool DefaultSeestar
        {
            get { return _data.DefaultSeestar; }
            set
            {
                if (_data.DefaultSeestar != value)
                {
                    _data.DefaultSeestar = value;
                    OnPropertyChanged(nameof(DefaultSeestar));

                    if (_data.DefaultSeestar == true)
                    {
                        Default = false;
                    }
                }
            }
        }

        public string Camera
        {
            get { return _data.Camera; }
            set
            {
                if (_data.Camera != value)
                {
                    _data.Camera = value;
                    OnPropertyChanged(nameof(Camera));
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

        public string Guide
        {
            get { return _data.Guide; }
            set
            {
                if (_data.Guide != value)
                {
                    _data.Guide = value;
                    OnPropertyChanged(nameof(Guide));
                }
            }
        }

        public string GuideCamera
        {
            get { return _data.GuideCamera; }
            set
            {
                if (_data.GuideCamera != value)
                {
                    _data.GuideCamera = value;
                    OnPropertyChanged(nameof(GuideCamera));
                }
            }
        }

        /// <summary>
        /// Read-only; for a new record it comes from the data that EquipmentAdd returns in Apply.
        /// </summary>
        public long ID
        {
            get { return _data.ID; }
        }

        /// <summary>
        /// A change also sends a SiteSelectionChanged signal with this instance as the message.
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

        /// <summary>
        /// Compared by reference, so assigning the same copy again raises nothing.
        /// </summary>
        public SourceEquipmentDataModel Modify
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

        public string Mount
        {
            get { return _data.Mount; }
            set
            {
                if (_data.Mount != value)
                {
                    _data.Mount = value;
                    OnPropertyChanged(nameof(Mount));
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

        public string System
        {
            get { return _data.System; }
            set
            {
                if (_data.System != value)
                {
                    _data.System = value;
                    OnPropertyChanged(nameof(System));
                }
            }
        }

        public string Tube
        {
            get { return _data.Tube; }
            set
            {
                if (_data.Tube != value)
                {
                    _data.Tube = value;
                    OnPropertyChanged(nameof(Tube));
                }
            }
        }

        /// <summary>
        /// Creation mode: wraps an empty DataEquipment and opens the edit copy at once, so Modify
        /// is ready for input and Apply will add rather than update.
        /// </summary>
        public SourceEquipmentDataModel()
            : base(new DataEquipment())
        {
            _isSelected = true;
            _creation = true;
            _modify = null;


            Edit();
        }

        /// <summary>
        /// Wraps an existing record; no edit copy exists until Edit is called.
        /// </summary>
        public SourceEquipmentDataModel(DataEquipment data)
            : base(data)
        {
            _isSelected = true;
            _creation = false;
            _modify = null;
        }

        /// <summary>
        /// Does nothing when no edit is open.
        /// </summary>
        public void Apply()
        {
            if (_modify == null)
            {
                return;
            }

            if (_creation == true)
            {
                // The returned data replaces the empty record this instance was built with.
                _data = MainViewModel.Instance.Source.Commands.EquipmentAdd(_modify.Name,
                                                                            _modify.Tube,
                                                                            _modify.Camera,
                                                                            _modify.Guide,
                                                                            _modify.GuideCamera,
                                                                            _modify.Mount,
                                                                            _modify.System,
                                                                            _modify.Default,
                                                                            _modify.DefaultSeestar);
            }
            else
            {
                // The edited copy's data object becomes this instance's data, so later edits clone
                // from it.
                MainViewModel.Instance.Source.Commands.EquipmentUpdate(_modify.GetData());
                _data = _modify.GetData();

            }

            // Default is checked first; the setters keep both flags from being true on one record.
            // The signal tells every other equipment model to clear its own flag.
            if (_data.Default == true)
            {
                MainViewModel.Instance.Source.Commands.EquipmentDefaultChange(_data.ID);
                SignalManager.SendSignal("EquipmentDefaultChanged", _data.ID);
            }
            else if (_data.DefaultSeestar == true)
            {
                MainViewModel.Instance.Source.Commands.EquipmentDefaultSeestarChange(_data.ID);
                SignalManager.SendSignal("EquipmentDefaultSeestarChanged", _data.ID);
            }

            // Creation goes false so a later Apply on this instance updates instead of adding
            // again.
            Creation = false;
            Modify?.Dispose();
            Modify = null;

            // _data was replaced directly rather than through the setters, so each bound field is
            // announced here.
            OnPropertyChanged(nameof(Default));
            OnPropertyChanged(nameof(DefaultSeestar));
            OnPropertyChanged(nameof(Camera));
            OnPropertyChanged(nameof(Guide));
            OnPropertyChanged(nameof(GuideCamera));
            OnPropertyChanged(nameof(Mount));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(System));
            OnPropertyChanged(nameof(Tube));
        }

        /// <summary>
        /// Disposes the copy and leaves _data as it was, cancelling the edit.
        /// </summary>
        public void Discard()
        {
            Modify?.Dispose();
            Modify = null;
        }

        /// <summary>
        /// Calling this while an edit is open keeps the current copy; the clone keeps changes away
        /// from _data until Apply.
        /// </summary>
        public void Edit()
        {
            if (_modify != null)
            {
                return;
            }

            Modify = new SourceEquipmentDataModel(_data.Clone());
        }

        /// <summary>
        /// An open edit copy is disposed together with this instance.
        /// </summary>
        protected override void OnDispose()
        {
            if (_modify != null)
            {
                _modify.Dispose();
                _modify = null;
            }
        }

        /// <summary>
        /// Handles the signals sent by Apply: every instance whose ID differs from the message
        /// clears its flag, while the one that was made default keeps it.
        /// </summary>
        protected override void OnSignal(string id, object message)
        {
            try
            {
                if (id == "EquipmentDefaultChanged")
                {
                    // The message must be a boxed long; anything else throws, and the catch logs
                    // it instead of letting it escape.
                    if (ID != (long)message)
                    {
                        Default = false;
                    }
                }
                else if (id == "EquipmentDefaultSeestarChanged")
                {
                    if (ID != (long)message)
                    {
                        DefaultSeestar = false;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreMVVM.Log(ex, true);
            }
        }
    }
}
