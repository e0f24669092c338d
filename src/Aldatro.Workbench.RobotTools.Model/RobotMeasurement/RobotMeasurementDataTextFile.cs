namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
    using System.IO;

    /// <summary>
    /// A robot measurement data file: ';'-separated rows, written piece by piece.
    /// </summary>
    public class RobotMeasurementDataTextFile
    {
        private StreamWriter writer;

        /// <summary>
        /// Holds the text of the row in progress so a finished row can be reported through
        /// LastWrittenLine.
        /// </summary>
        private string currentLine = string.Empty;

        /// <summary>
        /// Gets the last completed line.
        /// </summary>
        public string LastWrittenLine { get; private set; }

        /// <summary>
        /// Gets the number of completed lines.
        /// </summary>
        public uint RowIndex { get; private set; }

        /// <summary>
        /// Must be called before any Write. The StreamWriter overwrites an existing
        /// "&lt;name&gt;.csv".
        /// </summary>
        public void CreateFile(string directory, string name)
        {
            writer = new StreamWriter(Path.Combine(directory, name + ".csv"));
        }

        public void Write(string text)
        {
            writer.Write(text);
            currentLine += text;
        }

        public void WriteLine()
        {
            WriteLine(string.Empty);
        }

        /// <summary>
        /// RowIndex counts every finished line, header included. LastWrittenLine holds the row
        /// without its line end.
        /// </summary>
        public void WriteLine(string text)
        {
            Write(text);
            writer.WriteLine();
            LastWrittenLine = currentLine;
            currentLine = string.Empty;
            RowIndex++;
        }

        /// <summary>
        /// A second call does nothing because writer is cleared. Any Write after this throws.
        /// </summary>
        public void Close()
        {
            writer?.Dispose();
            writer = null;
        }
    }
}
