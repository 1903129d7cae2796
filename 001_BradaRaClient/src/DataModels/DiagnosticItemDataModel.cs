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

                default:
                    CorrectDB();
                break;
            }
        }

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
                        var path_result = Path.Combine(MainViewModel.Instance.Settings.PathAstro, MainViewModel.Instance.Source.Commands.GetSystemDirectory(rm_result.Target, Models.ReferentialManager.TargetDirectories.Result));
                        path_result = Path.Combine(path_result, rm_result.File);
                        if (File.Exists(path_result))
                            File.Delete(path_result);
                        MainViewModel.Instance.Source.Commands.ResultDelete(rm_result.ID);
                    }
                break;
            }
        }

        private void CorrectFileMissing()
        {
            if (_data == null)
                return;

            switch (_type)
            {
                case ReportType.FileMisssingBias:
                    var rfb = _data as DataFileBias;
                    if (rfb != null)
                        MainViewModel.Instance.Source.Commands.FileBiasDelete(rfb.ID);
                break;
                case ReportType.FileMisssingDark:
                    var rfd = _data as DataFileDark;
                    if (rfd != null)
                        MainViewModel.Instance.Source.Commands.FileDarkDelete(rfd.ID);
                break;
                case ReportType.FileMisssingFlat:
                    var rff = _data as DataFileFlat;
                    if (rff != null)
                        MainViewModel.Instance.Source.Commands.FileFlatDelete(rff.ID);
                break;
                case ReportType.FileMisssingLight:
                    var rfl = _data as DataFileLight;
                    if (rfl != null)
                        MainViewModel.Instance.Source.Commands.FileLightDelete(rfl.ID);
                break;
                case ReportType.FileMisssingMosaic:
                    var rfm = _data as DataFileMosaic;
                    if (rfm != null)
                        MainViewModel.Instance.Source.Commands.FileMosaicDelete(rfm.ID);
                break;
                case ReportType.FileMisssingGlobalBias:
                    var rgb = _data as DataGlobalBias;
                    if (rgb != null)
                        MainViewModel.Instance.Source.Commands.GlobalBiasDelete(rgb.ID);
                break;
                case ReportType.FileMisssingGlobalDark:
                    var rgd = _data as DataGlobalDark;
                    if (rgd != null)
                        MainViewModel.Instance.Source.Commands.GlobalDarkDelete(rgd.ID);
                break;
                case ReportType.FileMisssingResult:
                    var rr = _data as DataResult;
                    if (rr != null)
                        MainViewModel.Instance.Source.Commands.ResultDelete(rr.ID);
                break;
            }
        }

        private void CorrectFileNotReferenced() 
        {
            if (_data == null)
                return;

            string path = _data as string;

            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return;

            File.Delete(path);
        }

        #endregion
    }
}
