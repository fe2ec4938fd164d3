/*
 * Implements IUnscramblerXWrapper over the native API, passing every call through ThrowIfFailed so
 * that a non-OK code becomes an UnscramblerXPredictionEngineException. Init must run first:
 * GetHandle throws until OpenPredictor has succeeded, and every later call reuses that one handle.
 * Name lists arrive as a pointer to an array of ANSI string pointers. They are copied into managed
 * strings before the array goes back to the library's Free. Prediction takes two steps on the same
 * session: Predict feeds a spectrum, then GetResultMatrix fetches each result type.
 */
using System;
using System.Runtime.InteropServices;
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.PredictionEngine
{
    /// <summary>
    /// Provides a managed wrapper around the underlying unmanaged functions.
    /// </summary>
    internal class UnscramblerXPredictionEngineWrapper : IUnscramblerXWrapper
    {
        #region properties and attributes:
        private uint _predictorHandle;
        /// <summary>
        /// Set only after OpenPredictor returns OLP_OK. GetHandle checks it before any call uses
        /// _predictorHandle.
        /// </summary>
        private bool _predictorHandleAvailable = false;
        #endregion

        #region functions:
        #region public
        public void Init()
        {
            // ThrowIfFailed runs before the flag is set, so a failed open leaves every other
            // method throwing from GetHandle.
            ThrowIfFailed(UnscramblerXPredictionEngineAPI.OpenPredictor(out _predictorHandle));
            _predictorHandleAvailable = true;
        }

        public void DeInit()
        {
            ThrowIfFailed(UnscramblerXPredictionEngineAPI.ClosePredictor(GetHandle()));
        }

        public void SetFile(string fileName, string modelName, string password)
        {
            ThrowIfFailed(UnscramblerXPredictionEngineAPI.SelectProjectFile(GetHandle(), fileName, modelName, password));
        }

        public void SetOptions(UnscramblerXOptions unscramblerXOptions)
        {
            var options = unscramblerXOptions.ToPredictionEngineStruct();
            ThrowIfFailed(UnscramblerXPredictionEngineAPI.SetOptions(GetHandle(), ref options));
        }

       public string[] GetAvailableModels(string fileName, string password)
        {
            // One pointer-sized slot, into which the library writes the address of its name array.
            var ptrStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));

            ThrowIfFailed(UnscramblerXPredictionEngineAPI.GetAvailableModels(GetHandle(), 
                fileName, password, out var numModels, ptrStruct));

            var returnValue = new string[numModels];

            // Reads the address out of the slot, then copies numModels string pointers from the
            // array it points to.
            var ptrArr = (IntPtr)(Marshal.PtrToStructure(ptrStruct, typeof(IntPtr)));
            var modelNameArr = new IntPtr[numModels];
            Marshal.Copy(ptrArr, modelNameArr, 0, numModels);

            for (var i = 0; i < numModels; i++)
            {
                returnValue[i] = Marshal.PtrToStringAnsi(modelNameArr[i]);
            }

            // The array is freed only after all names have been copied, because the loop above
            // reads through these pointers.
            ThrowIfFailed(UnscramblerXPredictionEngineAPI.Free(GetHandle(), ptrArr));

            return returnValue;
        }

        public UnscramblerXModelInfo GetModelInfo()
        {
            ThrowIfFailed(UnscramblerXPredictionEngineAPI.GetModelInfo(GetHandle(), out var modelInfo));
            return new UnscramblerXModelInfo(modelInfo);
        }

        public string[] GetAllYNames()
        {
            // The native call returns no count, so the number of names comes from the model's Y
            // value count.
            var numComponents = GetModelInfo().YValuesCount;

            var ptrStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
            ThrowIfFailed(UnscramblerXPredictionEngineAPI.GetAllYNames(GetHandle(), ptrStruct));

            var returnValue = new string[numComponents];

            var ptrArr = (IntPtr)(Marshal.PtrToStructure(ptrStruct, typeof(IntPtr)));
            var names = new IntPtr[numComponents];
            Marshal.Copy(ptrArr, names, 0, numComponents);

            for (var i = 0; i < numComponents; i++)
            {
                returnValue[i] = Marshal.PtrToStringAnsi(names[i]);
            }

            ThrowIfFailed(UnscramblerXPredictionEngineAPI.Free(GetHandle(), ptrArr));

            return returnValue;
        }

        public void Predict(float[][] input)
        {
            var inputMatrix = input.FromFloatMatrix();
            ThrowIfFailed(UnscramblerXPredictionEngineAPI.Predict(GetHandle(), inputMatrix));
        }

        public float[][][] GetResultMatrix(UnscramblerXResultType resultType)
        {
            // Starts empty. The native call fills the dimensions and aData, and the result is read
            // as [row][column][plane].
            var outputMatrix = new UnscramblerXPredictionEngineAPI.TMatrix();
            ThrowIfFailed(UnscramblerXPredictionEngineAPI.GetResultMatrix(GetHandle(), (int)resultType, outputMatrix));
            return outputMatrix.ToPlaneMatrix();
        }
        #endregion 

        #region private:
        private uint GetHandle()
        {
            if (_predictorHandleAvailable)
            {
                return _predictorHandle;
            }
            throw new Exception("Predictor handle not set. Predictor has not been initialized yet.");
        }

        /// <summary>
        /// Any code other than OLP_OK becomes an exception that carries the code, so callers can
        /// react to a specific error such as a password error.
        /// </summary>
        private static void ThrowIfFailed(UnscramblerXPredictionEngineErrorCode error)
        {
            if (error != UnscramblerXPredictionEngineErrorCode.OLP_OK)
            {
                throw new UnscramblerXPredictionEngineException(error, error.GetErrorString());
            }
        }

        #endregion
        #endregion

    }
}
