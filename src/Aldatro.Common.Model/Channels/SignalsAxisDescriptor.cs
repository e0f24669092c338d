using System;

namespace Aldatro.Common.Model.Channels
{
    /// <summary>
    /// A sample count paired with a precision; two instances are equal when both fields match.
    /// </summary>
    public class SignalsAxisDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalsAxisDescriptor"/> class.
        /// </summary>
        /// <param name="sampleCount">The sample count.</param>
        /// <param name="precision">The precision.</param>
        public SignalsAxisDescriptor(int sampleCount, SamplePrecision precision)
        {
            SampleCount = sampleCount;
            Precision = precision;
        }

        /// <summary>
        /// Gets the sample count.
        /// </summary>
        /// <value>
        /// The sample count.
        /// </value>
        public int SampleCount { get; private set; }

        /// <summary>
        /// Gets the precision.
        /// </summary>
        /// <value>
        /// The precision.
        /// </value>
        public SamplePrecision Precision { get; private set; }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            // Reference identity is a shortcut for true.
            if (obj == this) { return true; }
            // An object of another type throws InvalidCastException.
            return Equals((SignalsAxisDescriptor)obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool Equals(SignalsAxisDescriptor other)
        {
            if (Precision != other.Precision) { return false; }
            if (SampleCount != other.SampleCount) { return false; }
            return true;
        }
    }
}
