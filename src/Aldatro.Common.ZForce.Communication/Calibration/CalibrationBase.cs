/*
 * Holds the raw calibration bytes and the identity fields that a subclass decodes from them, and
 * exposes both through ICalibration. Subclasses set maker, technology, product, serialNumber and
 * dateCreated in their constructors and implement Evaluate and IsDefault. The getters only return
 * what was stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Calibration
{
    public abstract class CalibrationBase : ICalibration
    {
        protected byte[] rawData;
        protected string maker { get; set; }
        protected string technology { get; set; }
        protected ushort product { get; set; }
        protected uint serialNumber { get; set; }
        protected uint dateCreated { get; set; }

        public CalibrationBase( byte[] calibrationBytes )
        {
            rawData = calibrationBytes;
        }

        /// <summary>
        /// dateCreated counts seconds from midnight on 1 January 1970. The result's Kind is
        /// Unspecified, so no time zone is attached.
        /// </summary>
        public DateTime GetDateCreated()
        {
            var time1970 = new DateTime( 1970, 1, 1, 0, 0, 0, 0 );
            return time1970.AddSeconds( dateCreated );
        }

        public string GetMaker()
        {
            return maker;
        }

        public ushort GetProduct()
        {
            return product;
        }

        public uint GetSerialNumber()
        {
            return serialNumber;
        }

        public string GetTechnology()
        {
            return technology;
        }

        public string GetInfoString()
        {
            return string.Format( "{0} {1} {2}, {3} created {4}", GetMaker(), GetTechnology(), GetProduct(), GetSerialNumber(), GetDateCreated() );
        }

        public byte[] GetRawData()
        {
            return rawData;
        }

        public abstract bool Evaluate( outputDelegate outDelegate, Dictionary<string, float> limits, bool Verbose );

        public abstract bool IsDefault();

        /// <summary>
        /// Writes a sep=, line that ReadCsvFile recognizes, then every byte in decimal on one line,
        /// each followed by ", ". The reader trims that trailing separator, so the output reads
        /// back to the same bytes.
        /// </summary>
        public virtual void WriteCSV( StreamWriter stream )
        {
            stream.WriteLine("sep=,");
            var sb = new StringBuilder( 10 * 1024 );
            foreach ( var b in rawData )
            {
                sb.Append( "" + b + ", " );
            }
            stream.WriteLine( sb.ToString() );
            stream.Flush();
        }

    }
}
