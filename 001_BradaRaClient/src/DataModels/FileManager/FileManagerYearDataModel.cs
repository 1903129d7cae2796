/*
 * A tree node for a year directory in the file manager: its name is the year number, and it fills
 * its children only when first expanded. Expanding calls LoadChilds, which walks two folder levels
 * below the path and parses each inner folder name as a night ID. It fetches that night's details
 * and wraps each one as a night node pointing back to this node. Dispose drops the parent link and
 * disposes the children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.DataModels.FileManager;

// only for directory
public sealed class FileManagerYearDataModel : BaseDataModel<long>, IFileManagerDirectory
{
	private readonly Uri _icon;
	private bool _isExpanded;
	private bool _expandLoaded;
	private readonly string _path;
	private IFileManagerDirectory _parent;

	private ObservableCollection<IFileManagerDirectory> _childs;
	public ObservableCollection<IFileManagerDirectory> Childs
	{
		get => _childs;
		private set
		{
			if (_childs == value) return;
			_childs = value;
			OnPropertyChanged(nameof(Childs));
		}
	}

	public Uri Icon => _icon;
	public bool IsExpanded
	{
		get => _isExpanded;
		set
		{
			if (_isExpanded == value) return;
			_isExpanded = value;
			OnPropertyChanged(nameof(IsExpanded));

			if (_isExpanded)
				LoadChilds();
		}
	}

	public bool IsExpandedLoaded => _expandLoaded;
	public string Name => _data.ToString()!;
	public IFileManagerDirectory Parent => _parent;
	public string Path => _path;

	public FileManagerYearDataModel(long data, string path, IFileManagerDirectory parent) : base(data)
	{
		_path = path;
		_parent = parent;

		// The single null placeholder makes the node look expandable before loading, and
		// LoadChilds replaces the whole collection.
		_childs = [null!];
		_icon = new("pack://application:,,,/Assets/Icons/IconWeatherGreen.png", UriKind.RelativeOrAbsolute);
	}

	public List<FileManagerFileDataModel> GetFiles() 
		=> null!; // only for night directory

	public void LoadChilds()
	{
		try
		{
			if (_expandLoaded) return;

			var directoryPaths = Directory.GetDirectories(_path);
			var nights = new List<IFileManagerDirectory>();

			foreach (var datePath in directoryPaths)
			{
				var nightPaths = Directory.GetDirectories(datePath);
				foreach (var nightPath in nightPaths)
				{
					// The text after the last backslash must be numeric: a folder ending in \1234
					// gives ID 1234. Any other name throws and aborts the whole load.
					var nightID = long.Parse(nightPath.Substring(nightPath.LastIndexOf('\\') + 1)!);
					var night = MainViewModel.Instance.Source.Commands.NightDetailAll(nightID)!;
					nights.Add(new FileManagerNightDataModel(night, nightPath, this));
				}
			}

			Childs = new(nights);
			// This is set only after every folder succeeds, so a failed load is retried on the
			// next expand.
			_expandLoaded = true;
		}
		catch (Exception ex)
		{
			CoreMVVM.ShowError(ex, log: false);
		}
	}

	protected override void OnDispose()
	{
		_parent = null!;

		if (_childs is not null)
		{
			foreach (var item in _childs)
			{
				// This skips the null placeholder that remains when children were never loaded.
				if (item is null) continue;
				item.Dispose();
			}
			_childs.Clear();
			_childs = null!;
		}
	}
}
