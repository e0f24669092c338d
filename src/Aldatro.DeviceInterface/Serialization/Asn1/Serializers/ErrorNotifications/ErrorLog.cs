/*
 * Converts one error log record between TLV form and ErrorLogData. The record holds a session
 * identifier, a timestamp, a last-entry marker, an optional nested error entry and a reset cause,
 * on context tags 0 to 4. Deserialize reads only context-class children, and Serialize passes the
 * fields to DeviceSetData.Fields in the same order.
 */
using System.Collections.Generic;

using ResetCause = Aldatro.Common.ZForce.Communication.ErrorNotifications.ResetCauses;
using Aldatro.DeviceInterface.Message.ErrorNotifications;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorNotifications
{
    public class ErrorLog
    {
        internal static ErrorLogData Deserialize(Tlv childTlv)
        {
            var result = new ErrorLogData();
            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        result.SessionIdentifier = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 1:
                        result.Timestamp = Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                    case 2:
                        // The contents of tag 2 are never read. The tag's presence alone sets
                        // IsLastEntry, and its absence leaves the default of false.
                        result.IsLastEntry = true;
                        break;
                    case 3:
                        result.ErrorEntry = ErrorEntry.Deserialize(child);
                        break;
                    case 4:
                        // The integer is cast straight to the ResetCauses enum, so a value with no
                        // named member is kept as is.
                        result.ResetCause = (ResetCause)Tlv.DeserializeInt(child.PrimitiveData);
                        break;
                }
            }

            return result;
        }

        // the last entry is marked by the presence of its field
        internal static IEnumerable<Tlv> Serialize(ErrorLogData data)
        {
            // Passing false as null, and a missing ErrorEntry as null, keeps both in their
            // positions without giving them a serialized value.
            return DeviceSetData.Fields(
                data.SessionIdentifier,
                data.Timestamp,
                data.IsLastEntry ? (object)true : null,
                data.ErrorEntry == null ? null : ErrorEntry.Serialize(data.ErrorEntry),
                data.ResetCause);
        }
    }
}
