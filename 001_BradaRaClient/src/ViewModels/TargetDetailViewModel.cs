/*
 * Backs the detail view of one target, with commands that open popups through
 * MainViewModel.Instance for a night of shots or a gallery image. Edit and FITS check pass the
 * chosen night. Siril passes the night together with the target's catalog definition. The image
 * command passes the picked image along with all of the target's results. Commands are built in
 * OnInitializeCommand, and each handler reports exceptions through CoreMVVM.ShowError.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using System;
using System.Linq;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels {
    public sealed class TargetDetailViewModel : BaseViewModel {
        private TargetDataModel _target;

        private RelayCommand<GalleryItemDataModel> _imageCommand;
        private RelayCommand<NightShotDataModel> _sirilCommand;
        private RelayCommand<NightShotDataModel> _editCommand;

        private RelayCommand<NightShotDataModel> _fitsCheckCommand;

        public ICommand EditCommand {
            get { return _editCommand; }
        }

        public ICommand FitsCheckCommand {
            get { return _fitsCheckCommand; }
        }

        public ICommand ImageCommand {
            get { return _imageCommand; }
        }

        /// <summary>
        /// True when a Siril path is set; the Siril command checks the same setting again before it
        /// opens anything.
        /// </summary>
        public Boolean SirilActive {
            get { return !String.IsNullOrWhiteSpace(MainViewModel.Instance.Settings.PathSiril); }
        }

        public ICommand SirilCommand {
            get { return _sirilCommand; }
        }

        public TargetDataModel Target {
            get { return _target; }
        }

        public TargetDetailViewModel(TargetDataModel target) {
            _target = target;
        }

        protected override void OnInitializeCommand() {
            _imageCommand = new RelayCommand<GalleryItemDataModel>(OnImageCommandExecute);
            _sirilCommand = new RelayCommand<NightShotDataModel>(OnSirilCommandExecute);
            _editCommand = new RelayCommand<NightShotDataModel>(OnEditCommandExecute);
            _fitsCheckCommand = new RelayCommand<NightShotDataModel>(OnFitsCheckCommandExecute);
        }

        private void OnEditCommandExecute(NightShotDataModel parameter) {
            try {
                // A null parameter from the view is ignored.
                if (parameter == null) {
                    return;
                }

                MainViewModel.Instance.PopupOpen<NightInfoEditPopupViewModel>(parameter);
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }

        private void OnFitsCheckCommandExecute(NightShotDataModel parameter) {
            try {
                if (parameter == null) {
                    return;
                }

                MainViewModel.Instance.PopupOpen<FitsCheckerPopupViewModel>(parameter);
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }

        private void OnImageCommandExecute(GalleryItemDataModel parameter) {
            try {
                // Passing a list of all results lets the gallery popup step through the target's
                // other images, starting from the one clicked.
                MainViewModel.Instance.PopupOpen<GalleryImagePopupViewModel>(parameter, _target.Results.ToList());
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }

        private void OnSirilCommandExecute(NightShotDataModel parameter) {
            try {
                // Does nothing without a Siril path or a night, even if the view runs the command
                // while SirilActive is false.
                if(String.IsNullOrWhiteSpace(MainViewModel.Instance.Settings.PathSiril) || parameter == null) {
                    return;
                }

                MainViewModel.Instance.PopupOpen<SirilSettingPopupViewModel>(parameter, _target.Definition);
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }
    }
}
