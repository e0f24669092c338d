/*
 * Decodes one fixed-size calibration byte block and grades it against limits the caller supplies.
 * The constructor reads identity fields from the 16-byte header and then calls parseData.
 * parseData builds a backward and a forward matrix from the bias section, scales each row by the
 * shared average of that row across both matrices, and averages the result per LED and per PD into
 * six fields. It also reads noise and position offsets from the grading section and recenters the
 * offsets on their median. Evaluate only reads these fields, so it relies on parseData having run.
 * When the block is shorter than CALIBRATIONSIZE the fields stay null or zero, and Evaluate
 * reports that data as missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


namespace Calibration
{
    public class Calibration21 : CalibrationBase
    {
        /// <summary>
        /// The forward matrix gets LED_COUNT columns but the backward matrix gets LED_COUNT - 1, so
        /// column 16 exists only in forward.
        /// </summary>
        const int LED_COUNT = 17;
        const int PD_COUNT = 17;
        const int NB_LED_POS_MEASURED = 17;
        const int PD_OFFSET_COUNT = 10;
        const int HOTSPOT_COUNT = 10;
        /// <summary>
        /// The bias section holds ROWS * ROWLEN little-endian 16-bit values, 7 * 27 * 2 = 378
        /// bytes. Each 14-byte group carries one value per row.
        /// </summary>
        const int ROWS = 7;
        const int ROWLEN = 27;
        const int HEADERSIZE = 16;
        const int UNBIASSIZE = ROWS * ROWLEN * 2;
        const int HOTSPOTSIZE = 952;
        const int GRADINGSIZE = 142;

        /// <summary>
        /// Total block length is 16 + 378 + 952 + 142 = 1488 bytes. The factory refuses anything
        /// shorter, and parseData decodes nothing below this size.
        /// </summary>
        public const int CALIBRATIONSIZE = HEADERSIZE + UNBIASSIZE + HOTSPOTSIZE + GRADINGSIZE;

        /// <summary>
        /// The sections start at fixed offsets in the block: bias at byte 16, hotspot at byte 394,
        /// grading at byte 1346.
        /// </summary>
        private const int UNBIASOFFSET = HEADERSIZE;
        private const int HOTSPOTOFFSET = HEADERSIZE + UNBIASSIZE;
        private const int GRADINGOFFSET = HEADERSIZE + UNBIASSIZE + HOTSPOTSIZE;

        /// <summary>
        /// Holds signal values per row and LED column, scaled by row averages. Cells with no
        /// measurement hold -1, and every consumer skips negative cells. Both matrices stay null
        /// until parseData decodes a full-length block.
        /// </summary>
        private float[,] backward;
        private float[,] forward;
        /// <summary>
        /// Holds 17 per-PD noise values, each read as an unsigned 16-bit number divided by 256.
        /// </summary>
        private float[] pdNoise;
        /// <summary>
        /// Holds LED position offsets with the median removed and divided by 10. Evaluate prints
        /// them in mm.
        /// </summary>
        private float[] ledOffset;

        /// <summary>
        /// PD X offsets here and PD Y offsets below have 10 entries each and are handled like
        /// ledOffset. Evaluate labels entry i as PD i + 4.
        /// </summary>
        private float[] pdXOffset;

        private float[] pdYOffset;
        /// <summary>
        /// These hold averages per LED and per PD of the scaled values: Fwd from forward, Back from
        /// backward, and the plain ones from both combined. They are allocated here so they read as
        /// zero when parseData skips decoding.
        /// </summary>
        private readonly float[] ledAvg = new float[ LED_COUNT ];
        private readonly float[] ledAvgFwd = new float[ LED_COUNT ];
        private readonly float[] ledAvgBack = new float[ LED_COUNT ];
        private readonly float[] pdAvgFwd = new float[ PD_COUNT ];
        private readonly float[] pdAvgBack = new float[ PD_COUNT ];
        private readonly float[] pdAvg = new float[ PD_COUNT ];

        public Calibration21( byte[] calibrationBytes ) : base( calibrationBytes )
        {
            // Bytes 0 and 1 are the format and version that the factory checked, and byte 2 is the
            // product. Byte 3 packs a type in its high nibble and a technology code in its low
            // nibble, so 0x12 gives type 1 and code 2.
            product = calibrationBytes[2];

            int type = calibrationBytes[3] >> 4;
            if ( type == 1 )
            {
                maker = "Aldatro";
            }
            else
            {
                maker = "TBD";
            }

            // A low nibble other than 1 or 2 falls to the default text.
            switch ( calibrationBytes[3] & 0xf )
            {
                default : technology = "TBD";  break;
                case 1 : technology = "Air R1"; break;
                case 2 : technology = "Air R2"; break;
            }
            // Serial number and creation time are 32-bit values at bytes 4 and 8, in the machine's
            // byte order. GetDateCreated treats dateCreated as seconds since 1970.
            serialNumber = BitConverter.ToUInt32( calibrationBytes, 4 );
            dateCreated  = BitConverter.ToUInt32( calibrationBytes, 8 );

            // This must run last, because it fills the matrix and average fields that Evaluate
            // reads.
            parseData();
        }

        /// <summary>
        /// Runs each check only when its key is in limits, so an empty dictionary returns true with
        /// no output. A check whose data is absent fails. Each value over its limit sends a line to
        /// outDelegate and clears pass, but the loops keep going so that every failure is reported.
        /// With Verbose set, passing values are reported too. Trace receives every value either
        /// way.
        /// </summary>
        public override bool Evaluate( outputDelegate outDelegate, Dictionary<string, float> limits, bool Verbose )
        {
            bool pass = true;

            if ( limits.ContainsKey( "noiseLimit" ) )
            {
                // An empty array counts as missing, the same as null.
                if ( pdNoise != null && pdNoise.Count() > 0 )
                {
                    Trace.Write( "\n--- PD noise ---" );
                    outDelegate( "--- PD noise ---" );
                    // These PD indices get a limit 20% above noiseLimit. With noiseLimit 10, PD 2
                    // passes up to 12, while PD 3 fails above 10.
                    List<int> extended = new List<int>();
                    extended.Add( 0 );
                    extended.Add( 1 );
                    extended.Add( 2 );
                    extended.Add( 6 );
                    extended.Add( 8 );
                    extended.Add( 16 );

                    for ( int i = 0; i < pdNoise.Count(); i++ )
                    {
                        var limit = limits[ "noiseLimit" ] * ( extended.Contains( i ) ? 1.2f : 1f );
                        Trace.Write( string.Format( "\n  Noise {0}: {1:0.00} limit {2:0.00}", i, pdNoise[ i ], limit ) );
                        if ( pdNoise[ i ] > limit )
                        {
                            // ToPercent gives the value as a share of the limit, so a noise of 13
                            // against a limit of 12 reads as about 108.33%.
                            outDelegate( string.Format( "PD: {0} noise deviation {1:0.00}% over limit(=100%)", i, CalibrationUtils.ToPercent( pdNoise[ i ], limit ) ) );
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "PD: {0} noise deviation {1:0.00}%", i, CalibrationUtils.ToPercent( pdNoise[ i ], limit ) ) );
                        }
                    }
                }
                else
                {
                    Trace.Write( "\nPD noise data missing" );
                    outDelegate( "PD noise data missing" );
                    pass = false;
                }
            }

            if ( limits.ContainsKey( "ledXLimit" ) )
            {
                if ( ledOffset != null && ledOffset.Count() > 0 )
                {
                    Trace.Write( "\n--- LED X Deviation from X median ---" );
                    outDelegate( "--- LED X Deviation from X median ---" );

                    float limit = limits[ "ledXLimit" ];
                    for ( int i = 0; i < ledOffset.Count(); i++ )
                    {
                        Trace.Write( string.Format( "\n  LED {0} X: {1:0.00}mm limit {2:0.00}mm", i, ledOffset[ i ], limit ) );
                        // The test uses the absolute offset, so -0.6 fails a 0.5 limit. The
                        // printed percentage keeps its sign and reads -120%.
                        if ( Math.Abs( ledOffset[ i ] ) > limit )
                        {
                            outDelegate( string.Format( "LED {0} X deviation from median {2:0}% ({1:0.00}mm) over limit(=100%)", i, ledOffset[ i ], CalibrationUtils.ToPercent( ledOffset[ i ], limit ) ) );
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "LED {0} X deviation from median {2:0}% ({1:0.00}mm)", i, ledOffset[ i ], CalibrationUtils.ToPercent( ledOffset[ i ], limit ) ) );
                        }
                    }
                }
                else
                {
                    Trace.Write( "\nLED offset data missing" );
                    outDelegate( "LED offset data missing" );
                    pass = false;
                }
            }

            if ( limits.ContainsKey( "pdXLimit" ) )
            {
                if ( pdXOffset != null && pdXOffset.Count() > 0 )
                {
                    Trace.Write( "\n--- PD X Deviation from X median ---" );
                    outDelegate( "--- PD X Deviation from X median ---" );

                    float limit = limits[ "pdXLimit" ];
                    for ( int i = 0; i < pdXOffset.Count(); i++ )
                    {
                        // The printed PD number is the array index plus 4, so pdXOffset[0] appears
                        // as PD 4.
                        Trace.Write( string.Format( "\n  PD {0} X: {1:0.00}mm limit {2:0.00}mm", i + 4, pdXOffset[ i ], limit ) );
                        if ( Math.Abs( pdXOffset[ i ] ) > limit )
                        {
                            outDelegate( string.Format( "PD {0} X deviation from median {2:0}% ({1:0.00}mm) over limit(=100%)", i + 4, pdXOffset[ i ], CalibrationUtils.ToPercent( pdXOffset[ i ], limit ) ) );
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "PD {0} X deviation from median {2:0}% ({1:0.00}mm)", i + 4, pdXOffset[ i ], CalibrationUtils.ToPercent( pdXOffset[ i ], limit ) ) );
                        }
                    }
                }
                else
                {
                    Trace.Write( "\nPD X offset data missing" );
                    outDelegate( "PD X offset data missing" );
                    pass = false;
                }
            }

            if ( limits.ContainsKey( "pdYLimit" ) )
            {
                if ( pdYOffset != null && pdYOffset.Count() > 0 )
                {
                    Trace.Write( "\n--- PD Y Deviation from Y median ---" );
                    outDelegate( "--- PD Y Deviation from Y median ---" );

                    float limit = limits[ "pdYLimit" ];
                    for ( int i = 0; i < pdYOffset.Count(); i++ )
                    {
                        Trace.Write( string.Format( "\n  PD {0} Y: {1:0.00}mm limit {2:0.00}mm", i + 4, pdYOffset[ i ], limit ) );
                        if ( Math.Abs( pdYOffset[ i ] ) > limit )
                        {
                            outDelegate( string.Format( "PD {0} Y deviation from median {2:0}% ({1:0.00}mm) over limit(=100%)", i + 4, pdYOffset[ i ], CalibrationUtils.ToPercent( pdYOffset[ i ], limit ) ) );
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "PD {0} Y deviation from median {2:0}% ({1:0.00}mm)", i + 4, pdYOffset[ i ], CalibrationUtils.ToPercent( pdYOffset[ i ], limit ) ) );
                        }
                    }
                }
                else
                {
                    Trace.Write( "\nPD Y offset data missing" );
                    outDelegate( "PD Y offset data missing" );
                    pass = false;
                }
            }

            if ( limits.ContainsKey( "pdDeviation" ) )
            {
                // Only the matrices are checked, because the average arrays are never null. They
                // hold zeros when parsing was skipped.
                if ( backward != null && forward != null )
                {
                    Trace.Write( "\n--- PD Sensitivity ---" );
                    outDelegate( "--- PD Sensitivity ---" );

                    float limit = limits[ "pdDeviation" ];
                    // Without pdOpenShort the threshold is -1. Any reading over limit then also
                    // exceeds it and gets the open-or-short wording.
                    float openShort = limits.ContainsKey( "pdOpenShort" ) ? limits[ "pdOpenShort" ] : -1f;

                    // The averages are ratios to row means, so limit uses the same scale. With
                    // limit 1.3, a PD averaging 1.35 fails. A PD with no measured cells averages 0
                    // and passes any positive limit.
                    for ( int i = 0; i < pdAvg.Count(); i++ )
                    {
                        Trace.Write( string.Format( "\n  PD {0} avg: {1:00.000} limits {2:00.00}, {3:00.00}", i, pdAvg[ i ], limit, openShort ) );
                        Trace.Write( string.Format( "\n  PD {0} Fwd avg: {1:00.000} limits {2:00.00}, {3:00.00}", i, pdAvgFwd[ i ], limit, openShort ) );
                        Trace.Write( string.Format( "\n  PD {0} Back avg: {1:00.000} limits {2:00.00}, {3:00.00}", i, pdAvgBack[ i ], limit, openShort ) );

                        // The combined, forward and backward averages are judged separately, so
                        // one PD can add up to three failure lines.
                        if ( pdAvg[ i ] > limit )
                        {
                            if ( pdAvg[ i ] > openShort )
                            {
                                outDelegate( string.Format( "PD {0} deviation {1:0.00}% much over limit(=100%) open or short?", i, CalibrationUtils.ToPercent( pdAvg[ i ], limit ) ) );
                            }
                            else
                            {
                                outDelegate( string.Format( "PD {0} deviation {1:0.00}% over limit(=100%)", i, CalibrationUtils.ToPercent( pdAvg[ i ], limit ) ) );
                            }
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "PD {0} deviation {1:0.00}%", i, CalibrationUtils.ToPercent( pdAvg[ i ], limit ) ) );
                        }

                        if ( pdAvgFwd[ i ] > limit )
                        {
                            if ( pdAvgFwd[ i ] > openShort )
                            {
                                outDelegate( string.Format( "PD {0} forward deviation {1:0.00}% much over limit(=100%) open or short?", i, CalibrationUtils.ToPercent( pdAvgFwd[ i ], limit ) ) );
                            }
                            else
                            {
                                outDelegate( string.Format( "PD {0} forward deviation {1:0.00}% over limit(=100%)", i, CalibrationUtils.ToPercent( pdAvgFwd[ i ], limit ) ) );
                            }
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "PD {0} forward deviation {1:0.00}%", i, CalibrationUtils.ToPercent( pdAvgFwd[ i ], limit ) ) );
                        }

                        if ( pdAvgBack[ i ] > limit )
                        {
                            if ( pdAvgBack[ i ] > openShort )
                            {
                                outDelegate( string.Format( "PD {0} backward deviation {1:0.00}% much over limit(=100%) open or short?", i, CalibrationUtils.ToPercent( pdAvgBack[ i ], limit ) ) );
                            }
                            else
                            {
                                outDelegate( string.Format( "PD {0} backward deviation {1:0.00}% over limit(=100%)", i, CalibrationUtils.ToPercent( pdAvgBack[ i ], limit ) ) );
                            }
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "PD {0} backward deviation {1:0.00}%", i, CalibrationUtils.ToPercent( pdAvgBack[ i ], limit ) ) );
                        }
                    }
                }
                else
                {
                    Trace.Write( "\nPD gain deviation data missing" );
                    outDelegate( "PD gain deviation data missing" );
                    pass = false;
                }
            }

            if ( limits.ContainsKey( "ledDeviation" ) )
            {
                // This check uses the same matrix null test as the PD check. Once parsed,
                // ledAvgBack[16] is always 0, because backward has only 16 columns.
                if ( backward != null && forward != null )
                {
                    Trace.Write( "\n--- LED Signal strength ---" );
                    outDelegate( "--- LED Signal strength ---" );

                    float limit = limits[ "ledDeviation" ];
                    // This falls back to -1 the same way as pdOpenShort, so without ledOpen every
                    // over-limit LED gets the open-or-short wording.
                    float ledOpen = limits.ContainsKey( "ledOpen" ) ? limits[ "ledOpen" ] : -1f;

                    for ( int i = 0; i < ledAvg.Count(); i++ )
                    {
                        Trace.Write( string.Format( "\n  LED {0} avg: {1:00.000} limits {2:00.00}, {3:00.00}", i, ledAvg[ i ], limit, ledOpen ) );
                        Trace.Write( string.Format( "\n  LED {0} Fwd avg: {1:00.000} limits {2:00.00}, {3:00.00}", i, ledAvgFwd[ i ], limit, ledOpen ) );
                        Trace.Write( string.Format( "\n  LED {0} Back avg: {1:00.000} limits {2:00.00}, {3:00.00}", i, ledAvgBack[ i ], limit, ledOpen ) );

                        if ( ledAvg[ i ] > limit )
                        {
                            if ( ledAvg[ i ] > ledOpen )
                            {
                                outDelegate( string.Format( "LED {0} deviation {1:0.00}% much over limit(=100%) open or short?", i, CalibrationUtils.ToPercent( ledAvg[ i ], limit ) ) );
                            }
                            else
                            {
                                outDelegate( string.Format( "LED {0} deviation {1:0.00}% over limit(=100%)", i, CalibrationUtils.ToPercent( ledAvg[ i ], limit ) ) );
                            }
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "LED {0} deviation {1:0.00}%", i, CalibrationUtils.ToPercent( ledAvg[ i ], limit ) ) );
                        }

                        if ( ledAvgFwd[ i ] > limit )
                        {
                            if ( ledAvgFwd[ i ] > ledOpen )
                            {
                                outDelegate( string.Format( "LED {0} forward deviation {1:0.00}% much over limit(=100%) open or short?", i, CalibrationUtils.ToPercent( ledAvgFwd[ i ], limit ) ) );
                            }
                            else
                            {
                                outDelegate( string.Format( "LED {0} forward deviation {1:0.00}% over limit(=100%)", i, CalibrationUtils.ToPercent( ledAvgFwd[ i ], limit ) ) );
                            }
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "LED {0} forward deviation {1:0.00}%", i, CalibrationUtils.ToPercent( ledAvgFwd[ i ], limit ) ) );
                        }

                        if ( ledAvgBack[ i ] > limit )
                        {
                            if ( ledAvgBack[ i ] > ledOpen )
                            {
                                outDelegate( string.Format( "LED {0} backward deviation {1:0.00}% much over limit(=100%) open or short?", i, CalibrationUtils.ToPercent( ledAvgBack[ i ], limit ) ) );
                            }
                            else
                            {
                                outDelegate( string.Format( "LED {0} backward deviation {1:0.00}% over limit(=100%)", i, CalibrationUtils.ToPercent( ledAvgBack[ i ], limit ) ) );
                            }
                            pass = false;
                        }
                        else if ( Verbose )
                        {
                            outDelegate( string.Format( "LED {0} backward deviation {1:0.00}%", i, CalibrationUtils.ToPercent( ledAvgBack[ i ], limit ) ) );
                        }
                    }
                }
                else
                {
                    Trace.Write( "\nLED gain deviation data missing" );
                    outDelegate( "LED gain deviation data missing" );
                    pass = false;
                }
            }

            return pass;
        }

        /// <summary>
        /// Returns true only when all four serial bytes (4 to 7) are 0xFF. No other field is
        /// consulted.
        /// </summary>
        public override bool IsDefault()
        {
            if ( serialNumber != UInt32.MaxValue )
            {
                return false;
            }

            return true;
        }

        private void parseData()
        {
            // A block shorter than 1488 bytes is left undecoded, and every derived field keeps its
            // initial null or zero value.
            if ( rawData.Length >= CALIBRATIONSIZE )
            {
                // Copies the 378-byte bias section so the matrix builders can address it from
                // offset 0, and the forward builder from its end.
                byte[] biasData = rawData.Skip( UNBIASOFFSET ).Take( UNBIASSIZE ).ToArray();

                // Backward is 7 x 16 and is read from the start of the section. Forward is 7 x 17
                // and is read from its end. Row 0 of both stays -1.
                backward = CalibrationUtils.GetBackMatrix( biasData, ROWS, LED_COUNT - 1 );
                forward = CalibrationUtils.GetFwdMatrix( biasData, ROWS, PD_COUNT );

                Trace.Write( "\nBackward:" );
                CalibrationUtils.LogMatrix( backward );
                Trace.Write( "\nForward:" );
                CalibrationUtils.LogMatrix( forward );

                // Normalize for row avg
                for ( int j = 0; j < ROWS; j++ )
                {
                    // Merges the measured cells of both matrices so they share one average; values
                    // 2, 4 and 6 average 4 and become 0.5, 1 and 1.5. Row 0 has no cells and is
                    // skipped, which avoids averaging an empty list. If every cell in a row is 0,
                    // the cells become NaN, and later filters drop them because NaN >= 0 is false.
                    List<float> rowValues = CalibrationUtils.GetRowValues( backward, j );
                    rowValues.AddRange( CalibrationUtils.GetRowValues( forward, j ) );
                    if ( rowValues.Count > 0 )
                    {
                        float rowAvg = rowValues.Average();
                        CalibrationUtils.NormalizeRow( backward, rowAvg, j );
                        CalibrationUtils.NormalizeRow( forward, rowAvg, j );
                    }
                }

                Trace.Write( "\nBackward:" );
                CalibrationUtils.LogMatrix( backward );
                Trace.Write( "\nForward:" );
                CalibrationUtils.LogMatrix( forward );

                // LED i is column i of each matrix. The averages fall back to 0 when no cell is
                // measured.
                for ( int i = 0; i < LED_COUNT; i++ )
                {
                    List<float> fwdValues = CalibrationUtils.GetColValues( forward, i );
                    List<float> backValues = CalibrationUtils.GetColValues( backward, i );
                    // ledAvgBack must be computed before backValues is extended with the forward
                    // values on the next lines.
                    ledAvgFwd[ i ] = fwdValues.Count > 0 ? fwdValues.Average() : 0f;
                    ledAvgBack[ i ] = backValues.Count > 0 ? backValues.Average() : 0f;
                    backValues.AddRange( fwdValues );
                    ledAvg[ i ] = backValues.Count > 0 ? backValues.Average() : 0f;

                    // PD i lies on a diagonal, not a column: forward row r uses column i + r, and
                    // backward row r uses column i - r - 1. For i = 2, forward rows 1 to 6 use
                    // columns 3 to 8, and backward contributes only row 1, column 0.
                    fwdValues = CalibrationUtils.GetPdValuesFwd( forward, i );
                    backValues = CalibrationUtils.GetPdValuesBack( backward, i );
                    pdAvgFwd[ i ] = fwdValues.Count > 0 ? fwdValues.Average() : 0f;
                    pdAvgBack[ i ] = backValues.Count > 0 ? backValues.Average() : 0f;

                    backValues.AddRange( fwdValues );
                    pdAvg[ i ] = backValues.Count > 0 ? backValues.Average() : 0f;
                }

                CalibrationUtils.LogFloatArray( ledAvgBack, "ledAvgBack" );
                CalibrationUtils.LogFloatArray( ledAvgFwd, "ledAvgFwd" );
                CalibrationUtils.LogFloatArray( ledAvg, "ledAvg" );
                CalibrationUtils.LogFloatArray( pdAvgBack, "pdAvgBack" );
                CalibrationUtils.LogFloatArray( pdAvgFwd, "pdAvgFwd" );
                CalibrationUtils.LogFloatArray( pdAvg, "pdAvg" );

                // The first two bytes of the grading section are skipped. The reads that follow
                // are 17 noise values, 17 LED offsets, then 10 PD X and 10 PD Y offsets, two bytes
                // each, ending at byte 110 of 142.
                byte[] gradingData = rawData.Skip( GRADINGOFFSET ).Take( GRADINGSIZE ).ToArray();
                int offset = 2;

                pdNoise = new float[ PD_COUNT ];
                for ( int i = 0; i < PD_COUNT; i++ )
                {
                    // The raw value is scaled by 1/256, so 640 gives a noise of 2.5.
                    pdNoise[ i ] = CalibrationUtils.GetUInt16( gradingData, offset ) / 256f;
                    offset += 2;
                }

                ledOffset = new float[ NB_LED_POS_MEASURED ];
                for ( int i = 0; i < ledOffset.Length; i++ )
                {
                    ledOffset[ i ] = CalibrationUtils.GetInt16( gradingData, offset );
                    offset += 2;
                }
                // The median is taken over all 17 raw signed values before any entry changes,
                // which makes it the 9th largest.
                var median = CalibrationUtils.FloatArrayMedian( ledOffset );
                Trace.Write( string.Format( "\nLED X median: {0:00.000}", median ) );
                for ( int i = 0; i < ledOffset.Length; i++ )
                {
                    // Recenters each value on the median and divides by 10, so raw 125 with median
                    // 100 gives 2.5.
                    ledOffset[ i ] = ( ledOffset[ i ] - median ) / 10.0f;
                }

                pdXOffset = new float[ PD_OFFSET_COUNT ];
                for ( int i = 0; i < pdXOffset.Length; i++ )
                {
                    pdXOffset[ i ] = CalibrationUtils.GetInt16( gradingData, offset );
                    offset += 2;
                }
                // With ten values, the median is the mean of the 5th and 6th largest.
                median = CalibrationUtils.FloatArrayMedian( pdXOffset );
                Trace.Write( string.Format( "\nPD X median: {0:00.000}", median ) );
                for ( var i = 0; i < pdXOffset.Length; i++ )
                {
                    pdXOffset[ i ] = ( pdXOffset[ i ] - median ) / 10.0f;
                }

                pdYOffset = new float[ PD_OFFSET_COUNT ];
                for ( int i = 0; i < pdYOffset.Length; i++ )
                {
                    pdYOffset[ i ] = CalibrationUtils.GetInt16( gradingData, offset );
                    offset += 2;
                }
                median = CalibrationUtils.FloatArrayMedian( pdYOffset );
                Trace.Write( string.Format( "\nPD Y median: {0:00.000}", median ) );
                for ( var i = 0; i < pdYOffset.Length; i++ )
                {
                    pdYOffset[ i ] = ( pdYOffset[ i ] - median ) / 10.0f;
                }
            }
        }
    }
}
