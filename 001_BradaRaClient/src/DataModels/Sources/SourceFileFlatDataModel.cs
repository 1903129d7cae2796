/*
 * Wraps a DataFileFlat record like the dark model, but with a Binning string and an optional
 * filter instead of an exposure time. The filter model comes from the record's Filter object or,
 * failing that, from a non-blank FilterID used as the filter code, and stays null otherwise. Edit,
 * Apply and Discard follow the same cycle: Modify holds an edit copy over a cloned record, and
 * Apply adds a new flat or updates an existing one. Apply then rebuilds the night and filter from
 * the resulting record. GetData writes both the filter and the night back into the record before
 * returning it.
 */
using System;

using BradaRa.Common.SourceData;

using BradaRa.Client.DataModels.WorkExport;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.DataModels;

namespace BradaRa.Client.DataModels.Sources;

public sealed class SourceFileFlatDataModel : BaseDataModel<DataFileFlat>, IWorkExportFile, IEditable
{
	private bool                  _creation;
	private bool                  _isSelected;
	private MediaType             _mediaType;
	private SourceNightDataModel  _night;
	private SourceFilterDataModel _filter;
	private SourceFileFlatDataModel  _modify;

	/// <summary>
	/// Stored as the raw string and passed unchanged to the add command.
	/// </summary>
	public string Binning
	{
		get { return _data.Binning; }
		set
		{
			if (_data.Binning != value)
			{
				_data.Binning = value;

				OnPropertyChanged("Binning");
			} // if
		} // set
	} // Binning

	public bool Creation
	{
		get { return _creation; }
		private set
		{
			if (_creation != value)
			{
				_creation = value;

				OnPropertyChanged("Creation");
			} // if
		} // set
	} // Creation

	public string File
	{
		get { return _data.File; }
		set
		{
			if (_data.File != value)
			{
				_data.File = value;

				OnPropertyChanged("File");
			} // if
		} // set
	} // File

	public string FileName
	{
		get
		{
			if (_night.Date == DateTime.MinValue)
				Night = new SourceNightDataModel(MainViewModel.Instance.Source.Commands.NightDetailAll(_data.NightID), false);

			return MainViewModel.Instance.Source.GetFilename(FileCategories.Flat, _data.File, _night);
		} // get
	} // FileName

	public SourceFilterDataModel Filter
	{
		get { return _filter; }
		set
		{
			if (_filter != value)
			{
				_filter = value;

				OnPropertyChanged("Filter");
			} // if
		} // set
	} // Filter

	public long ID
	{ get { return _data.ID; } }

	public bool Ignore
	{ get { return false; } }

	public bool IsSelected
	{
		get { return _isSelected; }
		set
		{
			if (_isSelected != value)
			{
				_isSelected = value;

				OnPropertyChanged("IsSelected");
				SignalManager.SendSignal("SelectionChanged", this);
			} // if
		} // set
	} // IsSelected

	public MediaType MediaType
	{ get { return _mediaType; } }
		
	public SourceFileFlatDataModel Modify
	{
		get { return _modify; }
		private set
		{
			if (_modify != value)
			{
				_modify = value;

				OnPropertyChanged("Modify");
			} // if
		} // set
	} // Modify

	public SourceNightDataModel Night
	{
		get { return _night; }
		set
		{
			if (_night != value)
			{
				_night = value;

				OnPropertyChanged("Night");
			} // if
		} // set
	} // Night
	

		
	/// <summary>
	/// Creates an unsaved flat file with only File set; Creation is true, and Edit is called after
	/// the filter and night are built so the clone sees the finished record.
	/// </summary>
	public SourceFileFlatDataModel(string file) : base(new DataFileFlat() { File = file })
	{
		_isSelected = true;
		_creation   = true;
		_modify     = null;
		_mediaType  = Extensions.GetMediaType(file);
			
		if (_data.Filter != null)
			_filter = new SourceFilterDataModel(_data.Filter);
		else if (!String.IsNullOrWhiteSpace(_data.FilterID))
			_filter = new SourceFilterDataModel(new DataFilter() { Code = _data.FilterID });

		if (_data.Night != null)
			 _night = new SourceNightDataModel(_data.Night, false);
		else _night = new SourceNightDataModel(new DataNight() { ID = _data.NightID }, false);

		Edit();
	} // SourceFileFlatDataModel

	public SourceFileFlatDataModel(DataFileFlat data) : base(data)
	{
		_isSelected = true;
		_creation   = false;
		_modify     = null;
		_mediaType  = Extensions.GetMediaType(data.File);

		// A Filter object on the record wins; otherwise a FilterID becomes a filter whose Code is
		// that ID, and a null, empty or whitespace ID such as "  " leaves _filter null.
		if (_data.Filter != null)
			_filter = new SourceFilterDataModel(_data.Filter);
		else if (!String.IsNullOrWhiteSpace(_data.FilterID))
			_filter = new SourceFilterDataModel(new DataFilter() { Code = _data.FilterID });
			
		if (data.Night != null)
		     _night = new SourceNightDataModel(data.Night, false);
		else _night = new SourceNightDataModel(new DataNight() { ID = data.NightID }, false);
	} // SourceFileFlatDataModel
		
		
	public void Apply()
	{
		// Nothing to apply while no edit is open.
		if (_modify == null)
			return;

		if (_creation)
		{
			// Filter?.Code passes null when the edit copy has no filter; the returned record
			// replaces _data.
			_data = MainViewModel.Instance.Source.Commands.FileFlatAdd(_modify.Night.ID, _modify.File, _modify.Filter?.Code,
			                                                                              _modify.Binning);
		} // if
		else
		{
			// Modify.GetData writes the copy's filter and night into its record first, so the
			// update carries them.
			MainViewModel.Instance.Source.Commands.FileFlatUpdate(_modify.GetData());

			_data = _modify.GetData();
		} // else

		_night  = new SourceNightDataModel(_data.Night ?? new DataNight() { ID = _data.NightID }, false);
		// Same precedence as the constructors: Filter object, then non-blank FilterID, else null,
		// so a record with neither clears the filter.
		_filter = _data.Filter != null ? new SourceFilterDataModel(_data.Filter)
		        : !String.IsNullOrWhiteSpace(_data.FilterID) ? new SourceFilterDataModel(new DataFilter() { Code = _data.FilterID }) : null;

		// Cleared so a later Apply sends an update instead of another add.
		Creation = false;
		Modify?.Dispose();
		Modify = null;

		// Raised by hand because _data, _night and _filter were assigned directly.
		OnPropertyChanged("File");
		OnPropertyChanged("Filter");
		OnPropertyChanged("Night");
	} // Apply

	public void Discard()
	{
		Modify?.Dispose();
		Modify = null;
	} // Discard

	public void Edit()
	{
		if (_modify != null)
			return;

		// The copy wraps the result of _data.Clone(), so bindings change it rather than _data
		// until Apply.
		Modify = new SourceFileFlatDataModel(_data.Clone());
	} // Edit

	public override DataFileFlat GetData()
	{
		// Filter and FilterID are both cleared so that, with no filter model, the record goes out
		// with neither; NightID, by contrast, keeps its old value when _night is null.
		_data.Night  = null;
		_data.Filter = null;
		_data.FilterID = null;

		if (_filter != null)
		{
			// FilterID takes the filter's Code, mirroring how the constructors turn a FilterID
			// into a filter Code.
			_data.FilterID = _filter.Code;
			_data.Filter   = _filter.GetData();
		} // if

		if (_night != null)
		{
			_data.NightID = _night.ID;
			_data.Night   = _night.GetData();
		} // if

		return _data;
	} // GetData

	public void SetSelection(bool value)
	{
		_isSelected = value;

		OnPropertyChanged("IsSelected");
	} // SetSelection


	protected override void OnDispose()
	{
		// Edit copy first, then night, then filter; each field is set to null after disposal.
		if (_modify != null)
		{
			_modify.Dispose();
			_modify = null;
		} // if

		if (_night != null)
		{
			_night.Dispose();
			_night = null;
		} // if

		if (_filter != null)
		{
			_filter.Dispose();
			_filter = null;
		} // if
	} // OnDispose
} // SourceFileFlatDataModel
