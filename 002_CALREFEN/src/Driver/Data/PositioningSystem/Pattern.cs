namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using CALREFEN.Common;
    using CALREFEN.Common.Serialization;
    using CALREFEN.FrameworkTypes;
    using CALREFEN.Math;
    using CALREFEN.Driver.Data.Positioning;
    using Path = CALREFEN.Driver.Data.Positioning.Path;
    using CALREFEN.Common.Data;
    using System.Linq;

    /// <summary>
    /// A scan pattern of moves built from a preset, and its conversion to the legacy path format.
    /// </summary>
    [Serializable]
    public class Pattern : SerializableObjectBase<Pattern>, ICloneable<Pattern>
    {
        /// <summary>
        /// Filled on the first ConvertToLegacyPath call and then reused. Later edits to Moves,
        /// Preset or offsets are not reflected in it.
        /// </summary>
        private Path _legacyPath;
        private Preset _preset;

        #region Properties

        public string Name { get; set; }

        /// <summary>
        /// True, if an automatic reset of load layout and load offset to zero should be performed on loadLayout change.
        /// Only relevant for E16 and E18
        /// </summary>
        public bool AutoFitOnLoadChange { get; set; }

        /// <summary>
        /// Indicates whether this pattern should be traversed at line speed for instance in roller converter application scenario.
        /// </summary>
        public bool AdaptToLineSpeed { get; set; }

        public bool AdaptToTraversePosition { get; set; }

        public bool AdaptToLanePosition { get; set; }

        /// <summary>
        /// Indicates whether air measurements should be filtered to improve quality.
        /// </summary>
        public bool FilterAirReadings { get; set; }

        public AirReadingsMode? AirReadingsMode { get; set; }

        public LoadLayout LoadLayout { get; set; }

        public Length LoadOffset { get; set; }

        /// <summary>
        /// Horizontal offset of sample holder hole center. Should only
        /// be negative e. g. in dual beam setups where the reference (e. g. a beam)
        /// is on the right side of the conveyor.
        /// </summary>
        public Length HorizontalLoadOffset { get; set; }

        /// <summary>
        /// Indicates if the material flow parameter setting are based on an automatic calculation.
        /// </summary>
        public Preset Preset
        {
            get { return _preset; }
            set
            {
                // The side effect below depends on the assigned type. Setting AdaptToLineSpeed
                // after Preset can undo it.
                _preset = value;

                // E16/E18 special behavior: If Vertical Preset is used, AdaptToLineSpeed is always false regardless of settings in pattern.
                // In general the GUI settings should take care anyway, but E16/18 ignore this value in conveyor lane
                // alignment. So do it here additionally.
                if (_preset is QVerticalPreset)
                {
                    AdaptToLineSpeed = false;
                }
            }
        }

        public StartTrigger StartTrigger { get; set; }
        
        /// <summary>
        /// Longitudinal offset from the glass border in millimeters when the positioning system should fire the start trigger.
        /// </summary>
        public Length StartTriggerOffset { get; set; }

        public ObservableCollection<bool> UnitMeasures { get; set; }

        public ObservableCollection<bool> UnitFittings { get; set; }

        public ObservableCollection<Move> Moves { get; set; }

        public bool IsCustomDistribution { get; set; }

        public CompartmentReference Compartment { get; set; }

        #endregion

        /// <summary>
        /// Constructs a new instance of the Pattern class.
        /// </summary>
        public Pattern()
        {
            // A new pattern starts with auto fit and line-speed adaptation on. A vertical preset
            // assigned later turns line-speed adaptation off.
            AutoFitOnLoadChange = true;
            AdaptToLineSpeed = true;
            Moves = new ObservableCollection<Move>();
            UnitMeasures = new ObservableCollection<bool>();
            UnitFittings = new ObservableCollection<bool>();
        }

        public Path ConvertToLegacyPath()
        {
            // Returns null when there are no moves. A null result is not cached, so it is
            // recomputed on each call.
            return _legacyPath ?? (_legacyPath = ConvertToLegacyPathInternal());
        }
        
        /// <summary>
        /// Gets longitudinal offset from the bottom glass border (which might be 0) in millimeters. Only relevant if StartTrigger is a time triger.
        /// This is where the first pattern move must begin.
        /// </summary>
        public double GetLongitudinalOffsetFromGlassBorderWhenStartTriggerFiresMm()
        {
            // Uses the configured StartTriggerOffset unless the first move has a second axis
            // target.
            if (Moves == null || Moves.Count == 0 || Moves[0].PositioningTasks.Count < 2)
            {
                return this.StartTriggerOffset.ConvertTo(LengthUnit.Millimeter).Value;
            }

            // The end position of axis 1 in the first move is taken as the offset.
            return Moves[0].PositioningTasks[1].EndPosition;
        }

        /// <summary>
        /// Builds the path for the motion controller. Presets of another type leave ScanMode at its
        /// default.
        /// </summary>
        private Path ConvertToLegacyPathInternal()
        {
            if (Moves == null || Moves.Count == 0)
            {
                return null;
            }

            Path result = new Path();

            var posSystemCompartment = Compartment as QCompartmentReference;
            // Sample holder and overrun presets measure relative to the holder hole rather than
            // the conveyor.
            bool isSampleHolder = this.Preset is QSampleHolderPreset || this.Preset is QOverrunPreset;
            // Without a Q compartment the offset is 0.
            double offsetY = (posSystemCompartment != null && !isSampleHolder) 
                ? posSystemCompartment.ConveyorOffsetMm : (posSystemCompartment?.SampleHolderOffset ?? 0.0);
            // Example without holder: ConveyorOffsetMm 100 and LoadOffset 0.05 m give yJob = 100 +
            // 50 = 150 mm.
            double yJob = (posSystemCompartment != null && isSampleHolder)
                ? offsetY + posSystemCompartment.SampleHolderHoleBottomOffset
                : offsetY + (LoadOffset.SiValue * 1e3);

            // A load layout needs Q compartment geometry, so any other compartment type is
            // rejected.
            if (posSystemCompartment == null && this.LoadLayout != null)
            {
                throw new ApplicationException("Unsupported compartment type.");
            }

            if (posSystemCompartment != null && this.LoadLayout != null)
            {
                var loadBounds = LoadLayout.Samples
                    .Select(x => x.GetBoundsMm())
                    .Aggregate(Rect.Empty, Rect.Union);
                // The int cast drops fractional degrees. At 90 or 270 degrees length and
                // width are taken swapped from the bounds.
                bool rotateRect = (int) posSystemCompartment.LoadRotation % 180 == 90;
                result.Length = rotateRect ? loadBounds.Height : loadBounds.Width;
                result.Width = rotateRect ? loadBounds.Width : loadBounds.Height;
                // Example: offsetY 100, LoadOffset 0.05 m and Width 400 give Center = 100 + 50 +
                // 200 = 350 mm.
                result.Center = offsetY + (LoadOffset.SiValue * 1e3) + (result.Width / 2.0);
                // Preset must be set here, and the speed is handed over in m/min.
                result.LineSpeed = Preset.GetConveyorSpeed().ConvertTo(VelocityUnit.MeterPerMinute).Value;
            }
            
            var lastMoveWithMeasPos = Moves.LastOrDefault(x => x.MeasurementPoints.Any());
            // The point count is the last point's index plus one, so index gaps are counted too.
            result.Points = lastMoveWithMeasPos != null ? lastMoveWithMeasPos.MeasurementPoints.Last().Index + 1 : 0;

            result.ConveyorOffsetMm = GetLongitudinalOffsetFromGlassBorderWhenStartTriggerFiresMm();

            if (this.Preset is QLongitudinalPreset)
            {
                result.ScanMode = ScanMode.LengthScan;
            }
            else if (this.Preset is QVerticalPreset)
            {
                result.ScanMode = ScanMode.DiagonalCrossScan;
            }
            else if (this.Preset is QCustomPreset)
            {
                result.ScanMode = ScanMode.Custom; // It doesnt really matter for custom presets.
            }
            else if (this.Preset is ConvertingVPreset vPreset)
            {
                result.ScanMode = vPreset.Flip ? ScanMode.DiagonalFlipScan : ScanMode.DiagonalScan;
                // -1 is written for ConvertingVPreset. Zigzag presets write 0.
                result.RepeatCount = -1;
            }
            else if (this.Preset is QZigZagPreset zigZagPreset)
            {
                // new for Series 3 reload.
                // In Series 3 two ZigZag Modes are supported: Regular & Automatic. In the pattern the number of Zigs is set to 0 for Automated Zzags.
                // For Series 2 Devices this has currently no Meaning, so that covered by the old logic from below
                if (zigZagPreset.NumberOfZigZags == 0 && zigZagPreset.ExtraZig && !zigZagPreset.IsNumberOfZigZagsDynamic)
                {
                    result.ScanMode = ScanMode.DiagonalCrossScan;
                }
                else
                {
                    result.ScanMode = zigZagPreset.Flip ? ScanMode.DiagonalFlipScan : ScanMode.DiagonalScan;
                    result.RepeatCount = 0;
                }
            }
            // Without a start trigger the name is null.
            result.SelectedStartTriggerName = this.StartTrigger?.Info.Name;
            result.UpdateLineSpeed = this.AdaptToLineSpeed;

            Move previousMove = null;
            foreach (var move in Moves)
            {
                var dMove = new Driver.Data.Positioning.Move();
                result.Add(dMove);

                for (int i = 0; i < move.PositioningTasks.Count; i++)
                {
                    var task = move.PositioningTasks[i];

                    // Velocities are rounded to three decimals before they reach the controller.
                    double velocity = Math.Round(task.Velocity, 3);

                    // The task index becomes the axis index, so task order must match the axis
                    // order.
                    dMove.AddAxisPosition(new AxisPosition(task.Acceleration, task.Deceleration, i, task.EndPosition, velocity));
                }
                
                // Unit indexes come from the compartment. A unit missing from it throws
                // KeyNotFoundException when the mask is built.
                Dictionary<MeasurementUnitReference, int> dicUnitsToIndexes =
                    Compartment?.MeasurementUnits
                        .ToDictionary(x => x, x => x.Index)
                    ?? new Dictionary<MeasurementUnitReference, int>();

                // The first move is a positioning move. It gets no velocity floor and no
                // measurement actions.
                if (previousMove != null)
                {
                    // Moves after the first are assumed to have at least two axis targets.
                    if (dMove.AxisPositions[0].Velocity == 0.0)
                    {
                        dMove.AxisPositions[0].Velocity = 1.0; // avoid zero velocity error messages
                    }

                    if (dMove.AxisPositions[1].Velocity == 0.0)
                    {
                        dMove.AxisPositions[1].Velocity = 1.0; // avoid zero velocity error messages
                    }

                    foreach (MeasurementPoint mp in move.MeasurementPoints)
                    {
                        foreach (MeasurementPosition mpos in mp.MeasurementPositions)
                        {
                            var unit = mpos.MeasurementUnit;
                            // ActionId 1 marks a measurement. For hardware-triggered units, bit 2
                            // is added below.
                            var actionPos = new ActionPosition
                            {
                                ActionId = 1,
                                ActionParameter = unit.IsHardwareTriggered ? GetActionParameterForHwTrigeredMeasurement(unit.TriggerBits) : null as object,
                                DurationMs = mpos.DurationMs,
                                MeasurementUnitMask = 1ul << dicUnitsToIndexes[unit],
                                MeasPointIndex = mp.Index,
                                PositionValues = mpos.NominalPosition.ToArray(),
                                BeginPositionValues = mpos.TriggerPosition.ToArray(),
                                EndPositionValues = mpos.EndPosition.ToArray()
                            };

                            if (unit.IsHardwareTriggered)
                            {
                                actionPos.ActionId |= 2;
                            }


                            dMove.AddActionPosition(actionPos);
                        }
                    }
                }

                previousMove = move;
            }

            // The job offset shifts only axis 0 (longitudinal) of targets and actions. Other axes
            // stay as computed.
            if (posSystemCompartment != null)
            {
                foreach (Driver.Data.Positioning.Move positioningMove in result.PositioningTargets)
                {
                    positioningMove.AxisPositions[0].PositionValue += yJob; // apply offset separately to longitudinal position.
                    foreach (Driver.Data.Positioning.ActionPosition actionPosition in positioningMove.ActionPositions)
                    {
                        // apply offset separately to longitudinal positions.
                        actionPosition.PositionValues[0] += yJob;
                        actionPosition.BeginPositionValues[0] += yJob;
                        actionPosition.EndPositionValues[0] += yJob;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// For hardware triggered measurements, ActionParameter need to carry the trigger_bits. Also the hw trigger must be 
        /// armed first so, set the trigger bits twice in the same word: lower part: arm trigger, upper part: trigger command
        /// </summary>
        /// <param name="triggerBits"></param>
        /// <returns></returns>
        private static uint GetActionParameterForHwTrigeredMeasurement(WordBitMask triggerBits)
        {
            // Example: trigger bits 0x0005 give 0x0005 | 0x00050000 = 0x00050005. The arm bits are
            // in the low half and the fire bits in the high half.
            var armTriggerMask = (uint)(int)triggerBits;
            var fireTriggerMask = (uint)(int)triggerBits << 16;
            return armTriggerMask | fireTriggerMask;
        }

        /// <summary>
        /// Gets the XML namespace to use with this object.
        /// </summary>
        protected override string XmlNamespace => "http://www.vendor.example/spectral/Pattern/1_0";

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public Pattern Clone()
        {
            // Clones through serialization, so only serialized state is copied.
            return SerializableObjectCloner.Clone(this);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Gets the number of all measurement points of all moves.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfMeasurementPoints()
        {
            return this.Moves.Sum(move => move.MeasurementPoints.Count);
        }

        /// <summary>
        /// Gets the number of all measurement positions of all points of all moves.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfMeasurementPositions()
        {
            return this.Moves.Sum(move => move.MeasurementPoints.Sum(mp => mp.MeasurementPositions.Count));
        }
        
        /// <summary>
        /// Gets an array containing the number of measurement positions per point of all moves.
        /// (e.g. 2, 2, 5, 3, 1)
        /// </summary>
        /// <returns></returns>
        public int[] GetNumberOfMeasurementPositionsPerPoint()
        {
            // One entry per point, in move order and then point order.
            return this.Moves.SelectMany(move => move.MeasurementPoints.Select(mp => mp.MeasurementPositions.Count)).ToArray();
        }

        public MeasurementPointMetaInformation GetMeasurementPointMetaInformation(int pointIndex)
        {
            // Returns null for an index out of range, a missing definition, or a missing preset or
            // distribution.
            var definitions = this.Preset?.DistributionDefinition?.PointDefinitions;
            if (definitions == null || pointIndex < 0 || pointIndex >= definitions.Count || definitions[pointIndex] == null)
            {
                return null;
            }

            return definitions[pointIndex].MetaInfo;
        }
    }
}
