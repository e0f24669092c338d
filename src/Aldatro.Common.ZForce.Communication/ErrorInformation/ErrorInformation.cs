/*
 * Root of the error information model. It converts the device's error information into lists of
 * system test results, ASIC snapshots and visible LED driver snapshots, each element built by its
 * own converting constructor. CreateFromNdiType is the null-tolerant entry point, while the
 * constructor reads the source directly.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    using System.Collections.Generic;

    using Aldatro.DeviceInterface.Message.ErrorInformation;

    public class ErrorInformation
    {
        public List<SystemErrorInformation> SystemTests { get; set; }

        public List<AsicInformation> Asics { get; set; }

        public List<VisibleLedDriverInformation> VisibleLedDrivers { get; set; }

        public ErrorInformation()
        {
        }

        /// <summary>
        /// Returns null for null input instead of dereferencing it, so callers that may receive no
        /// error information should use this rather than the constructor.
        /// </summary>
        public static ErrorInformation CreateFromNdiType(ErrorInformationData zForceErrorInformation)
        {
            return zForceErrorInformation == null ? null : new ErrorInformation(zForceErrorInformation);
        }

        public ErrorInformation(ErrorInformationData zForceErrorInformation)
        {
            // Each list stays null when its source list is null; otherwise it keeps the source
            // order.
            if (zForceErrorInformation.SystemTests != null)
            {
                this.SystemTests = new List<SystemErrorInformation>();
                foreach (
                    SystemErrorInformationData systemErrorInformation in zForceErrorInformation.SystemTests)
                {
                    this.SystemTests.Add(new SystemErrorInformation(systemErrorInformation));
                }
            }

            if (zForceErrorInformation.Asics != null)
            {
                this.Asics = new List<AsicInformation>();
                foreach (AsicInformationData asicInformation in zForceErrorInformation.Asics)
                {
                    this.Asics.Add(new AsicInformation(asicInformation));
                }
            }

            if (zForceErrorInformation.VisibleLedDrivers != null)
            {
                this.VisibleLedDrivers = new List<VisibleLedDriverInformation>();
                foreach (
                    VisibleLedDriverInformationData visibleLedDriverInformation in
                        zForceErrorInformation.VisibleLedDrivers)
                {
                    this.VisibleLedDrivers.Add(new VisibleLedDriverInformation(visibleLedDriverInformation));
                }
            }
        }
    }
}
