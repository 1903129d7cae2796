/*
 * Merges one observing night into another that the user picks. The find-night popup chooses the
 * destination. On validation, every bias, dark, flat, light, mosaic and video file recorded for
 * the source night is moved on disk into the destination night's folders and registered again
 * against the destination. Max is set to the total file count before any move, and Current goes up
 * by one per file. DoEvents calls let the view repaint while the loop runs synchronously. Once the
 * files are moved, the night records are merged, the source night is deleted, and AutoEmptyDirs
 * and AutoSaveDb run. Source is fixed at construction, and Destination must be set before
 * validation.
 */
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class NightMergePopupViewModel : PopupViewModel
    {
        /// <summary>
        /// Busy flag for the view. It is true from the start of the file moves until they finish or
        /// fail.
        /// </summary>
        private bool _process;
        /// <summary>
        /// Max and Current start at 1 and 0, so a bound progress range is never empty before a
        /// merge begins.
        /// </summary>
        private int _max;
        private int _current;

        private SourceNightDataModel _source;
        /// <summary>
        /// Chosen through the find-night popup. This popup disposes it in OnDispose, while the
        /// source night is only released.
        /// </summary>
        private SourceNightDataModel _destination;

        private RelayCommand _nightCommand;

        #region Property Accessors

        public int Current
        {
            get { return _current; }
            set
            {
                if (_current != value)
                {
                    _current = value;
                    OnPropertyChanged(nameof(Current));
                }
            }
        }

        public SourceNightDataModel Destination
        {
            get { return _destination; }
            set
            {
                if (_destination != value)
                {
                    _destination = value;
                    OnPropertyChanged(nameof(Destination));
                }
            }
        }

        public int Max
        {
            get { return _max; }
            set
            {
                if (_max != value)
                {
                    _max = value;
                    OnPropertyChanged(nameof(Max));
                }
            }
        }

        public System.Windows.Input.ICommand NightCommand
        {
            get { return _nightCommand; }
        }

        public bool Process
        {
            get { return _process; }
            set
            {
                if (_process != value)
                {
                    _process = value;
                    OnPropertyChanged(nameof(Process));
                }
                // DoEvents runs on every assignment, even when the value is unchanged. This lets
                // the view show the busy state before the synchronous merge work that follows.
                CoreMVVM.DoEvents();
            }
        }

        public SourceNightDataModel Source
        {
            get { return _source; }
        }

        #endregion

        /// <summary>
        /// The night passed in is kept as is and is not disposed here, unlike Destination.
        /// </summary>
        public NightMergePopupViewModel(SourceNightDataModel data)
        {
            #region Initialize properties

            _source = data;

            _max = 1;
            _current = 0;
            _process = false;

            #endregion
        }



        /// <summary>
        /// Only the destination night is disposed. The source reference is just dropped, so its
        /// disposal stays with whoever passed it in.
        /// </summary>
        protected override void OnDispose()
        {
            #region Process

            if (_destination != null)
            {
                _destination.Dispose();
                _destination = null;
            }

            _source = null;

            #endregion
        }

        protected override void OnInitializeCommand()
        {
            #region Commands

            // The validate and cancel commands come from the base popup. Only the destination
            // picker is created here.
            _nightCommand = new RelayCommand(OnNightCommandExecute);

            #endregion
        }

        /// <summary>
        /// This is async void, so all failures must be caught inside. The only await is the
        /// confirmation question; everything after it runs synchronously on the calling thread.
        /// </summary>
        protected override async void OnValidateCommandExecute(object parameter)
        {
            try
            {
                #region Validate

                if (Destination == null)
                {
                    CoreMVVM.ShowInformation("Veuillez sélectionner une nuit de destination.");
                    return;
                }

                // Any answer other than Yes aborts before any file or record is touched.
                if (await CoreMVVM.ShowQuestionAsync("Vous êtes sur le point de fussionner deux nuits, cette action est IRREVERSIBLE. Voulez-vous continuer ?", false) != MessageBoxResult.Yes)
                    return;

                #endregion

                #region Process

                Process = true;

                // All six lists are read before any file moves, so Max is known up front. For
                // example, 3 biases, 2 darks and nothing else give Max 5, and Current climbs from
                // 0 to 5.
                List<DataFileBias> listBiases = MainViewModel.Instance.Source.Commands.FileBiasListAllByNight(Source.ID);
                List<DataFileDark> listDarks = MainViewModel.Instance.Source.Commands.FileDarkListAllByNight(Source.ID);
                List<DataFileFlat> listFlats = MainViewModel.Instance.Source.Commands.FileFlatListAllByNight(Source.ID);
                List<DataFileLight> listLights = MainViewModel.Instance.Source.Commands.FileLightListAllByNight(Source.ID);
                List<DataFileMosaic> listMosaics = MainViewModel.Instance.Source.Commands.FileMosaicListAllByNight(Source.ID);
                List<DataFileVideo> listVideos = MainViewModel.Instance.Source.Commands.FileVideoListAllByNight(Source.ID);

                Max = listBiases.Count + listDarks.Count + listFlats.Count + listLights.Count + listMosaics.Count + listVideos.Count;
                Current = 0;

                // The files are moved first because each Process method builds paths from
                // _source.ID and _source.Date. Only after that are the night records merged and
                // the source night deleted.
                ProcessBiases(listBiases);
                ProcessDarks(listDarks);
                ProcessFlats(listFlats);
                ProcessLights(listLights);
                ProcessMosaics(listMosaics);
                ProcessVideos(listVideos);

                // NightMerge runs before NightDelete, both keyed by the IDs read from the two
                // night models.
                MainViewModel.Instance.Source.Commands.NightMerge(_source.ID, _destination.ID);
                MainViewModel.Instance.Source.Commands.NightDelete(_source.ID);

                MainViewModel.Instance.AutoEmptyDirs();
                MainViewModel.Instance.AutoSaveDb();

                Process = false;

                #endregion

                Close(true);
            }
            catch (Exception e)
            {
                // Files moved and records added before the failure are left as they are; this
                // handler only clears the busy flag and reports the error.
                Process = false;
                CoreMVVM.ShowError(e, false);
            }
        }

        /// <summary>
        /// Opens the night finder seeded with the source night's date. The choice comes back
        /// through PopupNightClose.
        /// </summary>
        private void OnNightCommandExecute(object parameter)
        {
            try
            {
                MainViewModel.Instance.PopupOpen<FindNightPopupViewModel>(PopupNightClose, _source.Date);
            }
            catch (Exception e)
            {
                CoreMVVM.ShowError(e, false);
            }
        }

        private void PopupNightClose(PopupViewModel popup)
        {
            try
            {
                if (popup.Result)
                {
                    // The as cast gives null if the stored value is not a night. A null night
                    // passes the self-check below and sets Destination to null.
                    SourceNightDataModel night = popup.Values["Night"] as SourceNightDataModel;
                    // The check compares IDs, not references, because the finder returns its own
                    // model instance.
                    if (night != null && night.ID == _source.ID)
                        CoreMVVM.ShowInformation("Impossible de fusionner une nuit avec elle-même");
                    else
                        Destination = night;
                }
            }
            catch (Exception e)
            {
                CoreMVVM.ShowError(e, false);
            }
        }

        /// <summary>
        /// Bias files live under PathAstro\Bias\year\year-month-day\night ID, one such folder per
        /// night. A bias keeps only its file name when registered again.
        /// </summary>
        private void ProcessBiases(List<DataFileBias> biases)
        {
            if (biases is null || biases.Count == 0)
                return;

            foreach (DataFileBias item in biases)
            {
                // Both folders are the same for every item. They are recomputed on each pass of
                // the loop.
                string folderSource = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Bias", _source.Date.Year.ToString(), _source.Date.ToString("yyyy-MM-dd"), _source.ID.ToString());
                string folderDestination = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Bias", _destination.Date.Year.ToString(), _destination.Date.ToString("yyyy-MM-dd"), _destination.ID.ToString());

                string fileSource = Path.Combine(folderSource, item.File);
                string file = Path.Combine(folderDestination, item.File);
                // On a name clash, "-mergefrom" plus the source night ID is inserted before the
                // extension, so "img.fit" from night 7 becomes "img-mergefrom7.fit". If that name
                // also exists, the move below overwrites it.
                if (System.IO.File.Exists(file))
                    file = Path.Combine(folderDestination, Path.GetFileNameWithoutExtension(item.File) + "-mergefrom" + _source.ID.ToString() + Path.GetExtension(item.File));

                if (!Directory.Exists(folderDestination))
                    Directory.CreateDirectory(folderDestination);

                // The overwrite flag is true. A missing source file throws, which stops the whole
                // merge at this item.
                System.IO.File.Move(fileSource, file, true);

                // The stored name is the final file name, including any "-mergefrom" suffix.
                MainViewModel.Instance.Source.Commands.FileBiasAdd(_destination.ID, Path.GetFileName(file));

                // Each moved file advances progress by one and lets the view repaint before the
                // next move.
                Current++;
                CoreMVVM.DoEvents();
            }
        }

        /// <summary>
        /// Same steps as for biases, under the Dark folder. The exposure Time is carried over to
        /// the new record.
        /// </summary>
        private void ProcessDarks(List<DataFileDark> darks)
        {
            if (darks is null || darks.Count == 0)
                return;

            foreach (DataFileDark item in darks)
            {
                string folderSource = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Dark", _source.Date.Year.ToString(), _source.Date.ToString("yyyy-MM-dd"), _source.ID.ToString());
                string folderDestination = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Dark", _destination.Date.Year.ToString(), _destination.Date.ToString("yyyy-MM-dd"), _destination.ID.ToString());

                string fileSource = Path.Combine(folderSource, item.File);
                string file = Path.Combine(folderDestination, item.File);
                if (System.IO.File.Exists(file))
                    file = Path.Combine(folderDestination, Path.GetFileNameWithoutExtension(item.File) + "-mergefrom" + _source.ID.ToString() + Path.GetExtension(item.File));

                if (!Directory.Exists(folderDestination))
                    Directory.CreateDirectory(folderDestination);

                System.IO.File.Move(fileSource, file, true);

                MainViewModel.Instance.Source.Commands.FileDarkAdd(_destination.ID, Path.GetFileName(file), item.Time);

                Current++;
                CoreMVVM.DoEvents();
            }
        }

        /// <summary>
        /// Same steps as for biases, under the Flat folder. FilterID and Binning are carried over.
        /// </summary>
        private void ProcessFlats(List<DataFileFlat> flats)
        {
            if (flats is null || flats.Count == 0)
                return;

            foreach (DataFileFlat item in flats)
            {
                string folderSource = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Flat", _source.Date.Year.ToString(), _source.Date.ToString("yyyy-MM-dd"), _source.ID.ToString());
                string folderDestination = Path.Combine(MainViewModel.Instance.Settings.PathAstro, "Flat", _destination.Date.Year.ToString(), _destination.Date.ToString("yyyy-MM-dd"), _destination.ID.ToString());

                string fileSource = Path.Combine(folderSource, item.File);
                string file = Path.Combine(folderDestination, item.File);
                if (System.IO.File.Exists(file))
                    file = Path.Combine(folderDestination, Path.GetFileNameWithoutExtension(item.File) + "-mergefrom" + _source.ID.ToString() + Path.GetExtension(item.File));

                if (!Directory.Exists(folderDestination))
                    Directory.CreateDirectory(folderDestination);

                System.IO.File.Move(fileSource, file, true);

                MainViewModel.Instance.Source.Commands.FileFlatAdd(_destination.ID, Path.GetFileName(file), item.FilterID, item.Binning);

                Current++;
                CoreMVVM.DoEvents();
            }
        }

        /// <summary>
        /// Each light is tied to a target. The target is matched in the destination night by name,
        /// or created there, before the file moves.
        /// </summary>
        private void ProcessLights(List<DataFileLight> lights)
        {
            if (lights is null || lights.Count == 0)
                return;

            foreach (DataFileLight item in lights)
            {
                DataTarget targetSource = MainViewModel.Instance.Source.Commands.TargetDetail(item.TargetID);
                // Matching by name means source targets sharing a name all end up under one
                // destination target.
                DataTarget targetDestination = MainViewModel.Instance.Source.Commands.TargetDetailAllByNightName(_destination.ID, targetSource.Name);
                if (targetDestination is null)
                    targetDestination = MainViewModel.Instance.Source.Commands.TargetAdd(_destination.ID, targetSource.Name);

                // The folder kind comes from the source target's name. It is used for both paths,
                // so source and destination folders share the same top-level directory.
                string folderType = MainViewModel.Instance.Source.Commands.GetSystemDirectory(targetSource.Name, Models.ReferentialManager.TargetDirectories.Light);
                string folderSource = Path.Combine(MainViewModel.Instance.Settings.PathAstro, folderType, _source.Date.Year.ToString(), _source.Date.ToString("yyyy-MM-dd"), _source.ID.ToString());
                string folderDestination = Path.Combine(MainViewModel.Instance.Settings.PathAstro, folderType, _destination.Date.Year.ToString(), _destination.Date.ToString("yyyy-MM-dd"), _destination.ID.ToString());

                string fileSource = Path.Combine(folderSource, item.File);
                string file = Path.Combine(folderDestination, item.File);
                if (System.IO.File.Exists(file))
                    file = Path.Combine(folderDestination, Path.GetFileNameWithoutExtension(item.File) + "-mergefrom" + _source.ID.ToString() + Path.GetExtension(item.File));

                if (!Directory.Exists(folderDestination))
                    Directory.CreateDirectory(folderDestination);

                System.IO.File.Move(fileSource, file, true);

                // All capture metadata is copied from the source record. Only the target ID and
                // possibly the file name differ.
                MainViewModel.Instance.Source.Commands.FileLightAdd(targetDestination.ID, item.FilterID, Path.GetFileName(file), item.Time, item.Binning, item.Temperature, item.ISO, item.Gain, item.Ignore, item.Stack, item.Stacked);

                Current++;
                CoreMVVM.DoEvents();
            }
        }

        /// <summary>
        /// Mosaic tiles follow the light steps, using the Light directory kind, plus one subfolder
        /// per tile position. For example, PosX 2 and PosY 3 give a "2-3" folder on both sides.
        /// </summary>
        private void ProcessMosaics(List<DataFileMosaic> mosaics)
        {
            if (mosaics is null || mosaics.Count == 0)
                return;

            foreach (DataFileMosaic item in mosaics)
            {
                DataTarget targetSource = MainViewModel.Instance.Source.Commands.TargetDetail(item.TargetID);
                DataTarget targetDestination = MainViewModel.Instance.Source.Commands.TargetDetailAllByNightName(_destination.ID, targetSource.Name);
                if (targetDestination is null)
                    targetDestination = MainViewModel.Instance.Source.Commands.TargetAdd(_destination.ID, targetSource.Name);

                string folderType = MainViewModel.Instance.Source.Commands.GetSystemDirectory(targetSource.Name, Models.ReferentialManager.TargetDirectories.Light);
                string folderSource = Path.Combine(MainViewModel.Instance.Settings.PathAstro, folderType, _source.Date.Year.ToString(), _source.Date.ToString("yyyy-MM-dd"), _source.ID.ToString(), item.PosX.ToString() + "-" + item.PosY.ToString());
                string folderDestination = Path.Combine(MainViewModel.Instance.Settings.PathAstro, folderType, _destination.Date.Year.ToString(), _destination.Date.ToString("yyyy-MM-dd"), _destination.ID.ToString(), item.PosX.ToString() + "-" + item.PosY.ToString());

                string fileSource = Path.Combine(folderSource, item.File);
                string file = Path.Combine(folderDestination, item.File);
                if (System.IO.File.Exists(file))
                    file = Path.Combine(folderDestination, Path.GetFileNameWithoutExtension(item.File) + "-mergefrom" + _source.ID.ToString() + Path.GetExtension(item.File));

                if (!Directory.Exists(folderDestination))
                    Directory.CreateDirectory(folderDestination);

                System.IO.File.Move(fileSource, file, true);

                // PosX and PosY are passed again, so the new record matches the tile folder the
                // file was moved into.
                MainViewModel.Instance.Source.Commands.FileMosaicAdd(targetDestination.ID, item.FilterID, Path.GetFileName(file), item.PosX, item.PosY, item.Time, item.Binning, item.Temperature, item.ISO, item.Gain, item.Ignore);

                Current++;
                CoreMVVM.DoEvents();
            }
        }

        /// <summary>
        /// Videos follow the light steps, with target matching by name and the Light directory
        /// kind. Only Time and Ignore are carried over.
        /// </summary>
        private void ProcessVideos(List<DataFileVideo> videos)
        {
            if (videos is null || videos.Count == 0)
                return;

            foreach (DataFileVideo item in videos)
            {
                DataTarget targetSource = MainViewModel.Instance.Source.Commands.TargetDetail(item.TargetID);
                DataTarget targetDestination = MainViewModel.Instance.Source.Commands.TargetDetailAllByNightName(_destination.ID, targetSource.Name);
                if (targetDestination is null)
                    targetDestination = MainViewModel.Instance.Source.Commands.TargetAdd(_destination.ID, targetSource.Name);

                string folderType = MainViewModel.Instance.Source.Commands.GetSystemDirectory(targetSource.Name, Models.ReferentialManager.TargetDirectories.Light);
                string folderSource = Path.Combine(MainViewModel.Instance.Settings.PathAstro, folderType, _source.Date.Year.ToString(), _source.Date.ToString("yyyy-MM-dd"), _source.ID.ToString());
                string folderDestination = Path.Combine(MainViewModel.Instance.Settings.PathAstro, folderType, _destination.Date.Year.ToString(), _destination.Date.ToString("yyyy-MM-dd"), _destination.ID.ToString());

                string fileSource = Path.Combine(folderSource, item.File);
                string file = Path.Combine(folderDestination, item.File);
                if (System.IO.File.Exists(file))
                    file = Path.Combine(folderDestination, Path.GetFileNameWithoutExtension(item.File) + "-mergefrom" + _source.ID.ToString() + Path.GetExtension(item.File));

                if (!Directory.Exists(folderDestination))
                    Directory.CreateDirectory(folderDestination);

                System.IO.File.Move(fileSource, file, true);

                MainViewModel.Instance.Source.Commands.FileVideoAdd(targetDestination.ID, Path.GetFileName(file), item.Time, item.Ignore);

                Current++;
                CoreMVVM.DoEvents();
            }
        }
    }
}
