/*
 * Holds an on or off state for each operation mode, stored in a dictionary keyed by mode.
 */
namespace Aldatro.DeviceInterface.Message
{
    using System.Collections.Generic;

    public class OperationModeData
    {
        /// <summary>
        /// The constructor fills the modes from this value up to MaxOperationMode, inclusive of
        /// both ends.
        /// </summary>
        private const int MinOperationMode = 0;

        private const int MaxOperationMode = 4;

        public OperationModeData(OperationMode operationMode, bool enable)
        {
            this.OperationModes = new Dictionary<OperationMode, bool>();

            // For example, mode 2 with enable true gives 0 false, 1 false, 2 true, 3 false and 4
            // false. A mode outside 0 to 4 leaves all five false and never appears in the
            // dictionary.
            for (var currentOperationMode = MinOperationMode; currentOperationMode <= MaxOperationMode; currentOperationMode++)
            {
                if (operationMode == (OperationMode)currentOperationMode)
                {
                    this.OperationModes[(OperationMode)currentOperationMode] = enable;
                }
                else
                {
                    this.OperationModes[(OperationMode)currentOperationMode] = false;
                }
            }
        }

        /// <summary>
        /// Starts with an empty dictionary, so modes are present only once they are toggled or
        /// filled.
        /// </summary>
        internal OperationModeData()
        {
            this.OperationModes = new Dictionary<OperationMode, bool>();
        }

        /// <summary>
        /// The indexer adds the mode if it is missing and otherwise overwrites it. The other modes
        /// are not changed.
        /// </summary>
        public void ToggleOperationMode(OperationMode operationMode, bool enable)
        {
            this.OperationModes[operationMode] = enable;
        }

        public Dictionary<OperationMode, bool> OperationModes { get; internal set; }
    }
}
