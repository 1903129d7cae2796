/*
 * Wraps a referential season record for the view layer, exposing its ID and Name as read-only
 * values taken straight from the record held by the base data model.
 */
namespace BradaRa.Client.DataModels.References
{
    #region using
    using BradaRa.Client.ViewModels.Core;
    #endregion

    public sealed class ReferenceSeasonDataModel : BaseDataModel<Common.ReferentialData.DataRefSeason>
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

        public ReferenceSeasonDataModel(BradaRa.Common.ReferentialData.DataRefSeason data) : base(data)
        {
        }

        #endregion
    }
}
