using System.Collections.Generic;

namespace Aldatro.Workbench.Analyzer.Model
{
    public class LedTouchState
    {
        public LedTouchState(int id)
        {
            this.Id = id;
            this.TouchIds = new List<int>();
        }

        /// <summary>
        /// Copies touchIds into a new list, so later changes to the source sequence do not reach
        /// this state. A null sequence throws.
        /// </summary>
        public LedTouchState(int id, IEnumerable<int> touchIds)
        {
            this.Id = id;
            this.TouchIds = new List<int>(touchIds);
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get;  }

        /// <summary>
        /// Gets a list of the touch ids that are matching the LED.
        /// </summary>
        /// <value>
        /// The touch identifiers.
        /// </value>
        public List<int> TouchIds { get; }
    }
}
