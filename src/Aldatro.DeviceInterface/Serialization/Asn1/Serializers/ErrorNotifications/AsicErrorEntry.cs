/*
 * Maps one ASIC error entry between TLV form and AsicErrorEntryData. Deserialize reads
 * context-class children by tag. Tags 0 to 2 are integers: the entry index, the IR LED index and
 * the IR PD index. Tags 3 to 12 are booleans. Unlike AsicInformation, it does not check the
 * primitive or constructed form of a child and reads PrimitiveData directly. Serialize passes all
 * thirteen values to DeviceSetData.Fields in the order of tags 0 to 12.
 */
using System.Collections.Generic;

using Aldatro.DeviceInterface.Message.ErrorNotifications;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorNotifications
{
    internal class AsicErrorEntry
    {
        /// <summary>
        /// Unknown tags are skipped, a repeated tag overwrites the earlier value, and missing tags
        /// leave the defaults of a new AsicErrorEntryData.
        /// </summary>
        internal static AsicErrorEntryData Deserialize(Tlv childTlv)
        {
            var result = new AsicErrorEntryData();
            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        // Each matched child must be primitive with at least one content byte,
                        // since DeserializeInt and DeserializeBool read data[0].
                        result.Index = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 1:
                        result.IrLedIndex = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 2:
                        result.IrPdIndex = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 3:
                        // DeserializeBool counts only a first byte of 0xFF as true, so a byte such
                        // as 0x01 reads as false.
                        result.Open = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 4:
                        result.Short = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 5:
                        result.Offline = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 6:
                        result.Timeout = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 7:
                        result.OverTemperatureExternalSensor = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 8:
                        result.PorFault = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 9:
                        result.AnalogOrVbgFault = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 10:
                        result.MemoryOverflow = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 11:
                        result.InternalThermalShutdown = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                    case 12:
                        result.ProxResultOverflow = Tlv.DeserializeBool(child.PrimitiveData);
                        break;
                }
            }

            return result;
        }

        internal static IEnumerable<Tlv> Serialize(AsicErrorEntryData data)
        {
            // The argument order must follow the tag numbers used in Deserialize, from Index at
            // tag 0 through ProxResultOverflow at tag 12.
            return DeviceSetData.Fields(
                data.Index, data.IrLedIndex, data.IrPdIndex, data.Open, data.Short, data.Offline, data.Timeout, data.OverTemperatureExternalSensor,
                data.PorFault, data.AnalogOrVbgFault, data.MemoryOverflow, data.InternalThermalShutdown, data.ProxResultOverflow);
        }
    }
}
