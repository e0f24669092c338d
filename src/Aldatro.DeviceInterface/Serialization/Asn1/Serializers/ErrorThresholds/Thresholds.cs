/*
 * Converts a low and high threshold pair between TLV form and ThresholdsData, using primitive
 * context tags 0 for low and 1 for high. Both values are optional: Serialize writes only the
 * values that are set, and Deserialize assigns only the tags it finds.
 */
using System.Collections.Generic;

using Aldatro.DeviceInterface.Message.ErrorThresholds;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorThresholds
{
    internal class Thresholds
    {
        internal static ThresholdsData Deserialize(Tlv childTlv)
        {
            var result = new ThresholdsData();

            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        result.Low = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 1:
                        result.High = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                }
            }

            return result;
        }

        internal static IEnumerable<Tlv> Serialize(ThresholdsData thresholdsData)
        {
            var tlvs = new List<Tlv>();

            if (thresholdsData.Low.HasValue)
            {
                // Each value is marked primitive explicitly because TlvIdentifier defaults to
                // constructed. Low is written before High, matching tags 0 and 1.
                tlvs.Add(new Tlv(new TlvIdentifier(Class.Context, 0, false), Tlv.SerializeInt(thresholdsData.Low.Value)));
            }

            if (thresholdsData.High.HasValue)
            {
                tlvs.Add(new Tlv(new TlvIdentifier(Class.Context, 1, false), Tlv.SerializeInt(thresholdsData.High.Value)));
            }

            return tlvs;
        }
    }
}
