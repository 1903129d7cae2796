/*
 * Drives the source file manager screen: on load it builds one root directory per category folder
 * that exists under the astro path, and choosing a directory through Current disposes the previous
 * file list and loads that directory's files. Delete and edit act on the files flagged IsSelected;
 * delete asks for confirmation, deletes each file, saves the database and reloads the list, while
 * edit opens a popup whose positive result triggers the same save and reload. HaveSelection is
 * re-announced whenever Files is replaced or a file model raises a "SelectionChanged" signal.
 * Disposal releases every file and directory model held.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.FileManager;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels
{
    /// <summary>
    /// ViewModel du gestionnaire des fichiers de la source.
    /// </summary>
    public sealed class FileManagerViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// The directory whose files are listed; change it through Current so the file list is
        /// reloaded.
        /// </summary>
        private IFileManagerDirectory _current;
        private List<IFileManagerDirectory> _directories;
        private List<FileManagerFileDataModel> _files;
        private RelayCommand _backCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _editCommand;

        #endregion

        #region Properties

        public ICommand BackCommand => _backCommand;

        /// <summary>
        /// Répertoire sélectionné dans l'arbre, ses fichiers sont listés.
        /// </summary>
        public IFileManagerDirectory Current
        {
            get => _current;
            set
            {
                // Reloading only on a real change keeps a reselection of the same directory from
                // disposing and rebuilding its list.
                if (_current != value)
                {
                    _current = value;
                    OnPropertyChanged(nameof(Current));
                    LoadFiles();
                }
            }
        }

        public ICommand DeleteCommand => _deleteCommand;

        public List<IFileManagerDirectory> Directories
        {
            get => _directories;
            private set
            {
                if (_directories != value)
                {
                    _directories = value;
                    OnPropertyChanged(nameof(Directories));
                }
            }
        }

        public ICommand EditCommand => _editCommand;

        public List<FileManagerFileDataModel> Files
        {
            get => _files;
            private set
            {
                if (_files != value)
                {
                    _files = value;
                    OnPropertyChanged(nameof(Files));
                    // HaveSelection has no setter of its own, so it is announced here to keep
                    // bindings in step when a new list, or null, replaces the old one.
                    OnPropertyChanged(nameof(HaveSelection));
                }
            }
        }

        /// <summary>
        /// True only when a list exists and at least one file is flagged; a null list or an empty
        /// list gives false.
        /// </summary>
        public bool HaveSelection => _files != null && _files.Any(p => p.IsSelected);

        #endregion

        #region Methods

        protected override void OnDispose()
        {
            // The field is cleared directly rather than through Current so that no LoadFiles runs
            // during teardown.
            _current = null;
            if (_files != null)
            {
                foreach (FileManagerFileDataModel file in _files)
                {
                    file.Dispose();
                }
            }
            // Going through the setter after disposing raises the notifications, so bound views
            // drop the disposed models.
            Files = null;
            if (_directories != null)
            {
                foreach (IFileManagerDirectory directory in _directories)
                {
                    directory.Dispose();
                }
                _directories.Clear();
                _directories = null;
            }
        }

        protected override void OnInitializeCommand()
        {
            _backCommand = new RelayCommand(OnBackCommandExecute);
            _deleteCommand = new RelayCommand(OnDeleteCommandExecute);
            _editCommand = new RelayCommand(OnEditCommandExecute);
        }

        protected override void OnInitializeKeyStates()
        {
            // Escape goes back home, F1 edits and F2 deletes; these entries reuse the commands
            // built in OnInitializeCommand, which therefore has to run first.
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, _backCommand));
            _keyStates.Add(new KeyState(Key.F1, _editCommand));
            _keyStates.Add(new KeyState(Key.F2, _deleteCommand));
        }

        protected override void OnLoadedCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.LoadingStart();

                // Un répertoire racine par catégorie présente dans la source
                string path = MainViewModel.Instance.Settings.PathAstro;
                List<IFileManagerDirectory> directories = new List<IFileManagerDirectory>();
                // The array order sets the order of the roots in the tree; folders missing on disk
                // are skipped, so a source with none of them gives an empty list, not null.
                foreach (var root in new[] {
                    (FileCategories.Bias, Path.Combine(path, "Bias")),
                    (FileCategories.Dark, Path.Combine(path, "Dark")),
                    (FileCategories.Flat, Path.Combine(path, "Flat")),
                    (FileCategories.Light, Path.Combine(path, "Light")),
                    (FileCategories.Result, Path.Combine(path, "Result")),
                    (FileCategories.GlobalBias, Path.Combine(path, "Global", "Bias")),
                    (FileCategories.GlobalDark, Path.Combine(path, "Global", "Dark")) })
                {
                    if (Directory.Exists(root.Item2))
                    {
                        directories.Add(new FileManagerDirectorySourceDataModel(root.Item2, root.Item1));
                    }
                }
                Directories = directories;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
            finally
            {
                MainViewModel.Instance.LoadingEnd();
            }
        }

        protected override void OnSignal(string id, object message)
        {
            // Only selection changes coming from file models matter here; every other signal is
            // ignored.
            if (id == "SelectionChanged" && message is FileManagerFileDataModel)
            {
                OnPropertyChanged(nameof(HaveSelection));
            }
        }

        private void LoadFiles()
        {
            try
            {
                MainViewModel.Instance.LoadingStart();

                if (_files != null)
                {
                    foreach (FileManagerFileDataModel file in _files)
                    {
                        file.Dispose();
                    }
                }
                // With no current directory Files becomes null, which HaveSelection reports as
                // false.
                Files = _current?.GetFiles();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
            finally
            {
                MainViewModel.Instance.LoadingEnd();
            }
        }

        private void OnBackCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.Content = new HomeViewModel();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private async void OnDeleteCommandExecute(object parameter)
        {
            try
            {
                // The selection is copied into its own list, so the deletion loop does not read
                // _files, which LoadFiles replaces afterwards.
                List<FileManagerFileDataModel> selection = _files?.Where(p => p.IsSelected).ToList();
                if (selection == null || selection.Count == 0)
                {
                    return;
                }

                // Any answer other than Yes leaves every file untouched.
                if (await CoreMVVM.ShowQuestionAsync("Voulez-vous vraiment supprimer les " + selection.Count.ToString() + " fichier(s) sélectionné(s) ? Cette opération est DEFINITIVE.", false) != MessageBoxResult.Yes)
                {
                    return;
                }

                MainViewModel.Instance.LoadingStart();
                // The inner finally ends the loading state even when a deletion throws; the
                // exception then reaches the outer catch and LoadFiles is skipped.
                try
                {
                    foreach (FileManagerFileDataModel file in selection)
                    {
                        file.Delete();
                    }
                    // The database is saved once, after all the deletions of the batch.
                    MainViewModel.Instance.AutoSaveDb();
                }
                finally
                {
                    MainViewModel.Instance.LoadingEnd();
                }

                LoadFiles();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void OnEditCommandExecute(object parameter)
        {
            try
            {
                List<FileManagerFileDataModel> selection = _files?.Where(p => p.IsSelected).ToList();
                if (selection == null || selection.Count == 0)
                {
                    return;
                }

                // The first selected file's SourceType is passed with the whole selection, so a
                // selection mixing types is edited under the type of its first file.
                MainViewModel.Instance.PopupOpen<FileManagerEditPopupViewModel>(PopupEditClose, selection[0].SourceType, selection);
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        private void PopupEditClose(PopupViewModel popup)
        {
            try
            {
                // A negative result means the popup applied nothing, so neither the save nor the
                // reload takes place.
                if (!popup.Result)
                {
                    return;
                }

                MainViewModel.Instance.AutoSaveDb();
                LoadFiles();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex, false);
            }
        }

        #endregion
    }
}
