/*
 * Gathers several device message payloads into one mutable settings object. The full constructor
 * copies the scalar fields from the general configuration data and splits the frequency data into
 * finger, stylus and idle values. It keeps the touch-mode, double-click-prevention and
 * snapping-filter payloads as whole objects. The parameterless constructor leaves every property
 * at its default so callers can fill it in piece by piece.
 */
namespace Aldatro.Workbench.GadgetManager.Model
{
	using Aldatro.DeviceInterface.Message;

	public class DeviceConfiguration
	{
		/// <summary>
		/// Only deviceConfigurationData and frequencyData are dereferenced here, so a null for
		/// either throws; the last three arguments are assigned to properties without being read.
		/// </summary>
		public DeviceConfiguration(DeviceConfigurationData deviceConfigurationData, FrequencyData frequencyData, TouchModeData touchModeData, DoubleClickPreventionData doubleClickPreventionData, SnappingFilterData snappingFilterData)
		{
			NumberOfTrackedTouches = deviceConfigurationData.NumberOfTrackedTouches;
			TrackingMinDistanceMove = deviceConfigurationData.TrackingMinDistanceMove;
			SubTouchActiveArea = deviceConfigurationData.SubTouchActiveArea;
			ReferenceSignalConfig = deviceConfigurationData.ReferenceSignalConfig;
			SizeRestriction = deviceConfigurationData.SizeRestriction;
			DetectionMode = deviceConfigurationData.DetectionMode;
			NumberOfReportedTouches = deviceConfigurationData.NumberOfReportedTouches;
			HidDisplaySize = deviceConfigurationData.HidDisplaySize;
			FloatingProtection = deviceConfigurationData.FloatingProtection;
			FingerFrequency = frequencyData.Finger;
			StylusFrequency = frequencyData.Stylus;
			IdleFrequency = frequencyData.Idle;
			TouchModeData = touchModeData;
			DoubleClickPreventionData = doubleClickPreventionData;
			SnappingFilterData = snappingFilterData;
		}

		public DeviceConfiguration()
		{
		}

		/// <summary>
		/// These are nullable, so after the parameterless constructor they stay null rather than
		/// reading as 0 until a value is set.
		/// </summary>
		public int? NumberOfTrackedTouches { get; set; }
		public int? TrackingMinDistanceMove { get; set; }
		public SubTouchActiveArea SubTouchActiveArea { get; set; }
		public int? ReferenceSignalConfig { get; set; }
		public SizeRestriction SizeRestriction { get; set; }
		public DetectionMode? DetectionMode { get; set; }
		public int? NumberOfReportedTouches { get; set; }
		public HidDisplaySize HidDisplaySize { get; set; }
		public FloatingProtection FloatingProtection { get; set; }
		public TouchModeData TouchModeData { get; set; }
		public DoubleClickPreventionData DoubleClickPreventionData { get; set; }
		public SnappingFilterData SnappingFilterData { get; set; }
		public int? FingerFrequency { get; set; }
		public int? StylusFrequency { get; set; }
		public int? IdleFrequency { get; set; }
	}
}
