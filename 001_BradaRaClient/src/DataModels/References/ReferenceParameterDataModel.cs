/*
 * Wraps a parameter reference record. ID and Value are strings that write through to the record,
 * and a selection flag is held only in the wrapper. Setters raise a change only when the new value
 * differs.
 */
namespace BradaRa.Client.DataModels.References
{
    #region using
    using BradaRa.Client.ViewModels.Core;
    #endregion

    public sealed class ReferenceParameterDataModel : BaseDataModel<Common.ReferentialData.DataRefParameter>
    {        
        #region Variables

        /// <summary>
        /// Not stored in the record.
        /// </summary>
        private bool _isSelected;

        #endregion

        #region Properties

        public string ID
        {
            get { return _data.ID; }
            set
            {
                if (value != _data.ID)
                {
                    _data.ID = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public string Value
        {
            get { return _data.Value; }
            set
            {
                if (value != _data.Value)
                {
                    _data.Value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        #endregion

        #region Constructors

        public ReferenceParameterDataModel(Common.ReferentialData.DataRefParameter data) : base(data)
        {
            // Starts selected, like the catalog, constellation and target wrappers.
            _isSelected = true;
        }

        #endregion
    }
}
