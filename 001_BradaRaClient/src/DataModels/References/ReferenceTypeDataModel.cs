/*
 * Wraps a referential target type record for the view layer, exposing its ID and Name as read-only
 * values taken from the record held by the base model.
 */
namespace BradaRa.Client.DataModels.References
{
    #region using
    using BradaRa.Client.ViewModels.Core;
    #endregion

    public sealed class ReferenceTypeDataModel : BaseDataModel<Common.ReferentialData.DataRefType>
    {
        #region Properties

        public long ID
        {
            get { return _data.ID; }
        }

        public string Name
        {
            get { return _data.Name; }
        }

        #endregion

        #region Constructors

        public ReferenceTypeDataModel(BradaRa.Common.ReferentialData.DataRefType data) : base(data)
        {
        }

        #endregion
    }
}
