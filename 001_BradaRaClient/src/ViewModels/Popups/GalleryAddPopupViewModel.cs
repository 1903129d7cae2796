/*
 * Backs a popup that adds one or more image files as results for a target, with a date and an
 * optional night. The user picks images with a file dialog. The target and night are chosen
 * through FindTargetPopupViewModel and FindNightPopupViewModel, whose close callbacks take the
 * returned objects. On validation each file is copied into the target's result directory under
 * PathAstro, copied again under PathSave when auto save is possible, and registered through
 * ResultAdd. _nightToDispose records whether this popup owns the current night and must dispose
 * it.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.References;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models;
using ReferentialManager = BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
  /// <summary>
  /// ViewModel de PopupGalleryAdd
  /// </summary>
  public sealed class GalleryAddPopupViewModel : PopupViewModel
  {
    #region FIELDS    

    private bool _imageLoaded;
    /// <summary>
    /// True when the night must be disposed by this popup; false when it came from the constructor,
    /// whose caller keeps it.
    /// </summary>
    private bool _nightToDispose;
    private Uri _image;    
    private DateTime? _date;
    private SourceNightDataModel _night;
    /// <summary>
    /// In each file tuple, Item1 is the full source path used for copying and Item2 is the bare
    /// file name shown in the list.
    /// </summary>
    private Tuple<string, string> _current;
    private ReferenceTargetDataModel _target;    
    private ObservableCollection<Tuple<string, string>> _files;
    private RelayCommand _nightCommand;
    private RelayCommand _targetCommand;
    private RelayCommand _fileCommand;
    private RelayCommand _deleteCommand;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Fichier sélectionné
    /// </summary>
    public Tuple<string, string> Current
    {
      get => _current;
      set { if (_current != value) { _current = value; OnPropertyChanged(nameof(Current)); } }
    }

    /// <summary>
    /// Date de l'image
    /// </summary>
    public DateTime? Date
    {
      get => _date;
      set { if (_date != value) { _date = value; OnPropertyChanged(nameof(Date)); } }
    }

    /// <summary>
    /// Command Delete files
    /// </summary>
    public ICommand DeleteCommand => _deleteCommand;

    /// <summary>
    /// Command Files
    /// </summary>
    public ICommand FileCommand => _fileCommand;

    /// <summary>
    /// Liste des fichiers à ajouter 
    /// </summary>
    public ObservableCollection<Tuple<string, string>> Files => _files;

    /// <summary>
    /// Uri de l'image à afficher
    /// </summary>
    public Uri Image
    {
      get => _image;
      set { if (_image != value) { _image = value; OnPropertyChanged(nameof(Image)); } }
    }
    
    /// <summary>
    /// Obtient ou défini le flag chargé
    /// </summary>
    public bool ImageLoaded
    {
      get => _imageLoaded;
      set { if (_imageLoaded != value) { _imageLoaded = value; OnPropertyChanged(nameof(ImageLoaded)); } }
    }

    /// <summary>
    /// Nuit sélectionnée
    /// </summary>
    public SourceNightDataModel Night
    {
      get => _night;
      set { if (_night != value) { _night = value; OnPropertyChanged(nameof(Night)); } }
    }

    /// <summary>
    /// Command Nuit 
    /// </summary>
    public ICommand NightCommand => _nightCommand;

    /// <summary>
    /// Cible sélectionnée
    /// </summary>
    public ReferenceTargetDataModel Target
    {
      get => _target;
      set { if (_target != value) { _target = value; OnPropertyChanged(nameof(Target)); } }
    }

    /// <summary>
    /// Command Cible
    /// </summary>
    public ICommand TargetCommand => _targetCommand;

    #endregion

    #region CONSTRUCTOR

    /// <summary>
    /// Constructeur
    /// </summary>
    public GalleryAddPopupViewModel()
    {
      // The date defaults to now, so the date check in validation only fails if the user clears
      // it.
      _date = DateTime.Now;
      _nightToDispose = true;
      _imageLoaded = false;
      _files = [];
    }

    /// <summary>
    /// Constructeur
    /// </summary>
    public GalleryAddPopupViewModel(SourceNightDataModel night)
    {
      _date = DateTime.Now;
      _night = night;
      _nightToDispose = false;
      _imageLoaded = false;
      _files = [];
    }
    #endregion

    #region METHODS

    /// <summary>
    /// Libération de la mémoire
    /// </summary>
    protected override void OnDispose()
    {
      if (_files is not null)
      {
        // The file tuples hold only strings, so clearing the list is all the cleanup they need.
        _files.Clear();
        _files = null;
      }

      if (_night is not null)
      {
        // A night given to the constructor is only released, not disposed.
        if (_nightToDispose)
        {
          _night.Dispose();
        }
        _night = null;
      }

      if (_target is not null)
      {
        // The target always comes from FindTargetPopupViewModel, which leaves it undisposed for
        // this popup to own.
        _target.Dispose();
        _target = null;
      }
    }

    /// <summary>
    /// Initialisation des commandes
    /// </summary>
    protected override void OnInitializeCommand()
    {
      _fileCommand = new RelayCommand(OnFileCommandExecute);
      _targetCommand = new RelayCommand(OnTargetCommandExecute);
      _nightCommand = new RelayCommand(OnNightCommandExecute);
      _deleteCommand = new RelayCommand(OnDeleteCommandExecute);
    }

    /// <summary>
    /// Initialisationds raccourcis clavier
    /// </summary>
    protected override void OnInitializeKeyStates()
    {
      // Enter validates here. F1 opens the file dialog and F2 the target search; the night search
      // has no key.
      _keyStates = 
      [
        new(Key.Escape, CancelCommand),
        new(Key.Enter, ValidateCommand),
        new(Key.F1, _fileCommand),
        new(Key.F2, _targetCommand),
      ];
    }

    /// <summary>
    /// Validation command
    /// </summary>
    protected override void OnValidateCommandExecute(object parameter)
    {
      try
      {
        // Checks run in this order and stop at the first failure: target, then at least one file,
        // then a date. The night is optional and is passed as null when absent.
        if (Target is null)
        {
          CoreMVVM.ShowInformation("Veuillez choisir une cible.");
          return;
        }

        if (_files.Count < 1)
        {
          CoreMVVM.ShowInformation("Veuillez choisir au moins un fichier image.");
          return;
        }

        if(!_date.HasValue)
        {
          CoreMVVM.ShowInformation("Veuillez choisir une date.");
          return;
        }

        // Destination
        var pathDestination = Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(_target.GetData(), ReferentialManager.TargetDirectories.Result));
        if (!Directory.Exists(pathDestination))
        {
          Directory.CreateDirectory(pathDestination);
        }

        foreach (var item in _files)
        {          
          var fileImage = Path.GetFileName(item.Item1);

          // A name already taken in the destination gets the first 8 characters of a new GUID
          // appended. For example, "m31.jpg" becomes "m31-" plus those 8 characters plus ".jpg".
          if (File.Exists(Path.Combine(pathDestination, fileImage)))
          {
            fileImage = Path.GetFileNameWithoutExtension(item.Item1) + "-" + Guid.NewGuid().ToString().Substring(0, 8) + Path.GetExtension(item.Item1);
          }

          // File.Copy without overwrite throws if the name exists. The error is then shown, files
          // already handled stay copied and recorded, and the popup stays open.
          File.Copy(item.Item1, Path.Combine(pathDestination, fileImage));

          // The backup copy reuses the possibly renamed file name and overwrites any file of that
          // name in the save directory.
          if (MainViewModel.Instance.Settings.AutoSavePossible())
          {
            var pathSave = Path.Combine(MainViewModel.Instance.Settings.PathSave, MainViewModel.Instance.Source.Commands.GetSystemDirectory(_target.GetData(), ReferentialManager.TargetDirectories.Result));
            if (!Directory.Exists(pathSave))
            {
              Directory.CreateDirectory(pathSave);
            }
            File.Copy(item.Item1, Path.Combine(pathSave, fileImage), true);
          }

          // Only the file name is stored, not a path, together with the night ID or null, the
          // target ID and the chosen date.
          MainViewModel.Instance.Source.Commands.ResultAdd(_night?.ID, _target.ID, fileImage, _date.Value);
        }                
        // Reached only when every file has been copied and registered.
        Close(true);
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }
    
    /// <summary>
    /// Suppression du fichier courant
    /// </summary>
    private void OnDeleteCommandExecute(object parameter)
    {
      try
      {
        // With nothing selected, delete does nothing.
        if(_current is null)
        {
          return;
        }

        _files.Remove(_current);
        
        // Changement du selectedItem
        Current = _files.Count > 0 ? _files.Last() : null;
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Conrmand Fichier 
    /// </summary>
    private void OnFileCommandExecute(object parameter)
    {
      try
      {
        var openFileDialog = new OpenFileDialog
        {
          Filter = "Fichiers image|*.jpg;*.jpeg;*.png;*.gif;*.bmp",
          Title = "Choisir des images...",
          Multiselect = true
        };

        // ShowDialog returns a nullable bool; GetValueOrDefault treats null as a cancel.
        if (openFileDialog.ShowDialog().GetValueOrDefault() && openFileDialog.FileNames is not null)
        {                    
          foreach (var file in openFileDialog.FileNames)
          {
            // N'autorise pas qu'un fichier soit ajouté une seconde fois
            // Filtre sur le premier élément
            if(_files.Where(p => p.Item1 == file).FirstOrDefault() is null)
            {
              _files.Add(new Tuple<string, string>(file, Path.GetFileName(file)));
            }
          }
          
          // Changement du selectedItem
          Current = _files.Count > 0 ? _files.Last() : null;
        }
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Command nuit
    /// </summary>
    private void OnNightCommandExecute(object parameter)
    {
      try
      {        
        // The target ID goes to FindNightPopupViewModel as its target text, so that popup searches
        // at once for nights of this target. With no target it gets string.Empty, which it turns
        // into null, so no automatic search runs.
        MainViewModel.Instance.PopupOpen<FindNightPopupViewModel>(PopupNightClose, (_target is null ? string.Empty : _target.ID));
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Command cible
    /// </summary>
    private void OnTargetCommandExecute(object parameter)
    {
      try
      {        
        MainViewModel.Instance.PopupOpen<FindTargetPopupViewModel>(PopupTargetClose);
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Popup nuit fermée
    /// </summary>
    private void PopupNightClose(PopupViewModel popup)
    {
      try
      {
        // A cancelled popup leaves the current night unchanged.
        if (popup.Result)
        {
          // FindNightPopupViewModel's disposal spared the returned night, so ownership passes to
          // this popup.
          Night = popup.Values["Night"] as SourceNightDataModel;
          _nightToDispose = true;
        }
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Popup Cible fermée
    /// </summary>
    private void PopupTargetClose(PopupViewModel popup)
    {
      try
      {        
        if (popup.Result)
        {
          // The as cast yields null if the stored value has another type, which clears Target.
          Target = popup.Values["Target"] as ReferenceTargetDataModel;
        }
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    #endregion
  }
}
