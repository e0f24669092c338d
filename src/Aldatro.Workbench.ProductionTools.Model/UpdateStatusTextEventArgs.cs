/*
 * Event data pairing a status message with a WPF Color; both get-only properties are fixed at
 * construction.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;
    using System.Windows.Media;

    public class UpdateStatusTextEventArgs : EventArgs
    {
        public UpdateStatusTextEventArgs(string text, Color color)
        {
            Text = text;
            Color = color;
        }

        /// <summary>
        /// Stored as passed, so it may be null or empty.
        /// </summary>
        public string Text { get; }

        public Color Color { get; }
    }
}
