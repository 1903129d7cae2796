/*
 * Wraps a TelescopeFilter, exposing its code and name as notifying properties that write through
 * to the wrapped object, plus a local selection flag; instances sort by name.
 */
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using System;

namespace BradaRa.Client.DataModels
{
    public sealed class AstroFilterDataModel : BaseDataModel<TelescopeFilter>, IComparable<AstroFilterDataModel>
    {
        #region Members

        private Boolean _isSelected;

        #endregion

        #region Properties

        /// <summary>
        /// The code is what file names are matched against: case-insensitively when
        /// AstroFileDataModel parses a name, and exactly when AstroDirectoryDataModel counts or
        /// lists by filter.
        /// </summary>
        public String Code
        {
            get => _data.Code;
            set
            {
                if (_data.Code != value)
                {
                    _data.Code = value;
                    OnPropertyChanged("Code");
                }
            }
        }

        public Boolean IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public String Name
        {
            get => _data.Name;
            set
            {
                if (_data.Name != value)
                {
                    _data.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        #endregion

        #region Constructors

        public AstroFilterDataModel(TelescopeFilter data)
            : base(data)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares names with culture-sensitive String.CompareTo, reading its own name from the
        /// wrapped data and the other filter's through its property.
        /// </summary>
        public Int32 CompareTo(AstroFilterDataModel other)
        {
            return _data.Name.CompareTo(other.Name);
        }

        #endregion
    }
}
