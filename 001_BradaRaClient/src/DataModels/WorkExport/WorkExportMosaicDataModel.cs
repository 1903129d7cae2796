/*
 * Groups export items under a mosaic position given by MosaicX and MosaicY, forming one branch
 * level of the export tree. Its totals are sums of the children's GetTotalFiles and
 * GetTotalSelected, computed again on every read of TotalFiles or TotalSelected. Refresh refreshes
 * each child before raising change notifications for its own totals. The three selection commands
 * call Selection with a mode, which hands that mode to every child; any exception is shown through
 * CoreMVVM instead of being thrown. Disposing the model disposes each child and drops the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels.WorkExport;

public sealed class WorkExportMosaicDataModel : BaseDataModel, IWorkExport
{
	
		
		
	private long                               _mosaicX;
	private long                               _mosaicY;
	/// <summary>
	/// Children are IWorkExport nodes, not files; this model owns them and disposes them in
	/// OnDispose.
	/// </summary>
	private ObservableCollection<IWorkExport>  _items;
	private RelayCommand                       _selectAllCommand;
	private RelayCommand                       _invertSelectionCommand;
	private RelayCommand                       _unselectAllCommand;
	

	
		
	public ICommand InvertSelectionCommand
	{ get { return _invertSelectionCommand; } }
		

		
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

		
	public long MosaicX
	{
		get { return _mosaicX; }
		set
		{
			if (_mosaicX != value)
			{
				_mosaicX = value;

				OnPropertyChanged("MosaicX");
			} // if
		} // set
	} // MosaicX

		
	public long MosaicY
	{
		get { return _mosaicY; }
		set
		{
			if (_mosaicY != value)
			{
				_mosaicY = value;

				OnPropertyChanged("MosaicY");
			} // if
		} // set
	} // MosaicY

		
	public ICommand SelectAllCommand
	{ get { return _selectAllCommand; } }
		

		
	/// <summary>
	/// Not cached: each read walks the whole subtree, and bindings only update when Refresh raises
	/// the notification.
	/// </summary>
	public int TotalFiles
	{ get { return GetTotalFiles();} }

		
	public int TotalSelected
	{ get { return GetTotalSelected(); } }

		
	public ICommand UnselectAllCommand
	{ get { return _unselectAllCommand; } }
		

	
		
	public WorkExportMosaicDataModel(long mosaicX, long mosaicY)
	{
		_mosaicX = mosaicX;
		_mosaicY = mosaicY;
		_items   = new ObservableCollection<IWorkExport>();
	} // WorkExportMosaicDataModel


	
	public int GetTotalFiles()
	{
		var total = 0;


		// Sums the subtree, e.g. two children holding 3 and 5 files give 8.
		for (var i = 0; i < _items.Count; i++)
			total += _items[i].GetTotalFiles();

		return total;
	} // GetTotalFiles

	public int GetTotalSelected()
	{
		var total = 0;


		for (var i = 0; i < _items.Count; i++)
			total += _items[i].GetTotalSelected();

		return total;
	} // GetTotalSelected

	public void Refresh()
	{
		// Children refresh first, so their totals are notified before this level's.
		foreach (var item in _items)
			item.Refresh();

		OnPropertyChanged("TotalFiles");
		OnPropertyChanged("TotalSelected");
	} // Refresh

	public void Selection(SelectionModes mode)
	{
		try
		{
			// _items is null after OnDispose, in which case the call does nothing; an exception
			// from one child ends the pass for the remaining children.
			if (_items != null)
				foreach (var item in _items)
					item.Selection(mode);
		}
		catch (Exception ex)
			{ CoreMVVM.ShowError(ex); }
	} // Selection


	protected override void OnDispose()
	{
		// Each child is disposed before the list is cleared and set to null, so later Selection
		// calls skip it.
		if (_items != null)
		{
			foreach (var item in _items)
				item.Dispose();

			_items.Clear();
			_items = null;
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
} // WorkExportMosaicDataModel
