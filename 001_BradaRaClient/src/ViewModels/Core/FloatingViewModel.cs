/*
 * Holds the position, offsets, alignment, stacking order and movement flags of a view model shown
 * as a floating panel, and raises a change notification for each so a bound view can place it.
 * Closing runs the optional close callback first and then asks the master view model to leave,
 * dispose and remove the instance. Placement refresh is handed to a command supplied from outside
 * through RefreshPlacementCommand, and BlockOnBounds triggers that command when it is turned on.
 */
using System;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Core {
    public abstract class FloatingViewModel : BaseViewModel {
        private int _zIndex;

        private bool _lockMove;
        private bool _blockOnBounds;

        private double _left;
        private double _top;

        private double _verticalOffset;
        private double _horizontalOffset;

        /// <summary>
        /// Set by MasterViewModel.FloatingOpen; it receives this instance when Close runs, before
        /// the master removes it from its list.
        /// </summary>
        private Action<FloatingViewModel> _closeCallback;

        private FloatingVerticalAlignments _verticalAlignment;
        private FloatingHorizontalAlignments _horizontalAlignment;

        /// <summary>
        /// Not created in this class; it has to be assigned from outside, and BlockOnBounds depends
        /// on it being non-null.
        /// </summary>
        private ICommand _refreshPlacementCommand;
        private readonly ICommand _closeCommand;

        public bool BlockOnBounds {
            get => _blockOnBounds;
            set {
                if (_blockOnBounds != value) {
                    _blockOnBounds = value;

                    OnPropertyChanged(nameof(BlockOnBounds));

                    // Only the switch to true refreshes placement, so the panel is pulled back
                    // within bounds at once, while switching to false leaves it where it is;
                    // RefreshPlacementCommand therefore has to be set before this runs.
                    if (_blockOnBounds)
                        RefreshPlacementCommand.Execute(null);
                }
            }
        }
        public Action<FloatingViewModel> CloseCallback {
            get => _closeCallback;
            set {
                if (_closeCallback != value) {
                    _closeCallback = value;

                    OnPropertyChanged(nameof(CloseCallback));
                }
            }
        }
        public ICommand CloseCommand => _closeCommand;
        public FloatingHorizontalAlignments HorizontalAlignment {
            get => _horizontalAlignment;
            set {
                if (_horizontalAlignment != value) {
                    _horizontalAlignment = value;

                    OnPropertyChanged(nameof(HorizontalAlignment));
                }
            }
        }
        public double HorizontalOffset {
            get => _horizontalOffset;
            set {
                if (_horizontalOffset != value) {
                    _horizontalOffset = value;

                    OnPropertyChanged(nameof(HorizontalOffset));
                }
            }
        }
        public double Left {
            get => _left;
            set {
                if (_left != value) {
                    _left = value;

                    OnPropertyChanged(nameof(Left));
                }
            }
        }
        public bool LockMove {
            get => _lockMove;
            set {
                if (_lockMove != value) {
                    _lockMove = value;

                    OnPropertyChanged(nameof(LockMove));
                }
            }
        }
        public ICommand RefreshPlacementCommand {
            get => _refreshPlacementCommand;
            set {
                if (_refreshPlacementCommand != value) {
                    _refreshPlacementCommand = value;

                    OnPropertyChanged(nameof(RefreshPlacementCommand));
                }
            }
        }
        public double Top {
            get => _top;
            set {
                if (_top != value) {
                    _top = value;

                    OnPropertyChanged(nameof(Top));
                }
            }
        }
        public FloatingVerticalAlignments VerticalAlignment {
            get => _verticalAlignment;
            set {
                if (_verticalAlignment != value) {
                    _verticalAlignment = value;

                    OnPropertyChanged(nameof(VerticalAlignment));
                }
            }
        }
        public double VerticalOffset {
            get => _verticalOffset;
            set {
                if (_verticalOffset != value) {
                    _verticalOffset = value;

                    OnPropertyChanged(nameof(VerticalOffset));
                }
            }
        }
        public int ZIndex {
            get => _zIndex;
            set {
                if (_zIndex != value) {
                    _zIndex = value;

                    OnPropertyChanged(nameof(ZIndex));
                }
            }
        }

        /// <summary>
        /// Fields are written directly instead of through the setters, so no change notifications
        /// fire and the BlockOnBounds default of true does not execute the still unset placement
        /// command.
        /// </summary>
        public FloatingViewModel() {
            _lockMove = false;
            _blockOnBounds = true;

            _horizontalAlignment = FloatingHorizontalAlignments.Left;
            _verticalAlignment = FloatingVerticalAlignments.Top;

            _closeCommand = new RelayCommand(OnCloseCommandExecute);
        }

        /// <summary>
        /// The callback runs synchronously before FloatingClose is requested, so it still sees the
        /// instance in the master's list; FloatingClose itself does its work through the UI
        /// dispatcher.
        /// </summary>
        public void Close() {
            if (_closeCallback != null)
                _closeCallback(this);

            ContextMVVM.Master.FloatingClose(this);
        }

        private void OnCloseCommandExecute(object parameter) => Close();
    }
}
