/*
 * Converts between ErrorInformationData and TLV trees. Deserialize walks the context-tagged
 * children. Tag 0 gives system tests, tag 1 gives ASICs and tag 2 gives visible LED drivers, and
 * each constructed list is decoded item by item through its own deserializer. Serialize goes the
 * other way for ASICs only, building field TLVs through DeviceSetData.Fields.
 */
namespace Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorInformation
{
    using System.Collections.Generic;
    using System.Linq;

    using Aldatro.DeviceInterface.Message.ErrorInformation;

    internal class ErrorInformation
    {
        internal static ErrorInformationData Deserialize(Tlv childTlv)
        {
            var errorInformationData = new ErrorInformationData();

            foreach (var child in childTlv.Children)
            {
                // Children in any other class are skipped, and so are unknown context tags.
                if (child.Identifier.Class == Class.Context)
                {
                    switch (child.Identifier.Tag)
                    {
                        case 0: // SystemTests
                            // A primitive TLV under a list tag is ignored, so its array stays null
                            // rather than empty.
                            if (child.Identifier.IsConstructed)
                            {
                                var systemTestList = new List<SystemErrorInformationData>();

                                foreach (var systemTestTlv in child.Children)
                                {
                                    systemTestList.Add(SystemErrorInformation.Deserialize(systemTestTlv));
                                }

                                // A constructed tag with no children gives an empty array, which
                                // is different from a missing tag, which gives null.
                                errorInformationData.SystemTests = systemTestList.ToArray();
                            }

                            break;
                        case 1: // Asics
                            if (child.Identifier.IsConstructed)
                            {
                                var asicsList = new List<AsicInformationData>();

                                foreach (var asicTlv in child.Children)
                                {
                                    asicsList.Add(AsicInformation.Deserialize(asicTlv));
                                }

                                errorInformationData.Asics = asicsList.ToArray();
                            }

                            break;
                        case 2: // VisibleLedDrivers
                            if (child.Identifier.IsConstructed)
                            {
                                var visibleLedDriversList = new List<VisibleLedDriverInformationData>();

                                foreach (var visibleLedDriverInformationTlv in child.Children)
                                {
                                    visibleLedDriversList.Add(VisibleLedDriverInformation.Deserialize(visibleLedDriverInformationTlv));
                                }

                                errorInformationData.VisibleLedDrivers = visibleLedDriversList.ToArray();
                            }

                            break;
                    }
                }
            }

            return errorInformationData;
        }

        // the ASICs; system tests and visible LED drivers are left out
        internal static IEnumerable<Tlv> Serialize(ErrorInformationData errorInformationData)
        {
            // null is passed in the first position and the ASIC list in the second. Each ASIC
            // becomes its own context tag 0 TLV wrapping AsicInformation.Serialize's output, and a
            // null Asics gives null in that position.
            return DeviceSetData.Fields(
                null,
                errorInformationData.Asics?.Select(asic => new Tlv(new TlvIdentifier(Class.Context, 0), AsicInformation.Serialize(asic))).ToList());
        }
    }
}
