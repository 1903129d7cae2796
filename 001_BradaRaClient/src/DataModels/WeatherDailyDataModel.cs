/*
 * Turns the daily part of a weather response into one day model per entry, each holding that day's
 * sunrise and sunset, sorted by sunrise. GetNightDates then uses those days to find the sunset
 * that starts a night and the sunrise that ends it. WeatherDataModel calls it for each forecast
 * day.
 */
using BradaRa.Client.Models.Weather;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;
using System;
using System.Collections.Generic;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherDailyDataModel 
        : BaseDataModel<WeatherDailyDTO>
    {
        private WeatherDailyUnitsDataModel _units;

        private List<WeatherDailyDayDataModel> _days;

        public List<WeatherDailyDayDataModel> Days
        {
            get { return _days; }
            set
            {
                if (_days != value)
                {
                    _days = value;
                    OnPropertyChanged(nameof(Days));
                }
            }
        }

        public WeatherDailyUnitsDataModel Units
        {
            get { return _units; }
            set
            {
                if (_units != value)
                {
                    _units = value;
                    OnPropertyChanged(nameof(Units));
                }
            }
        }

        public WeatherDailyDataModel(WeatherDailyDTO data, WeatherDailyUnitsDTO units)
            : base(data)
        {
            _days = new List<WeatherDailyDayDataModel>();
            _units = new WeatherDailyUnitsDataModel(units);

            // Time sets the count, and Sunrise and Sunset are read at the same index, so both must
            // have at least as many entries.
            for (int i = 0; i < data.Time.Count; i++)
            {
                WeatherDailyDayDataModel day = new WeatherDailyDayDataModel(data.Sunrise[i], data.Sunset[i]);
                _days.Add(day);
            }

            // Sorts by sunrise through WeatherDailyDayDataModel.CompareTo.
            _days.Sort();
        }

        public void GetNightDates(DateTime day, out DateTime sunset, out DateTime sunrise)
        {
            DateTime nextDay = day.AddDays(1);

            // Fallback when no day matches: sunset at 19:00 on the given date and sunrise 10 hours
            // later, at 05:00 the next day. Only the date of day is used; its time of day is
            // ignored.
            sunset = new DateTime(day.Date.Year, day.Date.Month, day.Date.Day, 19, 0, 0);
            sunrise = sunset.AddHours(10);

            foreach (WeatherDailyDayDataModel row in _days)
            {
                // A day whose sunset falls on the given date supplies the sunset, and the day
                // whose sunset falls on the next date supplies its Sunrise. With several matches,
                // the last one in sort order wins.
                if (row.Sunset.IsSameDate(day) == true)
                {
                    sunset = row.Sunset;
                }
                else if (row.Sunset.IsSameDate(nextDay) == true)
                {
                    sunrise = row.Sunrise;
                }
            }
        }

        /// <summary>
        /// Disposes the units and every day model.
        /// </summary>
        protected override void OnDispose()
        {
            if (_units != null)
            {
                _units.Dispose();
                _units = null;
            }

            if (_days != null)
            {
                foreach (WeatherDailyDayDataModel row in _days)
                {
                    row.Dispose();
                }

                _days.Clear();
                _days = null;
            }
        }
    }
}
