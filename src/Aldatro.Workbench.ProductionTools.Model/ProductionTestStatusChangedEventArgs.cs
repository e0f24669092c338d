/*
 * Event data carrying an AirSensorProductionTestStatus that only the constructor assigns, so
 * handlers can read it but not replace it.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;

    public class ProductionTestStatusChangedEventArgs : EventArgs
    {
        public ProductionTestStatusChangedEventArgs(AirSensorProductionTestStatus status)
        {
            Status = status;
        }

        public AirSensorProductionTestStatus Status { get; private set; }
    }
}
