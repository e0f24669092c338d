/*
 * Turns a flat offset vector into a grid of HotspotInfo cells. The data is read as two halves of N
 * offsets each, back PDs first and forward PDs second. Neighbouring offsets bound one line's
 * signal indices, which gives N−1 columns. The row count is the largest step between any
 * neighbouring entries.
 */
using System.Linq;

namespace Aldatro.DeviceInterface.Api.Payloads {

    public class SignalsLayout {

        internal SignalsLayout(Vector signalsLayout)  {
            // With no data, the constructor returns early and Hotspots stays null.
            if (signalsLayout.Data == null) {
                return;
            }

            var numSignalLines = signalsLayout.Data.Length / 2;
            int levelSize = signalsLayout.Data.Zip(signalsLayout.Data.Skip(1), (x, y) => y - x).Max();

            this.Hotspots = new HotspotInfo[numSignalLines - 1, levelSize];
            for (int i = 0; i < numSignalLines - 1; i++) {
                var backPdSize = signalsLayout.Data[i + 1] - signalsLayout.Data[i];
                var frontPdSize = signalsLayout.Data[numSignalLines + i + 1] - signalsLayout.Data[numSignalLines + i];

                // Example: Data [0, 2, 5, 5, 6, 9] gives N = 3, levelSize 3 and a 2×3 grid. Cell
                // (1, 2) gets back signal 2 + 2 = 4 and forward signal 6 + 2 = 8, while cell (0,
                // 2) gets neither.
                for (int j = 0; j < levelSize; j++) {
                    this.Hotspots[i, j] = new HotspotInfo(i, j);
                    if (j < backPdSize) {
                        this.Hotspots[i, j].AddBackPd(signalsLayout.Data[i] + j);
                    }

                    if (j < frontPdSize) {
                        this.Hotspots[i, j].AddForwardPd(signalsLayout.Data[numSignalLines + i] + j);
                    }
                }
            }
        }

        public HotspotInfo[,] Hotspots { get; }

        public int Width {
            get {
                return this.Hotspots.GetLength(0);
            }
        }

        public int Height {
            get {
                return this.Hotspots.GetLength(1);
            }
        }
    }
}
