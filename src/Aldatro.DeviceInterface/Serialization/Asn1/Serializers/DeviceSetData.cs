/*
 * Each Serialize overload passes a payload's properties to Fields in tag order, and each
 * Deserialize method reads them back by tag through ByTag, Int, Bool and Distance, so the argument
 * order of a Serialize call and the tag numbers read by its counterpart must agree. An absent
 * field reads back as null, so a round trip keeps which values were given. Enums go as integers;
 * snapping distances and nested parts go as constructed TLVs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aldatro.DeviceInterface.Message;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers
{
    /// <summary>
    /// The payloads of DeviceSetData.cs: each field a context TLV tagged by its place, left out when it has no value.
    /// A request without fields asks for the values; one with fields sets them.
    /// </summary>
    internal class DeviceSetData
    {
        internal static IEnumerable<Tlv> Serialize(TouchModeData data)
        {
            // Touch mode at tag 0, time at 1, radius at 2; with only ClickOnTouchTime set to 50,
            // the result is a single integer TLV at tag 1.
            return Fields((int?)data.CurrentTouchMode, data.ClickOnTouchTime, data.ClickOnTouchRadius);
        }

        internal static IEnumerable<Tlv> Serialize(DoubleClickPreventionData data)
        {
            return Fields(data.Enabled, data.Time, data.Radius);
        }

        internal static IEnumerable<Tlv> Serialize(SnappingFilterData data)
        {
            // Enabled is a bool at tag 0; each edge is a constructed TLV at tags 1 to 4 holding
            // inner at 0 and outer at 1.
            return Fields(data.Enabled, data.Left, data.Right, data.Top, data.Bottom);
        }

        internal static IEnumerable<Tlv> Serialize(I2CAddressData data)
        {
            return Fields(data.Address);
        }

        internal static IEnumerable<Tlv> Serialize(FloatingProtection data)
        {
            return Fields(data.Enabled, data.Time);
        }

        internal static TouchModeData DeserializeTouchMode(Tlv tlv)
        {
            var fields = ByTag(tlv);
            // Tags not present become null; the touch mode is cast back from its integer.
            return new TouchModeData { CurrentTouchMode = (TouchMode?)Int(fields, 0), ClickOnTouchTime = Int(fields, 1), ClickOnTouchRadius = Int(fields, 2) };
        }

        internal static DoubleClickPreventionData DeserializeDoubleClickPrevention(Tlv tlv)
        {
            var fields = ByTag(tlv);
            return new DoubleClickPreventionData { Enabled = Bool(fields, 0), Time = Int(fields, 1), Radius = Int(fields, 2) };
        }

        internal static SnappingFilterData DeserializeSnappingFilter(Tlv tlv)
        {
            var fields = ByTag(tlv);
            return new SnappingFilterData
            {
                Enabled = Bool(fields, 0),
                Left = Distance(fields, 1),
                Right = Distance(fields, 2),
                Top = Distance(fields, 3),
                Bottom = Distance(fields, 4)
            };
        }

        internal static I2CAddressData DeserializeI2CAddress(Tlv tlv)
        {
            return new I2CAddressData { Address = Int(ByTag(tlv), 0) };
        }

        internal static FloatingProtection DeserializeFloatingProtection(Tlv tlv)
        {
            var fields = ByTag(tlv);
            return new FloatingProtection { Enabled = Bool(fields, 0), Time = Int(fields, 1) };
        }

        // each value a context TLV tagged by its place: a bool, a bit string, a snapping distance, children, or an integer
        internal static IEnumerable<Tlv> Fields(params object[] values)
        {
            var tlvs = new List<Tlv>();
            // The tag is the value's index, so a null leaves a gap rather than shifting later
            // tags: Fields(null, 5) gives one TLV, tagged 1.
            for (var tag = 0; tag < values.Length; tag++)
            {
                // A set nullable boxes to its plain value and an unset one to null, so a bool?
                // holding true matches here and an empty one falls through every branch.
                if (values[tag] is bool)
                {
                    tlvs.Add(new Tlv(new TlvIdentifier(Class.Context, tag, false), Tlv.SerializeBool((bool)values[tag])));
                }
                else if (values[tag] is bool[])
                {
                    tlvs.Add(new Tlv(new TlvIdentifier(Class.Context, tag, false), Tlv.SerializeBitString((bool[])values[tag])));
                }
                else if (values[tag] is IEnumerable<Tlv>)
                {
                    // Already built fields, such as those of a nested part, are wrapped in one
                    // constructed TLV.
                    tlvs.Add(new Tlv(new TlvIdentifier(Class.Context, tag), (IEnumerable<Tlv>)values[tag]));
                }
                else if (values[tag] is SnappingDistance)
                {
                    var distance = (SnappingDistance)values[tag];
                    // A distance becomes a constructed TLV whose inner and outer values take tags
                    // 0 and 1.
                    tlvs.Add(new Tlv(new TlvIdentifier(Class.Context, tag), Fields(distance.Inner, distance.Outer)));
                }
                else if (values[tag] != null)
                {
                    // Everything else, enums included, goes as an integer through Convert.ToInt32,
                    // which throws for a value beyond the int range.
                    tlvs.Add(Asn1SerializerHelper.CreateIntegerContextTlv(tag, Convert.ToInt32(values[tag])));
                }
            }

            return tlvs;
        }

        internal static Dictionary<int, Tlv> ByTag(Tlv tlv)
        {
            var fields = new Dictionary<int, Tlv>();
            // Only context-class children count; when a tag repeats, the last child wins.
            foreach (var child in tlv.Children.Where(c => c.Identifier.Class == Class.Context))
            {
                fields[child.Identifier.Tag] = child;
            }

            return fields;
        }

        internal static int? Int(Dictionary<int, Tlv> fields, int tag)
        {
            // Absent tag gives null, not 0.
            return fields.ContainsKey(tag) ? Tlv.DeserializeInt(fields[tag].PrimitiveData) : (int?)null;
        }

        internal static bool? Bool(Dictionary<int, Tlv> fields, int tag)
        {
            return fields.ContainsKey(tag) ? Tlv.DeserializeBool(fields[tag].PrimitiveData) : (bool?)null;
        }

        private static SnappingDistance Distance(Dictionary<int, Tlv> fields, int tag)
        {
            // An absent edge stays null; a present one may still have a null inner or outer value.
            if (!fields.ContainsKey(tag))
            {
                return null;
            }

            var distance = ByTag(fields[tag]);
            return new SnappingDistance { Inner = Int(distance, 0), Outer = Int(distance, 1) };
        }
    }
}
