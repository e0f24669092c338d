/*
 * Collects recorder providers in a locked list and answers GetRecorders with one flat snapshot of
 * all their recorders. Adding a provider, or removing one that was present, raises
 * RecordersChanged so that listeners can ask again.
 */
namespace Aldatro.Workbench.Framework.Model.Recordings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// Keeps the recorder providers that have added themselves and gives their recorders.
    /// </summary>
    [Export(typeof(IRecorderServices))]
    public class RecorderServices : IRecorderServices
    {
        private readonly List<IRecorderProvider> recorderProviders = new List<IRecorderProvider>();

        public event EventHandler RecordersChanged;

        public IEnumerable<IRecorder> GetRecorders()
        {
            lock (this.recorderProviders)
            {
                // ToArray runs inside the lock, so the providers are fully enumerated before
                // another thread can change the list.
                return this.recorderProviders.SelectMany(p => p.GetRecorders()).ToArray();
            }
        }

        public void AddRecorderProvider(IRecorderProvider recorderProvider)
        {
            lock (this.recorderProviders)
            {
                // Duplicates are not checked: a provider added twice has its recorders listed
                // twice.
                this.recorderProviders.Add(recorderProvider);
            }

            // Raised after the lock is released, so handlers run without holding it.
            this.RecordersChanged.Raise(this);
        }

        public void RemoveRecorderProvider(IRecorderProvider recorderProvider)
        {
            lock (this.recorderProviders)
            {
                // Removing a provider that isn't in the list changes nothing and raises no event.
                if (!this.recorderProviders.Remove(recorderProvider))
                    return;
            }

            this.RecordersChanged.Raise(this);
        }
    }
}
