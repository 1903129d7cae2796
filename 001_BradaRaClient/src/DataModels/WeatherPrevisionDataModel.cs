/*
 * Groups the hourly forecast arrays of a weather response into one WeatherPrevisionDayDataModel
 * per calendar day. The constructor walks the times in order and collects each hour's values into
 * nine parallel lists. It builds a day model from them every time the date changes, and once more
 * after the last hour; the days are then sorted. Each day model also receives the parent
 * WeatherDataModel.
 */
using BradaRa.Client.Models.Weather;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherPrevisionDataModel 
        : BaseDataModel<WeatherHourlyDTO>
    {
        /// <summary>
        /// Set to null on dispose; the parent is not disposed from here.
        /// </summary>
        private WeatherDataModel _parent;

        private WeatherPrevisionUnitsDataModel _units;

        private List<WeatherPrevisionDayDataModel> _days;

        public List<WeatherPrevisionDayDataModel> Days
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

        public WeatherDataModel Parent
        {
            get { return _parent; }
        }

        public WeatherPrevisionUnitsDataModel Units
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

        public WeatherPrevisionDataModel(WeatherHourlyDTO data, WeatherUnitsDTO units, WeatherDataModel parent) 
            : base(data)
        {
            _parent = parent;
            _days = new List<WeatherPrevisionDayDataModel>();
            _units = new WeatherPrevisionUnitsDataModel(units);

            // MinValue marks that no day has been started yet.
            DateTime previousDay = DateTime.MinValue;

            // These nine lists are reused for every day and cleared after each day model is built.
            List<DateTime> dates = new List<DateTime>();
            List<double?> temperature = new List<double?>();
            List<double?> precipitation = new List<double?>();
            List<double?> precipitationProbability = new List<double?>();
            List<int?> weatherCode = new List<int?>();
            List<int?> cloudCover = new List<int?>();
            List<int?> cloudCoverLow = new List<int?>();
            List<int?> cloudCoverMid = new List<int?>();
            List<int?> cloudCoverHigh = new List<int?>();

            WeatherPrevisionDayDataModel dayModel = null;

            // Every hourly array is indexed by i, so each must be at least as long as Times.
            for (int i = 0; i < data.Times.Count; i++)
            {
                // Compares year, month and day only, so hours of the same date stay together
                // whatever their time. Example: with 22:00 and 23:00 on D, then 00:00 on D+1, the
                // third hour triggers a day model for D holding two hours, and D+1 starts with
                // 00:00.
                if (previousDay.Day != data.Times[i].Day ||
                    previousDay.Month != data.Times[i].Month ||
                    previousDay.Year != data.Times[i].Year)
                {
                    // Skipped on the first hour, when nothing has been collected yet.
                    if (previousDay != DateTime.MinValue)
                    {
                        dayModel = new WeatherPrevisionDayDataModel(parent, dates, temperature, precipitation, precipitationProbability, weatherCode, cloudCover, cloudCoverLow, cloudCoverMid, cloudCoverHigh);
                        _days.Add(dayModel);
                    }

                    previousDay = data.Times[i];
                    dates.Clear();
                    temperature.Clear();
                    precipitation.Clear();
                    precipitationProbability.Clear();
                    weatherCode.Clear();
                    cloudCover.Clear();
                    cloudCoverLow.Clear();
                    cloudCoverMid.Clear();
                    cloudCoverHigh.Clear();
                }

                dates.Add(data.Times[i]);
                // The temperature kept for each hour is the apparent temperature.
                temperature.Add(data.ApparentTemperature[i]);
                precipitation.Add(data.Precipitation[i]);
                precipitationProbability.Add(data.PrecipitationProbability[i]);
                weatherCode.Add(data.WeatherCode[i]);
                cloudCover.Add(data.CloudCover[i]);
                cloudCoverLow.Add(data.CloudCoverLow[i]);
                cloudCoverMid.Add(data.CloudCoverMid[i]);
                cloudCoverHigh.Add(data.CloudCoverHigh[i]);
            }

            // Flushes the last day, which no date change follows; with no times at all, nothing is
            // built and Days stays empty.
            if (previousDay != DateTime.MinValue)
            {
                dayModel = new WeatherPrevisionDayDataModel(parent, dates, temperature, precipitation, precipitationProbability, weatherCode, cloudCover, cloudCoverLow, cloudCoverMid, cloudCoverHigh);
                _days.Add(dayModel);
            }

            // Orders the days by WeatherPrevisionDayDataModel's own comparison.
            _days.Sort();
        }

        /// <summary>
        /// Drops the parent reference, then disposes the units and every day model.
        /// </summary>
        protected override void OnDispose()
        {
            _parent = null;

            if (_units != null)
            {
                _units.Dispose();
                _units = null;
            }

            if (_days != null)
            {
                foreach (WeatherPrevisionDayDataModel row in _days)
                {
                    row.Dispose();
                }

                _days.Clear();
                _days = null;
            }
        }
    }
}
