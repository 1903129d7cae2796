using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System;

namespace BradaRa.Client.DataModels.Sources {
	/// <summary>
	/// Source night target's summary item data model
	/// </summary>
	public sealed class SourceNightTargetSummaryItemDataModel: BaseDataModel<DataNightTargetSummaryItem>, IComparable<SourceNightTargetSummaryItemDataModel> {
		
		#region Members

		#region Private

		private bool _isSelected;
		private readonly SourceFilterDataModel _filter;

		#endregion

		#region Accessor

		/// <summary>
		/// Darks count
		/// </summary>
		public long CountDark => _data.CountDark;

		/// <summary>
		/// Lights count
		/// </summary>
		public long CountLight => _data.CountLight;

		/// <summary>
		/// Mosaics count
		/// </summary>
		public long CountMosaic => _data.CountMosaic;

		/// <summary>
		/// Stacks count
		/// </summary>
		public long CountStacked => _data.CountStacked;

		/// <summary>
		/// Videos count
		/// </summary>
		public long CountVideo => _data.CountVideo;

		/// <summary>
		/// User interface selectable status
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
		/// Filter used
		/// </summary>
		public SourceFilterDataModel Filter => _filter;

		/// <summary>
		/// Target as video
		/// </summary>
		public bool IsVideo => _data.IsVideo;

		/// <summary>
		/// Pose duration
		/// </summary>
		public long Time => _data.Time;

		/// <summary>
		/// Total pose time summary
		/// </summary>
		public TimeSpan Total {
			get {
				// A video item counts Time once, as its full duration. Other items multiply the
				// per-frame Time by their counts.
				if(IsVideo) {
					return TotalVideos;
				}
				// For example, Time 30000 ms with 10 lights and 2 mosaics gives 300 s + 60 s = 6
				// minutes.
				return TotalLights + TotalMosaics;
			}
		}

		/// <summary>
		/// Total lights time
		/// </summary>
		public TimeSpan TotalLights => TimeSpan.FromMilliseconds(_data.Time * CountLight);

		/// <summary>
		/// Total mosaics time
		/// </summary>
		public TimeSpan TotalMosaics => TimeSpan.FromMilliseconds(_data.Time * CountMosaic);

		/// <summary>
		/// Total videos time
		/// </summary>
		public TimeSpan TotalVideos => TimeSpan.FromMilliseconds(_data.Time);

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor, complete data constructor
		/// </summary>
		/// <param name="data">Instance</param>
		public SourceNightTargetSummaryItemDataModel(DataNightTargetSummaryItem data):base(data) {
			// Default status
			_isSelected = true;
			// Complete
			if(data.Filter is not null) {
				// An embedded filter takes precedence. With only FilterID, a placeholder is built
				// whose Code is that ID. With neither, Filter is null.
				_filter = new SourceFilterDataModel(data.Filter);
			} else {
				if(data.FilterID is not null) {
					_filter = new SourceFilterDataModel(new DataFilter() { Code = data.FilterID } );
				}
			}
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
		public int CompareTo(SourceNightTargetSummaryItemDataModel other) {
			// Orders by pose Time, ascending. List.Sort is unstable, so items with equal times
			// keep no fixed order.
			return Time.CompareTo(other.Time);
		}

		/// <summary>
		/// Retrieve data to save operation on the database
		/// </summary>
		/// <returns>Data instance</returns>
		public override DataNightTargetSummaryItem GetData() { return _data; }

		#endregion

		/// <summary>
		/// Protected
		/// </summary>
		#region Protected

		/// <summary>
		/// Impletation of dispose (destructor) method for concret instance dispose
		/// </summary>
		protected override void OnDispose() {

			// The field is readonly, so it is disposed but cannot be nulled.
			if(_filter is not null) {
				_filter.Dispose();
			}
		}

		#endregion

		#endregion
	}
}
