/*
 * Implements IUnscramblerXWrapper on top of UnscramblerXEngineAPI, holding one predictor handle
 * from Init and passing it to every later call. ThrowIfFailed checks each native result, so any
 * code other than OK surfaces as an UnscramblerXEngineException. Name lists are read from
 * engine-owned pointer arrays, copied into managed strings and then released with Free.
 */
using System;
using System.Runtime.InteropServices;
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Engine
{
    internal class UnscramblerXEngineWrapper : IUnscramblerXWrapper
    {
        private uint _predictorHandle;
        /// <summary>
        /// Set only by a successful Init; until then GetHandle throws, so Init must come first.
        /// </summary>
        private bool _predictorHandleAvailable;

        public void Init()
        {
            ThrowIfFailed(UnscramblerXEngineAPI.OpenPredictor(out _predictorHandle));
            _predictorHandleAvailable = true;
        }

        public void DeInit()
        {
            ThrowIfFailed(UnscramblerXEngineAPI.ClosePredictor(GetHandle()));
        }
        
        public string[] GetAvailableModels(string fileName, string password)
        {
            // A pointer-sized slot that the engine fills with the address of its name-pointer
            // array.
            var allocatedModelCount = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
            ThrowIfFailed(UnscramblerXEngineAPI.GetAvailableModels(GetHandle(), fileName, password, out var modelCount,
                allocatedModelCount));
            
            var modelNames = new string[modelCount];
            
            var resultBufferPointer =
                (IntPtr)Marshal.PtrToStructure(allocatedModelCount, typeof(IntPtr));

            var modelPointers = new IntPtr[modelCount];
            // Each array entry is a char pointer. The strings are copied into managed memory
            // before Free releases the array, so this order must hold.
            Marshal.Copy(resultBufferPointer, modelPointers, 0, modelCount);
            for (var i = 0; i < modelCount; i++)
            {
                modelNames[i] = Marshal.PtrToStringAnsi(modelPointers[i]);
            }
            
            ThrowIfFailed(UnscramblerXEngineAPI.Free(GetHandle(), resultBufferPointer));
            return modelNames;
        }

        public void SetFile(string fileName, string modelName, string password)
        {
            ThrowIfFailed(UnscramblerXEngineAPI.SelectProjectFile(GetHandle(), fileName, modelName, password));
        }

        public void SetOptions(UnscramblerXOptions unscramblerXOptions)
        {
            var options = unscramblerXOptions.ToEngineStruct();
            ThrowIfFailed(UnscramblerXEngineAPI.SetOptions(GetHandle(), ref options));
        }

        public UnscramblerXModelInfo GetModelInfo()
        {
            ThrowIfFailed(UnscramblerXEngineAPI.GetModelInfo(GetHandle(), out var modelInfo));
            return new UnscramblerXModelInfo(modelInfo);
        }

        public string[] GetAllYNames()
        {
            // The engine call returns no count, so the number of names comes from the model's Y
            // variable count.
            var expectedYValues = GetModelInfo().YValuesCount;
            var allocatedBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
            ThrowIfFailed(UnscramblerXEngineAPI.GetAllYNames(GetHandle(), allocatedBuffer));

            var yValues = new string[expectedYValues];
            
            var resultBufferPointer =
                (IntPtr)Marshal.PtrToStructure(allocatedBuffer, typeof(IntPtr));

            var yNamePointers = new IntPtr[expectedYValues];
            Marshal.Copy(resultBufferPointer, yNamePointers, 0, expectedYValues);
            for (var i = 0; i < expectedYValues; i++)
            {
                yValues[i] = Marshal.PtrToStringAnsi(yNamePointers[i]);
            }
            
            ThrowIfFailed(UnscramblerXEngineAPI.Free(GetHandle(), resultBufferPointer));
            return yValues;
        }

        public void Predict(float[][] input)
        {
            // Packs the rows into an unmanaged single-plane TMatrix, so each row must be as long
            // as the first.
            var inputMatrix = UnscramblerXEngineAPI.FromEngineFloatMatrix(input);
            ThrowIfFailed(UnscramblerXEngineAPI.Predict(GetHandle(), inputMatrix));
        }

        public float[][][] GetResultMatrix(UnscramblerXResultType resultType)
        {
            // Hands an empty matrix to the engine to fill, then unpacks it with planes innermost.
            var outputMatrix = new UnscramblerXEngineAPI.TMatrix();
            
            ThrowIfFailed(UnscramblerXEngineAPI.GetResultMatrix(GetHandle(), (int) resultType, outputMatrix));
            return outputMatrix.ToPlaneMatrix();
        }

        private uint GetHandle()
        {
            if (_predictorHandleAvailable)
            {
                return _predictorHandle;
            }
            throw new Exception("Predictor handle not set. Predictor has not been initialized yet.");
        }

        /// <summary>
        /// Turns any code other than OK into an exception carrying the code and its formatted text.
        /// </summary>
        private static void ThrowIfFailed(UnscramblerXEngineErrorCode error)
        {
            if (error.IsFailed())
            {
                throw new UnscramblerXEngineException(error, error.GetErrorString());
            }
        }
    }
}
