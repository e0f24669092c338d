/*
 * Wraps a single error entry. Deserialize hands the context-class child with tag 0 to ErrorEntry,
 * and Serialize passes the serialized entry, or null when there is none, to DeviceSetData.Fields.
 */
using System.Collections.Generic;

using Aldatro.DeviceInterface.Message.ErrorNotifications;

namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorNotifications
{
    internal class ErrorNotification
    {
        internal static ErrorNotificationData Deserialize(Tlv childTlv)
        {
            // Without a tag 0 child, ErrorEntry keeps its default; a second tag 0 child replaces
            // the first.
            var result = new ErrorNotificationData();
            foreach (var child in childTlv.Children)
            {
                if (child.Identifier.Class != Class.Context)
                {
                    continue;
                }

                switch (child.Identifier.Tag)
                {
                    case 0:
                        result.ErrorEntry = ErrorEntry.Deserialize(child);
                        break;
                }
            }

            return result;
        }

        internal static IEnumerable<Tlv> Serialize(ErrorNotificationData data)
        {
            return DeviceSetData.Fields(data.ErrorEntry == null ? null : ErrorEntry.Serialize(data.ErrorEntry));
        }
    }
}
