/*
 * Converts error-threshold settings between the device-interface message types (the NDI aliases)
 * and mutable local classes, in both directions. Each constructor copies from an NDI object and
 * builds child objects for the nested parts. Each Get...Data method builds a fresh NDI object back
 * from the current property values. A null array or a null threshold sub-object stays null both
 * ways, so "absent" is never turned into "empty". The constructors dereference their argument, and
 * CreateFromNdiType is the entry point that tolerates null.
 */
using System.Collections.Generic;

using NDIErrorThresholdsData = Aldatro.DeviceInterface.Message.ErrorThresholds.ErrorThresholdsData;
using NDIAsicThresholdsData = Aldatro.DeviceInterface.Message.ErrorThresholds.AsicThresholdsData;
using NDIVisibleLedDriverThresholdsData = Aldatro.DeviceInterface.Message.ErrorThresholds.VisibleLedDriverThresholdsData;
using NDIThresholdsData = Aldatro.DeviceInterface.Message.ErrorThresholds.ThresholdsData;

namespace Aldatro.Common.ZForce.Communication.ErrorThresholds
{
	public class ErrorThresholds
	{
		/// <summary> The thresholds per ASIC </summary>
		public List<AsicThresholds> AsicsThresholds { get; set; }
		/// <summary> The Thresholds related to the VLED drivers </summary>
		public List<VisibleLedDriverThresholds> VisibleLedDriversThresholds { get; set; }

		/// <summary>
		/// Each list is created only when the matching source array is non-null, so a null array
		/// stays a null list and an empty array becomes an empty list. The argument itself must not
		/// be null.
		/// </summary>
		public ErrorThresholds(NDIErrorThresholdsData errorThresholds)
		{
			if (errorThresholds.AsicsThresholds != null)
			{
				AsicsThresholds = new List<AsicThresholds>();
				foreach (var asicThresholds in errorThresholds.AsicsThresholds)
				{
					AsicsThresholds.Add(new AsicThresholds(asicThresholds));
				}
			}

			if (errorThresholds.VisibleLedDriversThresholds != null)
			{
				VisibleLedDriversThresholds = new List<VisibleLedDriverThresholds>();
				foreach (var visibleLedDriverThresholds in errorThresholds.VisibleLedDriversThresholds)
				{
					VisibleLedDriversThresholds.Add(new VisibleLedDriverThresholds(visibleLedDriverThresholds));
				}
			}
		}

		/// <summary>
		/// Builds new arrays and new per-item NDI objects, so changing the result does not touch
		/// these lists. Every list item must be non-null because each one is dereferenced.
		/// </summary>
		internal NDIErrorThresholdsData GetNdiErrorThresholdsData()
		{
			var ndiErrorThresholdsData = new NDIErrorThresholdsData();
			if (AsicsThresholds != null)
			{
				var ndiAsicsThresholds = new List<NDIAsicThresholdsData>();
				foreach (var asicThresholds in AsicsThresholds)
				{
					ndiAsicsThresholds.Add(asicThresholds.GetNdiAsicThresholdsData());
				}
				ndiErrorThresholdsData.AsicsThresholds = ndiAsicsThresholds.ToArray();
			}

			if (VisibleLedDriversThresholds != null)
			{
				var ndiVisibleLedDriversThresholds = new List<NDIVisibleLedDriverThresholdsData>();
				foreach (var visibleLedDriverThresholds in VisibleLedDriversThresholds)
				{
					ndiVisibleLedDriversThresholds.Add(visibleLedDriverThresholds
						.GetNdiVisibleLedDriverThresholdsData());
				}
				ndiErrorThresholdsData.VisibleLedDriversThresholds = ndiVisibleLedDriversThresholds.ToArray();
			}

			return ndiErrorThresholdsData;
		}
	}

	public static class ErrorThresholdsDataExtensions
	{
		/// <summary>
		/// Unlike the constructor, a null input gives null instead of throwing.
		/// </summary>
		public static ErrorThresholds CreateFromNdiType(this NDIErrorThresholdsData errorThresholds)
		{
			return errorThresholds == null ? null : new ErrorThresholds(errorThresholds);
		}
	}

	public class AsicThresholds
	{
		public int AsicIdentifier { get; set; }
		public Thresholds IrLedOpenThresholds { get; set; }
		public Thresholds IrLedShortThresholds { get; set; }
		public Thresholds IrPdOpenThresholds { get; set; }
		public Thresholds IrPdShortThresholds { get; set; }

		/// <summary>
		/// AsicIdentifier is always copied. Each of the four threshold pairs is wrapped only when
		/// present and otherwise stays null.
		/// </summary>
		public AsicThresholds(NDIAsicThresholdsData asicThresholds)
		{
			AsicIdentifier = asicThresholds.AsicIdentifier;

			if (asicThresholds.IrLedOpenThresholds != null)
			{
				IrLedOpenThresholds = new Thresholds(asicThresholds.IrLedOpenThresholds);
			}

			if (asicThresholds.IrLedShortThresholds != null)
			{
				IrLedShortThresholds = new Thresholds(asicThresholds.IrLedShortThresholds);
			}

			if (asicThresholds.IrPdOpenThresholds != null)
			{
				IrPdOpenThresholds = new Thresholds(asicThresholds.IrPdOpenThresholds);
			}

			if (asicThresholds.IrPdShortThresholds != null)
			{
				IrPdShortThresholds = new Thresholds(asicThresholds.IrPdShortThresholds);
			}
		}

		/// <summary>
		/// Mirrors the constructor: the identifier is always written, and each threshold object is
		/// written only when it is non-null. The other NDI fields keep whatever value the new NDI
		/// object starts with.
		/// </summary>
		public NDIAsicThresholdsData GetNdiAsicThresholdsData()
		{
			var ndiAsicThresholdsData = new NDIAsicThresholdsData
			{
				AsicIdentifier = AsicIdentifier
			};

			if (IrLedOpenThresholds != null)
			{
				ndiAsicThresholdsData.IrLedOpenThresholds = IrLedOpenThresholds.GetNdiThresholdsData();
			}

			if (IrLedShortThresholds != null)
			{
				ndiAsicThresholdsData.IrLedShortThresholds = IrLedShortThresholds.GetNdiThresholdsData();
			}

			if (IrPdOpenThresholds != null)
			{
				ndiAsicThresholdsData.IrPdOpenThresholds = IrPdOpenThresholds.GetNdiThresholdsData();
			}

			if (IrPdShortThresholds != null)
			{
				ndiAsicThresholdsData.IrPdShortThresholds = IrPdShortThresholds.GetNdiThresholdsData();
			}

			return ndiAsicThresholdsData;
		}
	}

	public class Thresholds
	{
		/// <summary>
		/// Either bound may be null, and a null bound passes through unchanged in both directions;
		/// for example Low = null and High = 50 come back as the same pair.
		/// </summary>
		public int? Low { get; set; }
		public int? High { get; set; }

		public Thresholds(NDIThresholdsData thresholds)
		{
			Low = thresholds.Low;
			High = thresholds.High;
		}

		public NDIThresholdsData GetNdiThresholdsData()
		{
			return new NDIThresholdsData
			{
				Low = Low,
				High = High
			};
		}
	}

	public class VisibleLedDriverThresholds
	{
		public int VisibleLedDriverIdentifier { get; set; }
		public Thresholds VisibleLedOpenThresholds { get; set; }
		public Thresholds VisibleLedShortThresholds { get; set; }

		/// <summary>
		/// Follows the same pattern as AsicThresholds: the identifier is always copied, and the
		/// open and short thresholds are copied only when present.
		/// </summary>
		public VisibleLedDriverThresholds(NDIVisibleLedDriverThresholdsData visibleLedDriverThresholds)
		{
			VisibleLedDriverIdentifier = visibleLedDriverThresholds.VisibleLedDriverIdentifier;

			if (visibleLedDriverThresholds.VisibleLedOpenThresholds != null)
			{
				VisibleLedOpenThresholds = new Thresholds(visibleLedDriverThresholds.VisibleLedOpenThresholds);
			}

			if (visibleLedDriverThresholds.VisibleLedShortThresholds != null)
			{
				VisibleLedShortThresholds = new Thresholds(visibleLedDriverThresholds.VisibleLedShortThresholds);
			}
		}

		/// <summary>
		/// The braces around the identifier assignment only form a plain block. The identifier is
		/// always set, and the two threshold objects are set only when they are non-null.
		/// </summary>
		public NDIVisibleLedDriverThresholdsData GetNdiVisibleLedDriverThresholdsData()
		{
			var ndiVisibleLedDriverThresholdsData = new NDIVisibleLedDriverThresholdsData();
			{
				ndiVisibleLedDriverThresholdsData.VisibleLedDriverIdentifier = VisibleLedDriverIdentifier;
			}

			if (VisibleLedOpenThresholds != null)
			{
				ndiVisibleLedDriverThresholdsData.VisibleLedOpenThresholds
					= VisibleLedOpenThresholds.GetNdiThresholdsData();
			}

			if (VisibleLedShortThresholds != null)
			{
				ndiVisibleLedDriverThresholdsData.VisibleLedShortThresholds
					= VisibleLedShortThresholds.GetNdiThresholdsData();
			}

			return ndiVisibleLedDriverThresholdsData;
		}
	}
}
