/*
 * Wraps an exposure duration as a TimeSpan with a display label fixed at construction, and orders
 * poses by duration so they can be sorted.
 */
using BradaRa.Client.ViewModels.Core;
using System;

namespace BradaRa.Client.DataModels {
    public sealed class PoseDataModel : BaseDataModel<TimeSpan>, IComparable<PoseDataModel> {
        private string _label;

        public string Label {
            get { return _label; }
        }

        public bool IsMilliseconds {
            get { return _data.TotalSeconds < 1; }
        }

        public TimeSpan Time {
            get { return _data; }
        }

        /// <summary>
        /// Durations under one second are labelled in milliseconds, the rest in seconds, using the
        /// current culture's number format: 0.5 s gives 500ms and 2.5 s gives 2.5s.
        /// </summary>
        public PoseDataModel(TimeSpan data) : base(data) {
            if (data.TotalSeconds < 1) {
                _label = data.TotalMilliseconds.ToString() + "ms";
            } else {
                _label = data.TotalSeconds.ToString() + "s";
            }
        }

        public int CompareTo(PoseDataModel other) {
            return this.Time.CompareTo(other.Time);
        }
    }
}
