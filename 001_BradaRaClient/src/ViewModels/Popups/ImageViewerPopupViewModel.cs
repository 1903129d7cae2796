/*
 * Backs a popup that shows images through an ImageViewerDataModel handed in by the caller and acts
 * on its current image: delete, print, full screen, and save to a chosen file. Left and Right step
 * through the viewer's images, Space opens a full-screen view over the same viewer, F1 saves and
 * F2 prints. Saving opens FileCopyPopupViewModel with one source and destination pair, and reports
 * the outcome as a notification when that popup closes. On disposal the viewer reference is only
 * dropped, not disposed.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.Popups
{
  /// <summary>
  /// ViewModel de PopupImageViewer
  /// </summary>
  public class ImageViewerPopupViewModel : PopupViewModel
  {
    #region FIELDS

    private ImageViewerDataModel _viewver;   
    private RelayCommand _printCommand;
    private RelayCommand _deleteCommand;
    private RelayCommand _fullScreenCommand;
    private RelayCommand _saveCommand;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Command Delete
    /// </summary>
    public ICommand DeleteCommand => _deleteCommand;

    /// <summary>
    /// Command FullScreen
    /// </summary>
    public ICommand FullScreenCommand => _fullScreenCommand;

    /// <summary>
    /// Command Print
    /// </summary>
    public ICommand PrintCommand => _printCommand;

    /// <summary>
    /// Command Save
    /// </summary>
    public ICommand SaveCommand => _saveCommand;

    /// <summary>
    /// Obtient le visionneur d'image
    /// </summary>
    public ImageViewerDataModel Viewer => _viewver;

    #endregion

    #region CONSTRUCTOR    

    /// <summary>
    /// Constructeur
    /// </summary>
    public ImageViewerPopupViewModel(ImageViewerDataModel viewer)
    {      
      _viewver = viewer;
      // Arrow keys are bound straight to the viewer's navigation commands, so the viewer passed in
      // must not be null.
      _keyStates.Add(new(Key.Left, _viewver.PreviousCommand));
      _keyStates.Add(new(Key.Right, _viewver.NextCommand));
    }

    #endregion

    #region METHODS

    /// <summary>
    /// Dispose
    /// </summary>
    protected override void OnDispose()
    {
      // Only the reference is dropped; the viewer came from the caller and is also given to the
      // full-screen view.
      _viewver = null;
    }

    /// <summary>
    /// Initialisation des commandes
    /// </summary>
    protected override void OnInitializeCommand()
    {
      _deleteCommand = new RelayCommand(OnDeleteCommandExecute);
      _printCommand = new RelayCommand(OnPrintCommandExecute);
      _fullScreenCommand = new RelayCommand(OnFullScreenCommandExecute);
      _saveCommand = new RelayCommand(OnSaveCommandExecute);
    }

    /// <summary>
    /// Initialisation des raccourcis clavier
    /// </summary>
    protected override void OnInitializeKeyStates()
    {
      // Escape runs ValidateCommand rather than CancelCommand, so closing with Escape goes through
      // validation.
      _keyStates = 
      [
        new(Key.Escape, ValidateCommand),
        new(Key.Space, _fullScreenCommand),
        new(Key.F1, _saveCommand),
        new(Key.F2, _printCommand)
      ];
    }

    /// <summary>
    /// Commande Suppression
    /// </summary>
    private async void OnDeleteCommandExecute(object parameter)
    {
      try
      {
        // Images not marked as deletable ignore the delete command.
        if (!_viewver.Current.IsDelete)
        {
          return;
        }

        // The popup closes with true only when Delete reports success. Because this is async void,
        // the surrounding try block is what catches errors from the awaited call.
        if (await _viewver.Current.Delete())
        {
          Close(true);
        }
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Command plein écran
    /// </summary>
    private void OnFullScreenCommandExecute(object parameter)
    {
      try
      {
        // The full-screen view receives the same viewer instance this popup uses.
        MainViewModel.Instance.ContentFullScreen = new ImageFullScreenViewModel(_viewver);
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Command impression
    /// </summary>
    private void OnPrintCommandExecute(object parameter)
    {
      try
      {
        // Images not marked as printable ignore the print command.
        if (!_viewver.Current.IsPrintable)
        {
          return;
        }
        _viewver.Current.Print();
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Command sauvegarde
    /// </summary>
    private void OnSaveCommandExecute(object parameter)
    {
      try
      {
        // The suggested name is the current image's file name, taken from its local path.
        var saveFileDialog = new SaveFileDialog
        {
          Title = "Enregistrer l'image sous...e",
          Filter = "Fichier image|*.jpg;*.jpeg;*.png;*.bmp;*.gif",
          FileName = Path.GetFileName(_viewver.Current.Image.LocalPath)
        };        
                
        if (saveFileDialog.ShowDialog().GetValueOrDefault())
        {
          // Each tuple pairs a source path with a destination path; the list is passed as the
          // single argument of the copy popup.
          var files = new System.Collections.Generic.List<Tuple<string, string>>
          {
            new(_viewver.Current.Image.LocalPath, saveFileDialog.FileName)
          };
          MainViewModel.Instance.PopupOpen<FileCopyPopupViewModel>(PopupFileCopyClose, [files]);
        }        
      }
      catch (Exception ex)
      {
        CoreMVVM.ShowError(ex, false);
      }
    }

    /// <summary>
    /// Popup fermée FileCopy
    /// </summary>
    private void PopupFileCopyClose(PopupViewModel popup)
    {
      try
      {
        // The copy popup's result separates a finished copy from one the user interrupted.
        if (popup.Result)
        {
          MainViewModel.Instance.Notification("Image", "Copie locale de l'image terminée.");
        }
        else
        {
          MainViewModel.Instance.Notification("Image", "Copie locale de l'image intérrompue par l'utilisateur.");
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
