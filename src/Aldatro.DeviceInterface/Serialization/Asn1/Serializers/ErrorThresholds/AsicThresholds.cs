/*
 * Converts the error thresholds for one ASIC between TLV form and AsicThresholdsData. Tag 0 holds
 * the ASIC identifier as a primitive integer. Tags 1 to 4 are constructed TLVs, each holding a low
 * and high pair handled by Thresholds, for IR LED open, IR LED short, IR PD open and IR PD short.
 * Deserialize skips non-context children and unknown tags. Serialize builds the TLV list directly
 * rather than through DeviceSetData.Fields.
 */
using System.Collections.Generic;

using Aldatro.DeviceInterface.Message.ErrorThresholds;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorThresholds
{
    internal class AsicThresholds
    {
        internal static AsicThresholdsData Deserialize(Tlv childTlv)
        {
            var result = new AsicThresholdsData();

            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        result.AsicIdentifier = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 1:
                        result.IrLedOpenThresholds = Thresholds.Deserialize(child);
                        break;
                    case 2:
                        result.IrLedShortThresholds = Thresholds.Deserialize(child);
                        break;
                    case 3:
                        result.IrPdOpenThresholds = Thresholds.Deserialize(child);
                        break;
                    case 4:
                        result.IrPdShortThresholds = Thresholds.Deserialize(child);
                        break;
                }
            }

            return result;
        }

        internal static IEnumerable<Tlv> Serialize(AsicThresholdsData asicThresholdsData)
        {
            var tlvs = new List<Tlv>();

            // The identifier is always written, even when it is zero. It must be marked primitive
            // explicitly because TlvIdentifier defaults to constructed.
            tlvs.Add(new Tlv(
                         new TlvIdentifier(Class.Context, 0, false),
                         Tlv.SerializeInt(asicThresholdsData.AsicIdentifier)));

            // A null group is left out entirely. Each group that is present uses the constructed
            // default, since its content is the list of Thresholds child TLVs.
            if (asicThresholdsData.IrLedOpenThresholds != null)
            {
                tlvs.Add(new Tlv(
                             new TlvIdentifier(Class.Context, 1),
                             Thresholds.Serialize(asicThresholdsData.IrLedOpenThresholds)));
            }

            if (asicThresholdsData.IrLedShortThresholds != null)
            {
                tlvs.Add(new Tlv(
                             new TlvIdentifier(Class.Context, 2),
                             Thresholds.Serialize(asicThresholdsData.IrLedShortThresholds)));
            }

            if (asicThresholdsData.IrPdOpenThresholds != null)
            {
                tlvs.Add(new Tlv(
                             new TlvIdentifier(Class.Context, 3),
                             Thresholds.Serialize(asicThresholdsData.IrPdOpenThresholds)));
            }

            if (asicThresholdsData.IrPdShortThresholds != null)
            {
                tlvs.Add(new Tlv(
                             new TlvIdentifier(Class.Context, 4),
                             Thresholds.Serialize(asicThresholdsData.IrPdShortThresholds)));
            }

            // The list comes out in tag order 0 to 4, with gaps for any omitted groups.
            return tlvs;
        }
    }
}
