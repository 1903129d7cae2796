/*
 * Summarises the hourly forecasts that fall inside one night, from sunset to sunrise. The
 * constructor only stores the window and the hour list. ComputeDatas must then be called to fill
 * Clouds, Temperature, IsClearNight and IsPerfectNight, which start as 0 and false.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherAstroNightDataModel 
        : BaseDataModel
    {
        private int _clouds;

        private bool _isClearNight;

        private bool _isPerfectNight; 

        private double _temperature;

        private DateTime _sunset;
        
        private DateTime _sunrise;

        /// <summary>
        /// The hour models are disposed, and the list cleared, when this night is disposed.
        /// </summary>
        private readonly List<WeatherPrevisionHourDataModel> _datas;

        public int Clouds
        {
            get { return _clouds; }
        }

        public List<WeatherPrevisionHourDataModel> Datas
        {
            get { return _datas; }
        }

        public bool IsClearNight
        {
            get { return _isClearNight; }
        }

        public bool IsPerfectNight
        {
            get { return _isPerfectNight; }
        }

        public DateTime Sunrise
        {
            get { return _sunrise; }
        }

        public DateTime Sunset
        {
            get { return _sunset; }
        }

        public double Temperature
        {
            get { return _temperature; }
        }

        public WeatherAstroNightDataModel(DateTime sunset, DateTime sunrise, List<WeatherPrevisionHourDataModel> datas)
        {
            _datas = datas;
            _sunrise = sunrise;
            _sunset = sunset;
        }

        public void ComputeDatas()
        {
            // Reset first so a repeated call starts from zero rather than adding to the previous
            // totals.
            _clouds = 0;
            _temperature = 0;

            // Aucune prévision horaire dans la nuit (fin de la période de prévision) : nuit non retenue
            if (_datas.Count == 0)
                return;

            foreach (var row in _datas)
            {
                _clouds += row.CloudCover.Value;
                _temperature += row.Temperature.Value;
            }

            // Clouds is an int, so the mean is truncated: hours with 10 and 15 give 25 / 2 = 12.
            // Temperature is a double and keeps its fraction.
            _clouds /= _datas.Count;
            _temperature /= _datas.Count;

            // Clear means a mean cloud cover strictly below the WeatherCloudPrediction setting.
            // Perfect means a mean of exactly 0 after truncation, so hours with 0 and 1 still give
            // 1 / 2 = 0 and count as perfect.
            _isClearNight = (_clouds < MainViewModel.Instance.Settings.WeatherCloudPrediction);
            _isPerfectNight = (_clouds == 0);
        }

        protected override void OnDispose()
        {
            if (_datas != null)
            {
                foreach (var row in _datas)
                {
                    row.Dispose();
                }

                _datas.Clear();
            }
        }
    }
}
