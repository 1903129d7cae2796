/*
 * Backs the filter sub-control: it holds the FilterDataModel it was given, builds a French tooltip
 * listing the criteria currently active, and opens the search popup on that filter when its
 * command runs. The tooltip is rebuilt on every read. A "FilterChanged" signal raises a change
 * notification for Tooltip so that bindings read it again.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Windows.Input;

namespace BradaRa.Client.ViewModels.ControlModels
{
    public sealed class FilterControlModel : BaseControlModel
    {
        #region Fields

        /// <summary>
        /// Optional keyboard key that is stored here and exposed through Shortcut.
        /// </summary>
        private Key? _shortcut;
        private FilterDataModel _filter;
        /// <summary>
        /// Created in OnInitializeCommand, so FilterCommand returns null until that method has run.
        /// </summary>
        private RelayCommand _filterCommand;

        #endregion

        #region Properties

        public FilterDataModel Filter
        {
            get { return _filter; }
        }

        public ICommand FilterCommand
        {
            get { return _filterCommand; }
        }

        public Key? Shortcut
        {
            get { return _shortcut; }
        }

        /// <summary>
        /// A criterion appears only when its Active flag is set and it has a value, and each line
        /// ends with Environment.NewLine.
        /// </summary>
        public string Tooltip
        {
            get
            {
                string text = string.Empty;

                if (_filter.ActiveTargetName && !string.IsNullOrWhiteSpace(_filter.TargetName))
                {
                    text += "- Nom cible : " + _filter.TargetName + Environment.NewLine;
                }

                // Date range: only DateMin gives an "after" line, only DateMax gives a "before"
                // line, and both give a "between" line, all formatted dd/MM/yyyy. If neither is
                // set, nothing is added.
                if (_filter.ActiveDate)
                {
                    if (_filter.DateMin != null || _filter.DateMax != null)
                    {
                        if (_filter.DateMin != null && _filter.DateMax == null)
                        {
                            text += "- Date nuit :  après le " + _filter.DateMin.Value.ToString("dd/MM/yyyy") + Environment.NewLine;
                        }
                        else if (_filter.DateMin == null && _filter.DateMax != null)
                        {
                            text += "- Date nuit :  avant le " + _filter.DateMax.Value.ToString("dd/MM/yyyy") + Environment.NewLine;
                        }
                        else if (_filter.DateMin != null && _filter.DateMax != null)
                        {
                            text += "- Date nuit :  entre le " + _filter.DateMin.Value.ToString("dd/MM/yyyy") + " et le " + _filter.DateMax.Value.ToString("dd/MM/yyyy") + Environment.NewLine;
                        }
                    }
                }

                // Magnitude follows the same three-way pattern, with each value written through
                // its default ToString.
                if (_filter.ActiveMagnitude)
                {
                    if (_filter.MagnitudeMin != null || _filter.MagnitudeMax != null)
                    {
                        if (_filter.MagnitudeMin != null && _filter.MagnitudeMax == null)
                        {
                            text += "- Magnitude :  au dessus de " + _filter.MagnitudeMin.Value.ToString() + Environment.NewLine;
                        }
                        else if (_filter.MagnitudeMin == null && _filter.MagnitudeMax != null)
                        {
                            text += "- Magnitude :  en dessous de " + _filter.MagnitudeMax.Value.ToString() + Environment.NewLine;
                        }
                        else if (_filter.MagnitudeMin != null && _filter.MagnitudeMax != null)
                        {
                            text += "- Magnitude :  entre " + _filter.MagnitudeMin.Value.ToString() + " et " + _filter.MagnitudeMax.Value.ToString() + Environment.NewLine;
                        }
                    }
                }

                if (_filter.ActiveCatalog && _filter.Catalog != null)
                {
                    text += "- Catalogue : " + _filter.Catalog.Name + Environment.NewLine;
                }

                if (_filter.ActiveTargetType && _filter.TargetType != null)
                {
                    text += "- Type de cible : " + _filter.TargetType.Name + Environment.NewLine;
                }

                if (_filter.ActiveConstellation && _filter.Constellation != null)
                {
                    text += "- Constellation : " + _filter.Constellation.Label + Environment.NewLine;
                }

                if (_filter.ActiveQuadrant && _filter.Quadrant != null)
                {
                    text += "- Quadrant : " + _filter.Quadrant.Name + Environment.NewLine;
                }

                if (_filter.ActiveSeason && _filter.Season != null)
                {
                    text += "- Saison : " + _filter.Season.Name + Environment.NewLine;
                }

                // When no criterion is active, the fixed no-filter message is returned instead of
                // an empty string.
                if (string.IsNullOrWhiteSpace(text))
                {
                    text = "Aucun filtre actif.";
                }
                else
                {
                    // Drops the final Environment.NewLine, taken as two characters as on Windows,
                    // and then prepends the header and a blank line.
                    text = text.Substring(0, text.Length - 2);
                    text = "Filtre(s) actif(s) :" + Environment.NewLine + Environment.NewLine + text;
                }

                return text;
            }
        }

        #endregion

        #region Constructors

        public FilterControlModel(FilterDataModel filter, Key? shortcut = null)
        {
            _shortcut = shortcut;
            _filter = filter;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Drops the filter reference on disposal; both Tooltip and the popup command read _filter.
        /// </summary>
        protected override void OnDispose()
        {
            _filter = null;
        }

        protected override void OnInitializeCommand()
        {
            _filterCommand = new RelayCommand((parameter) => { OnFilterCommandExecute(parameter); });
        }

        /// <summary>
        /// Only FilterChanged is handled; it makes bindings read Tooltip again.
        /// </summary>
        protected override void OnSignal(string id, object message)
        {
            if (id == "FilterChanged")
            {
                OnPropertyChanged("Tooltip");
            }
        }

        private void OnFilterCommandExecute(object parameter)
        {
            try
            {
                // Opens the search popup with the filter as its single argument.
                MainViewModel.Instance.PopupOpen<Popups.SearchPopupViewModel>(null, new object[] { _filter });
            }
            catch (Exception ex)
            {
                CoreMVVM.ShowError(ex);
            }
        }

        #endregion
    }
}
