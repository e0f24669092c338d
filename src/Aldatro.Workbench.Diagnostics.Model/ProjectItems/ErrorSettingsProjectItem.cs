/*
 * Tracks the error status of the zForce device behind a chosen virtual gadget.
 * SelectVirtualSourceGadget resolves the gadget id and moves the connect, disconnect, changing and
 * changed handlers, plus the device's error notification and error log handlers, from the old
 * source to the new one. Each error notification is re-raised, published as an activatable warning
 * and appended as a CSV row. The CSV file name comes from UpdateDeviceErroStatus, which also loads
 * error information and thresholds on a worker thread. The gadget id is saved in the metadata
 * contract, and loading it runs the selection again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;

using Aldatro.Common.Csv;
using Aldatro.Common.Extensions;
using Aldatro.Common.Utils;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Common.ZForce.Communication.ErrorInformation;
using Aldatro.Common.ZForce.Communication.ErrorNotifications;
using Aldatro.Common.ZForce.Communication.ErrorThresholds;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.Model.GadgetModel.Services;
using Aldatro.Workbench.Framework.Model.Notifications;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class ErrorSettingsProjectItem : DiagnosticsProjectItemBase<
		IProjectItem,
		ErrorSettingsProjectItem.MetadataContractContent,
		ErrorSettingsProjectItem.UserStateContractContent>
	{
		public const string CurrentVersion = "1.0";
		public const string ProjectItemTypeId = "dg-errorsettings-item";

		private readonly List<ErrorLog> errorLogRows = new List<ErrorLog>();
		/// <summary>
		/// Set by UpdateDeviceErroStatus from the MCU identifier and a timestamp.
		/// WriteErrorNotificationToFile appends to this name, so rows go to the file named by the
		/// most recent status update.
		/// </summary>
		private string notificationLogFileName = string.Empty;
		/// <summary>
		/// Each notification writes on its own thread-pool task. Without this lock, two tasks could
		/// both find no file and both write a header row.
		/// </summary>
		private readonly object fileWriteLock = new object();
		private readonly object updateErrorsLock = new object();

		[Import]
		private IVirtualGadgetServices virtualGadgetServices;

		/// <summary>
		/// The physical device behind Gadget. It is null when the source is not a zForce gadget or
		/// has no ZForceGadget. The connect, disconnect and changed handlers replace it, and
		/// HasValidGadget tests it.
		/// </summary>
		private ZForceGadget zForceGadget;
		public event EventHandler ErrorInformationChanged;
		public event EventHandler PhysicalGadgetConnected;
		public event EventHandler PhysicalGadgetDisconnected;
		public event EventHandler<ErrorNotificationEventArgs> ErrorNotificationReceived;
		public event EventHandler<ErrorLogEventArgs> ErrorLogReceived;
		public event EventHandler DeviceChanged;

		public IEnumerable<ErrorLog> ErrorLogRows
		{
			get { return errorLogRows; }
		}

		/// <summary>
		/// Written into the Session column of every CSV row; nothing in this class changes it.
		/// </summary>
		public int CurrentSessionNumber { get; set; }
		public ErrorInformation ErrorInformation { get; private set; }
		public ErrorThresholds ErrorThresholds { get; private set; }

		public override void SelectVirtualSourceGadget(string gadgetId)
		{
			// An unchanged id means the handlers are already attached, and returning here keeps
			// them from being attached twice. A new item restoring a null id also stops here,
			// because both ids are null.
			if (VirtualGadgetId == gadgetId)
			{
				// already registered, nothing to do
				return;
			}

			// unregister from old Gadget
			if (zForceGadget != null)
			{
				// Detach from the outgoing device first, so its notifications no longer reach this
				// item or its CSV file.
				zForceGadget.ErrorNotificationReceived -= OnErrorNotification;
				zForceGadget.ErrorLogReceived -= OnErrorLog;
			}

			// Gadget still refers to the previous source at this point, which is why these
			// handlers come off before Gadget is reassigned.
			if (Gadget is IVirtualZForceGadget)
			{
				((IVirtualZForceGadget)Gadget).ZForceGadgetConnected -= OnZForceGadgetConnected;
				((IVirtualZForceGadget)Gadget).ZForceGadgetDisconnected -= OnZForceGadgetDisconnected;
				((IVirtualZForceGadget)Gadget).ZForceGadgetChanging -= OnZForceGadgetChanging;
				((IVirtualZForceGadget)Gadget).ZForceGadgetChanged -= OnZForceGadgetChanged;
			}

			// register to new Gadget
			VirtualGadgetId = gadgetId;
			// A null result stands for the "none" source and ends the selection just below.
			Gadget = virtualGadgetServices.FindVirtualGadgetById(gadgetId);

			if (Gadget == null)
			{
				// virtual source was set to none, nothing else to do
				return;
			}

			// The Changing/Changed pair lets the item detach from the outgoing device before a
			// swap and attach to the incoming one after it.
			if (Gadget is IVirtualZForceGadget)
			{
				((IVirtualZForceGadget)Gadget).ZForceGadgetConnected += OnZForceGadgetConnected;
				((IVirtualZForceGadget)Gadget).ZForceGadgetDisconnected += OnZForceGadgetDisconnected;
				((IVirtualZForceGadget)Gadget).ZForceGadgetChanging += OnZForceGadgetChanging;
				((IVirtualZForceGadget)Gadget).ZForceGadgetChanged += OnZForceGadgetChanged;
			}

			// The as-casts yield null for a non-zForce source. In that case no device events are
			// hooked and DeviceChanged is not raised.
			zForceGadget = (Gadget as IVirtualZForceGadget)?.GetZForceGadget() as ZForceGadget;
			if (zForceGadget != null)
			{
				zForceGadget.ErrorNotificationReceived += OnErrorNotification;
				zForceGadget.ErrorLogReceived += OnErrorLog;
				DeviceChanged.Raise(this);
			}

			// Not awaited, so selection returns at once. The results arrive later through
			// ErrorInformationChanged. When no device is present, the method returns early.
			UpdateDeviceErroStatus();
		}

		private void OnErrorLog(object sender, ErrorLogEventArgs args)
		{
			// Re-raised with this item as sender, so subscribers only need to watch the item, not
			// each device it switches between.
			ErrorLogReceived.Raise(this, args);
		}

		public void OnErrorNotification(object sender, ErrorNotificationEventArgs args)
		{
			ErrorNotificationReceived.Raise(this, args);

			// The as-cast leaves notification null if the factory returns another type; publishing
			// is then skipped, but the CSV write below still happens.
			var notification = NotificationServices.CreateNotification(
				"basic-notification",
				NotificationCategory.Warning,
				"Hardware Status Changed",
				"Click to see error log.") as BasicNotification;

			if (notification != null)
			{
				// Tags the notification with this item's id and makes it activatable, matching its
				// "Click to see error log." text.
				notification.ProjectItemId = Id;
				notification.IsActivatable = true;

				NotificationServices.PublishNotification(notification);
			}

			// The returned task is not awaited, so the handler returns without waiting for the
			// file I/O.
			WriteErrorNotificationToFile(args.ErrorNotification.ErrorEntry);
		}

		/// <summary>
		/// An asynchronous method which fetches the error information and the error thresholds
		/// from the Gadget and prepares the name of the file that received error notifications
		/// are written to, based on the unique identifier of the device.
		/// </summary>
		public async void UpdateDeviceErroStatus()
		{
			// Device calls run on the thread pool. ErrorInformationChanged is therefore raised
			// from a worker thread, and UI subscribers may need to marshal.
			await Task.Run(async () =>
			{
				if (zForceGadget == null)
				{
					return;
				}

				var platformInformation = await zForceGadget.GetPlatformInformationAsync();
				// The hex form of the MCU unique identifier gives names like
				// "mcu_<hex>_<timestamp>_notified_errors.csv". Each device therefore gets its own
				// file per status update.
				var serialNumber = ByteConverter.ToHexString(platformInformation.PlatformInformation.MCUUniqueIdentifier);
				notificationLogFileName = "mcu_" + serialNumber + "_" +
					DateTime.Now.ToFileNameFriendlyString(true, true, false) + "_notified_errors.csv";

				// Information and thresholds are fetched one after the other, and the event fires
				// only once both properties are set.
				ErrorInformation = await zForceGadget.GetErrorInformation();
				ErrorThresholds = await zForceGadget.GetErrorThresholds();
				ErrorInformationChanged.Raise(this);
			});
		}

		public void StartUpdatingErrorLog()
		{
			// The null-conditional call makes this a no-op when no device is attached.
			zForceGadget?.EnableErrorLog(-2);
		}

		public bool HasValidGadget()
		{
			return zForceGadget != null;
		}

		public void SaveThresholds()
		{
			// Sends the ErrorThresholds object loaded by UpdateDeviceErroStatus, including any
			// edits made to it. A device must be present, so check HasValidGadget first.
			zForceGadget.SetErrorThresholds(ErrorThresholds);
		}

		private Task<string> WriteErrorNotificationToFile(ErrorEntry errorEntry)
		{
			return Task.Run(() =>
			{
				// The directory is "user\exports\<item Name>" under the project's local directory,
				// and it is created on the first write.
				var relativeDirectoryPath = "user\\exports\\" + Name;
				var relativeDirectoryInfo = Project.GetLocalDirectoryInfo(relativeDirectoryPath);
				if (!relativeDirectoryInfo.Exists)
				{
					relativeDirectoryInfo.Create();
				}

				var fileAlreadyExists = relativeDirectoryInfo.GetFile(notificationLogFileName);
				lock (fileWriteLock)
				{
					// A fresh builder for each write means Build returns only the rows added in
					// this call, which suits appending. Fields are separated by ";".
					var csvBuilder = new CsvBuilder(";", "", false, "\"", "", false, ":", "", false);

					// Checked inside the lock. The first write to a file adds the header and then
					// one row; later writes add only the row.
					if (!File.Exists(fileAlreadyExists.FullName))
					{
						csvBuilder.AddRow("Time", "Session", "Header", "Detail", "Status");
					}

					var errorEntryTextualRepresentation = ParseErrorEntry(errorEntry);

					// Local time in "yyyy-MM-dd HH:mm:ss" form, followed by the session number and
					// the three parsed text fields.
					csvBuilder.AddRow(
						DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
						CurrentSessionNumber,
						errorEntryTextualRepresentation.Header,
						errorEntryTextualRepresentation.Detail,
						errorEntryTextualRepresentation.Status);

					File.AppendAllText(fileAlreadyExists.FullName, csvBuilder.Build());
				}

				// Returns the full path written to; OnErrorNotification ignores it.
				return fileAlreadyExists.FullName;
			});
		}

		/// <summary>
		/// Checks Asic, then VisibleLedDriver, then SystemTest; the first non-null part decides the
		/// text. If all are null, the three fields stay empty. Status is "NOK" when the error is
		/// qualified and "OK" otherwise.
		/// </summary>
		public static ErrorEntryTextualRepresentation ParseErrorEntry(ErrorEntry errorEntry)
		{
			var header = string.Empty;
			var detail = string.Empty;
			var status = string.Empty;

			if (errorEntry.Asic != null)
			{
				header = string.Format("Asic {0}", errorEntry.Asic.Index);
				detail = errorEntry.Asic.AsicError.Identifier.ToString();
				status = errorEntry.Asic.AsicError.Qualified ? "NOK" : "OK";

				// An LED index wins over a photodiode index. For example, Asic index 2 with
				// IrLedIndex 5 gives "Asic 2, Led 5", whatever IrPdIndex holds.
				if (errorEntry.Asic.IrLedIndex.HasValue)
				{
					header += string.Format(", Led {0}", errorEntry.Asic.IrLedIndex);
				}
				else if (errorEntry.Asic.IrPdIndex.HasValue)
				{
					header += string.Format(", Pd {0}", errorEntry.Asic.IrPdIndex);
				}
			}
			else if (errorEntry.VisibleLedDriver != null)
			{
				header = string.Format("Visible Led Driver {0}", errorEntry.VisibleLedDriver.Index);
				detail = errorEntry.VisibleLedDriver.VisibleLedDriverError.Identifier.ToString();
				status = errorEntry.VisibleLedDriver.VisibleLedDriverError.Qualified ? "NOK" : "OK";

				// For example, driver index 1 with channel 3 gives "Visible Led Driver 1, Visible
				// Led 3".
				if (errorEntry.VisibleLedDriver.LedChannelIndex.HasValue)
				{
					header += string.Format(", Visible Led {0}", errorEntry.VisibleLedDriver.LedChannelIndex);
				}
			}
			else if (errorEntry.SystemTest != null)
			{
				header = "System Test";
				detail = errorEntry.SystemTest.Identifier.ToString();
				status = errorEntry.SystemTest.ErrorFlags.Qualified ? "NOK" : "OK";
			}

			return new ErrorEntryTextualRepresentation(header, detail, status);
		}

		public class ErrorEntryTextualRepresentation
		{
			public string Header { get; }
			public string Detail { get; }
			public string Status { get; }

			public ErrorEntryTextualRepresentation(string header, string detail, string status)
			{
				this.Header = header;
				this.Detail = detail;
				this.Status = status;
			}
		}

		/// <summary>
		/// Re-resolves and hooks the device and starts a status refresh. PhysicalGadgetConnected is
		/// raised once the refresh is started, not once it has finished.
		/// </summary>
		private void OnZForceGadgetConnected(object sender, EventArgs args)
		{
			zForceGadget = (Gadget as IVirtualZForceGadget)?.GetZForceGadget() as ZForceGadget;
			if (zForceGadget != null)
			{
				zForceGadget.ErrorNotificationReceived += OnErrorNotification;
				zForceGadget.ErrorLogReceived += OnErrorLog;
				DeviceChanged.Raise(this);
			}

			UpdateDeviceErroStatus();

			PhysicalGadgetConnected.Raise(this);
		}

		private void OnZForceGadgetDisconnected(object sender, EventArgs args)
		{
			// Re-reads the device from the virtual gadget instead of clearing it, so zForceGadget
			// holds whatever GetZForceGadget returns after the disconnect.
			zForceGadget = (Gadget as IVirtualZForceGadget)?.GetZForceGadget() as ZForceGadget;

			PhysicalGadgetDisconnected.Raise(this);
		}

		/// <summary>
		/// Runs before the virtual gadget swaps devices, so the outgoing device is detached while
		/// zForceGadget still refers to it.
		/// </summary>
		private void OnZForceGadgetChanging(object sender, EventArgs args)
		{
			if (zForceGadget != null)
			{
				zForceGadget.ErrorNotificationReceived -= OnErrorNotification;
				zForceGadget.ErrorLogReceived -= OnErrorLog;
			}
		}

		/// <summary>
		/// Attaches to the new device but does not call UpdateDeviceErroStatus, so
		/// ErrorInformation, ErrorThresholds and the CSV file name stay as they were until the next
		/// selection or connect.
		/// </summary>
		private void OnZForceGadgetChanged(object sender, EventArgs args)
		{
			zForceGadget = (Gadget as IVirtualZForceGadget)?.GetZForceGadget() as ZForceGadget;
			if (zForceGadget != null)
			{
				zForceGadget.ErrorNotificationReceived += OnErrorNotification;
				zForceGadget.ErrorLogReceived += OnErrorLog;
				DeviceChanged.Raise(this);
			}
		}

		/// <summary>
		/// Only the selected virtual gadget id is persisted for this item.
		/// </summary>
		protected override MetadataContractContent GetTypedMetadataContractContent()
		{
			return new MetadataContractContent
			{
				VirtualGadgetId = VirtualGadgetId
			};
		}

		protected override void InitializeFromTypedContractContent(MetadataContractContent content)
		{
			base.InitializeFromTypedContractContent(content);
			// Restoring selects the saved gadget again, which re-attaches every handler and starts
			// a status update.
			SelectVirtualSourceGadget(content.VirtualGadgetId);
		}

		#region Nested class

		#region MetadataContractContent
		public class MetadataContractContent
		{
			public string VirtualGadgetId { get; set; }
		}
		#endregion

		#region UserStateContractContent
		public class UserStateContractContent
		{
		}
		#endregion

		#region Factory
		[Export(typeof(IProjectItemFactory))]
		public class Factory : ProjectItemFactoryBase<ErrorSettingsProjectItem>
		{
			/// <summary>
			/// Registers this item type under "dg-errorsettings-item" with version "1.0".
			/// </summary>
			public Factory() : base(ErrorSettingsProjectItem.ProjectItemTypeId, ErrorSettingsProjectItem.CurrentVersion) { }
		}
		#endregion

		#endregion
	}
}
