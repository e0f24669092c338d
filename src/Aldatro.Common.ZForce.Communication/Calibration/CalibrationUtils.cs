/*
 * Helpers for Calibration21: little-endian 16-bit readers, builders that lay the bias section out
 * as backward and forward matrices, and extractors for rows, columns and diagonals. It also
 * provides row normalization, medians and trace logging. All matrix helpers share one convention:
 * a negative cell means no measurement. The builders fill unused cells with -1, and the
 * extractors, normalization and logging skip every cell below zero.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace Calibration
{
    internal static class CalibrationUtils
    {
        public static float GetBias( byte[] bytes, int offset )
        {
            // Reads an unsigned little-endian 16-bit value in units of 1/256, so bytes 0x80, 0x01
            // give 384 / 256 = 1.5.
            return ( bytes[ offset ] | ( bytes[ offset + 1 ] << 8 ) ) / 256f;
        }

        public static short GetInt16( byte[] bytes, int offset )
        {
            // The high byte goes through sbyte so the result keeps its sign, and bytes 0xFE, 0xFF
            // give -2.
            return (short)( bytes[ offset ] | ( (sbyte)bytes[ offset + 1 ] << 8 ) );
        }

        public static ushort GetUInt16( byte[] bytes, int offset )
        {
            return (ushort)( bytes[ offset ] | ( bytes[ offset + 1 ] << 8 ) );
        }

        /// <summary>
        /// Divides measured cells in place. A row index past the matrix leaves it unchanged.
        /// </summary>
        public static void NormalizeRow( float[,] matrix, float rowAvg, int row )
        {
            if ( matrix.GetLength( 0 ) > row )
            {
                for ( int col = 0; col < matrix.GetLength( 1 ); col++ )
                {
                    if ( matrix[ row, col ] >= 0 )
                    {
                        matrix[ row, col ] /= rowAvg;
                    }
                }
            }
        }

        public static List<float> GetRowValues( float[,] matrix, int row )
        {
            var rowValues = new List<float>();
            if ( matrix.GetLength( 0 ) > row )
            {
                for ( int col = 0; col < matrix.GetLength( 1 ); col++ )
                {
                    if ( matrix[ row, col ] >= 0 )
                    {
                        rowValues.Add( matrix[ row, col ] );
                    }
                }
            }
            return rowValues;
        }

        public static List<float> GetColValues( float[,] matrix, int col )
        {
            var colValues = new List<float>();
            if ( matrix.GetLength( 1 ) > col )
            {
                for ( int row = 0; row < matrix.GetLength( 0 ); row++ )
                {
                    if ( matrix[ row, col ] >= 0 )
                    {
                        colValues.Add( matrix[ row, col ] );
                    }
                }
            }
            return colValues;
        }

        /// <summary>
        /// Walks a diagonal: column pd at row 0, pd + 1 at row 1 and so on. Columns outside the
        /// matrix and unmeasured cells are skipped.
        /// </summary>
        public static List<float> GetPdValuesFwd( float[,] forward, int pd )
        {
            var values = new List<float>();
            for ( int row = 0; row < forward.GetLength( 0 ); row++ )
            {
                if ( forward.GetLength( 1 ) > pd && pd >= 0 && forward[ row, pd ] >= 0 )
                {
                    values.Add( forward[ row, pd ] );
                }
                pd++;
            }
            return values;
        }

        /// <summary>
        /// Walks the opposite diagonal and decrements before the first read, so row r uses column
        /// pd - r - 1. With pd 0 the list is empty.
        /// </summary>
        public static List<float> GetPdValuesBack( float[,] backward, int pd )
        {
            var values = new List<float>();
            for ( int row = 0; row < backward.GetLength( 0 ); row++ )
            {
                pd--;
                if ( backward.GetLength( 1 ) > pd && pd >= 0 && backward[ row, pd ] >= 0 )
                {
                    values.Add( backward[ row, pd ] );
                }
            }
            return values;
        }

        public static void LogMatrix( float[,] matrix )
        {
            for ( int row = 0; row < matrix.GetLength( 0 ); row++ )
            {
                Trace.Write( string.Format( "\n  Row {0}: ", row ) );
                for ( int col = 0; col < matrix.GetLength( 1 ); col++ )
                {
                    if ( matrix[ row, col ] >= 0 )
                        Trace.Write( string.Format( "{0:00.00}  ", matrix[ row, col ] ) );
                    else
                        Trace.Write( "       " );
                }
            }
        }

        /// <summary>
        /// Returns the value as a percentage of limit. A zero limit returns 0 instead of dividing.
        /// </summary>
        public static float ToPercent( float value, float limit )
        {
            if ( limit.CompareTo( 0 ) == 0 )
            {
                return 0;
            }
            return ( value * 100f ) / limit;
        }

        public static float IntArrayMedian( int[] array )
        {
            var orderedSet = array.OrderByDescending( c => c ).ToArray();
            int count = array.Count();
            if ( count == 0 )
            {
                return 0;
            }
            if ( count % 2 != 0 )
            {
                return orderedSet[ count / 2 ];
            }
            count /= 2;
            return ( orderedSet[ count ] + orderedSet[ count - 1 ] ) / 2f;
        }

        /// <summary>
        /// Sorts a copy in descending order and takes the middle element, or the mean of the middle
        /// two for an even count, so 3, 9, 5, 1 gives (5 + 3) / 2 = 4. An empty array returns 0.
        /// </summary>
        public static float FloatArrayMedian( float[] array )
        {
            var orderedSet = array.OrderByDescending( c => c ).ToArray();
            int count = array.Count();
            if ( count == 0 )
            {
                return 0;
            }
            if ( count % 2 != 0 )
            {
                return orderedSet[ count / 2 ];
            }
            count /= 2;
            return ( orderedSet[ count ] + orderedSet[ count - 1 ] ) / 2f;
        }

        /// <summary>
        /// Averages only positive entries, leaving out zeros and -1 markers. With no positive entry
        /// the average is 0 / 0 and prints as NaN.
        /// </summary>
        public static void LogFloatArray( float[] array, string title )
        {
            Trace.Write( string.Format( "\n{0,13}: ", title ) );

            float avg = 0;
            int count = 0;
            foreach ( var v in array )
            {
                if ( v > 0 )
                {
                    avg += v;
                    count++;
                    Trace.Write( string.Format( "{0:00.00}  ", v ) );
                }
                else
                    Trace.Write( "       " );

            }
            Trace.Write( string.Format( ", Avg: {0:00.00} ", avg / count ) );
        }

        /// <summary>
        /// Row 0 is never filled. Row r, column c reads the value at byte 2r + c * rows * 2, and
        /// only columns 0 to cols - r - 1 are filled, so each row is one shorter than the one
        /// before. With 7 rows and 16 columns, row 1 fills columns 0 to 14 and row 6 fills columns
        /// 0 to 9.
        /// </summary>
        public static float[,] GetBackMatrix( byte[] data, int rows, int cols )
        {
            var backward = new float[ rows, cols ];
            for ( int row = 0; row < rows; row++ )
            {
                for ( int col = 0; col < cols; col++ )
                {
                    backward[ row, col ] = -1;
                }
            }
            for ( int row = 1; row < rows; row++ )
            {
                var pd = row * 2;
                for ( int led = 0; led < cols - row; led++ )
                {
                    backward[ row, led ] = GetBias( data, pd + ( led * rows * 2 ) );
                }
            }
            return backward;
        }

        /// <summary>
        /// Works like GetBackMatrix but counts from the end of data: row r, column c reads byte
        /// length - 2 - 2r - (cols - 1 - c) * rows * 2, filled only for columns r to cols - 1. With
        /// the 378-byte section and 17 columns, row 1, column 16 is byte 374 and row 1, column 1 is
        /// byte 164.
        /// </summary>
        public static float[,] GetFwdMatrix( byte[] data, int rows, int cols )
        {
            var forward = new float[ rows, cols ];
            for ( int row = 0; row < rows; row++ )
            {
                for ( int col = 0; col < cols; col++ )
                {
                    forward[ row, col ] = -1;
                }
            }
            for ( int row = 1; row < rows; row++ )
            {
                var pd = data.Count() - 2 - row * 2;
                for ( int led = row; led < cols; led++ )
                {
                    forward[ row, led ] = GetBias( data, pd - ( ( cols - 1 - led ) * rows * 2 ) );
                }
            }
            return forward;
        }
    }
}
