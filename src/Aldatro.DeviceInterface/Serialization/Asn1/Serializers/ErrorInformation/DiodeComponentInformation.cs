/*
 * Turns up to four parallel bit strings into one record per diode, and turns the records back into
 * bit strings. Deserialize collects the open, open-applicable, short and short-applicable strings
 * from primitive children tagged 0 to 3, without checking their class. It then builds one
 * DiodeComponentInformationData per bit position, with Index set to that position. Serialize
 * flattens the records back into four bool arrays in the same order.
 */
using System.Collections.Generic;
using System.Linq;

using Aldatro.DeviceInterface.Message.ErrorInformation;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorInformation
{
    internal class DiodeComponentInformation
    {
        internal static DiodeComponentInformationData[] Deserialize(Tlv childTlv)
        {
            var result = new List<DiodeComponentInformationData>();

            // Each array stays null when its tag is absent, so the loop below can tell a missing
            // string from a shorter one.
            bool[] open = null;
            bool[] openApplicable = null;
            bool[] shortt = null;
            bool[] shortApplicable = null;

            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.IsConstructed)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        open = Tlv.DeserializeBitString(child.PrimitiveData);
                        break;
                    case 1:
                        openApplicable = Tlv.DeserializeBitString(child.PrimitiveData);
                        break;
                    case 2:
                        shortt = Tlv.DeserializeBitString(child.PrimitiveData);
                        break;
                    case 3:
                        shortApplicable = Tlv.DeserializeBitString(child.PrimitiveData);
                        break;
                }
            }

            int len;

            // The diode count comes from the open string, or from the short string when open is
            // missing; the applicable strings never set it. For example, a 5-bit open string and a
            // 3-bit short string give 5 items, and only items 0 to 2 have Short set.
            if (open != null)
            {
                len = open.Length;
            }
            else if (shortt != null)
            {
                len = shortt.Length;
            }
            else
            {
                // When neither open nor short bits are present, the result is null rather than an
                // empty array.
                return null;
            }

            for (var i = 0; i < len; i++)
            {
                var item = new DiodeComponentInformationData();
                item.Index = i;

                // Positions past the end of a shorter string leave that property unset on the
                // item.
                if (open != null && i < open.Length)
                {
                    item.Open = open[i];
                }

                if (openApplicable != null && i < openApplicable.Length)
                {
                    item.OpenApplicable = openApplicable[i];
                }

                if (shortt != null && i < shortt.Length)
                {
                    item.Short = shortt[i];
                }

                if (shortApplicable != null && i < shortApplicable.Length)
                {
                    item.ShortApplicable = shortApplicable[i];
                }

                result.Add(item);
            }

            return result.ToArray();
        }

        internal static IEnumerable<Tlv> Serialize(DiodeComponentInformationData[] diodes)
        {
            if (diodes == null)
            {
                return null;
            }

            // An unset property is written as false because of the == true test, so after a round
            // trip it reads back as false rather than unset.
            return DeviceSetData.Fields(
                diodes.Select(d => d.Open == true).ToArray(),
                diodes.Select(d => d.OpenApplicable == true).ToArray(),
                diodes.Select(d => d.Short == true).ToArray(),
                diodes.Select(d => d.ShortApplicable == true).ToArray());
        }
    }
}
