using System;

namespace CALREFEN.Math.Base
{
    /// <summary>
    /// Class implementing static methods and constants performing
    /// common mathematical functions.
    /// Only for use with <see cref="CALREFEN.Common.Data.Spectrum"/> in <see cref="ScriptEngine"/>
    /// </summary>
    public abstract partial class Math
    {
        #region Private Constants/Fields

        /// <summary>
        /// Random object.
        /// </summary>
        private static readonly Random RandomGen = new Random();

        /// <summary>
        /// Namespace of <see cref="Math"/>.
        /// </summary>
        private const string Namespace = "CALREFEN.Math.Base.Math.";

        #endregion

        #region Constant/Function Members

        /// <summary>
        /// Gets a math function prefix.
        /// </summary>
        public static string FunctionPrefix
        {
            // The fully qualified name is meant to be placed before function names in script
            // formulas, and it ends with a dot so that a member name can be appended directly.
            get { return Namespace; }
        }

        /// <summary>
        /// Gets the constant e.
        /// </summary>
        public static double E
        {
            get { return System.Math.E; }
        }

        /// <summary>
        /// Gets the constant PI.
        /// </summary>
        public static double PI
        {
            get { return System.Math.PI; }
        }

        /// <summary>
        /// Gets a random value between 0 and 1.
        /// </summary>
        public static double Random
        {
            // One shared Random instance is used for all calls, so values within one run come from
            // a single sequence instead of repeating across instances created close together.
            // System.Random is not thread-safe.
            get { return RandomGen.NextDouble(); }
        }

        #endregion

        #region Instance Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Math"/> class.
        /// </summary>
        protected Math() { }

        #endregion
    }
}
