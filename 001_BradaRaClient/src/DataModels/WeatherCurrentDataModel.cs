/*
 * Exposes the current-conditions part of a weather response (WeatherCurrentDTO) as bindable
 * properties. They read and write straight through to the DTO and raise PropertyChanged only on a
 * real change.
 */
using BradaRa.Client.Models.Weather;
using BradaRa.Client.ViewModels.Core;
using System;

namespace BradaRa.Client.DataModels
{
    public sealed class WeatherCurrentDataModel 
        : BaseDataModel<WeatherCurrentDTO>
    {
        /// <summary>
        /// Doubles are compared exactly; because NaN never equals itself, assigning NaN always
        /// raises a change.
        /// </summary>
        public double Temperature
        {
            get { return _data.Temperature; }
            set
            {
                if (_data.Temperature != value)
                {
                    _data.Temperature = value;
                    OnPropertyChanged(nameof(Temperature));
                }
            }
        }

        /// <summary>
        /// Nullable: the lifted != treats null and a value as different, so going from null to a
        /// time raises a change.
        /// </summary>
        public DateTime? Time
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

        /// <summary>
        /// Kept as received; this model does not interpret the code.
        /// </summary>
        public int WeatherCode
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

        public double WindDirection
        {
            get { return _data.WindDirection; }
            set
            {
                if (_data.WindDirection != value)
                {
                    _data.WindDirection = value;
                    OnPropertyChanged(nameof(WindDirection));
                }
            }
        }

        public double WindSpeed
        {
            get { return _data.WindSpeed; }
            set
            {
                if (_data.WindSpeed != value)
                {
                    _data.WindSpeed = value;
                    OnPropertyChanged(nameof(WindSpeed));
                }
            }
        }

        public WeatherCurrentDataModel(WeatherCurrentDTO data) 
            : base(data)
        {
        }
    }
}
