/*
 * Lists every source target through a FilterDataModel and shows the selected one as content in a
 * TargetDetailViewModel. Only one target stays selected, because every IsSelected flag is cleared
 * before the new one is set. The first target is selected when the list opens.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Linq;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels {
    public sealed class TargetListViewModel : ContentHolderViewModel {
        private FilterDataModel _source;
        private RelayCommand<TargetDataModel> _targetCommand;

        public ICommand TargetCommand {
            get { return _targetCommand; }
        }

        public FilterDataModel Source {
            get { return _source; }
        }

        public TargetListViewModel() {
            _source = new FilterDataModel(MainViewModel.Instance.Source.Targets.ToList<IFilter>());

            if(MainViewModel.Instance.Source.Targets.Count > 0) {
                // Calls the handler directly rather than through the command object, and does
                // nothing when there are no targets.
                OnTargetCommandExecute(MainViewModel.Instance.Source.Targets[0]);
            }
        }

        protected override void OnInitializeCommand() {
            _targetCommand = new RelayCommand<TargetDataModel>(OnTargetCommandExecute);
        }

        private void OnTargetCommandExecute(TargetDataModel parameter) {
            try {
                if (parameter == null) {
                    return;
                }

                UnselectAllTarget();
                parameter.IsSelected = true;
                // Each selection builds a new detail view model for that target.
                Content = new TargetDetailViewModel(parameter);
            } catch (Exception e) {
                CoreMVVM.ShowError(e);
            }
        }

        private void UnselectAllTarget() {
            foreach(var target in MainViewModel.Instance.Source.Targets) {
                target.IsSelected = false;
            }
        }
    }
}
