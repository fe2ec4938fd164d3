namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    using System.Collections.Generic;
    using CALREFEN.Common;
    
    /// <summary>
    /// Data of one move: its axis targets, its measurement points and the digital I/O states around
    /// it.
    /// </summary>
    [Serializable]
    public class Move : IUnique
    {
        public Move()
        {
            // Each new move gets its own id, so moves can be told apart even when their contents
            // are equal.
            this.UniqueID = Guid.NewGuid();
            this.MeasurementPoints = new MeasurementPointCollection();
            // Capacity 2 because the legacy conversion reads axis 0 and axis 1 of every move after
            // the first.
            this.PositioningTasks = new List<PositioningTask>(2);
            // -1 means no major axis is set.
            this.MajorAxisIndex = -1;
        }

        #region Properties
        /// <summary>
        /// Major Axis Index in MoveCommand, if -1 no Major Axis is set in Transverse has to move 
        /// </summary>
        public int MajorAxisIndex { get; set; }

        public uint DelayBeforeMs { get; set; }

        /// <summary>
        /// Gets a unique id attribute for this data object.
        /// </summary>
        public Guid UniqueID { get; set; }

        /// <summary>
        /// Index for identifying structure. For some GUIs this is needed.
        /// </summary>
        public int Index { get; set; }

        public DigitalInputChannelState StartCondition { get; set; }

        public DigitalOutputChannelState EndAction { get; set; }

        public List<PositioningTask> PositioningTasks { get; set; }

        public MeasurementPointCollection MeasurementPoints { get; set; }

        public double StartTimeMs { get; set; }
        public double EndTimeMs { get; set; }

        #endregion

        /// <summary>
        /// Produces text such as "Move 3 (guid) to [10;250]", with task end positions joined by ';'
        /// in task order.
        /// </summary>
        public override string ToString()
        {
            string s = string.Format("Move {0} ({1}) to [", Index, UniqueID);
            int i = 0;
            
            foreach (PositioningTask pTask in PositioningTasks)
            {
                s += (i == 0) ? pTask.EndPosition.ToString() : ";"+ pTask.EndPosition.ToString();
                i++;
            }
            s += "]";
            return s;
        }
    }
}
