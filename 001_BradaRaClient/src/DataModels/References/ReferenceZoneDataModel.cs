/*
 * Wraps a referential zone record for the view layer, exposing its ID and Name as read-only values
 * taken from the record held by the base data model.
 */
namespace BradaRa.Client.DataModels.References
{
    #region using
    using BradaRa.Client.ViewModels.Core;
    #endregion

    public sealed class ReferenceZoneDataModel : BaseDataModel<Common.ReferentialData.DataRefZone>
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

        public ReferenceZoneDataModel(BradaRa.Common.ReferentialData.DataRefZone data) : base(data)
        {
        }

        #endregion
    }
}
