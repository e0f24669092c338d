/*
 * Converts the error information for one ASIC between a constructed TLV and AsicInformationData.
 * Deserialize walks the children, skips any that are not context class, and picks the target
 * property by tag 0 to 10. It also checks each child's primitive or constructed form, so a child
 * with the expected tag but the wrong form is skipped without error. Tags 1 and 2 hold per-diode
 * bit strings decoded by DiodeComponentInformation, and tags 3 to 10 are flag fields decoded by
 * ErrorFlags. Serialize goes the other way through DeviceSetData.Fields.
 */
using System.Collections.Generic;

using Aldatro.DeviceInterface.Message.ErrorInformation;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorInformation
{
    internal class AsicInformation
    {
        /// <summary>
        /// Properties whose tag never appears keep the defaults of a new AsicInformationData, and a
        /// later child with a repeated tag overwrites the earlier value.
        /// </summary>
        internal static AsicInformationData Deserialize(Tlv childTlv)
        {
            var result = new AsicInformationData();
            foreach (var child in childTlv.Children)
            {
                // Only context-specific children carry fields here, so children of any other class
                // are passed over.
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        // Index must be primitive; a constructed child with tag 0 is ignored and
                        // Index keeps its default.
                        if (!child.Identifier.IsConstructed)
                        {
                            result.Index = Tlv.DeserializeInt(child.PrimitiveData);
                        }

                        break;
                    case 1:
                        // Tags 1 and 2 must be constructed because their children are the bit
                        // strings that DiodeComponentInformation reads. That call returns null
                        // when neither open nor short bits are present, so IrLeds or IrPds can end
                        // up null.
                        if (child.Identifier.IsConstructed)
                        {
                            result.IrLeds = DiodeComponentInformation.Deserialize(child);
                        }

                        break;
                    case 2:
                        if (child.Identifier.IsConstructed)
                        {
                            result.IrPds = DiodeComponentInformation.Deserialize(child);
                        }

                        break;
                    case 3:
                        // Tags 3 to 10 must all be primitive, and each is handed to
                        // ErrorFlags.Deserialize as the whole child TLV rather than as its raw
                        // bytes.
                        if (!child.Identifier.IsConstructed)
                        {
                            result.Offline = ErrorFlags.Deserialize(child);
                        }

                        break;
                    case 4:
                        if (!child.Identifier.IsConstructed)
                        {
                            result.Timeout = ErrorFlags.Deserialize(child);
                        }

                        break;
                    case 5:
                        if (!child.Identifier.IsConstructed)
                        {
                            result.OverTemperatureExternalSensor = ErrorFlags.Deserialize(child);
                        }

                        break;
                    case 6:
                        if (!child.Identifier.IsConstructed)
                        {
                            result.PorFault = ErrorFlags.Deserialize(child);
                        }

                        break;
                    case 7:
                        if (!child.Identifier.IsConstructed)
                        {
                            result.AnalogOrVbgFault = ErrorFlags.Deserialize(child);
                        }

                        break;
                    case 8:
                        if (!child.Identifier.IsConstructed)
                        {
                            result.MemoryOverflow = ErrorFlags.Deserialize(child);
                        }

                        break;
                    case 9:
                        if (!child.Identifier.IsConstructed)
                        {
                            result.InternalThermalShutdown = ErrorFlags.Deserialize(child);
                        }

                        break;
                    case 10:
                        if (!child.Identifier.IsConstructed)
                        {
                            result.ProxResultOverflow = ErrorFlags.Deserialize(child);
                        }

                        break;
                }
            }

            return result;
        }

        // the index and the IR LEDs and PDs; the error flags are left out
        internal static IEnumerable<Tlv> Serialize(AsicInformationData asicInformationData)
        {
            // The three values are passed in the order of tags 0, 1 and 2 in Deserialize. A null
            // diode array reaches Fields as null, because DiodeComponentInformation.Serialize
            // returns null for it.
            return DeviceSetData.Fields(
                asicInformationData.Index,
                DiodeComponentInformation.Serialize(asicInformationData.IrLeds),
                DiodeComponentInformation.Serialize(asicInformationData.IrPds));
        }
    }
}
