using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System;
using System.Collections.Generic;

namespace BradaRa.Client.DataModels.Sources {
	/// <summary>
	/// Source night target's summary data model
	/// </summary>
	public sealed class SourceNightTargetSummaryDataModel : BaseDataModel<DataNightTargetSummary>, IComparable<SourceNightTargetSummaryDataModel> {

		#region Members

		#region Private

		private bool _isSelected;
		private readonly List<SourceNightTargetSummaryItemDataModel> _poses;

		#endregion

		#region Accessor		

		/// <summary>
		/// Night identifier
		/// </summary>
		public string ID => _data.ID;

		/// <summary>
		/// UI selectable status
		/// </summary>
		public bool IsSelected {
			get => _isSelected;
			set {
				if(_isSelected != value) {
					_isSelected = value;
					OnPropertyChanged(nameof(IsSelected));
				}
			}
		}

		/// <summary>
		/// Poses list
		/// </summary>
		public List<SourceNightTargetSummaryItemDataModel> Poses => _poses;

		/// <summary>
		/// Target name
		/// </summary>
		public string Target => _data.Target;

		/// <summary>
		/// Total time pose
		/// </summary>
		public TimeSpan TotalPose {
			// Sums each pose item's Total; a target with no poses gives zero.
			get {
				if(_poses is not null && _poses.Count > 0) {
					TimeSpan pose = new TimeSpan();
					foreach(var item in _poses) {
						pose += item.Total;
					}
					return pose;
				} 
				return TimeSpan.Zero;
			}
		}

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor, complete data constructor
		/// </summary>
		/// <param name="data">Data instance</param>
		public SourceNightTargetSummaryDataModel(DataNightTargetSummary data) : base(data) {
			// Default status
			_isSelected = true;
			// The list is always created, so a null Poses in the data yields an empty list, never
			// null.
			_poses = [];
			// Complete
			if(data.Poses is not null) {
				foreach(var item in data.Poses) {
					_poses.Add(new SourceNightTargetSummaryItemDataModel(item));
				}
			}
			// Orders poses by Time, ascending.
			_poses.Sort();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Public
		/// </summary>
		#region Public

		/// <summary>
		/// Compare two instances
		/// </summary>
		/// <param name="other">Other instance to compare</param>
		/// <returns>1 when greater than, 0 when equals, -1 when lower than</returns>
		public int CompareTo(SourceNightTargetSummaryDataModel other) {
			// Culture-sensitive string comparison. A null Target on this instance throws, while a
			// null other.Target sorts first.
			return Target.CompareTo(other.Target);
		}

		/// <summary>
		/// Retrieve data to save operation on the database
		/// </summary>
		/// <returns>Data instance</returns>
		public override DataNightTargetSummary GetData() { return _data; }

		#region Protected

		/// <summary>
		/// Impletation of dispose (destructor) method for concret instance dispose
		/// </summary>
		protected override void OnDispose() {

			// The readonly list is only emptied, not nulled, so Poses stays non-null after
			// dispose.
			if(_poses is not null) {
				foreach(var item in _poses) {
					item.Dispose();
				}
				_poses.Clear();
			}
		}

		#endregion

		#endregion

		#endregion
	}
}
