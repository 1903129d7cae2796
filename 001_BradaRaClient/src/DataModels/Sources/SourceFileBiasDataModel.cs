/*
 * Wraps a DataFileBias record for display and export selection, exposing its file path, night,
 * media type and a selection flag. The night starts as a full model when the record carries one,
 * or as a placeholder holding only the NightID. FileName loads the night's details on first use
 * and then asks the source view model to build the bias file's name. GetData writes the current
 * night back into the record before returning it.
 */
using System;

using BradaRa.Common.SourceData;
using BradaRa.Client.DataModels.WorkExport;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels.Sources;

public sealed class SourceFileBiasDataModel : BaseDataModel<DataFileBias>, IWorkExportFile
{
	private bool                _isSelected;
	private MediaType           _mediaType;
	private SourceNightDataModel _night;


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
			// A date of DateTime.MinValue marks the ID-only placeholder from the constructor;
			// assigning through the Night setter stores the loaded model, so later reads skip the
			// lookup once a real date is present.
			if (_night.Date == DateTime.MinValue)
				Night = new SourceNightDataModel(MainViewModel.Instance.Source.Commands.NightDetailAll(_data.NightID), false);

			return MainViewModel.Instance.Source.GetFilename(FileCategories.Bias, _data.File, _night);
		} // get
	} // FileName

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
				// The signal carries this model and is sent only on a real change; SetSelection
				// changes the flag without sending it.
				SignalManager.SendSignal("SelectionChanged", this);
			} // if
		} // set
	} // IsSelected

	public MediaType MediaType
	{ get { return _mediaType; } }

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
	

	public SourceFileBiasDataModel(DataFileBias data) : base (data)
	{
		// New models start selected, and the media type is taken once from the file path.
		_isSelected = true;
		_mediaType  = Extensions.GetMediaType(data.File);

		if (data.Night != null)
		     _night = new SourceNightDataModel(data.Night, false);
		else _night = new SourceNightDataModel(new DataNight() { ID = data.NightID}, false);
	} // SourceFileBiasDataModel


	public override DataFileBias GetData()
	{
		// Cleared first so that, when _night is null after disposal, the returned record carries
		// no night object while NightID keeps its last value.
		_data.Night = null;

		if (_night != null)
		{
			_data.NightID = _night.ID;
			_data.Night   = _night.GetData();
		} // if

		return _data;
	} // GetData

	/// <summary>
	/// Unlike the IsSelected setter, this sends no "SelectionChanged" signal and notifies even when
	/// the value is unchanged.
	/// </summary>
	public void SetSelection(bool value)
	{
		_isSelected = value;

		OnPropertyChanged("IsSelected");
	} // SetSelection


	protected override void OnDispose()
	{
		if (_night != null)
		{
			_night.Dispose();
			_night = null;
		} // if
	} // OnDispose
} // SourceFileBiasDataModel
