using System;

namespace CALREFEN.FrameworkTypes
{
    /// <summary>
    /// A 3x2 affine transform (row vectors: x' = x * M11 + y * M21 + OffsetX, y' = x * M12 + y * M22 + OffsetY),
    /// free of any UI framework. The <see cref="MatrixTypes"/> flag lets the default value stand for the
    /// identity matrix.
    /// </summary>
    [Serializable]
    public struct Matrix
    {
        private double _m11;
        private double _m12;
        private double _m21;
        private double _m22;
        private double _offsetX;
        private double _offsetY;
        private MatrixTypes _type;

        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            _m11 = m11;
            _m12 = m12;
            _m21 = m21;
            _m22 = m22;
            _offsetX = offsetX;
            _offsetY = offsetY;
            _type = MatrixTypes.TRANSFORM_IS_IDENTITY;
            if (m12 != 0 || m21 != 0)
            {
                _type = MatrixTypes.TRANSFORM_IS_UNKNOWN;
                return;
            }
            if (m11 != 1 || m22 != 1)
            {
                _type |= MatrixTypes.TRANSFORM_IS_SCALING;
            }
            if (offsetX != 0 || offsetY != 0)
            {
                _type |= MatrixTypes.TRANSFORM_IS_TRANSLATION;
            }
        }

        public double M11 => _type == MatrixTypes.TRANSFORM_IS_IDENTITY ? 1.0 : _m11;

        public double M12 => _m12;

        public double M21 => _m21;

        public double M22 => _type == MatrixTypes.TRANSFORM_IS_IDENTITY ? 1.0 : _m22;

        public double OffsetX => _offsetX;

        public double OffsetY => _offsetY;
    }
}
