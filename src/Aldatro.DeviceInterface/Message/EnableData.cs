/*
 * Carries an enable option and a sample count for an Enable request.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class EnableData
    {
        /// <summary>
        /// The public constructor sets EnableOption. The internal one leaves it and NumSamples
        /// null.
        /// </summary>
        public EnableData(EnableOptions enableOption, int? numSamples = 0)
        {
            this.EnableOption = enableOption;
            this.NumSamples = numSamples;
        }

        internal EnableData()
        {         
        }

        public EnableOptions? EnableOption { get; internal set; }

        public int? NumSamples { get; internal set; }
    }
}
