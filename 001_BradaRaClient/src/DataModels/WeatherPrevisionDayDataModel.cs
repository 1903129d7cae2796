/*
 * Aggregates one forecast day from parallel hourly lists. The constructor builds one
 * WeatherPrevisionHourDataModel per hour and sorts them by time. It takes sunrise and sunset from
 * the source's daily data when a matching day exists, then ComputeDatas derives the day's
 * averages, daytime temperature range and dominant weather code. Those derived values are
 * read-only and computed once, in the constructor; Date, Sunrise, Sunset and IsSelected are the
 * only values that raise change notifications. Disposing releases the hourly models.
 */
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherPrevisionDayDataModel : BaseDataModel, IComparable<WeatherPrevisionDayDataModel>
    {
        /// <summary>
        /// These fields are set by ComputeDatas from the hourly data and exposed through
        /// getter-only properties.
        /// </summary>
        int _cloudCover;
        int _cloudCoverHigh;
        int _cloudCoverLow;
        int _cloudCoverMid;
        int _weatherCode;

        bool _isSelected;

        #region Properties
        double _temperatureMin;
        double _temperatureMax;
        double _precipitation;
        double _precipitationProbability;

        DateTime _date;
        DateTime _sunset;
        DateTime _sunrise;
        List<WeatherPrevisionHourDataModel> _hourDatas;

        public int CloudCover { get { return _cloudCover; } }
        public int CloudCoverHigh { get { return _cloudCoverHigh; } }
        public int CloudCoverLow { get { return _cloudCoverLow; } }
        public int CloudCoverMid { get { return _cloudCoverMid; } }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnPropertyChanged(nameof(Date));
                }
            }
        }

        public List<WeatherPrevisionHourDataModel> HourDatas { get { return _hourDatas; } }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public double Precipitation { get { return _precipitation; } }
        public double PrecipitationProbability { get { return _precipitationProbability; } }

        public DateTime Sunrise
        {
            get { return _sunrise; }
            set
            {
                if (_sunrise != value)
                {
                    _sunrise = value;
                    OnPropertyChanged(nameof(Sunrise));
                }
            }
        }

        public DateTime Sunset
        {
            get { return _sunset; }
            set
            {
                if (_sunset != value)
                {
                    _sunset = value;
                    OnPropertyChanged(nameof(Sunset));
                }
            }
        }

        public double TemperatureMax { get { return _temperatureMax; } }
        public double TemperatureMin { get { return _temperatureMin; } }
        public int WeatherCode { get { return _weatherCode; } }
        #endregion

        public WeatherPrevisionDayDataModel(WeatherDataModel source,
            List<DateTime> date,
            List<double?> temperature,
            List<double?> precipitation,
            List<double?> precipitationProbability,
            List<int?> weatherCode,
            List<int?> cloudCover,
            List<int?> cloudCoverLow,
            List<int?> cloudCoverMid,
            List<int?> cloudCoverHigh)
        {
            _isSelected = false;
            // The day is taken from the first hourly entry with its time dropped. temperature sets
            // the hour count, so every other list needs at least as many entries.
            _date = new DateTime(date[0].Year, date[0].Month, date[0].Day);

            _hourDatas = new List<WeatherPrevisionHourDataModel>();
            for (int i = 0; i < temperature.Count; i++)
            {
                WeatherPrevisionHourDataModel model = new(date[i], temperature[i], precipitation[i],
                    precipitationProbability[i], weatherCode[i], cloudCover[i],
                    cloudCoverLow[i], cloudCoverMid[i], cloudCoverHigh[i]);

                _hourDatas.Add(model);
            }
            // Sorting uses the hourly CompareTo, so HourDatas runs in time order whatever the
            // input order.
            _hourDatas.Sort();

            // These are fallback times for when no daily entry matches: sunset at 19:00 and
            // sunrise 14 hours earlier, at 05:00.
            _sunset = new DateTime(_date.Date.Year, _date.Date.Month, _date.Date.Day, 19, 0, 0);
            _sunrise = _sunset.AddHours(-14);

            // A missing Daily section counts as no days. The first day whose sunrise IsSameDate as
            // this day supplies both times.
            foreach (var day in source.Daily?.Days ?? [])
            {
                if (day.Sunrise.IsSameDate(_date))
                {
                    _sunrise = day.Sunrise;
                    _sunset = day.Sunset;
                    break;
                }
            }

            ComputeDatas();
        }

        public int CompareTo(WeatherPrevisionDayDataModel? other)
        {
            // Orders days chronologically by their midnight date.
            return _date.CompareTo(other.Date);
        }

        void ComputeDatas()
        {
            _cloudCover = 0;
            _cloudCoverHigh = 0;
            _cloudCoverLow = 0;
            _cloudCoverMid = 0;

            _precipitation = 0;
            _precipitationProbability = 0;
            _weatherCode = 0;

            _temperatureMin = int.MaxValue;
            _temperatureMax = int.MinValue;

            Dictionary<int, int> weatherCodeCounts = new();

            foreach (var data in _hourDatas)
            {
                // Each hourly value must be non-null: the casts throw InvalidOperationException on
                // a null value.
                _cloudCover += (int)data.CloudCover!;
                _cloudCoverHigh += (int)data.CloudCoverHigh!;
                _cloudCoverLow += (int)data.CloudCoverLow!;
                _cloudCoverMid += (int)data.CloudCoverMid!;
                _precipitation += (double)data.Precipitation!;
                _precipitationProbability += (double)data.PrecipitationProbability!;
                // Only hours from 07:00 on count toward the range. A null temperature fails both
                // comparisons and is skipped. If no hour qualifies, the range keeps its
                // int.MaxValue and int.MinValue starting values.
                if (data.Date.Hour > 6)
                {
                    if (data.Temperature < _temperatureMin) _temperatureMin = (double)data.Temperature!;
                    if (data.Temperature > _temperatureMax) _temperatureMax = (double)data.Temperature!;
                }

                if (weatherCodeCounts.ContainsKey((int)data.WeatherCode!))
                    weatherCodeCounts[(int)data.WeatherCode!]++;
                else weatherCodeCounts.Add((int)data.WeatherCode!, 1);
            }

            // Integer averages truncate: 24 hours of cloud cover summing 1000 give 41. With an
            // empty hour list this division throws DivideByZeroException.
            _cloudCover /= _hourDatas.Count;
            _cloudCoverHigh /= _hourDatas.Count;
            _cloudCoverLow /= _hourDatas.Count;
            _cloudCoverMid /= _hourDatas.Count;
            _precipitation /= _hourDatas.Count;
            _precipitationProbability /= _hourDatas.Count;


            // Picks the most frequent hourly code. Because the test is strictly greater-than, a
            // tie keeps the code the enumeration reaches first. For example, codes 3, 3, 61 give
            // 3.
            int max = 0;
            foreach (var code in weatherCodeCounts)
                if (code.Value > max)
                {
                    max = code.Value;
                    _weatherCode = code.Key;
                }
        }

        protected override void OnDispose()
        {
            // Disposes each hourly model before dropping the list. The null check makes a second
            // call do nothing.
            if (_hourDatas != null)
            {
                foreach (var model in _hourDatas)
                    model.Dispose();

                _hourDatas.Clear();
                _hourDatas = null!;
            }
        }
    }

}
