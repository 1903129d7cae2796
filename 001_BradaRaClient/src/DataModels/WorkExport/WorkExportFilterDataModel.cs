/*
 * Represents one filter node in the work export tree. It wraps a SourceFilterDataModel built from
 * a DataFilter and owns child IWorkExport nodes in Items and leaf files in Files. Totals recurse
 * through the children, and Refresh re-announces them from the leaves up. The select all, unselect
 * and invert commands push a SelectionModes value down the tree before updating this node's own
 * files. Disposing releases the filter model, the children and the files.
 */
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace BradaRa.Client.DataModels.WorkExport
{
    public sealed class WorkExportFilterDataModel : BaseDataModel, IWorkExport
    {
        #region Properties
        /// <summary>
        /// True only when the category given to the constructor is Flat or Stacked; the category
        /// itself is not kept.
        /// </summary>
        bool _showCounter;
        SourceFilterDataModel _filter;
        ObservableCollection<IWorkExport> _items;
        ObservableCollection<IWorkExportFile> _files;

        RelayCommand _selectAllCommand;
        RelayCommand _invertSelectionCommand;
        RelayCommand _unselectAllCommand;

        public ObservableCollection<IWorkExportFile> Files
        {
            get { return _files; }
            private set
            {
                if (_files != value)
                {
                    _files = value;
                    OnPropertyChanged(nameof(Files));
                }
            }
        }
        public SourceFilterDataModel Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    OnPropertyChanged(nameof(Filter));
                }
            }
        }
        public ICommand InvertSelectionCommand { get { return _invertSelectionCommand; } }
        /// <summary>
        /// Unlike the category node, this collection can be replaced from outside. The count
        /// methods read whichever collection is current.
        /// </summary>
        public ObservableCollection<IWorkExport> Items
        {
            get { return _items; }
            set
            {
                if (_items != value)
                {
                    _items = value;
                    OnPropertyChanged(nameof(Items));
                }
            }
        }
        public ICommand SelectAllCommand { get { return _selectAllCommand; } }
        /// <summary>
        /// Requires the counter category and at least one direct file; files held only by children
        /// do not show the counter.
        /// </summary>
        public bool ShowCounter { get { return _showCounter && _files.Count > 0; } }
        public int TotalFiles => GetTotalFiles();
        public int TotalSelected => GetTotalSelected();
        public ICommand UnselectAllCommand { get { return _unselectAllCommand; } }

        #endregion

        public WorkExportFilterDataModel(DataFilter filter, FileCategories category)
        {
            _filter = new(filter);
            _items = new ObservableCollection<IWorkExport>();
            _files = new ObservableCollection<IWorkExportFile>();

            _showCounter = category.Equals(FileCategories.Flat) || category.Equals(FileCategories.Stacked);
        }
        #region Methods
        public int GetTotalFiles()
        {
            int total = _files.Count;

            // Children are asked through GetTotalFiles directly. For example, 2 direct files and
            // two children with 4 and 0 give 6.
            for (int i = 0; i < _items.Count; i++)
                total += _items[i].GetTotalFiles();

            return total;
        }
        public int GetTotalSelected()
        {
            int total = 0;
            for (int i = 0; i < _files.Count; i++)
                if (_files[i].IsSelected) total++;

            // Adds selected direct files to each child's selected count: a child with 1 of 4
            // selected and 2 selected here gives 3.
            for (int i = 0; i < _items.Count; i++)
                total += _items[i].GetTotalSelected();
            return total;
        }

        public void Refresh()
        {
            foreach (var item in _items)
                item.Refresh();

            // These are raised after the children refresh, because the counts are computed
            // properties that announce nothing themselves.
            OnPropertyChanged(nameof(TotalFiles));
            OnPropertyChanged(nameof(TotalSelected));
            OnPropertyChanged(nameof(ShowCounter));
        }
        public void Selection(SelectionModes mode)
        {
            try
            {
                if (_items != null)
                {
                    foreach (var item in _items)
                        item.Selection(mode);
                }

                if (_files != null)
                {
                    foreach (var file in _files)
                    {
                        // Applies ComputeMode's rule inline: All sets, None clears and Invert
                        // flips each file on its own.
                        if (mode == SelectionModes.All)
                            file.IsSelected = true;
                        else if (mode == SelectionModes.None)
                            file.IsSelected = false;
                        else file.IsSelected = !file.IsSelected;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure ends the pass where it happened. Earlier children and files keep their
                // new state, and the error goes to CoreMVVM.ShowError.
                CoreMVVM.ShowError(e, false);
            }
        }
        protected override void OnDispose()
        {
            // The filter model is disposed first, then children and files. Each block skips a
            // reference that has already been dropped.
            if (_filter != null)
            {
                _filter.Dispose();
                _filter = null!;
            }

            if (_items != null)
            {
                foreach (var item in _items)
                    item.Dispose();
                _items.Clear();
                _items = null!;
            }

            if (_files != null)
            {
                foreach (var file in _files)
                    file.Dispose();
                _files.Clear();
                _files = null!;
            }
        }
        protected override void OnInitializeCommand()
        {
            // The command fields are only filled here, so the command properties return null
            // before this runs.
            _invertSelectionCommand = new RelayCommand(OnInvertSelectionCommandExecute);
            _selectAllCommand = new RelayCommand(OnSelectAllCommandExecute);
            _unselectAllCommand = new RelayCommand(OnUnSelectCommandExecute);
        }
        #endregion

        #region Command
        void OnInvertSelectionCommandExecute(object paramater)
        {
            Selection(SelectionModes.Invert);
        }
        void OnSelectAllCommandExecute(object paramater)
        {
            Selection(SelectionModes.All);
        }
        void OnUnSelectCommandExecute(object paramater)
        {
            Selection(SelectionModes.None);
        }
        #endregion
    }
}
