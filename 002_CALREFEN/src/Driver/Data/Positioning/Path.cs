/*
 * Represents a whole positioning path as an ordered array of Move steps, plus precision settings
 * and the descriptive fields inherited from PathMetaData. Derived values such as measurement
 * counts, axis count and per-axis extents are recomputed by scanning every move on each request.
 * Load reads a file through ObjectSerializer under the positioning XML namespace and then
 * renumbers measurement indices with NormalizeMeasPosKeys. Save deletes any existing file before
 * writing. Static helpers pack and unpack 32-bit action parameters as 16-bit halves or bytes.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Serialization;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    /// this class is used for public data exchange and should not have any logik in it
    /// static comparison is allowed
    /// </summary>
    [Serializable]
    public class Path : PathMetaData
    {
        /// <summary>
        /// Holds the moves in path order; Add and Remove replace it with the array that
        /// ArrayModifier returns.
        /// </summary>
        private Move[] _PositioningTargets;
        private double _dPrecision;
        private bool _bPrecisionInMM;
        
        [DataMember]
        public bool ImportedLegacyMetaData { get; set; }

        /// <summary>
        /// Filename is required for identification. Don't use full path.
        /// </summary>
        [DataMember]
        public string Filename { get; set; }

        /// <summary>
        /// These properties are not cached. Each read walks all moves and can throw the same
        /// exceptions as the method behind it.
        /// </summary>
        public int MeasurementPositionCount => GetMeasPositionCount();

        public uint AxisCount => GetAxisCount();

        public double[] MaxActionPositions => GetMaxActionPositions();

        public double[] MinActionPositions => GetMinActionPositions();

        public double[] MaxAxisPositions => GetMaxAxisPositions();

        public double[] MinAxisPositions => GetMinAxisPositions();

        /// <summary>
        /// Whether the external trigger belongs to the traverse.
        /// </summary>
        /// <returns>True, if the first location has start triggers on and off, otherwise false.</returns>
        public bool IsTriggeredByTraverse()
        {
            // A path with no moves is never treated as traverse-triggered.
            if (PositioningTargets.Length < 1)
            {
                return false;
            }

            // Only the first move is inspected, and only when it has exactly two action positions
            // that both carry the WaitForDigitalIn flag.
            if (PositioningTargets[0].ActionPositions.Length == 2)
            {
                // start triggers on and off => trigger by track
                if (PositioningTargets[0].ActionPositions.All(ap => ((Constants.ActionId)ap.ActionId).HasFlag(Constants.ActionId.WaitForDigitalIn)))
                {
                    return true;
                }
            }

            return false;
        }

        #region constructor
        /// <summary>
        /// Ctor
        /// </summary>
        public Path() : this(new Move[0]) { }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="moves"></param>
        public Path(Move[] moves) : this(moves, 0) { }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="moves"></param>
        /// <param name="axisNo"></param>
        public Path(Move[] moves, int axisNo) : this(moves, axisNo, 1) { }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="moves"></param>
        /// <param name="axisNo"></param>
        /// <param name="precision"></param>
        public Path(Move[] moves, int axisNo, double precision) : this(moves, axisNo, precision, true) { }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="moves"></param>
        /// <param name="axisNo"></param>
        /// <param name="precision"></param>
        /// <param name="isPrecisionMM"></param>
        public Path(Move[] moves, int axisNo, double precision, bool isPrecisionMM)
        {
            // The chained constructors default to no moves, precision 1 and precision in
            // millimetres. The moves array is stored as given, not copied.
            PositioningTargets = moves;
            this.dPrecision = precision;
            this.bPrecisionInMM = isPrecisionMM;
        }
        #endregion

        public void AddMove(double x, double y)
        {
            // Builds a two-axis move with no action positions, putting x on axis 0 and y on axis
            // 1. The other axis parameters keep Move's defaults.
            Move move = new Move(2, 0);
            move.AxisPositions[0].PositionValue = x;
            move.AxisPositions[1].PositionValue = y;

            this.Add(move);
        }

        #region properties

        [DataMember]
        public Move[] PositioningTargets
        {
            get { return _PositioningTargets; }
            set { _PositioningTargets = value; }
        }

        /// <summary>
        /// Helper method walks over all ActionPositions to set Meas PositionIndex properly
        /// Needs to be done for path files earlier than V2.0
        /// </summary>
        public void NormalizeMeasPosKeys()
        {
            // The counter runs over the whole path rather than per move, so numbering continues
            // from one move into the next.
            int index = 0;
            foreach(Move mv in PositioningTargets)
            {
                foreach(var ap in mv.ActionPositions)
                {
                    // A null entry stops normalization with an exception instead of being skipped,
                    // unlike the counting methods.
                    if(ap == null)
                    {
                        throw new NullReferenceException("empty action position element");
                    }

                    // Only measuring entries whose index is below the counter are rewritten, and
                    // only they advance it. Example: indices -1, -1, -1 become 0, 1, 2. An entry
                    // already at or above the counter is kept and leaves the counter unchanged.
                    if (ap.InvokesMeasurement && ap.MeasPointIndex < index)
                    {
                        ap.MeasPointIndex = index;
                        ++index;
                    }
                }
            }
        }

        public int GetMeasPositionCount()
        {
            // Counts every action position that invokes a measurement and skips null entries.
            // GetMeasPointCount instead counts distinct indices of AwaitSpectrum actions.
            int nCount = 0;
            foreach (Move mv in PositioningTargets)
            {
                foreach (ActionPosition ap in mv.ActionPositions)
                    if (ap != null && ap.InvokesMeasurement)
                        nCount++;
            }
            return nCount;
        }

        [DataMember]
        public double dPrecision
        {
            get { return _dPrecision; }
            set { _dPrecision = value;}
        }

        [DataMember]
        public bool bPrecisionInMM
        {
            get { return _bPrecisionInMM; }
            set { _bPrecisionInMM = value; }
        }

        public static Path Load(string path)
        {
            try
            {
                // Deserializes under the positioning namespace and logs the source. Measurement
                // indices are then normalized before the path is returned.
                Path p = ObjectSerializer.Load<Path>(path, Namespaces.PositioningPathXmlNamespace);
                Logger.Information(Constants.TraceSources.PosTS, 
                    string.Format(res.PositioningPath0ReadFrom1, Namespaces.PositioningPathXmlNamespace, path), false);

                // Normalize measurement position values on load
                p.NormalizeMeasPosKeys();

                return p;
            }
            catch(Exception ex)
            {
                // Any failure, including one from normalization, is logged in full. It is then
                // replaced by a FileLoadException that carries only the path and the original
                // message, with no inner exception.
                Logger.Error(Constants.TraceSources.PosTS, "EXInfo (was rethrown)" + ex);
                throw new FileLoadException(string.Format("Unable to load measurement pattern {0}: {1}", path, ex.Message));
            }
        }

    public static void Save(Path path, string filepath)
        {
            try
            {
                // The null checks run inside the try, so they are logged too before being
                // rethrown.
                if (path == null)
                    throw new ArgumentNullException("path");
                if (filepath == null)
                    throw new ArgumentNullException("filepath");
                // An existing file is deleted first and the deletion is logged, so the serializer
                // writes a new file.
                if (CalrefenFile.Exists(filepath))
                {
                    CalrefenFile.Delete(filepath);
                    Logger.Information(Constants.TraceSources.PosTS, filepath + res.AlreadyExistedWhileSavingPositioningPathSoItWasDeleted, false);
                }
                
                ObjectSerializer.Save(path, filepath, Namespaces.PositioningPathXmlNamespace);
                Logger.Information(Constants.TraceSources.PosTS, string.Format(res.PositioningPath0WrittenTo1, Namespaces.PositioningPathXmlNamespace, filepath), false);
            }
            catch (Exception ex)
            {
                Logger.Error(Constants.TraceSources.PosTS, "EXInfo (was rethrown)" + ex);
                // throw; rethrows the caught exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        ///  save path 
        /// </summary>
        /// <param name="path"></param>
        public void Save(String path)
        {
            // Instance shortcut that calls the static Save with this path.
            Save(this, path);
        }

        public int Add(Move mve)
        {
            // Appends at the end and returns the new number of moves.
            _PositioningTargets = ArrayModifier.AddElement(_PositioningTargets, mve);
            return _PositioningTargets.Length;
        }

        public int Remove(int[] indexs)
        {
            if(indexs.Length < 0)
                throw new ArgumentOutOfRangeException(indexs + " remove indexs must not be negative");
            // Rejects more indices than there are moves, and any removal from an empty path,
            // before ArrayModifier runs. Returns the remaining count.
            if(indexs.Length > _PositioningTargets.Length)
                throw new ArgumentOutOfRangeException(indexs + " remove indexs exeeds array size");
            if(_PositioningTargets.Length == 0)
                throw new ArgumentOutOfRangeException("cannot remove move step because array is already empty ");
            _PositioningTargets = ArrayModifier.RemoveElements(_PositioningTargets, indexs);
            return _PositioningTargets.Length;
        }

        public override string ToString()
        {
            // Example: a path with three moves prints "3 Move Steps".
            return string.Format("{0} Move Steps", _PositioningTargets.Length);
        }
        #endregion

        #region MeasPattern Float Support
        public double[] GetMaxActionPositions()
        {
            // The result starts empty so the first action's values seed it. With no actions at all
            // the method returns an empty array.
            double[] actionPos = new double[0];

            foreach (Move mv in PositioningTargets)
            {
                foreach (ActionPosition ap in mv.ActionPositions)
                {
                    // ToArray copies the values, so the running maximum never writes into the
                    // action's own array. An action with no values leaves the result empty, and
                    // the next action then seeds it.
                    if (actionPos.Length == 0)
                        actionPos = ap.PositionValues.ToArray();
                    else
                    {
                        // Every later action must have as many values as the seed. Example: (1, 5)
                        // and (3, 2) give (3, 5).
                        if (actionPos.Length != ap.PositionValues.Length)
                            throw new ArgumentOutOfRangeException("not all action positions have the same dimension size");
                        for (int i = 0; i < actionPos.Length; i++)
                            if (ap.PositionValues[i] > actionPos[i])
                                actionPos[i] = ap.PositionValues[i];
                    }
                }
            }
            return actionPos;
        }

        public double[] GetMinActionPositions()
        {
            // Mirrors GetMaxActionPositions with the comparison reversed, so (1, 5) and (3, 2)
            // give (1, 2).
            double[] actionPos = new double[0];
            foreach (Move mv in PositioningTargets)
            {
                foreach (ActionPosition ap in mv.ActionPositions)
                {
                    if (actionPos.Length == 0)
                        actionPos = ap.PositionValues.ToArray();
                    else
                    {
                        if (actionPos.Length != ap.PositionValues.Length)
                            throw new ArgumentOutOfRangeException("not all action positions have the same dimension size");
                        for (int i = 0; i < actionPos.Length; i++)
                            if (ap.PositionValues[i] < actionPos[i])
                                actionPos[i] = ap.PositionValues[i];
                    }
                }
            }
            return actionPos;
        }

        public double[] GetMaxAxisPositions()
        {
            double[] maxposition = new double[0];
            foreach (Move mv in PositioningTargets)
            {
                if (maxposition.Length == 0)
                {
                    // The first move sizes the result and fills it with Double.MinValue so any
                    // real position replaces it. Every later move must have the same axis count.
                    maxposition = new double[mv.AxisPositions.Length];
                    for (int i = 0; i < maxposition.Length; i++)
                        maxposition[i] = Double.MinValue;
                }
                else if (maxposition.Length != mv.AxisPositions.Length)
                    throw new ArgumentOutOfRangeException(mv.ToString() + " has invalid number of axis positons.");
                // Example: moves at (0, 10) and (50, -5) give (50, 10).
                for (int i = 0; i < maxposition.Length; i++)
                    if (mv.AxisPositions[i].PositionValue > maxposition[i])
                        maxposition[i] = mv.AxisPositions[i].PositionValue;
            }
            return maxposition;
        }

        public double[] GetMinAxisPositions()
        {
            // Same scan as GetMaxAxisPositions but seeded with Double.MaxValue, so the example
            // moves give (0, -5). No moves give an empty array.
            double[] minposition = new double[0];
            foreach (Move mv in PositioningTargets)
            {
                if (minposition.Length == 0)
                {
                    minposition = new double[mv.AxisPositions.Length];
                    for (int i = 0; i < minposition.Length; i++)
                        minposition[i] = Double.MaxValue;
                }
                else if (minposition.Length != mv.AxisPositions.Length)
                    throw new ArgumentOutOfRangeException(mv.ToString() + " has invalid number of axis positons.");
                for (int i = 0; i < minposition.Length; i++)
                    if (mv.AxisPositions[i].PositionValue < minposition[i])
                        minposition[i] = mv.AxisPositions[i].PositionValue;
            }
            return minposition;
        }

        public uint GetAxisCount()
        {
            // Returns the largest axis count of any move, or 0 for a path with no moves. Unlike
            // the min/max scans, moves may differ in axis count here.
            uint count = 0;
            foreach(Move mv in PositioningTargets)
                if(mv.AxisPositions.Length > count)
                    count = (uint)mv.AxisPositions.Length;
            return count;
        }

        public static bool IsNullOrEmpty(Path p)
        {
            // True for a null path, a path with no moves, or a first move without axis positions.
            // Once the first move has axis positions, the loop returns false at that move.
            if (p == null)
                return true;
            if (p.PositioningTargets == null)
                return true;
            if (p.PositioningTargets.Length == 0)
                return true;
            if (p.PositioningTargets[0].AxisPositions == null)
                return true;
            if (p.PositioningTargets[0].AxisPositions.Length == 0)
                return true;
            foreach (var m in p.PositioningTargets)
            {
                if (m.AxisPositions != null && m.AxisPositions.Length > 0)
                    return false;
            }
            return true;
        }
        #endregion

        #region papa methods
        public static void UnpackActionParameter(uint actionParameter, ref short high, ref short low)
        {
            // The top 16 bits go to high and the bottom 16 to low, both as signed shorts. Example:
            // 0xFFFF0002 gives high -1 and low 2.
            high = (short)(actionParameter >> 16);
            low = (short)actionParameter;
        }

        //yes i know it can be done by for instance foreach(byte in array).. but this is faster i guess.
        public static void UnpackActionParameter(uint actionParameter, ref byte hh, ref byte hl, ref byte lh, ref byte ll)
        {
            short high = 0;
            short low = 0;
            UnpackActionParameter(actionParameter, ref high, ref low);
            // Splits each half into its upper and lower byte. Example: 0x12345678 gives hh 0x12,
            // hl 0x34, lh 0x56 and ll 0x78.
            hh = (byte)(high >> 8);
            hl = (byte)(high);
            lh = (byte)(low >> 8);
            ll = (byte)(low);
        }

        public static int PackActionParamter(short high, short low)
        {
            // Shifts high into the upper half and adds low as a signed value. Example: high 1 and
            // low 2 give 65538 (0x00010002), which unpacks back to the same pair.
            return (high << 16) + low;
        }

        public static int PackActionParamter(byte hh, byte hl, byte lh, byte ll)
        {
            // Places the bytes from most to least significant, the reverse of the four-byte
            // unpack, so 0x12, 0x34, 0x56, 0x78 gives 0x12345678.
            return 0 | (hh << 24) | (hl << 16) | (lh << 8) | (ll);
        }

        public static string GetActionParameterForDigitalIO(WordBitMask mask, WordBitMask values)
        {
            // Puts the values word in the upper 16 bits and the mask in the lower 16, returned as
            // decimal text. Example: mask 3 and values 1 give 65539.
            return (((int)values << 16) | (int)mask).ToString();
        }

        public int GetMeasPointCount()
        {
            // Counts the distinct MeasPointIndex values among AwaitSpectrum actions in each move
            // and sums them. A repeated index therefore counts once within a move but again in
            // another move.
            return PositioningTargets.Sum(mv => mv.ActionPositions
                .Where(ac => ((Constants.ActionId)ac.ActionId).HasFlag(Constants.ActionId.AwaitSpectrum))
                .Select(ac => ac.MeasPointIndex)
                .Distinct()
                .Count()
                );
        }
        #endregion
    } // class Path
}
