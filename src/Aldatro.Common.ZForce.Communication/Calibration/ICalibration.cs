/*
 * Defines the contract for calibration decoders: identity getters, raw bytes, CSV export and an
 * Evaluate pass against named limits.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Calibration
{
    /// <summary>
    /// Receives each readable result line that Evaluate produces.
    /// </summary>
    public delegate void outputDelegate( string s );

    public interface ICalibration
    {
        bool Evaluate( outputDelegate outDelegate, Dictionary<string, float> limits, bool Verbose );

        DateTime GetDateCreated();
        string GetMaker();
        ushort GetProduct();
        uint GetSerialNumber();
        string GetTechnology();
        string GetInfoString();

        bool IsDefault();

        byte[] GetRawData();

        void WriteCSV( StreamWriter stream );
    }
}
