/*
 * Handles the top level of the error thresholds: a list of per-ASIC thresholds under context tag 0
 * and a list of per-visible-LED-driver thresholds under tag 1. Each list is a constructed TLV with
 * one constructed child per item, and every item is tagged 0. Deserialize maps each child of a
 * list through AsicThresholds or VisibleLedDriverThresholds. Serialize wraps each item's fields in
 * the same two-level shape.
 */
using System.Collections.Generic;
using System.Linq;

using Aldatro.DeviceInterface.Message.ErrorThresholds;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorThresholds
{
    internal class ErrorThresholds
    {
        internal static ErrorThresholdsData Deserialize(Tlv childTlv)
        {
            var result = new ErrorThresholdsData();

            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        // Every child of the list is decoded, whatever its class or tag, and the
                        // order of the children becomes the order of the array.
                        result.AsicsThresholds = child.Children.Select(AsicThresholds.Deserialize).ToArray();
                        break;
                    case 1:
                        result.VisibleLedDriversThresholds = child.Children.Select(VisibleLedDriverThresholds.Deserialize).ToArray();
                        break;
                }
            }

            return result;
        }

        internal static IEnumerable<Tlv> Serialize(ErrorThresholdsData errorThresholdsData)
        {
            var tlvs = new List<Tlv>();

            // A null input gives an empty list instead of throwing.
            if (errorThresholdsData != null)
            {
                if (errorThresholdsData.AsicsThresholds != null)
                {
                    var childTlvs = new List<Tlv>();

                    foreach (var asicThreshold in errorThresholdsData.AsicsThresholds)
                    {
                        // All items share tag 0, so items are told apart only by their position in
                        // the list.
                        childTlvs.Add(new Tlv(
                                          new TlvIdentifier(Class.Context, 0),
                                          AsicThresholds.Serialize(asicThreshold)));
                    }

                    // An empty but non-null array still produces an empty tag 0 container, whereas
                    // null produces nothing.
                    tlvs.Add(new Tlv(new TlvIdentifier(Class.Context, 0), childTlvs));
                }

                if (errorThresholdsData.VisibleLedDriversThresholds != null)
                {
                    var childTlvs = new List<Tlv>();

                    foreach (var visibleLedDriversThreshold in errorThresholdsData.VisibleLedDriversThresholds)
                    {
                        childTlvs.Add(new Tlv(
                                          new TlvIdentifier(Class.Context, 0),
                                          VisibleLedDriverThresholds.Serialize(visibleLedDriversThreshold)));
                    }

                    tlvs.Add(new Tlv(new TlvIdentifier(Class.Context, 1), childTlvs));
                }
            }

            return tlvs;
        }
    }
}
