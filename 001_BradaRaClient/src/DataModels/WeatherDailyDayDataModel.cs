/*
 * Holds one day's sunrise and sunset with change notification, and orders days by sunrise so that
 * a list of them can be sorted.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using System;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherDailyDayDataModel 
        : BaseDataModel, IComparable<WeatherDailyDayDataModel>
    {
        private DateTime _sunset;

        private DateTime _sunrise;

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

        /// <summary>
        /// Takes sunrise before sunset; WeatherDailyDataModel passes them in that order.
        /// </summary>
        public WeatherDailyDayDataModel(DateTime sunrise, DateTime sunset)
        {
            _sunset = sunset;
            _sunrise = sunrise;
        }

        /// <summary>
        /// Only Sunrise decides the order, and Sunset plays no part. other must not be null, since
        /// its Sunrise is read directly.
        /// </summary>
        public int CompareTo(WeatherDailyDayDataModel other)
        {
            return _sunrise.CompareTo(other.Sunrise);
        }
    }
}
