/*
 * Wraps a catalog reference record for binding. Directory, ID, Image and Name read and write
 * straight through to the wrapped record, while the selection flag lives only in this wrapper.
 * Each setter compares the new value with the current one and raises a property change only when
 * they differ, so assigning the same value again is silent.
 */
namespace BradaRa.Client.DataModels.References
{
    #region using
    using BradaRa.Client.ViewModels.Core;
    #endregion

    public sealed class ReferenceCatalogDataModel : BaseDataModel<Common.ReferentialData.DataRefCatalog>
    {        
        #region Variables

        /// <summary>
        /// Selection state is kept outside the wrapped record, so it is never part of the record
        /// data.
        /// </summary>
        private bool _isSelected;

        #endregion

        #region Properties

        public string Directory
        {
            get { return _data.Directory; }
            set
            {
                if (value != _data.Directory)
                {
                    _data.Directory = value;
                    OnPropertyChanged("Directory");
                }
            }
        }

        public long ID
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

        public string Image
        {
            get { return _data.Image; }
            set
            {
                if (value != _data.Image)
                {
                    _data.Image = value;
                    OnPropertyChanged("Image");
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

        public string Name
        {
            get { return _data.Name; }
            set
            {
                if (value != _data.Name)
                {
                    _data.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        #endregion

        #region Constructors

        public ReferenceCatalogDataModel(BradaRa.Common.ReferentialData.DataRefCatalog data) : base(data)
        {
            // New wrappers start selected. A caller that wants an unselected catalog must clear
            // IsSelected afterwards, which then raises a change.
            _isSelected = true;
        }

        #endregion
    }
}
