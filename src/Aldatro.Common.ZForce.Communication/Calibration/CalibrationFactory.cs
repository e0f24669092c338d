/*
 * Creates calibration objects from raw bytes and loads such bytes from CSV text. createCalibration
 * chooses a decoder from the first two bytes and refuses blocks too short for it, returning null
 * instead of throwing. ReadCsvFile turns the text that WriteCSV produces, or any list of numbers
 * split by commas or a declared separator, back into a byte array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace Calibration
{
    public static class CalibrationFactory
    {
        public static ICalibration createCalibration( byte[] data )
        {
            ICalibration calibration = null;

            // Only format byte 2 with version byte 1 and at least CALIBRATIONSIZE bytes yields an
            // object. Null, single-byte, other-format and short input all return null, and the
            // short case also writes a trace line.
            if ( data != null && data.Length > 1 && data[ 0 ] == 2 )
            {
                var version = data[ 1 ];
                if ( version == 1 )
                {
                    if ( data.Length < Calibration21.CALIBRATIONSIZE )
                    {
                        Trace.Write( "\nByte array to short for 2.1 Calibration, data missing" );
                    }
                    else
                    {
                        calibration = new Calibration21( data );
                    }
                }
            }

            return calibration;
        }

        public static byte[] ReadCsvFile( string path )
        {
            var data = new List<byte>( 2048 );
            char[] delims = { ',' };

            using ( StreamReader reader = new StreamReader( path ) )
            {
                bool firstline = true;
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    Console.WriteLine( "line: {0}", line );
                    if (firstline)
                    {
                        firstline = false;
                        // An optional first line such as sep=; replaces the delimiters with every
                        // character after the '='. A bare sep line keeps the comma.
                        if (line.ToLower().StartsWith("sep"))
                        {
                            var st = line.Split( '=' );
                            delims = st.Count() > 1 ? st[1].ToCharArray() : new[] {','};
                            continue;
                        }
                    }

                    // remove end comma or space if any, since some programs tend to insert
                    // those at the end of a csv line, marking an empty column after that
                    line = line.TrimEnd( ", ".ToCharArray() );

                    var lineData = line.Split( delims );
                    if ( lineData.Any() )
                    {
                        foreach ( var datum in lineData )
                        {
                            try
                            {
                                // Each field is parsed as an unsigned 16-bit number, with
                                // surrounding spaces allowed, and only its low byte is kept, so
                                // 300 becomes 44. Empty, non-numeric, negative or over-65535
                                // fields are logged and dropped, which shifts every later byte.
                                var d = Convert.ToUInt16( datum );
                                data.Add( (byte)( d & 0xff ) );
                            }
                            catch ( FormatException )
                            {
                                Trace.WriteLine( "FormatException: " + datum );
                            }
                            catch ( OverflowException )
                            {
                                Trace.WriteLine( "OverflowException: " + datum );
                            }
                        }
                    }
                }
            }

            return data.ToArray();
        }
    }
}
