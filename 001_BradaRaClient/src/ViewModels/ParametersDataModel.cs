/*
 * Builds startup parameters from command-line arguments. Only the no-internet switch is
 * recognised, and any other argument is ignored.
 */
using System;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;

namespace BradaRa.Client.ViewModels
{
    public sealed class ParametersDataModel : BaseDataModel
    {
        #region Fields

        private bool _noInternet;

        #endregion Fields

        #region Properties

        public bool NoInternet
        {
            get => _noInternet;
            set
            {
                if (_noInternet != value)
                {
                    _noInternet = value;
                    OnPropertyChanged(nameof(NoInternet));
                }
            }
        }

        #endregion Properties

        #region Constructors

        public ParametersDataModel(string[] args)
        {
            _noInternet = false;
            ParseValues(args);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// An argument matches when it equals "-nointernet" after lowercasing and trimming, so "
        /// -NoInternet " matches too. Repeating the switch changes nothing, and an empty array
        /// leaves the value false.
        /// </summary>
        private void ParseValues(string[] values)
        {
            foreach (string item in values)
            {
                if (item.ToLower().Trim() == "-nointernet")
                {
                    _noInternet = true;
                }
            }
        }

        #endregion Methods
    }
}
