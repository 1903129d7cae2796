using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.SourceData;
using System;

namespace BradaRa.Client.DataModels.Sources {
	/// <summary>
	/// Source night's summary data model
	/// </summary>
	public sealed class SourceNightSummaryDataModel: BaseDataModel<DataNightSummary> {

		#region Accessor

		/// <summary>
		/// Total light time
		/// </summary>
		public TimeSpan PoseLight => TimeSpan.FromMilliseconds(_data.TimeLight);

		/// <summary>
		/// Total mosaic time
		/// </summary>
		public TimeSpan PoseMosaic => TimeSpan.FromMilliseconds(_data.TimeMosaic);

		/// <summary>
		/// Total stacked time
		/// </summary>
		public TimeSpan PoseStacked => TimeSpan.FromMilliseconds(_data.TimeStacked);

		/// <summary>
		/// Total video time
		/// </summary>
		public TimeSpan PoseVideo => TimeSpan.FromMilliseconds(_data.TimeVideo);

		/// <summary>
		/// Total bias
		/// </summary>
		public long TotalBias => _data.TotalBias;

		/// <summary>
		/// Total darks
		/// </summary>
		public long TotalDark => _data.TotalDark;

		/// <summary>
		/// Total flats
		/// </summary>
		public long TotalFlat => _data.TotalFlat;

		/// <summary>
		/// Total lights
		/// </summary>
		public long TotalLight => _data.TotalLight;

		/// <summary>
		/// Total mosaics
		/// </summary>
		public long TotalMosaic => _data.TotalMosaic;

		/// <summary>
		/// Total night sessions
		/// </summary>
		public long TotalNight => _data.TotalNight;

		/// <summary>
		/// Total stacked
		/// </summary>
		public long TotalStacked => _data.TotalStacked;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor, complete data constructor
		/// </summary>
		/// <param name="data">Data instance</param>
		public SourceNightSummaryDataModel(DataNightSummary data): base(data) {
		}

		#endregion

		#region Methods

		/// <summary>
		/// Public
		/// </summary>
		#region Public

		/// <summary>
		/// Retrieve data to save operation on the database
		/// </summary>
		/// <returns>Data instance</returns>
		public override DataNightSummary GetData() { return _data; }

		#endregion

		#endregion
	}
}
