/*
 * Holds the export files of one nullable pose value, with an IsDark flag fixed at construction; it
 * lists IWorkExportFile items directly rather than nested nodes. TotalFiles is the list's count
 * and TotalSelected counts files whose IsSelected is true, both computed on each read. Selection
 * sets every file's IsSelected to true for All, false for None, or flips it for any other mode.
 * Because it goes through the files' setters, each real change raises that file's SelectionChanged
 * signal. Refresh only re-raises the two total notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels.WorkExport;

public sealed class WorkExportPoseDataModel : BaseDataModel, IWorkExport
{
	
		
		
	private bool                                _isDark;
	/// <summary>
	/// May be null; the setter's comparison treats two nulls as equal, so setting null again raises
	/// no notification.
	/// </summary>
	private long?                               _pose;
	private ObservableCollection<IWorkExportFile>  _files;
	private RelayCommand                        _selectAllCommand;
	private RelayCommand                        _invertSelectionCommand;
	private RelayCommand                        _unselectAllCommand;
	

	
		
	public ICommand InvertSelectionCommand
	{ get { return _invertSelectionCommand; } }
		

		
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

		
	/// <summary>
	/// Read-only; fixed by the constructor.
	/// </summary>
	public bool IsDark
	{ get { return _isDark; } }
		

		
	public long? Pose
	{
		get { return _pose; }
		set
		{
			if (_pose != value)
			{
				_pose = value;

				OnPropertyChanged("Pose");
			} // if
		} // set
	} // Pose

		
	public ICommand SelectAllCommand
	{ get { return _selectAllCommand; } }
		

		
	public int TotalFiles
	{ get { return GetTotalFiles();} }

		
	public int TotalSelected
	{ get { return GetTotalSelected(); } }

		
	public ICommand UnselectAllCommand
	{ get { return _unselectAllCommand; } }
		

	
		
	public WorkExportPoseDataModel(long? pose, bool isDark)
	{
		_isDark = isDark;
		_pose   = pose;
		_files  = new ObservableCollection<IWorkExportFile>();
	} // WorkExportPoseDataModel

	
	/// <summary>
	/// Counts every file, selected or not.
	/// </summary>
	public int GetTotalFiles()
		 { return _files.Count; }

	public int GetTotalSelected()
	{
		var total = 0;


		// E.g. 4 files with 3 selected give 3.
		for (var i = 0; i < _files.Count; i++)
			if (_files[i].IsSelected)
				total++;

		return total;
	} // GetTotalSelected

	/// <summary>
	/// No child nodes to refresh at this level, so only the totals are re-announced.
	/// </summary>
	public void Refresh()
	{
		OnPropertyChanged("TotalFiles");
		OnPropertyChanged("TotalSelected");
	} // Refresh

	public void Selection(SelectionModes mode)
	{
		try
		{
			// _files is null after OnDispose, so the call then does nothing; errors are shown
			// rather than thrown.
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
		if (_files != null)
		{
			// The files are owned here and disposed before the list is cleared and set to null.
			foreach (var item in _files)
				item.Dispose();

			_files.Clear();
			_files = null;
		} // if
	} // OnDispose

	protected override void OnInitializeCommand()
	{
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
} // WorkExportPoseDataModel
