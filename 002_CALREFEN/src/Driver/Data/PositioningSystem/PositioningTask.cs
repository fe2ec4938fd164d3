namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    using CALREFEN.Common;

    [Serializable]
    public class PositioningTask : IUnique
    {
        /// <summary>
        /// This constructor leaves UniqueID as Guid.Empty. Serialization or callers must set it.
        /// </summary>
        public PositioningTask()
        {
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="PositioningTask"/> class.
        /// </summary>
        /// <param name="endPosition">Position to move to [mm].</param>
        /// <param name="velocity">Velocity to move with.</param>
        /// <param name="acceleration">Acceleration to move with.</param>
        /// <param name="deceleration">Deceleration to move with.</param>
        public PositioningTask(double endPosition, double velocity, double acceleration, double deceleration)
        {
            // A new id is generated per task, so equal tasks still have distinct ids.
            this.UniqueID = Guid.NewGuid();

            this.EndPosition = endPosition;
            this.Velocity = velocity;
            this.Acceleration = acceleration;
            this.Deceleration = deceleration;
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="PositioningTask"/> class.
        /// </summary>
        /// <param name="endPosition">Position to move to [mm].</param>
        /// <param name="velocity">Velocity to move with.</param>
        /// <param name="acceleration">Acceleration to move with.</param>
        public PositioningTask(double endPosition, double velocity, double acceleration)
            :this(endPosition, velocity, acceleration, acceleration)
        {
        }

        #region Properties

        public Guid UniqueID { get; set; }

        /// <summary>
        /// The position at the end of the <see cref="PositioningTask" />.
        /// </summary>
        public double EndPosition { get; set; }

        /// <summary>
        /// The velocity used for this positioning task regarding the given compartment.
        /// </summary>
        public double Velocity { get; set; }

        /// <summary>
        /// The acceleration used for this positioning task.
        /// </summary>
        public double Acceleration { get; set; }

        /// <summary>
        /// The deceleration used for this positioning task.
        /// </summary>
        public double Deceleration { get; set; }

        #endregion
    }
}
