namespace Aldatro.DeviceInterface.Serialization.Asn1
{
    /// <summary>
    /// The ASN.1 class of a tag; the value is the class's two top bits of the identifier byte.
    /// </summary>
    public enum Class
    {
        /// <summary>
        /// Universal (bits 00) has no member here; the members follow the bit pairs 01, 10 and 11.
        /// </summary>
        Application = 1,
        Context = 2,
        Private = 3
    }
}
