/*
 * Wraps an observation site record for binding. Each editable property writes straight through to
 * the record and raises a change notification only when the value actually changes. Location is
 * computed from latitude and longitude as a map-control Location. The selection flag lives only in
 * this model, starting true, and is not stored in the record.
 */
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;
using Microsoft.Maps.MapControl.WPF;
using System.Timers;

namespace BradaRa.Client.DataModels
{
    public sealed class ObservationSiteDataModel : BaseDataModel<ObservationSite>, IComparable<ObservationSiteDataModel>
    {
        private bool _isSelected;

        public string Description
        {
            get { return _data.Description; }
            set
            {
                if(_data.Description!=value)
                {
                    _data.Description=value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// Night information records refer to a site by this ID, so changing it makes their ID
        /// lookup no longer find this site.
        /// </summary>
        public Guid ID
        {
            get { return _data.ID; }
            set
            {
                if(_data.ID!=value)
                {
                    _data.ID=value;
                    OnPropertyChanged(nameof(ID));
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if(_isSelected!=value)
                {
                    _isSelected=value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public double? Latitude
        {
            get { return _data.Latitude; }
            set
            {
                // Latitude and longitude changes also notify Location, since that property is
                // derived from both and bindings would otherwise keep the old point.
                if(_data.Latitude!=value)
                {
                    _data.Latitude=value;
                    OnPropertyChanged(nameof(Latitude));
                    OnPropertyChanged(nameof(Location));
                }
            }
        }

        /// <summary>
        /// Builds a new Location on each read and returns null until both coordinates are set; for
        /// example, a latitude with a null longitude gives null.
        /// </summary>
        public Location? Location
        {
            get
            {
                if((_data.Latitude!=null) && (_data.Longitude!=null))
                {
                    return new Location(_data.Latitude.Value, _data.Longitude.Value);
                }
                else
                {
                    return null;
                }
            }
        }

        public double? Longitude
        {
            get { return _data.Longitude; }
            set
            {
                if(_data.Longitude!=value)
                {
                    _data.Longitude=value;
                    OnPropertyChanged(nameof(Longitude));
                    OnPropertyChanged(nameof(Location));
                }
            }
        }

        public string Name
        {
            get { return _data.Name; }
            set
            {
                if(_data.Name!=value)
                {
                    _data.Name=value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public ObservationSiteDataModel(ObservationSite data) : base(data)
        {
            _isSelected=true;
        }

        /// <summary>
        /// Orders sites by name with the culture-sensitive string comparison, reading the other
        /// site's Name property.
        /// </summary>
        public int CompareTo(ObservationSiteDataModel? other)
        {
            return _data.Name.CompareTo(other.Name);
        }
    }
}
