/*
 * Turns one diagnostic report entry into a corrective action. An entry holds a ReportType and an
 * untyped Data object. Correct dispatches on the type to one of three private handlers: one
 * deletes the database record whose file is missing, one deletes an unreferenced file from disk,
 * and one removes empty or invalid database entries. Each handler returns without acting when Data
 * is null or is not the type that report expects. All deletions go through the command object
 * reached from MainViewModel.Instance.Source.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System.IO;

namespace BradaRa.Client.DataModels
{
    public sealed class DiagnosticItemDataModel : BaseDataModel
    {
        #region Membres privés

        private ReportType _type;
        private string _description;
        /// <summary>
        /// Holds the subject of the report. Database and missing-file reports expect a data record
        /// here, and not-referenced reports expect a file path string; the handlers read it with
        /// as-casts, so a value of the wrong type is silently ignored.
        /// </summary>
        private object _data;

        #endregion

        #region Propriétés

        public object Data
        {
            get { return _data; }
            set
            {
                if (_data != value)
                {
                    _data = value;
                    OnPropertyChanged(nameof(Data));
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public ReportType Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        #endregion

        #region Constructeurs 

        public DiagnosticItemDataModel() { }

        #endregion

        #region Méthodes 

        /// <summary>
        /// Routes every missing-file type to CorrectFileMissing and every not-referenced type to
        /// CorrectFileNotReferenced. Setting Type before calling this decides which handler runs
        /// and how Data is interpreted.
        /// </summary>
        public void Correct() 
        {
            switch (_type)
            {
                case ReportType.FileMisssingBias:
                case ReportType.FileMisssingDark:
                case ReportType.FileMisssingFlat:
                case ReportType.FileMisssingLight:
                case ReportType.FileMisssingMosaic:
                case ReportType.FileMisssingGlobalBias:
                case ReportType.FileMisssingGlobalDark:
                case ReportType.FileMisssingResult:
                    CorrectFileMissing();
                break;

                case ReportType.FileNotReferenced:
                case ReportType.FileNotReferencedBias:
                case ReportType.FileNotReferencedDark:
                case ReportType.FileNotReferencedFlat:
                case ReportType.FileNotReferencedGlobalBias:
                case ReportType.FileNotReferencedGlobalDark:
                case ReportType.FileNotReferencedLight:
                case ReportType.FileNotReferencedMosaic:
                case ReportType.FileNotReferencedResult:
                    CorrectFileNotReferenced();
                break;

                // Any type not listed above lands here, including the DB types CorrectDB handles.
                // Types that CorrectDB does not list fall through its switch and do nothing.
                default:
                    CorrectDB();
                break;
            }
        }

        /// <summary>
        /// Handles DBTargetEmpty, DBNightEmpty and DBResultInvalid. The first two delete the target
        /// or night by ID, and per the comments below their children go with them.
        /// </summary>
        private void CorrectDB() 
        {
            if (_data == null)
                return;

            switch (_type)
            {
                case ReportType.DBTargetEmpty:
                    var rm_target = _data as DataTarget;
                    // Suppression de la cible ainsi que de tous les enfants.
                    if (rm_target != null)
                        MainViewModel.Instance.Source.Commands.TargetDelete(rm_target.ID);
                break;

                case ReportType.DBNightEmpty:
                    var rm_night = _data as DataNight;
                    // Suppression du processus ainsi que de tous les enfants.
                    if (rm_night != null)
                        MainViewModel.Instance.Source.Commands.NightDelete(rm_night.ID);
                break;

                case ReportType.DBResultInvalid:
                    var rm_result = _data as DataResult;
                    // Suppression du résultat ainsi que de tous les enfants (Les commentaires).
                    if (rm_result != null) 
                    {
                        // The on-disk location is PathAstro joined with the result directory for
                        // the result's target, then with the result's file name. It is built from
                        // the record's fields before the record is deleted.
                        var path_result = Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(rm_result.Target, Models.ReferentialManager.TargetDirectories.Result));
                        path_result = Path.Combine(path_result, rm_result.File);
                        // The existence check means a result whose file is already gone still gets
                        // its database record removed below, without an exception from
                        // File.Delete.
                        if (File.Exists(path_result))
                            File.Delete(path_result);
                        MainViewModel.Instance.Source.Commands.ResultDelete(rm_result.ID);
                    }
                break;
            }
        }

        /// <summary>
        /// Each missing-file type maps to the delete command for its own record kind. The report
        /// data must be that exact type, for example a DataFileDark for FileMisssingDark, or
        /// nothing is deleted.
        /// </summary>
        private void CorrectFileMissing()
        {
            if (_data == null)
                return;

            switch (_type)
            {
                case ReportType.FileMisssingBias:
                    var fileBias = _data as DataFileBias;
                    if (fileBias != null)
                        MainViewModel.Instance.Source.Commands.FileBiasDelete(fileBias.ID);
                break;
                case ReportType.FileMisssingDark:
                    var fileDark = _data as DataFileDark;
                    if (fileDark != null)
                        MainViewModel.Instance.Source.Commands.FileDarkDelete(fileDark.ID);
                break;
                case ReportType.FileMisssingFlat:
                    var fileFlat = _data as DataFileFlat;
                    if (fileFlat != null)
                        MainViewModel.Instance.Source.Commands.FileFlatDelete(fileFlat.ID);
                break;
                case ReportType.FileMisssingLight:
                    var fileLight = _data as DataFileLight;
                    if (fileLight != null)
                        MainViewModel.Instance.Source.Commands.FileLightDelete(fileLight.ID);
                break;
                case ReportType.FileMisssingMosaic:
                    var fileMosaic = _data as DataFileMosaic;
                    if (fileMosaic != null)
                        MainViewModel.Instance.Source.Commands.FileMosaicDelete(fileMosaic.ID);
                break;
                case ReportType.FileMisssingGlobalBias:
                    var globalBias = _data as DataGlobalBias;
                    if (globalBias != null)
                        MainViewModel.Instance.Source.Commands.GlobalBiasDelete(globalBias.ID);
                break;
                case ReportType.FileMisssingGlobalDark:
                    var globalDark = _data as DataGlobalDark;
                    if (globalDark != null)
                        MainViewModel.Instance.Source.Commands.GlobalDarkDelete(globalDark.ID);
                break;
                case ReportType.FileMisssingResult:
                    var result = _data as DataResult;
                    if (result != null)
                        MainViewModel.Instance.Source.Commands.ResultDelete(result.ID);
                break;
            }
        }

        /// <summary>
        /// Here Data is a full file path rather than a record. No database command is issued; only
        /// the file on disk is removed.
        /// </summary>
        private void CorrectFileNotReferenced() 
        {
            if (_data == null)
                return;

            string path = _data as string;

            // A blank path or a file that no longer exists ends the correction quietly. Running
            // Correct twice on the same entry is therefore harmless.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return;

            File.Delete(path);
        }

        #endregion
    }
}
