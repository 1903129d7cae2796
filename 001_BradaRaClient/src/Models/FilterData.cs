/*
 * Plain holder of search criteria: referential entries, equipment, site, target name, and nullable
 * date and magnitude bounds.
 */
using BradaRa.Common.ReferentialData;
using BradaRa.Common.SourceData;

namespace BradaRa.Client.Models;

/// <summary>
/// Critères de recherche d'un filtre (nuits, galerie, collection), portés par <see cref="DataModels.FilterDataModel"/>.
/// </summary>
public sealed class FilterData
{
    public DataRefCatalog Catalog { get; set; }

    public DataRefConstellation Constallation { get; set; }

    public DateTime? DateMax { get; set; }

    public DateTime? DateMin { get; set; }

    public DataEquipment Equipment { get; set; }

    public double? MagnitudeMax { get; set; }

    public double? MagnitudeMin { get; set; }

    public DataRefQuadrant Quadrant { get; set; }

    public DataRefSeason Season { get; set; }

    public DataSite Site { get; set; }

    public string TargetName { get; set; }

    public DataRefType TargetType { get; set; }

    public FilterData Clone()
    {
        // The copy is shallow: it shares the same referential, equipment and site objects, but
        // later property assignments on either instance stay separate.
        return (FilterData)MemberwiseClone();
    }
}
