/*
 * Converts FrequencyData between TLV form and its three optional integers, finger, stylus and
 * idle, on context tags 0, 1 and 2. Serialize writes only the values that are set, using
 * Asn1SerializerHelper.CreateIntegerContextTlv. Deserialize ignores other classes and unknown tags
 * and leaves missing values as they were in a new FrequencyData.
 */
using System.Collections.Generic;

using Aldatro.DeviceInterface.Message;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers
{
    internal class Frequency
    {
        internal static FrequencyData Deserialize(Tlv childTlv)
        {
            var result = new FrequencyData();

            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        result.Finger = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 1:
                        result.Stylus = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 2:
                        result.Idle = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                }
            }

            return result;
        }

        internal static IEnumerable<Tlv> Serialize(FrequencyData frequencyData)
        {
            var tlvs = new List<Tlv>();

            if (frequencyData.Finger.HasValue)
            {
                // These tag numbers must match the cases in Deserialize, or the values will be
                // read back into the wrong properties.
                tlvs.Add(Asn1SerializerHelper.CreateIntegerContextTlv(0, frequencyData.Finger.Value));
            }

            if (frequencyData.Stylus.HasValue)
            {
                tlvs.Add(Asn1SerializerHelper.CreateIntegerContextTlv(1, frequencyData.Stylus.Value));
            }

            if (frequencyData.Idle.HasValue)
            {
                tlvs.Add(Asn1SerializerHelper.CreateIntegerContextTlv(2, frequencyData.Idle.Value));
            }

            return tlvs;
        }
    }
}
