/*
 * Wraps a stored result, an image file recorded for a target and optionally a night, and drives
 * its edit cycle for the results grid and the image viewer. Edit clones the record into a Modify
 * copy and the form changes that copy. Apply then saves it through the source commands and
 * rebuilds the target, image URI and night from the saved record, while Discard drops the copy.
 * The constructor for a new result starts editing at once and sets Creation, so Apply adds instead
 * of updating. Delete removes the image files and the record after confirmation.
 */
namespace BradaRa.Client.DataModels.Sources
{
    #region using

    using BradaRa.Client.DataModels.References;
    using BradaRa.Client.Models;
    using BradaRa.Client.Models.ReferentialManager;
    using BradaRa.Client.ViewModels;
    using BradaRa.Client.ViewModels.Core;
    using BradaRa.Client.ViewModels.DataModels;
    using System;
    using System.IO;
    using System.Printing;
    using System.Threading.Tasks;
    using System.Windows;

    #endregion

    public sealed class SourceResultDataModel : BaseDataModel<BradaRa.Common.SourceData.DataResult>, IComparable<SourceResultDataModel>, IImageViewer, IEditable
    {
        #region Variables

        private bool _isSelected;
        /// <summary>
        /// True until the first Apply; it makes Apply choose ResultAdd over ResultUpdate.
        /// </summary>
        private bool _creation;
        /// <summary>
        /// Full path built from the astro root, the target's result directory and the file name. It
        /// is set in the constructor and in Apply and cleared by Delete.
        /// </summary>
        private Uri _imageUrl;
        private SourceNightDataModel _night;
        /// <summary>
        /// Edit copy, null when not editing; Apply reads its fields.
        /// </summary>
        private SourceResultDataModel _modify;
        private ReferenceTargetDataModel _target;

        #endregion

        #region Properties

        /// <summary>
        /// Null when no target is loaded.
        /// </summary>
        public BradaRa.Client.DataModels.References.ReferenceConstellationDataModel Constellation
        {
            get { return _target?.Constellation; }
        }

        public bool Creation
        {
            get { return _creation; }
            private set
            {
                if (_creation != value)
                {
                    _creation = value;
                    OnPropertyChanged("Creation");
                }
            }
        }


        public DateTime? Date
        {
            get { return _data.Date; }
            set
            {
                if (_data.Date != value)
                {
                    _data.Date = value;
                    OnPropertyChanged("Date");
                }
            }
        }

        public string File
        {
            get { return _data.File; }
            private set
            {
                if (_data.File != value)
                {
                    _data.File = value;
                    OnPropertyChanged("File");
                }
            }
        }

        public long ID
        {
            get { return _data.ID; }
            private set
            {
                if (_data.ID != value)
                {
                    _data.ID = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        public bool IsDelete { get { return true; } }

        public bool IsPrintable { get { return true; } }

        public Uri Image
        {
            get { return _imageUrl; }
            private set
            {
                if (_imageUrl != value)
                {
                    _imageUrl = value;
                    OnPropertyChanged("Image");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public SourceResultDataModel Modify
        {
            get { return _modify; }
            private set
            {
                if (_modify != value)
                {
                    _modify = value;
                    OnPropertyChanged("Modify");
                }
            }
        }

        /// <summary>
        /// Comes from the loaded target, not from the result record.
        /// </summary>
        public string Name
        {
            get { return _target.Name; }
        }

        public SourceNightDataModel Night
        {
            get { return _night; }
            set
            {
                if (_night != value)
                {
                    _night = value;
                    OnPropertyChanged("Night");
                }
            }
        }

        public ReferenceTargetDataModel Target
        {
            get { return _target; }
            set
            {
                if (_target != value)
                {
                    _target = value;
                    OnPropertyChanged("Target");
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// New, unsaved result: an empty record with Creation set, and Edit called so Modify
        /// already exists for the form.
        /// </summary>
        public SourceResultDataModel() : base(new BradaRa.Common.SourceData.DataResult())
        {
            _isSelected = true;
            _creation = true;
            _modify = null;
            Edit();
        }

        public SourceResultDataModel(BradaRa.Common.SourceData.DataResult data) : base(data)
        {
            _isSelected = true;
            _creation = false;
            _modify = null;
            _night = null;
            // The target is reloaded in detail from the record's Target value through the
            // referential commands.
            _target = new ReferenceTargetDataModel(MainViewModel.Instance.Referential.Commands.TargetDetail(data.Target));
            // For example, PathAstro "root", result directory "dir" and file "a.jpg" give
            // root\dir\a.jpg. A relative path is accepted because of UriKind.RelativeOrAbsolute.
            _imageUrl = new Uri(Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(_target.GetData(), TargetDirectories.Result), _data.File), UriKind.RelativeOrAbsolute);
            if (data.Night != null)
            {
                _night = new SourceNightDataModel(data.Night, false);
            }
            else
            {                
                // With only a night ID, a bare night record holding just that ID is wrapped, so
                // its other fields are empty here. Apply loads the full night instead.
                if (data.NightID != null)
                {
                    _night = new SourceNightDataModel(new Common.SourceData.DataNight() { ID = (long)data.NightID }, false);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when not editing.
        /// </summary>
        public void Apply()
        {
            if (_modify == null) { return; }
            if (_creation == true)
            {
                // Creation path: the record returned by ResultAdd replaces _data, so the new ID
                // comes from the store.
                _data = MainViewModel.Instance.Source.Commands.ResultAdd(_modify.Night?.ID, _modify.Target.ID, _modify.File, _modify.Date);
            }
            else
            {
                // Update path: GetData on the copy first syncs its NightID from its Night, then
                // the same record is sent and adopted.
                MainViewModel.Instance.Source.Commands.ResultUpdate(_modify.GetData());
                _data = _modify.GetData();
            }
            // The links are rebuilt from the committed record rather than copied from Modify, and
            // the night is loaded in full through NightDetail.
            _night = null;
            _target = new ReferenceTargetDataModel(MainViewModel.Instance.Referential.Commands.TargetDetail(_data.Target));
            _imageUrl = new Uri(Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(_target.GetData(), TargetDirectories.Result), _data.File), UriKind.RelativeOrAbsolute);
            if (_data.NightID != null)
            {
                _night = new SourceNightDataModel(MainViewModel.Instance.Source.Commands.NightDetail((long)_data.NightID), false);
            }

            // The fields above were written directly without raising changes, hence the
            // notifications that follow.
            Creation = false;
            Modify?.Dispose();
            Modify = null;
            //====================================
            // Notification de changements pour la datagrid résultats.
            //====================================
            OnPropertyChanged("Constellation");
            OnPropertyChanged("Date");
            OnPropertyChanged("File");
            OnPropertyChanged("ID");
            OnPropertyChanged("Image");
            OnPropertyChanged("Name");
            OnPropertyChanged("Night");
            OnPropertyChanged("Target");
        }

        /// <summary>
        /// Orders results by target name with string comparison; both sides need a loaded target.
        /// </summary>
        public int CompareTo(SourceResultDataModel other)
        {
            return _target.Name.CompareTo(other.Target.Name);
        }

        public async Task<bool> Delete()
        {
            try
            {
                // Any answer other than Yes returns false with nothing changed.
                if (await CoreMVVM.ShowQuestionAsync("Voulez-vous vraiment supprimer cette image ?") != MessageBoxResult.Yes)
                {
                    return false;
                }
                // The image is cleared, raising a change, before its file is deleted.
                Image = null;
                string file = Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(_target.GetData(), TargetDirectories.Result), _data.File);
                // A missing file is skipped, so a result whose image is already gone still has its
                // record removed.
                if (System.IO.File.Exists(file) == true) { System.IO.File.Delete(file); }
                //---------------------------------
                // Gestion fichier AutoSave
                //---------------------------------
                if (MainViewModel.Instance.Settings.AutoSavePossible() == true)
                {
                    // When autosave is available, the same relative path under the save root is
                    // removed too.
                    file = Path.Combine(MainViewModel.Instance.Settings.PathSave, MainViewModel.Instance.Source.Commands.GetSystemDirectory(_target.GetData(), TargetDirectories.Result), _data.File);
                    if (System.IO.File.Exists(file) == true) { System.IO.File.Delete(file); }
                }
                // The record is deleted only after the files. If any step throws, the earlier
                // deletions stay done, the error is shown and false is returned.
                MainViewModel.Instance.Source.Commands.ResultDelete(_data.ID);
                MainViewModel.Instance.AutoEmptyDirs();
                // Listeners receive the deleted record through the ResultDeleted signal.
                SignalManager.SendSignal("ResultDeleted", _data);
                return true;
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
                return false;
            }
        }

        public void Discard()
        {
            Modify?.Dispose();
            Modify = null;
        }

        /// <summary>
        /// Ignored while a copy already exists, so repeated Edit calls keep the first copy and its
        /// changes.
        /// </summary>
        public void Edit()
        {
            if (_modify != null) { return; }
            // The copy wraps a clone of the record, so changes to Modify do not reach _data until
            // Apply.
            Modify = new SourceResultDataModel(_data.Clone());
        }

        /// <summary>
        /// Only NightID is synced from the night wrapper; the Night object on the record is left as
        /// it is.
        /// </summary>
        public override BradaRa.Common.SourceData.DataResult GetData()
        {
            _data.NightID = null;
            if (_night != null)
            {
                _data.NightID = _night.ID;
            }
            return _data;
        }

        public void Print()
        {
            try
            {
                // IsPrintable is always true here, so this guard never returns.
                if (!IsPrintable) { return; }
                MainViewModel.Instance.Print(_imageUrl, Target.Name);
            }
            catch (Exception ex)
            {               
                CoreMVVM.ShowError(ex);
            }
        }

        /// <summary>
        /// Releases the edit copy, night and target; _imageUrl is left as it is.
        /// </summary>
        protected override void OnDispose()
        {
            if (_modify != null)
            {
                _modify.Dispose();
                _modify = null;
            }
            if (_night != null)
            {
                _night.Dispose();
                _night = null;
            }
            if (_target != null)
            {
                _target.Dispose();
                _target = null;
            }
        }

        #endregion
    }
}
