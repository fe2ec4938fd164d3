/*
 * Checks a positioning path of moves for structural errors and for action positions that a move
 * cannot reach in time. It also finds a move's predecessor and its direction of travel on one
 * axis. ValidatePath reports the first structural error as a PathValidatorResult, or null when
 * none is found. CheckActionPositions checks a single move and returns a result with no error
 * fields assigned when it passes. Both lookup helpers locate a move by comparing hash codes, so
 * they act on the first move whose hash code matches. The rounding precision used by ValidatePath
 * lives in a static field shared by all callers.
 */
using System;

namespace CALREFEN.Driver.Data.Positioning
{
    public class PathValidator
    {
        /// <summary>
        /// Action ids whose spacing to the following action position CheckActionPositions checks; a
        /// measure action also needs measureTime, a trigger action needs none.
        /// </summary>
        private const int TriggerActionId = 4;

        private const int MeasureActionId = 1;

        /// <summary>
        /// Decimal places used when ValidatePath compares the first move's action coordinates with
        /// its axis positions; because the field is static, a change through NoOfDigits applies to
        /// every later validation in the process.
        /// </summary>
        private static int _digits = 2;

        public static int NoOfDigits
        {
            get { return _digits; }
            set { _digits = value; }
        }

        /// <summary>
        /// Walks the targets while keeping the previous move; at the first move whose hash code
        /// matches, it compares the previous and the matching position on the given axis. Example:
        /// previous 50 and matching 30 give Decreasing. The first move of a path and an unchanged
        /// position both give Unknown.
        /// </summary>
        public static Direction GetMoveDirection(Path path, Move move, int dimension)
        {
            Move previousMove = null;
            foreach (Move m in path.PositioningTargets)
            {
                if (m.GetHashCode() == move.GetHashCode())
                {
                    if (previousMove == null)
                        return Direction.Unknown;

                    if (previousMove.AxisPositions[dimension].PositionValue > m.AxisPositions[dimension].PositionValue)
                        return Direction.Decreasing;

                    if (previousMove.AxisPositions[dimension].PositionValue < m.AxisPositions[dimension].PositionValue)
                        return Direction.Increasing;

                    if (previousMove.AxisPositions[dimension].PositionValue == m.AxisPositions[dimension].PositionValue)
                        return Direction.Unknown;
                }

                previousMove = m;
            }

            // No move in the path has the same hash code as move.
            throw new ArgumentException(String.Format("Specified move with HashCode {0} could not be found.", move.GetHashCode()));
        }

        /// <summary>
        /// moveIndex must be a valid index into PositioningTargets; otherwise the array access
        /// throws before the search starts.
        /// </summary>
        public static Direction GetMoveDirection(Path path, int moveIndex, int dimension)
        {
            return GetMoveDirection(path, path.PositioningTargets[moveIndex], dimension);
        }

        /// <summary>
        /// Returns the move just before the first move whose hash code matches, or null when that
        /// move is first in the path; throws ArgumentException when none matches.
        /// </summary>
        public static Move GetMovesPredecessor(Path path, Move move)
        {
            Move previousMove = null;
            foreach (Move m in path.PositioningTargets)
            {
                if (m.GetHashCode() == move.GetHashCode())
                    return previousMove;

                previousMove = m;
            }

            throw new ArgumentException(String.Format("Specified move with HashCode {0} could not be found.", move.GetHashCode()));
        }

        /// <summary>
        /// For every axis of the move, first checks the first action position against the
        /// predecessor, then checks each trigger or measure action position against the next one.
        /// On that axis the gap must exceed the velocity times the delay, divided by 1000. The
        /// delay is measureTime for a measure action and 0 for a trigger. The method stops at the
        /// first violation.
        /// </summary>
        public static PathValidatorResult CheckActionPositions(Path path, int moveIndex, double measureTime)
        {
            PathValidatorResult result = new PathValidatorResult();
            Move move = path.PositioningTargets[moveIndex];

            // There is nothing to check without actions or axes; this return also guarantees that
            // ActionPositions[0] exists for CheckFirstActionPosition.
            if (move.ActionPositions.Length == 0 || move.AxisPositions.Length == 0)
                return result;

            int numberOfDimensions = move.AxisPositions.Length;

            for (int dim = 0; dim < numberOfDimensions; dim++)
            {
                Direction moveDirection = GetMoveDirection(path, move, dim);
                PathValidatorResult firstActionPositionResult = CheckFirstActionPosition(path, moveIndex, dim, moveDirection);
                if (firstActionPositionResult != null)
                    return firstActionPositionResult;

                // The move's own velocity on this axis sets how far the axis travels during the
                // delay.
                double mVel = move.AxisPositions[dim].Velocity;

                for (int a = 0; a < move.ActionPositions.Length; a++)
                {
                    // The last action position has no successor to compare with.
                    if (a < move.ActionPositions.Length - 1)
                    {
                        if (move.ActionPositions[a].ActionId == TriggerActionId ||
                            move.ActionPositions[a].ActionId == MeasureActionId)
                        {
                            double delta = System.Math.Abs(move.ActionPositions[a].PositionValues[dim] - move.ActionPositions[a + 1].PositionValues[dim]);
                            double mTime = 0;

                            if (move.ActionPositions[a].ActionId == MeasureActionId)
                                mTime = measureTime;

                            // Example: velocity 200 and measureTime 50 give calcDelta 10, so a
                            // measure at 0 followed by an action at 8 (delta 8) is rejected. For a
                            // trigger calcDelta is 0, so only two equal coordinates fail.
                            double calcDelta = (mVel * mTime) / 1000;

                            // The error is reported against the later action position, a+1,
                            // because that is the one that may be missed.
                            if (delta <= calcDelta)
                            {
                                result.ErrorText = String.Format(
                                    "In Dimension {0} in ActionPosition at index {1} in Move at index {2}: "
                                    + "Position may not be reached because of time delay. "
                                    + "Delta should be greater {3}.",
                                    dim,
                                    a+1,
                                    moveIndex,
                                    calcDelta);
                                result.ErrorActionPos = a+1;
                                result.ErrorMove = moveIndex;
                                result.ErrorPath = path;

                                return result;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the first action position of the move with where the predecessor left the axis.
        /// When travelling down it must not lie above that value, when travelling up it must not
        /// lie below it, and with no travel (Unknown) it must equal it. Example: predecessor at
        /// 100, direction Decreasing and first action at 105 fails. Returns null when the move is
        /// first in the path or no rule is broken, and CheckActionPositions treats null as a pass.
        /// </summary>
        private static PathValidatorResult CheckFirstActionPosition(Path path, int moveIndex, int dim, Direction moveDirection)
        {
            PathValidatorResult result = new PathValidatorResult();
            Move move = path.PositioningTargets[moveIndex];
            Move predecessor = GetMovesPredecessor(path, move);

            if (predecessor != null)
            {
                if (move.ActionPositions[0].PositionValues[dim] - predecessor.AxisPositions[dim].PositionValue > 0 &&
                    moveDirection == Direction.Decreasing)
                {
                    result.ErrorText = String.Format(
                        "In Dimension {0} in ActionPosition at index 0 in Move at index {1}: "
                        + "Position value should be smaller or equal {2}.",
                        dim,
                        moveIndex,
                        predecessor.AxisPositions[dim].PositionValue);
                    result.ErrorActionPos = 0;
                    result.ErrorMove = moveIndex;
                    result.ErrorPath = path;

                    return result;
                }

                if (move.ActionPositions[0].PositionValues[dim] - predecessor.AxisPositions[dim].PositionValue < 0 &&
                    moveDirection == Direction.Increasing)
                {
                    result.ErrorText = String.Format(
                        "In Dimension {0} in ActionPosition at index 0 in Move at index {1}: "
                        + "Position value should be greater or equal {2}.",
                        dim,
                        moveIndex,
                        predecessor.AxisPositions[dim].PositionValue);
                    result.ErrorActionPos = 0;
                    result.ErrorMove = moveIndex;
                    result.ErrorPath = path;

                    return result;
                }

                if (move.ActionPositions[0].PositionValues[dim] - predecessor.AxisPositions[dim].PositionValue > 0 &&
                    moveDirection == Direction.Unknown)
                {
                    result.ErrorText = String.Format(
                        "In Dimension {0} in ActionPosition at index 0 in Move at index {1}: "
                        + "Position will never be reached. Value should be equal {2}.",
                        dim,
                        moveIndex,
                        predecessor.AxisPositions[dim].PositionValue);
                    result.ErrorActionPos = 0;
                    result.ErrorMove = moveIndex;
                    result.ErrorPath = path;

                    return result;
                }

                if (move.ActionPositions[0].PositionValues[dim] - predecessor.AxisPositions[dim].PositionValue < 0 &&
                    moveDirection == Direction.Unknown)
                {
                    result.ErrorText = String.Format(
                        "In Dimension {0} in ActionPosition at index 0 in Move at index {1}: "
                        + "Position is already reached. Value should be equal {2}.",
                        dim,
                        moveIndex,
                        predecessor.AxisPositions[dim].PositionValue);
                    result.ErrorActionPos = 0;
                    result.ErrorMove = moveIndex;
                    result.ErrorPath = path;

                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the structural checks in a fixed order and returns the first failure, or null when
        /// the whole path passes. The number of axes expected of every move and every action
        /// position is taken from the first move.
        /// </summary>
        public static PathValidatorResult ValidatePath(Path path)
        {
            if (path == null)
                return new PathValidatorResult
                {
                    ErrorText = "Path must not be null."
                };

            if (path.PositioningTargets.Length == 0)
                return new PathValidatorResult
                {
                    ErrorPath = path,
                    ErrorText = "Path is empty. A path must contain at least one move with an appropriate number of axis positions."
                };

            int expectedDimension = path.PositioningTargets[0].AxisPositions.Length;

            // These calls are made only for their exceptions: an ArgumentOutOfRangeException from
            // either one becomes a result carrying its message, and their return values are
            // discarded.
            try
            {
                path.GetMinAxisPositions();
                path.GetMaxAxisPositions();
            }
            catch (ArgumentOutOfRangeException e)
            {
                return new PathValidatorResult
                {
                    ErrorText = e.Message,
                    ErrorPath = path
                };
            }

            int m = 0;

            foreach (Move move in path.PositioningTargets)
            {
                if (move == null)
                    return new PathValidatorResult
                    {
                        ErrorText = String.Format("Move at index {0} is null.", m),
                        ErrorPath = path,
                        ErrorMove = m
                    };

                if (move.AxisPositions.Length == 0)
                    return new PathValidatorResult
                    {
                        ErrorText = String.Format("Move at index {0} contains no axis position(s).", m + 1),
                        ErrorPath = path,
                        ErrorMove = m
                    };

                if (move.AxisPositions.Length != expectedDimension)
                    return new PathValidatorResult
                    {
                        ErrorText = String.Format("Move at index {0} contains invalid number of axis positions. Expected {1}, actual {2}",
                                                  m + 1,
                                                  expectedDimension,
                                                  move.AxisPositions.Length),
                        ErrorPath = path,
                        ErrorMove = m
                    };

                // Axis positions must be listed in axis-index order starting at 0, so the entry at
                // list position d must carry AxisIndex d, and each entry must have a positive
                // velocity.
                int d = 0;
                foreach (AxisPosition axisPosition in move.AxisPositions)
                {
                    if (axisPosition.AxisIndex != d)
                    {
                        PathValidatorResult pV = new PathValidatorResult();
                        pV.ErrorText = String.Format(
                            "Axis postion {0} in move step {1} does not have correct axis index. Expected {2}, actual {3}",
                            d + 1,
                            m + 1,
                            d,
                            axisPosition.AxisIndex);
                        pV.ErrorPath = path;
                        pV.ErrorMove = m;
                        pV.ErrorAxisPos = d;

                        return pV;
                    }

                    if (axisPosition.Velocity <= 0)
                        return new PathValidatorResult
                        {
                            ErrorText = String.Format("Axis postion {0} in move step {1} does not have correct velocity. Expected > 0, actual {2}", d + 1, m, axisPosition.Velocity),
                            ErrorPath = path,
                            ErrorMove = m,
                            ErrorAxisPos = d

                        };

                    d++;
                }

                // Every action position needs one coordinate per axis; this length check also
                // keeps the AxisPositions[i] lookup below in range.
                int a = 0;
                foreach (ActionPosition actionPosition in move.ActionPositions)
                {
                    if (actionPosition.PositionValues.Length != expectedDimension)
                    {
                        PathValidatorResult pV = new PathValidatorResult();
                        pV.ErrorText = String.Format(
                            "Action postion {0} in move step {1} contains invalid number of position values. Expected {2}, actual {3}",
                            a + 1,
                            m + 1,
                            expectedDimension,
                            actionPosition.PositionValues.Length);
                        pV.ErrorPath = path;
                        pV.ErrorMove = m;
                        pV.ErrorActionPos = a;

                        return pV;
                    }

                    for (int i = 0; i < actionPosition.PositionValues.Length; i++)
                    {
                        // Only in the first move must each action coordinate match the move's axis
                        // position, compared after rounding to NoOfDigits places. Example with 2
                        // digits: 10.004 and 10.001 both become 10.00 and pass, while 10.006
                        // becomes 10.01 and fails. Math.Round rounds midpoints to the even digit
                        // by default.
                        if (System.Math.Round(actionPosition.PositionValues[i], NoOfDigits) !=
                            System.Math.Round(move.AxisPositions[i].PositionValue, NoOfDigits) && m == 0)
                        {
                            PathValidatorResult pV = new PathValidatorResult();
                            pV.ErrorText = String.Format(
                                @"Expected the action position {0} coordinate {1} to be equal to the first moves axis position {2}, actual {3}",
                                a + 1,
                                i + 1,
                                move.AxisPositions[i].PositionValue,
                                actionPosition.PositionValues[i]);
                            pV.ErrorPath = path;
                            pV.ErrorMove = m;
                            pV.ErrorActionPos = a;

                            return pV;
                        }
                    }
                    a++;
                }

                m++;
            }

            // Null, not an empty result, signals that the path is valid.
            return null;
        }
    }
}
