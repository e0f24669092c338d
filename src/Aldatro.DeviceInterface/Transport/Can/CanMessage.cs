namespace Aldatro.DeviceInterface.Transport.Can
{
    /// <summary>
    /// One CAN frame: its identifier and up to 8 data bytes.
    /// </summary>
    internal class CanMessage
    {
        /// <summary>
        /// A CAN frame carries no more than 8 data bytes.
        /// </summary>
        public const int MaxLength = 8;

        /// <summary>
        /// Data is expected to be 8 bytes long, with length 0 to 8; neither is checked here.
        /// </summary>
        public CanMessage(int id, byte[] data, int length)
        {
            this.Id = id;
            this.Data = data;
            this.Length = length;
        }

        public int Id { get; }

        /// <summary>
        /// The frame's 8 data bytes, of which the first <see cref="Length"/> count.
        /// </summary>
        public byte[] Data { get; }

        public int Length { get; }
    }
}
