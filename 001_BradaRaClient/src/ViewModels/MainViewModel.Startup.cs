using System;
using System.IO;
using BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.Models.SourceManager;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Client.ViewModels.Popups;

namespace BradaRa.Client.ViewModels
{
    /// <summary>
    /// Démarrage de l'application : chaque étape ouvre sa fenêtre, qui appelle l'étape suivante.
    /// </summary>
    public sealed partial class MainViewModel
    {
        #region Startup
        /// <summary>
        /// Mises à jour de l'application et des médias, puis la licence.
        /// </summary>
        public void Startup()
        {
            PopupOpen<UpdatePopupViewModel>();
        }

        /// <summary>
        /// Assistant de premier lancement tant que les paramètres ne sont pas valides.
        /// </summary>
        public void StartupAssistant()
        {
            if (_settings.IsValid)
                StartupInitialize();
            else
                PopupOpen<StartupPopupViewModel>();
        }

        /// <summary>
        /// Ouverture de l'accueil (et des nouveautés après une mise à jour de l'application).
        /// </summary>
        public void StartupFinal()
        {
            _settings.PrepareForDiff();

            Content = new HomeViewModel();

            if (_settings.Version != Version)
                PopupOpen<ChangeLogPopupViewModel>();
        }

        /// <summary>
        /// Ouverture de la source et du référentiel, puis leur synchronisation si le référentiel a changé.
        /// </summary>
        public void StartupInitialize()
        {
            try
            {
                _source?.Dispose();
                _source = new SourceEngine(_settings.PathAstro);
                OnPropertyChanged(nameof(Source));

                _referential?.Dispose();
                _referential = new ReferentialEngine(Path.Combine(RootPath, "Datas", "Database.db"));
                OnPropertyChanged(nameof(Referential));

                if (_source.IsToConvert)
                    PopupOpen<DatabaseUpgradePopupViewModel>();
                else if (_source.Commands.GetParameter("REF_Version") != _referential.Commands.GetParameter("REF_Version"))
                    PopupOpen<SyncSourceRefPopupViewModel>();
                else
                    StartupFinal();
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
                CoreMVVM.Quit();
            }
        }

        /// <summary>
        /// Saisie de la licence si aucune licence locale valide.
        /// </summary>
        public void StartupLicence()
        {
            if (_licenceManager.HaveLicence)
                StartupAssistant();
            else
                PopupOpen<LicencePopupViewModel>();
        }
        #endregion
    }
}
