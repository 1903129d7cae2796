/*
 * Groups export content under a target name and holds both kinds of children: nested IWorkExport
 * items and direct IWorkExportFile files, with IsContentPose fixed at construction. Each total
 * adds the children's totals to the direct files' count or selected count. Selection first hands
 * the mode to each nested item, then sets, clears or flips each direct file's IsSelected. Refresh
 * refreshes the nested items and re-raises this level's total notifications. Disposal disposes the
 * members of both lists and sets both to null.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels.WorkExport;

public sealed class WorkExportTargetDataModel : BaseDataModel, IWorkExport
{
	
		
		
	private bool                                 _isContentPose;
	private string                              _target;
	private ObservableCollection<IWorkExport>   _items;
	private ObservableCollection<IWorkExportFile>  _files;
	private RelayCommand                         _selectAllCommand;
	private RelayCommand                         _invertSelectionCommand;
	private RelayCommand                         _unselectAllCommand;
	

	
		
	public ObservableCollection<IWorkExportFile> Files
	{
		get { return _files; }
		set
		{
			if (_files != value)
			{
				_files = value;

				OnPropertyChanged("Files");
			} // if
		} // set
	} // Files

		
	public ICommand InvertSelectionCommand
	{ get { return _invertSelectionCommand; } }
		

		
	/// <summary>
	/// Read-only; set only by the constructor and not used by the shown members.
	/// </summary>
	public bool IsContentPose
	{ get { return _isContentPose; } }
		

		
	public ObservableCollection<IWorkExport> Items
	{
		get { return _items; }
		set
		{
			if (_items != value)
			{
				_items = value;

				OnPropertyChanged("Items");
			} // if
		} // set
	} // Items

		
	public ICommand SelectAllCommand
	{ get { return _selectAllCommand; } }
		

		
	public string Target
	{
		get { return _target; }
		set
		{
			if (_target != value)
			{
				_target = value;

				OnPropertyChanged("Target");
			} // if
		} // set
	} // Target

		
	/// <summary>
	/// Computed on each read; bindings only see new values after Refresh notifies.
	/// </summary>
	public int TotalFiles
	{ get { return GetTotalFiles();} }

		
	public int TotalSelected
	{ get { return GetTotalSelected(); } }

		
	public ICommand UnselectAllCommand
	{ get { return _unselectAllCommand; } }
		

	
		
	public WorkExportTargetDataModel(string target, bool isContentPose)
	{
		_target = target;
		_items  = new ObservableCollection<IWorkExport>();

		_isContentPose = isContentPose;
		_files         = new ObservableCollection<IWorkExportFile>();
	} // WorkExportTargetDataModel


		
	public int GetTotalFiles()
	{
		var total = 0;


		// Nested totals plus direct files, e.g. one child with 6 files and 2 direct files give 8.
		for (var i = 0; i < _items.Count; i++)
			total += _items[i].GetTotalFiles();

		total += _files.Count;

		return total;
	} // GetTotalFiles

	public int GetTotalSelected()
	{
		var total = 0;


		for (var i = 0; i < _items.Count; i++)
			total += _items[i].GetTotalSelected();

		// Direct files count one each when selected, e.g. a child reporting 4 plus 1 of 2 direct
		// files gives 5.
		for (var i = 0; i < _files.Count; i++)
			if (_files[i].IsSelected)
				total++;

		return total;
	} // GetTotalSelected

	public void Refresh()
	{
		// Only nested items have Refresh; the direct files are reflected through this level's
		// totals.
		foreach (var item in _items)
			item.Refresh();

		OnPropertyChanged("TotalFiles");
		OnPropertyChanged("TotalSelected");
	} // Refresh

	public void Selection(SelectionModes mode)
	{
		try
		{
			// Both lists are null-checked because OnDispose sets them to null; nested items are
			// handled before direct files.
			if (_items != null)
				foreach (var item in _items)
					item.Selection(mode);

			if (_files != null)
				foreach (var item in _files)
					if (mode == SelectionModes.All)
						item.IsSelected = true;
					else if (mode == SelectionModes.None)
						item.IsSelected = false;
					else
						item.IsSelected = !item.IsSelected;
		}
		catch (Exception ex)
			{ CoreMVVM.ShowError(ex); }
	} // Selection


	protected override void OnDispose()
	{
		// Nested items are disposed before direct files, and each list is cleared and set to null.
		if (_items != null)
		{
			foreach (var item in _items)
				item.Dispose();

			_items.Clear();
			_items = null;
		} // if

		if (_files != null)
		{
			foreach (var item in _files)
				item.Dispose();

			_files.Clear();
			_files = null;
		} // if
	} // OnDispose

	protected override void OnInitializeCommand()
	{
		// The command fields are assigned only here; the constructor leaves them unset.
		_invertSelectionCommand = new RelayCommand(OnInvertSelectionCommandExecute);
		_selectAllCommand       = new RelayCommand(OnSelectAllCommandExecute);
		_unselectAllCommand     = new RelayCommand(OnUnSelectCommandExecute);
	} // OnInitializeCommand
	

	private void OnInvertSelectionCommandExecute(object paramater)
		 { Selection(SelectionModes.Invert); }

	private void OnSelectAllCommandExecute(object paramater)
		 { Selection(SelectionModes.All); }

	private void OnUnSelectCommandExecute(object paramater)
		 { Selection(SelectionModes.None); }
} // WorkExportTargetDataModel
