/*
 * Exposes the unit labels of a weather forecast as bindable string properties over a
 * WeatherUnitsDTO. Each property reads and writes the matching member of the base class's _data
 * directly and keeps no copy of its own. A change notification is raised only when the new string
 * differs. The constructor passes the DTO to the base class and does nothing else.
 */
using BradaRa.Client.Models.Weather;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherPrevisionUnitsDataModel : BaseDataModel<WeatherUnitsDTO>
    {
        #region Properties
        /// <summary>
        /// ApparentTemperature and Windspeed10m have labels here but no matching value in the
        /// forecast day and hour models.
        /// </summary>
        public string ApparentTemperature 
        { 
            get { return _data.ApparentTemperature; }
            set
            {
                // Strings compare by value, so writing the same text again raises nothing. Null
                // against text counts as a change.
                if (_data.ApparentTemperature != value)
                {
                    _data.ApparentTemperature = value;
                    OnPropertyChanged(nameof(ApparentTemperature));
                }
            }
        }
        public string CloudCover { get { return _data.CloudCover; } 
            set
            {
                if (_data.CloudCover != value)
                {
                    _data.CloudCover = value;
                    OnPropertyChanged(nameof(CloudCover));
                }
            }
        }
        public string CloudCoverHigh { get { return _data.CloudCoverHigh; }
            set
            {
                if (_data.CloudCoverHigh != value)
                {
                    _data.CloudCoverHigh = value;
                    OnPropertyChanged(nameof(CloudCoverHigh));
                }
            }
        }
        public string CloudCoverLow { get { return _data.CloudCoverLow; }
            set
            {
                if (_data.CloudCoverLow != value)
                {
                    _data.CloudCoverLow = value;
                    OnPropertyChanged(nameof(CloudCoverLow));
                }
            }
        }
        public string CloudCoverMid { get { return _data.CloudCoverMid; }
            set
            {
                if (_data.CloudCoverMid != value)
                {
                    _data.CloudCoverMid = value;
                    OnPropertyChanged(nameof(CloudCoverMid));
                }
            }
        }
        public string Precipitation { get { return _data.Precipitation; }
            set
            {
                if (_data.Precipitation != value)
                {
                    _data.Precipitation = value;
                    OnPropertyChanged(nameof(Precipitation));
                }
            }
        }
        public string PrecipitationProbability { get { return _data.PrecipitationProbability; }
            set
            {
                if (_data.PrecipitationProbability != value)
                {
                    _data.PrecipitationProbability = value;
                    OnPropertyChanged(nameof(PrecipitationProbability));
                }
            }
        }
        public string Time { get { return _data.Time; }
            set
            {
                if (_data.Time != value)
                {
                    _data.Time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }
        public string WeatherCode
        {
            get { return _data.WeatherCode; }
            set
            {
                if (_data.WeatherCode != value)
                {
                    _data.WeatherCode = value;
                    OnPropertyChanged(nameof(WeatherCode));
                }
            }
        }
        public string Windspeed10m { get { return _data.Windspeed10m; }
            set
            {
                if (_data.Windspeed10m != value)
                {
                    _data.Windspeed10m = value;
                    OnPropertyChanged(nameof(Windspeed10m));
                }
            }
        }
        #endregion
        /// <summary>
        /// The body is empty: every property works through _data, so this class keeps no fields of
        /// its own.
        /// </summary>
        public WeatherPrevisionUnitsDataModel(WeatherUnitsDTO data) : base(data)
        {
            
        }

    }
}
