/*
 * Serializable pair of X and Y lengths that can be cloned through both the typed and the plain
 * ICloneable interface.
 */
namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    using CALREFEN.Common;
    using CALREFEN.Math;

    [Serializable]
    public class Point2D : ICloneable<Point2D>
    {
        #region Properties

        public Length X { get; set; }

        public Length Y { get; set; }

        #endregion  

        public Point2D Clone()
        {
            // X and Y are assigned as they stand, with no further cloning.
            return new Point2D {X = X, Y = Y };
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
