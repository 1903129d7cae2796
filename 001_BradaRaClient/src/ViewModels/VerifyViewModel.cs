using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.ControlModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.DataModels;
using BradaRa.Common;

namespace BradaRa.Client.ViewModels;

/// <summary>
/// ViewModel utilisé pour l'affichage/modification de la vérification
/// </summary>
public sealed class VerifyViewModel : BaseViewModel
{
	/// <summary>
	/// Index de l'élément en cours
	/// </summary>
	private long _currentIndex;

	/// <summary>
	/// Type en cours
	/// </summary>
	private string _currentType;

	/// <summary>
	/// Timer qui charge les photos un peu après l'affichage de la page
	/// </summary>
	private Timer _timer;

	#region Model

	/// <summary>
	/// Image en cours
	/// </summary>
	private IVerifyFile _current;

	/// <summary>
	/// Filtre
	/// </summary>
	private FilterDataModel _filter;

	/// <summary>
	/// Nuit
	/// </summary>
	private SourceNightDataModel _night;

	/// <summary>
	/// Cible
	/// </summary>
	private SourceTargetDataModel _target;

	/// <summary>
	/// Pagination
	/// </summary>
	private PaginationControlModel _pagination;

	/// <summary>
	/// Cible en cours
	/// </summary>
	private SourceNightTargetSummaryDataModel _currentTarget;

	#endregion

	/// <summary>
	/// Types
	/// </summary>
	private List<string> _types;

	/// <summary>
	/// Liste en cours
	/// </summary>
	private List<IVerifyFile> _list;

	/// <summary>
	/// Cache des types x liste
	/// </summary>
	private Dictionary<string, List<IVerifyFile>> _cache;

	#region Commands

	private RelayCommand _backCommand;

	private RelayCommand _homeCommand;

	private RelayCommand _ignoreCommand;

	#endregion

	#region Constructor

	/// <summary>
	/// Constructeur
	/// </summary>
	public VerifyViewModel(SourceNightDataModel night, FilterDataModel filter)
	{
		_night = night;
		_filter = filter;
		_pagination = new PaginationControlModel();
		// Delays loading the first target by 250 ms after the page is shown. System.Timers raises
		// Elapsed on a pool thread, which is why OnTimer dispatches to the UI.
		_timer = new Timer(250);
		_timer.Elapsed += OnTimer;

		// This relies on _keyStates already having been created by OnInitializeKeyStates. The
		// arrow keys can only be bound here, once _pagination exists.
		_keyStates.Add(new KeyState(Key.Left, _pagination.PreviousCommand));
		_keyStates.Add(new KeyState(Key.Right, _pagination.NextCommand));
	}

	#endregion

	/// <summary>
	/// A la destruction du ViewModel
	/// </summary>
	protected override void OnDispose()
	{
		// Clearing List first resets the index and pagination through its setter, before the
		// cached files it points into are disposed.
		List = null;

		if (_timer != null)
		{
			_timer.Dispose();
			_timer = null;
		}

		if (_cache != null)
		{
			foreach (var entry in _cache)
			{
				if (entry.Value != null)
				{
					foreach (var file in entry.Value)
					{
						// The cache owns every file model, and Lights, Mosaics and Videos all end
						// up in it. The files are disposed here and nowhere else.
						file.Dispose();
					}
					entry.Value.Clear();
				}
			}
			_cache.Clear();
			_cache = null;
		}

		if (_target != null)
		{
			_target.Dispose();
			_target = null;
		}

		if (_filter != null)
		{
			_filter.Dispose();
			_filter = null;
		}

		if (_night != null)
		{
			_night.Dispose();
			_night = null;
		}
	}

	/// <summary>
	/// Initialisation des commandes
	/// </summary>
	protected override void OnInitializeCommand()
	{
		_backCommand = new RelayCommand(OnBackCommandExecute);
		_homeCommand = new RelayCommand(OnHomeCommandExecute);
		_ignoreCommand = new RelayCommand(OnIgnoreCommandExecute);
	}

	/// <summary>
	/// Initialisation des touches
	/// </summary>
	protected override void OnInitializeKeyStates()
	{
		_keyStates = new List<KeyState>();
		_keyStates.Add(new KeyState(Key.Escape, _backCommand));
		_keyStates.Add(new KeyState(Key.F1, _homeCommand));
		_keyStates.Add(new KeyState(Key.Space, _ignoreCommand));
	}

	/// <summary>
	/// A l'affichage de la page
	/// </summary>
	protected override void OnLoadedCommandExecute(object parameter)
	{
		try
		{
			_timer.Start();
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
	}

	/// <summary>
	/// Appelé lors d'un message ou signal
	/// </summary>
	protected override void OnSignal(string id, object? message)
	{
		try
		{
			switch (id)
			{
				case "PageChanged":
					// The message is the 1-based page number. The CurrentIndex setter wraps it
					// into range.
					CurrentIndex = (long)message;
					break;
			}
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
	}

	/// <summary>
	/// Charge l'index
	/// </summary>
	private void LoadIndex()
	{
		try
		{
			MainViewModel.Instance.LoadingStart();

			// An index of 0 means there is no list or the list is empty, so nothing is loaded.
			if (_currentIndex < 1)
			{
				return;
			}

			// The index is 1-based: page 3 reads element [2] of the list for the current type.
			Current = _cache[_currentType][(int)_currentIndex - 1];
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
		finally
		{
			MainViewModel.Instance.LoadingEnd();
		}
	}

	/// <summary>
	/// Charge une cible
	/// </summary>
	private void LoadTarget()
	{
		try
		{
			MainViewModel.Instance.LoadingStart();

			#region Nettoyage

			// Going through the List setter resets CurrentIndex and pagination before the old
			// files are disposed.
			List = null;
			if (_cache != null)
			{
				foreach (var entry in _cache)
				{
					if (entry.Value != null)
					{
						foreach (var file in entry.Value)
						{
							file.Dispose();
						}
						entry.Value.Clear();
					}
				}
				_cache.Clear();
				_cache = null;
			}

			if (_target != null)
			{
				_target.Dispose();
				_target = null;
			}

			// With no target selected, the page stays empty.
			if (_currentTarget == null)
			{
				List = null;
				CurrentIndex = 0;
				return;
			}

			#endregion

			#region Charge les informations

			// Charge la cible
			var dataTarget = MainViewModel.Instance.Source.Commands.TargetDetailAllByNightName(_night.ID, _currentTarget.ID);
			_target = new SourceTargetDataModel(dataTarget);

			// Charge les fichiers
			var dataLights = MainViewModel.Instance.Source.Commands.FileLightListByTarget(_target.ID);
			var dataMosaics = MainViewModel.Instance.Source.Commands.FileMosaicListByTarget(_target.ID);
			var dataVideos = MainViewModel.Instance.Source.Commands.FileVideoListByTarget(_target.ID);

			var lights = new List<SourceFileLightDataModel>();
			var mosaics = new List<SourceFileMosaicDataModel>();
			var videos = new List<SourceFileVideoDataModel>();
			foreach (var d in dataLights)
			{
				lights.Add(new SourceFileLightDataModel(d));
			}
			foreach (var d in dataMosaics)
			{
				mosaics.Add(new SourceFileMosaicDataModel(d));
			}
			foreach (var d in dataVideos)
			{
				videos.Add(new SourceFileVideoDataModel(d));
			}

			#endregion

			#region Construction cache

			// Construit le cache
			_cache = new Dictionary<string, List<IVerifyFile>>();

			// Lights
			if (lights.Count > 0)
			{
				// A type key is only added when it has files, so every entry in Types maps to a
				// non-empty list.
				_cache.Add("Lights", new List<IVerifyFile>(lights));
			}

			// Mosaics
			foreach (var mosaic in mosaics)
			{
				// Files are grouped by position: PosX 2 and PosY 3 give the key "Mosaic 2-3",
				// shared by every mosaic file at that position.
				var key = $"Mosaic {mosaic.PosX}-{mosaic.PosY}";
				if (_cache.ContainsKey(key))
				{
					_cache[key].Add(mosaic);
				}
				else
				{
					_cache.Add(key, new List<IVerifyFile>() { mosaic });
				}
			}

			// Videos
			if (videos.Count > 0)
			{
				_cache.Add("Videos", new List<IVerifyFile>(videos));
			}

			// Liste les types
			var types = new List<string>();
			foreach (var key in _cache.Keys)
			{
				types.Add(key);
			}
			Types = types;

			// Sélectionne le premier type
			if (_types.Count > 0)
			{
				// Setting the type also sets List, which resets the index and pagination.
				CurrentType = _types[0];
			}
			else
			{
				CurrentType= null;
			}

			#endregion
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
		finally
		{
			MainViewModel.Instance.LoadingEnd();
		}
	}

	/// <summary>
	/// Bouton Retour
	/// </summary>
	private void OnBackCommandExecute(object parameter)
	{
		try
		{
			if (_filter != null)
			{
				// The same filter instance is handed to NightsViewModel, while OnDispose here
				// still calls Dispose on _filter. The flag is set before handing it over.
				_filter.NotDisposable = true;
			}
			MainViewModel.Instance.Content = new NightsViewModel(_filter);
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
	}

	/// <summary>
	/// Bouton Accueil
	/// </summary>
	private void OnHomeCommandExecute(object parameter)
	{
		try
		{
			MainViewModel.Instance.Content = new HomeViewModel();
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
	}

	/// <summary>
	/// Bouton Ignorer / Ne plus ignorer la fichier
	/// </summary>
	private void OnIgnoreCommandExecute(object parameter)
	{
		try
		{
			var model = Current;
			if (model == null)
			{
				return;
			}

			// The change goes through Edit/Modify/Apply. The new value is the opposite of Ignore
			// as read before the edit.
			model.Edit();

			if (model is SourceFileLightDataModel)
			{
				((SourceFileLightDataModel)model).Modify.Ignore = !model.Ignore;
			}
			else if (model is SourceFileMosaicDataModel)
			{
				((SourceFileMosaicDataModel)model).Modify.Ignore = !model.Ignore;
			}
			else if (model is SourceFileVideoDataModel)
			{
				((SourceFileVideoDataModel)model).Modify.Ignore = !model.Ignore;
			}

			model.Apply();
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
	}

	/// <summary>
	/// A la fin du timer
	/// </summary>
	private void OnTimer(object? sender, ElapsedEventArgs e)
	{
		try
		{
			// Stopped first so the target is loaded only once.
			_timer.Stop();

			CoreMVVM.SafeUIDispatch(() =>
			{
				// Setting CurrentTarget runs LoadTarget, which updates bound properties, so it
				// must run on the UI thread.
				CurrentTarget = _night.SummaryTargets[0];
			});
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
	}

	/// <summary>
	/// Rafraichi la liste affichée
	/// </summary>
	private void RefreshList()
	{
		try
		{
			MainViewModel.Instance.LoadingStart();

			CurrentIndex = 0;
			if (_list != null)
			{
				_pagination.SetPagination(_list.Count, 1);
			}
			else
			{
				_pagination.SetPagination(0, 1);
			}
		}
		catch (System.Exception exc)
		{
			CoreMVVM.ShowError(exc, false);
		}
		finally
		{
			MainViewModel.Instance.LoadingEnd();
		}
	}

	/// <summary>
	/// Liste des types de fichiers
	/// </summary>
	public List<string> Types
	{
		get { return _types; }
		private set
		{
			if (_types != value)
			{
				_types = value;
				OnPropertyChanged(nameof(Types));
			}
		}
	}

	/// <summary>
	/// Liste des fichiers selon le type
	/// </summary>
	public List<IVerifyFile> List
	{
		get { return _list; }
		private set
		{
			if (_list != value)
			{
				_list = value;
				OnPropertyChanged(nameof(List));
				// Any new list, including null, resets the index and rebuilds pagination.
				RefreshList();
			}
		}
	}

	/// <summary>
	/// Commande Retour
	/// </summary>
	public ICommand BackCommand
	{
		get { return _backCommand; }
	}

	/// <summary>
	/// Commande Accueil
	/// </summary>
	public ICommand HomeCommand
	{
		get { return _homeCommand; }
	}

	/// <summary>
	/// Commande ignore
	/// </summary>
	public ICommand IgnoreCommand
	{
		get { return _ignoreCommand; }
	}

	/// <summary>
	/// Fichier en cours
	/// </summary>
	public IVerifyFile? Current
	{
		get { return _current; }
		set
		{
			if (_current != value)
			{
				_current = value;
				OnPropertyChanged(nameof(Current));
				OnPropertyChanged(nameof(CurrentInfo));
			}
		}
	}

	/// <summary>
	/// Type en cours
	/// </summary>
	public string CurrentType
	{
		get { return _currentType; }
		set
		{
			// There is no equality check, so assigning the same type reloads List. A non-empty
			// type must be a key of _cache, or the indexer throws.
			_currentType = value;
			OnPropertyChanged(nameof(CurrentType));
			if (!string.IsNullOrEmpty(_currentType))
			{
				List = _cache[_currentType];
			}
			else
			{
				List = null;
			}
		}
	}

	/// <summary>
	/// Index en cours
	/// </summary>
	public long CurrentIndex
	{
		get { return _currentIndex; }
		set
		{
			if (_currentIndex != value)
			{
				_currentIndex = value;

				// Borne l'index
				if (_list == null)
				{
					_currentIndex = 0;
				}
				else if (_currentIndex < 1)
				{
					_currentIndex = _list.Count;
				}
				else if(_currentIndex > _list.Count)
				{
					_currentIndex = 1;
				}

				OnPropertyChanged(nameof(CurrentIndex));
				LoadIndex();
			}
		}
	}

	/// <summary>
	/// Infomation sur le fichier en cours
	/// </summary>
	public string? CurrentInfo
	{
		get
		{
			if (_current != null &&
				_current is SourceFileLightDataModel)
			{
				return $"[ LIGHT ] {_current.File}";
			}
			else if (_current != null &&
				_current is SourceFileMosaicDataModel)
			{
				var mosaic = (SourceFileMosaicDataModel)_current;
				return $"[ MOSAIC {mosaic.PosX}-{mosaic.PosY} ] {mosaic.File}";
			}
			// Video files and an empty selection both give null.
			return null;
		}
	}

	/// <summary>
	/// Infomation sur la nuit source
	/// </summary>
	public SourceNightDataModel Night
	{
		get { return _night; }
	}

	/// <summary>
	/// Cible en cours
	/// </summary>
	public SourceNightTargetSummaryDataModel CurrentTarget
	{
		get { return _currentTarget; }
		set
		{
			if (_currentTarget != value)
			{
				_currentTarget = value;
				OnPropertyChanged(nameof(CurrentTarget));
				LoadTarget();
			}
		}
	}

	/// <summary>
	/// Cible en cours
	/// </summary>
	public SourceNightTargetSummaryDataModel Target
	{
		get { return _currentTarget; }
		set
		{
			// This shares its backing field with CurrentTarget, but it only notifies Target and
			// does not reload the files.
			if (_currentTarget != value)
			{
				_currentTarget = value;
				OnPropertyChanged(nameof(Target));
			}
		}
	}

	/// <summary>
	/// Contrôle de la pagination
	/// </summary>
	public PaginationControlModel Pagination
	{
		get { return _pagination; }
	}
}
