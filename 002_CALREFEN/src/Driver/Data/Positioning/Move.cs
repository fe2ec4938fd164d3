/*
 * Models one step of a positioning path as an array of target axis positions and an array of
 * action positions belonging to that step. Both arrays grow and shrink through ArrayModifier, and
 * each change assigns the returned array back to the field. SortActionPositions reorders the
 * measuring action positions along one axis in the direction of travel. MoveEventArgs wraps a Move
 * for events.
 */
using System;
using System.Text;
using CALREFEN.Common.Utility;
using System.Diagnostics.CodeAnalysis;

namespace CALREFEN.Driver.Data.Positioning
{
    [Serializable]
    public class Move
    {
        private ActionPosition[] _ActionPositions;
        private AxisPosition[] _AxisPositions;

        #region constructor
        /// <summary>
        /// Ctor
        /// </summary>
        public Move() : this(0, 0) { }
        
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="axisPosCount"></param>
        /// <param name="actionPosCount"></param>
        public Move(uint axisPosCount, uint actionPosCount)
        {
            // Every axis gets its own index i and the same fixed default parameters, and every
            // action slot gets a default ActionPosition, so no element is null after construction.
            _AxisPositions = new AxisPosition[axisPosCount];
            _ActionPositions = new ActionPosition[actionPosCount];
            for (int i = 0; i < _AxisPositions.Length; i++)
                _AxisPositions[i] = new AxisPosition(1000, 1000, i, 0, 200);
            for (int i = 0; i < _ActionPositions.Length; i++)
                _ActionPositions[i] = new ActionPosition();
        }
        #endregion

        #region properties
        public AxisPosition[] AxisPositions
        {
            get { return _AxisPositions; }
            set { _AxisPositions = value; }
        }
        public ActionPosition[] ActionPositions
        {
            get { return _ActionPositions; }
            set { _ActionPositions = value; }
        }
        #endregion

        #region methods
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Mv: #Axp:");
            sb.Append(AxisPositions.Length);
            sb.Append(" / #AcP: ");
            sb.Append(ActionPositions.Length);
            return sb.ToString();
        }

        public int AddAxisPosition(AxisPosition position)
        {
            // After appending, the new position's AxisIndex is set to its slot, which is the last
            // index. The method returns the new count.
            AxisPositions = ArrayModifier.AddElement(AxisPositions, position);
            position.AxisIndex = AxisPositions.Length - 1;

            return AxisPositions.Length;
        }

        /// <summary>
        /// Returns the count after removal; checking which indices are valid is left to
        /// ArrayModifier.RemoveElements.
        /// </summary>
        public int RemoveAxisPosition(int[] idx)
        {
            //now remove elements
            _AxisPositions = ArrayModifier.RemoveElements(_AxisPositions, idx);
            return _AxisPositions.Length;
        }

        /// <summary>
        /// IMPORTANT: you can not add the same object reference twice because
        /// double reference to the same object are not Supported by XmlSerializer!
        /// </summary>
        /// <param name="position"></param>
        /// <returns>The new number of action positions.</returns>
        public int AddActionPosition(ActionPosition position)
        {
            ActionPositions = ArrayModifier.AddElement(ActionPositions, position);
            return ActionPositions.Length;
        }

        /// <summary>
        /// IMPORTANT: you can not add the same object reference twice because
        /// double reference to the same object are not Supported by XmlSerializer!
        /// </summary>
        /// <param name="position"></param>
        public void InsertActionPosition(ActionPosition position, int idx)
        {
            ActionPositions = ArrayModifier.InsertElement(ActionPositions, position, idx);
        }

        public int RemoveActionPosition(int[] idx)
        {
            _ActionPositions = ArrayModifier.RemoveElements(_ActionPositions, idx);
            return _ActionPositions.Length;
        }

        /// <summary>
        /// sorts action positions in xy plane
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
                Justification = "Required by design.")]
        public void SortActionPositions(int axisIndex)
        {
            int i, j = 0;
            bool up;

            // An empty action list returns before any index check, so axisIndex is not validated
            // in that case.
            if (_ActionPositions.Length == 0)
                return;
            // Only the first action position's dimension is checked, so later ones must also hold
            // at least axisIndex + 1 values.
            if (_ActionPositions[0].PositionValues.Length < axisIndex + 1)
                throw new ArgumentOutOfRangeException(axisIndex + " not available in ap 0 positions");
            if (_AxisPositions.Length < axisIndex + 1)
                throw new ArgumentOutOfRangeException(axisIndex + " not avaiable in axis positions");

            ActionPosition sec;
            
            //determine how to sort action positions
            up = _AxisPositions[axisIndex].PositionValue > _ActionPositions[0].PositionValues[axisIndex];

            // Bubble sort: each outer pass pushes the largest (or smallest) remaining value to
            // position i. A pair is compared only when the element at j invokes a measurement, so
            // a non-measuring entry is never moved later from its own slot. It can still move one
            // slot earlier when a measuring neighbour swaps with it.
            for (i = _ActionPositions.Length - 1; i > 0; i--)
            {
                for (j = 0; j < i; j++)
                {
                    if (_ActionPositions[j].InvokesMeasurement)
                    {
                        if (up)
                        {
                            if (_ActionPositions[j].PositionValues[axisIndex] > _ActionPositions[j + 1].PositionValues[axisIndex])
                            {
                                sec = _ActionPositions[j];
                                _ActionPositions[j] = _ActionPositions[j + 1];
                                _ActionPositions[j + 1] = sec;
                            }
                        }
                        else
                        {
                            if (_ActionPositions[j].PositionValues[axisIndex] < _ActionPositions[j + 1].PositionValues[axisIndex])
                            {
                                sec = _ActionPositions[j];
                                _ActionPositions[j] = _ActionPositions[j + 1];
                                _ActionPositions[j + 1] = sec;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }

    [Serializable]
    public class MoveEventArgs : EventArgs
    {
        /// <summary>
        /// A default event carries an empty Move with no axis or action positions.
        /// </summary>
        public MoveEventArgs() : this(new Move()) { }
        public MoveEventArgs(Move move)
        {
            Move = move;
        }
        public Move Move { get; set; }
    }
}
