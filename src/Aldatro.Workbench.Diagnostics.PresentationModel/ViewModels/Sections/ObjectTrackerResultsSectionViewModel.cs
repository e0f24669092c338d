/*
 * Collects object-tracker sampling results into two newest-first tables and exports them as CSV.
 * When sampling completes, the type of the first collected item picks the path. Tracking data
 * becomes one row per touch id holding median X and Y, while signal data becomes one row per
 * sample. Export writes whichever table DetectionMode selects into the project's per-item exports
 * folder and then opens Explorer on the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common.Csv;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels.Data;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
	[Export]
	public class ObjectTrackerResultsSectionViewModel : SectionViewModelBase<ObjectTrackerProjectItem>
	{
		private readonly ObservableCollection<ObjectPositionViewModel> detectionSampleViewModels = new ObservableCollection<ObjectPositionViewModel>();
		private readonly ObservableCollection<PdSampleViewModel> pdSampleViewModels = new ObservableCollection<PdSampleViewModel>();

		protected ObjectTrackerResultsSectionViewModel()
			: base(null, null, "Results")
		{
			ExportToCsvCommand = CreateAsyncCommand(OnExportToCsv);
			ClearDataCommand = CreateCommand(OnClearData);
		}

		public IEnumerable<ObjectPositionViewModel> DetectionSampleViewModels { get { return detectionSampleViewModels; } }

		public IEnumerable<PdSampleViewModel> PdSampleViewModels { get { return pdSampleViewModels; } }

		public bool DetectionMode
		{
			get { return Model.DetectionMode; }
		}

		public ICommand ExportToCsvCommand { get; private set; }

		public ICommand ClearDataCommand { get; private set; }

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();

			Model.DataSamplingComplete += OnDataSamplingComplete;
			Model.SourceChannelChanged += OnSourceChannelChanged;
			Model.GadgetConnected += OnGadgetConnected;
		}

		protected override void OnUnsubscribeFromModel()
		{
			Model.DataSamplingComplete -= OnDataSamplingComplete;
			Model.SourceChannelChanged -= OnSourceChannelChanged;
			Model.GadgetConnected -= OnGadgetConnected;

			base.OnUnsubscribeFromModel();
		}

		private Task<string> ExportToCsv()
		{
			return Task.Run(() =>
			{
				string fileNameRoot = string.Empty;
				var csvBuilder = new CsvBuilder();

				// Detection mode writes a header even when there are no rows; the signal branch
				// below writes nothing when empty.
				if (DetectionMode)
				{
					fileNameRoot += "DetectionSamples_";
					csvBuilder.AddRow("Sample Number", "Touch Id", "Median X", "Median Y");

					foreach (var touchPositionSample in DetectionSampleViewModels)
					{
						csvBuilder.AddRow(
							touchPositionSample.SampleNumber,
							touchPositionSample.TouchId,
							touchPositionSample.MedianX,
							touchPositionSample.MedianY
						);
					}
				}
				else
				{
					// Returning null tells OnExportToCsv to skip opening Explorer.
					if (!pdSampleViewModels.Any())
					{
						return null;
					}

					fileNameRoot += "PdSamples_";

					// Column titles come from the first sample's data, so all samples are assumed
					// to share its layout.
					csvBuilder.AddRow("Sample Number", pdSampleViewModels.First().HotspotsSignalsData.ToCsvTitle());
					foreach (var pdSample in PdSampleViewModels)
					{
						csvBuilder.AddRow(pdSample.SampleNumber, pdSample.HotspotsSignalsData.ToCsv());
					}
				}

				string fileName = fileNameRoot + DateTime.Now.ToFileNameFriendlyString() + ".csv";

				// One folder per project item name under the project's local directory, created
				// when absent; a timestamp keeps file names distinct.
				string directoryName = $@"user\exports\{Model.Name}";
				var directoryInfo = Model.Project.GetLocalDirectoryInfo(directoryName);
				if (!directoryInfo.Exists)
				{
					directoryInfo.Create();
				}

				var fileInfo = directoryInfo.GetFile(fileName);

				File.WriteAllText(fileInfo.FullName, csvBuilder.Build());

				return fileInfo.FullName;
			});
		}

		private async Task OnExportToCsv()
		{
			string fileName = await ExportToCsv();
			if (fileName == null)
			{
				return;
			}

			// Explorer's /select switch opens the folder with the new file highlighted; quotes
			// keep paths with spaces intact.
			string arguments = "/select, \"" + fileName + "\"";
			Process.Start("explorer", arguments);
		}

		private void OnGadgetConnected(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(DetectionMode));
		}

		private void OnDataSamplingComplete(object sender, EventArgs eventArgs)
		{
			if (!Model.CollectedData.Any())
			{
				return;
			}

			// Only the first item is inspected; it decides how the whole batch is handled.
			var firstData = Model.CollectedData.First();
			if (firstData is ITrackingData)
			{
				HandleTrackingData();
			}
			else if (firstData is ZForceHotspotsSignalsData)
			{
				HandleSignalsData();
			}
		}

		private void OnSourceChannelChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(DetectionMode));
		}

		private void HandleSignalsData()
		{
			// Read before dispatching so the row keeps the number current when sampling finished.
			int sampleNumber = Model.SampleNumber;

			InvokeOnUIThread(() => {
				var viewModel = new PdSampleViewModel
				{
					SampleNumber = sampleNumber,
					HotspotsSignalsData = (ZForceHotspotsSignalsData) Model.CollectedData.First()
				};

				pdSampleViewModels.Insert(0, viewModel);
			});
		}

		private void HandleTrackingData()
		{
			// Groups every location of a touch id across all collected samples; an id seen in 5
			// samples gets 5 locations.
			var touchIdLocations = new Dictionary<int, List<System.Windows.Media.Media3D.Vector3D>>();

			foreach (var measuredData in Model.CollectedData)
			{
				foreach (var touch in ((ITrackingData)measuredData).Touches)
				{
					if (!touchIdLocations.ContainsKey(touch.Id))
					{
						touchIdLocations[touch.Id] = new List<System.Windows.Media.Media3D.Vector3D>();
					}

					touchIdLocations[touch.Id].Add(touch.Location);
				}
			}

			int sampleNumber = Model.SampleNumber;

			InvokeOnUIThread(() =>
			{
				foreach (int id in touchIdLocations.Keys)
				{
					int touchId = id;

					// Median is taken per axis independently, so MedianX and MedianY may come from
					// different samples.
					var xCoords = touchIdLocations[id].Select(v => v.X);
					var yCoords = touchIdLocations[id].Select(v => v.Y);

					var medianX = xCoords.Median();
					var medianY = yCoords.Median();

					var viewModel = new ObjectPositionViewModel
					{
						SampleNumber = sampleNumber,
						TouchId = touchId,
						MedianX = medianX,
						MedianY = medianY
					};

					// Inserting at index 0 puts this batch's rows above earlier ones.
					detectionSampleViewModels.Insert(0, viewModel);
				}
			});
		}

		private void OnClearData()
		{
			detectionSampleViewModels.Clear();
			pdSampleViewModels.Clear();
			// Resetting the model's counter restarts sample numbering for later rows.
			Model.ResetSampleCounter();

			NotifyPropertyChanged("OnClearData");
		}
	}

	public class ObjectPositionViewModel
	{
		public int SampleNumber { get; set; }
		public int TouchId { get; set; }
		public double MedianX { get; set; }
		public double MedianY { get; set; }
	}

	public class PdSampleViewModel
	{
		public string Status { get; } = "Ok";
		public int SampleNumber { get; set; }

		public ZForceHotspotsSignalsData HotspotsSignalsData { get; set; }
	}
}
