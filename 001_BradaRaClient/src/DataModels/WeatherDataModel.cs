/*
 * Builds the view of one weather response: current conditions, daily sunrise and sunset data,
 * hourly forecasts grouped by day, and the list of nights judged clear. The constructor creates
 * each child only when its part of the DTO is present, then calls ComputeAstoNight. For every
 * forecast day, that method asks the daily model for the night window, gathers the hourly rows
 * inside it, and keeps the night if ComputeDatas marks it clear. All children and kept nights are
 * owned by this model and disposed with it.
 */
using BradaRa.Client.Models.Weather;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherDataModel 
        : BaseDataModel<WeatherDTO>
    {
        /// <summary>
        /// Not set by the constructor, so it stays DateTime.MinValue until assigned.
        /// </summary>
        private DateTime _timeStamp;

        private WeatherDailyDataModel _daily;

        private WeatherCurrentDataModel _current;

        private WeatherPrevisionDataModel _previsions;

        /// <summary>
        /// Filled only by ComputeAstoNight, with nights whose IsClearNight is true.
        /// </summary>
        private List<WeatherAstroNightDataModel> _goodNights;

        public WeatherCurrentDataModel Current
        {
            get { return _current; }
            set
            {
                if (_current != value)
                {
                    _current = value;
                    OnPropertyChanged(nameof(Current));
                }
            }
        }

        public WeatherDailyDataModel Daily
        {
            get { return _daily; }
            set
            {
                if (_daily != value)
                {
                    _daily = value;
                    OnPropertyChanged(nameof(Daily));
                }
            }
        }

        public double Elevation
        {
            get { return _data.Elevation; }
            set
            {
                if (_data.Elevation != value)
                {
                    _data.Elevation = value;
                    OnPropertyChanged(nameof(Elevation));
                }
            }
        }

        public double GenerationTime
        {
            get { return _data.GenerationTime; }
            set
            {
                if (_data.GenerationTime != value)
                {
                    _data.GenerationTime = value;
                    OnPropertyChanged(nameof(GenerationTime));
                }
            }
        }

        /// <summary>
        /// Empty when either the hourly or the daily data was missing.
        /// </summary>
        public List<WeatherAstroNightDataModel> GoodNights
        {
            get { return _goodNights; }
        }

        public double Latitude
        {
            get { return _data.Latitude; }
            set
            {
                if (_data.Latitude != value)
                {
                    _data.Latitude = value;
                    OnPropertyChanged(nameof(Latitude));
                }
            }
        }

        public double Longitude
        {
            get { return _data.Longitude; }
            set
            {
                if (_data.Longitude != value)
                {
                    _data.Longitude = value;
                    OnPropertyChanged(nameof(Longitude));
                }
            }
        }

        public WeatherPrevisionDataModel Prevision
        {
            get { return _previsions; }
            set
            {
                if (_previsions != value)
                {
                    _previsions = value;
                    OnPropertyChanged(nameof(Prevision));
                }
            }
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                if (_timeStamp != value)
                {
                    _timeStamp = value;
                    OnPropertyChanged(nameof(TimeStamp));
                }
            }
        }

        public string Timezone
        {
            get { return _data.Timezone; }
            set
            {
                if (_data.Timezone != value)
                {
                    _data.Timezone = value;
                    OnPropertyChanged(nameof(Timezone));
                }
            }
        }

        public string TimezoneAbbreviation
        {
            get { return _data.TimezoneAbbreviation; }
            set
            {
                if (_data.TimezoneAbbreviation != value)
                {
                    _data.TimezoneAbbreviation = value;
                    OnPropertyChanged(nameof(TimezoneAbbreviation));
                }
            }
        }

        public int UtcOffsetSeconds
        {
            get { return _data.UtcOffsetSeconds; }
            set
            {
                if (_data.UtcOffsetSeconds != value)
                {
                    _data.UtcOffsetSeconds = value;
                    OnPropertyChanged(nameof(UtcOffsetSeconds));
                }
            }
        }

        public WeatherDataModel(WeatherDTO data)
            : base(data)
        {
            _goodNights = new List<WeatherAstroNightDataModel>();

            // Daily data needs both values and units; without either, Daily stays null and no good
            // nights are computed.
            if (data.Daily != null && 
                data.DailyUnits != null)
            {
                _daily = new WeatherDailyDataModel(data.Daily, data.DailyUnits);
            }

            if (data.WeatherCurrent != null)
            {
                _current = new WeatherCurrentDataModel(data.WeatherCurrent);
            }

            if (data.Hourly != null &&
                data.HourlyUnits != null)
            {
                // The forecast receives this instance as its parent before this constructor has
                // finished.
                _previsions = new WeatherPrevisionDataModel(data.Hourly, data.HourlyUnits, this);
            }

            // Must run after the children are built, since it returns early when the forecast or
            // daily model is null.
            ComputeAstoNight();
            
        }
 
        /// <summary>
        /// Disposes every child and kept night, then nulls the references.
        /// </summary>
        protected override void OnDispose()
        {
            if (_daily != null)
            {
                _daily.Dispose();
                _daily = null;
            }

            if (_current != null)
            {
                _current.Dispose();
                _current = null;
            }

            if (_previsions != null)
            {
                _previsions.Dispose();
                _previsions = null;
            }

            if (_goodNights != null)
            {
                foreach (WeatherAstroNightDataModel row in _goodNights)
                {
                    row.Dispose();
                }

                _goodNights.Clear();
                _goodNights = null;
            }
        }

        private void ComputeAstoNight()
        {
            // Cleared first so a repeated call does not duplicate nights.
            _goodNights.Clear();

            if (_previsions == null || _daily == null)
            {
                return;
            }

            foreach (WeatherPrevisionDayDataModel day in _previsions.Days)
            {
                DateTime sunset;
                DateTime sunrise;

                // Window for the night that starts on this forecast day; see GetNightDates for the
                // 19:00 to 05:00 fallback.
                Daily.GetNightDates(day.Date, out sunset, out sunrise);
                // Searches every forecast day, not just the current one, because a night crosses
                // midnight. For a window from 20:00 on D to 06:00 on D+1, the hours come from both
                // day D and day D+1. Both ends are inclusive.
                var nightPrevisions = (from p in _previsions.Days 
                                       from q in p.HourDatas
                                       where q.Date >= sunset && q.Date <= sunrise
                                       select q).ToList();
                // A night with no hours in the window gets no averages and is never clear, so it
                // is not kept.
                WeatherAstroNightDataModel night = new WeatherAstroNightDataModel(sunset, sunrise, nightPrevisions);
                night.ComputeDatas();

                // Nights that are not clear are left out of GoodNights.
                if (night.IsClearNight == true)
                {
                    _goodNights.Add(night);
                }
            }
        }
    }
}
