/*
 * Wraps the unit labels of the daily weather data (WeatherDailyUnitsDTO) as bindable strings. Each
 * property reads and writes the DTO directly. PropertyChanged is raised only when the new string
 * differs by content, since string != compares values.
 */
using BradaRa.Client.Models.Weather;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherDailyUnitsDataModel 
        : BaseDataModel<WeatherDailyUnitsDTO>
    {

        public string Time
        {
            get { return _data.Time; }
            set
            {
                if (_data.Time != value)
                {
                    _data.Time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        public string Sunrise
        {
            get { return _data.Sunrise; }
            set 
            {
                if (_data.Sunrise != value)
                {
                    _data.Sunrise = value;
                    OnPropertyChanged(nameof(Sunrise));
                }
            }
        }

        public string Sunset
        {
            get { return _data.Sunset; }
            set
            {
                if (_data.Sunset != value)
                {
                    _data.Sunset = value;
                    OnPropertyChanged(nameof(Sunset));
                }
            }
        }

        /// <summary>
        /// Built by WeatherDailyDataModel from the response's daily units.
        /// </summary>
        public WeatherDailyUnitsDataModel(WeatherDailyUnitsDTO data) 
            : base(data)
        {
        }
    }
}
