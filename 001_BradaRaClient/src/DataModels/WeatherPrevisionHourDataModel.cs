/*
 * Holds one hour of forecast values: time, temperature, precipitation and its probability, weather
 * code, and total, low, mid and high cloud cover. The day model builds it from its parallel lists.
 * Every value is nullable, and each setter raises a change notification only when the value
 * actually differs. CompareTo orders hours by time so the day model can sort them.
 */
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherPrevisionHourDataModel : BaseDataModel, IComparable<WeatherPrevisionHourDataModel>
    {
        #region Properties
        /// <summary>
        /// The constructor sets these backing fields directly, so construction raises no change
        /// notifications.
        /// </summary>
        DateTime _date;
        double? _temperature;
        double? _precipitation;
        double? _precipitationProbability;
        int? _weatherCode;
        int? _cloudCover;
        int? _cloudCoverLow;
        int? _cloudCoverMid;
        int? _cloudCoverHigh;

        /// <summary>
        /// Cloud cover values are whole numbers; the day model sums and averages them with integer
        /// division.
        /// </summary>
        public int? CloudCover
        {
            get { return _cloudCover; }
            set
            {
                // The nullable comparison is lifted: null against null counts as equal and raises
                // nothing, while null against a number counts as a change.
                if (_cloudCover != value)
                {
                    _cloudCover = value;
                    OnPropertyChanged(nameof(CloudCover));
                }
            }
        }
        public int? CloudCoverHigh
        {
            get { return _cloudCoverHigh; }
            set
            {
                if (_cloudCoverHigh != value)
                {
                    _cloudCoverHigh = value;
                    OnPropertyChanged(nameof(CloudCoverHigh));
                }
            }
        }
        public int? CloudCoverLow
        {
            get { return _cloudCoverLow; }
            set
            {
                if (_cloudCoverLow != value)
                {
                    _cloudCoverLow = value;
                    OnPropertyChanged(nameof(CloudCoverLow));
                }
            }
        }

        public int? CloudCoverMid
        {
            get { return _cloudCoverMid; }
            set
            {
                if (_cloudCoverMid != value)
                {
                    _cloudCoverMid = value;
                    OnPropertyChanged(nameof(CloudCoverMid));
                }
            }
        }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                // DateTime equality compares ticks, so any difference in time of day raises the
                // notification.
                if(_date != value)
                {
                    _date = value;
                    OnPropertyChanged(nameof(Date));
                }
            }
        }
        public double? Precipitation 
        { 
            get { return _precipitation; }
            set
            {
                // The same change test applies to each nullable value. For example, setting 0.0
                // where the value was null raises Precipitation.
                if (_precipitation != value)
                {
                    _precipitation = value;
                    OnPropertyChanged(nameof(Precipitation));
                }
            }
        }
        public double? PrecipitationProbability
        { 
            get { return _precipitationProbability; }
            set
            {
                if (_precipitationProbability != value)
                {
                    _precipitationProbability = value;
                    OnPropertyChanged(nameof(PrecipitationProbability));
                }
            }
        }
        public double? Temperature
        { 
            get { return _temperature; } 
            set
            {
                if (_temperature != value)
                {
                    _temperature = value;
                    OnPropertyChanged(nameof(Temperature));
                }
            }
         }
        public int? WeatherCode
        {
            get { return _weatherCode; }
            set
            {
                if (_weatherCode != value)
                {
                    _weatherCode = value;
                    OnPropertyChanged(nameof(WeatherCode));
                }
            }
        }
        #endregion
        /// <summary>
        /// Arguments are stored as given, without checks. The day model's averaging later requires
        /// cloud cover, precipitation, probability and weather code to be non-null.
        /// </summary>
        public WeatherPrevisionHourDataModel(DateTime date,
                double? temperature,
                double? precipitation,
                double? precipitationProbability,
                int? weatherCode,
                int? cloudCover,
                int? cloudCoverLow,
                int? cloudCoverMid,
                int? cloudCoverHigh)
        {
            _date = date;
            _temperature = temperature;
            _precipitation = precipitation;
            _precipitationProbability = precipitationProbability;
            _weatherCode = weatherCode;
            _cloudCover = cloudCover;
            _cloudCoverLow = cloudCoverLow;
            _cloudCoverMid = cloudCoverMid;
            _cloudCoverHigh = cloudCoverHigh;
        }

        public int CompareTo(WeatherPrevisionHourDataModel? other)
        {
            // Compares by date and time only, which lets List.Sort in the day model put hours in
            // chronological order. Equal times compare as 0.
            return _date.CompareTo(other.Date);
        }
    }
}
