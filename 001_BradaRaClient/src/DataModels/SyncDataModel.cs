/*
 * Wraps one SyncData entry for binding. Each property reads and writes straight through to the
 * wrapped data, and raises PropertyChanged only when the value actually changes.
 */
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class SyncDataModel 
        : BaseDataModel<SyncData>
    {
        public bool IsDirectory
        {
            get { return _data.IsDirectory; }
            set
            {
                if (_data.IsDirectory != value)
                {
                    _data.IsDirectory = value;
                    OnPropertyChanged(nameof(IsDirectory));
                }
            }
        }

        public string PathDestination
        {
            get { return _data.PathDestination; }
            set 
            {
                if (_data.PathDestination != value)
                {
                    _data.PathDestination = value;
                    OnPropertyChanged(nameof(PathDestination));
                }
            }
        }

        public string PathOrigin
        {
            get { return _data.PathOrigin; }
            set 
            {
                if (_data.PathOrigin != value)
                {
                    _data.PathOrigin = value;
                    OnPropertyChanged(nameof(PathOrigin));
                }
            }
        }

        /// <summary>
        /// Compared with !=, so setting the current status again raises nothing.
        /// </summary>
        public SyncStatus Status
        {
            get { return _data.Status; }
            set 
            {
                if (_data.Status != value)
                {
                    _data.Status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// Adds no state beyond the wrapped entry.
        /// </summary>
        public SyncDataModel(SyncData data) 
            : base(data)
        {
        }
    }
}
