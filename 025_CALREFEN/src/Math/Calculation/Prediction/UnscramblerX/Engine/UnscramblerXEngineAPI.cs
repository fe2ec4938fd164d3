/*
 * Declares the native predictor entry points of camoengine.dll and the structs they exchange. Each
 * import is wrapped so its raw int return comes back as an UnscramblerXEngineErrorCode. Helpers
 * convert between jagged float arrays and the TMatrix layout: FromEngineFloatMatrix packs input
 * rows into one unmanaged buffer for Predict, and ToFloatMatrix or ToPlaneMatrix unpack a buffer
 * the engine filled. UnscramblerXEngineWrapper drives these calls with the handle that
 * OpenPredictor returns.
 */
using System;
using System.Runtime.InteropServices;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Engine
{
    internal static class UnscramblerXEngineAPI
    {
        /// <summary>
        /// Every import below names this library and uses StdCall, so the native exports must match
        /// both.
        /// </summary>
        internal const string LibraryFileName = "camoengine.dll";
        private const CallingConvention LibraryCallingConvention = CallingConvention.StdCall;
        private const string OpenPredictorEntryPoint = "olpOpenPredictor";
        private const string ClosePredictorEntryPoint = "olpClosePredictor";
        private const string SelectProjectFileEntryPoint = "olpSelectProjectFile";
        private const string GetAvailableModelsEntryPoint = "olpGetAvailableModels";
        private const string SetOptionsEntryPoint = "olpSetOptions";
        private const string GetOptionsEntryPoint = "olpGetOptions";
        private const string GetModelInfoEntryPoint = "olpGetModelInfo";
        private const string GetAllYNamesEntryPoint = "olpGetAllYNames";
        private const string PredictEntryPoint = "olpPredict";
        private const string GetResultMatrixEntryPoint = "olpGetResultMatrix";
        private const string FreeEntryPoint = "olpFree";

        /// <summary>
        /// UnscramblerXOptions.ToEngineStruct writes OptionsVersion into TOptions.VersionID.
        /// </summary>
        public const uint OptionsVersion = 1;
        public const uint ModelInfoVersion = 3;

        [DllImport(LibraryFileName, EntryPoint = OpenPredictorEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int OpenPredictorInternal(out uint handle);

        [DllImport(LibraryFileName, EntryPoint = ClosePredictorEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int ClosePredictorInternal(uint handle);

        /// <summary>
        /// With no CharSet given, DllImport marshals these strings as ANSI.
        /// </summary>
        [DllImport(LibraryFileName, EntryPoint = SelectProjectFileEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int SelectProjectFileInternal(uint ohPred, string filePath, string modelName, string password);
        
        /// <summary>
        /// names is a pointer-sized slot into which the engine writes the address of its array of
        /// name pointers; the wrapper shows how that array is read and freed.
        /// </summary>
        [DllImport(LibraryFileName, EntryPoint = GetAvailableModelsEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int GetAvailableModelsInternal(uint handle, string filePath, string password, out int modelCount,
            IntPtr names);

        [DllImport(LibraryFileName, EntryPoint = SetOptionsEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int SetOptionsInternal(uint handle, ref TOptions options);

        [DllImport(LibraryFileName, EntryPoint = GetOptionsEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int GetOptionsInternal(uint handle, out TOptions options);

        [DllImport(LibraryFileName, EntryPoint = GetModelInfoEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int GetModelInfoInternal(uint handle, out TModelInfo modelInfo);

        [DllImport(LibraryFileName, EntryPoint = GetAllYNamesEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int GetAllYNamesInternal(uint handle, IntPtr names);

        /// <summary>
        /// TMatrix is a class, so native code receives a reference to its fields rather than a copy
        /// passed by value.
        /// </summary>
        [DllImport(LibraryFileName, EntryPoint = PredictEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int PredictInternal(uint handle, TMatrix matrix);

        [DllImport(LibraryFileName, EntryPoint = GetResultMatrixEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int GetResultMatrixInternal(uint handle, int matrixId, TMatrix matrix);

        [DllImport(LibraryFileName, EntryPoint = FreeEntryPoint, CallingConvention = LibraryCallingConvention)]
        private static extern int FreeInternal(uint handle, IntPtr pointer);

        /// <summary>
        /// Packs the rows into one contiguous row-major buffer with a single plane. For example, 3
        /// rows of 4 floats allocate 12 × 4 = 48 bytes, and row 2 is copied to byte offset 2 × 4 ×
        /// 4 = 32. The column count comes from input[0], so every row must have that length, and an
        /// empty input fails on input[0].
        /// </summary>
        internal static TMatrix FromEngineFloatMatrix(this float[][] input)
        {
            var matrix = new TMatrix();
            matrix.NumRows = input.Length;
            matrix.NumColumns = input[0].Length;
            matrix.NumPlanes = 1;
            var totalLength = matrix.NumRows * matrix.NumColumns * matrix.NumPlanes;
            // aData points at memory from AllocHGlobal, which the garbage collector does not
            // track.
            matrix.aData = Marshal.AllocHGlobal(totalLength * Marshal.SizeOf(typeof(float)));
            var dataPointer = matrix.aData;
            for (var i = 0; i < input.Length; i++)
            {
                Marshal.Copy(input[i], 0, dataPointer, input[i].Length);
                // Advancing by the row's own byte length places the next row directly after this
                // one.
                dataPointer += Marshal.SizeOf(typeof(float)) * input[i].Length;
            }
            return matrix;
        }

        /// <summary>
        /// Reads NumRows consecutive runs of NumColumns floats from aData, the layout
        /// FromEngineFloatMatrix writes with one plane; NumPlanes is not consulted.
        /// </summary>
        internal static float[][] ToFloatMatrix(this TMatrix matrix)
        {
            var outputMatrix = new float[matrix.NumRows][];
            var dataPointer = matrix.aData;
            for (var row = 0; row < matrix.NumRows; row++)
            {
                outputMatrix[row] = new float[matrix.NumColumns];
                Marshal.Copy(dataPointer, outputMatrix[row], 0, matrix.NumColumns);
                dataPointer += Marshal.SizeOf(typeof(float)) * matrix.NumColumns;
            }
            return outputMatrix;
        }
        
        /// <summary>
        /// Reads planes innermost, so each row holds NumColumns cells of NumPlanes consecutive
        /// floats. With 3 columns and 4 planes, element [1][2][3] sits at float offset (1 × 3 + 2)
        /// × 4 + 3 = 23.
        /// </summary>
        internal static float[][][] ToPlaneMatrix(this TMatrix matrix)
        {
            var outputMatrix = new float[matrix.NumRows][][];
            var dataPointer = matrix.aData;
            for (var row = 0; row < matrix.NumRows; row++)
            {
                outputMatrix[row] = new float[matrix.NumColumns][];
                for (var column = 0; column < matrix.NumColumns; column++)
                {
                    outputMatrix[row][column] = new float[matrix.NumPlanes];
                    Marshal.Copy(dataPointer, outputMatrix[row][column], 0, matrix.NumPlanes);
                    dataPointer += Marshal.SizeOf(typeof(float)) * matrix.NumPlanes;
                }
            }
            return outputMatrix;
        }

        /// <summary>
        /// Sequential layout makes the field order below the native memory order, so fields must
        /// not be reordered or removed; _Reserved and aData are part of that layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct TModelInfo
        {
            public uint VersionID; // Always 3
            public int CalMethod; // UnscramblerXCalibrationMethod
            public int CompsUsed; // Number of principal components optimally used in the prediction.
            public int CompsOpt; // Number of principal components optimized in the cross-validation.
            public int NumComps; // Number of components in the model.
            public int NumXVars; // Number of independent variables.
            public int NumYVars; // Number of dependent variables.
            public int NumXMappedVars; // For spectroscopy-related models only, otherwise 0. Number of mapped, or resolved, independent variables in the model.
            public int NumXOriginalVars; // For spectroscopy-related models only, otherwise 0. Number of non-mapped, or unresolved, independent variables in the model.
            public uint ModelSize; // UnscramblerXModelType
            public int DigitalSigned; // ≠ 0 if the model is a digitally signed model, 0 otherwise.
            public int NumCalSamp; // Number of calibration samples (1 or higher).
            public int NumValSamp; // Number of validation samples (1 or higher).

            /// <summary>
            /// ByValArray embeds the 13 ints inline in the struct rather than as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public int[] _Reserved;

            public IntPtr aData;
        }

        /// <summary>
        /// A C# struct without a StructLayout attribute is sequential by default, so this one also
        /// follows its declared field order.
        /// </summary>
        internal struct TOptions
        {
            public uint VersionID; // Currently always 1.
            public uint ResultLevel; // UnscramblerXResultLevel
            public uint OutlierDetection; // If not-zero, outliers are being detect.
            public uint DoPretreatments; // When predicting, whether to apply model’s prepreatments.

            /// <summary>
            /// Embeds 18 reserved ints inline after the four used fields.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
            public int[] _Reserved;
        }

        /// <summary>
        /// Field order is the native order, with NumColumns before NumRows. aData points at NumRows
        /// × NumColumns × NumPlanes floats.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class TMatrix
        {
            internal int NumColumns;
            internal int NumRows;
            internal int NumPlanes;
            internal IntPtr aData;
        }

        /// <summary>
        /// Each wrapper below only casts the native int into the error-code enum and throws
        /// nothing, so callers must check the code.
        /// </summary>
        internal static UnscramblerXEngineErrorCode OpenPredictor(out uint handle)
        {
            return (UnscramblerXEngineErrorCode) OpenPredictorInternal(out handle);
        }

        internal static UnscramblerXEngineErrorCode ClosePredictor(uint handle)
        {
            return (UnscramblerXEngineErrorCode) ClosePredictorInternal(handle);
        }

        internal static UnscramblerXEngineErrorCode SelectProjectFile(uint handle, string filePath, string modelName, string password)
        {
            return (UnscramblerXEngineErrorCode) SelectProjectFileInternal(handle, filePath, modelName, password);
        }

        /// <summary>
        /// Public, unlike most wrappers here, but the class is internal, so its reach is the same.
        /// </summary>
        public static UnscramblerXEngineErrorCode GetAvailableModels(uint handle, string filePath, string password, out int modelCount,
            IntPtr modelNames)
        {
            return (UnscramblerXEngineErrorCode) GetAvailableModelsInternal(handle, filePath, password, out modelCount, modelNames);
        }

        internal static UnscramblerXEngineErrorCode SetOptions(uint handle, ref TOptions options)
        {
            return (UnscramblerXEngineErrorCode) SetOptionsInternal(handle, ref options);
        }

        internal static UnscramblerXEngineErrorCode GetOptions(uint handle, out TOptions options)
        {
            return (UnscramblerXEngineErrorCode) GetOptionsInternal(handle, out options);
        }

        internal static UnscramblerXEngineErrorCode GetModelInfo(uint handle, out TModelInfo modelInfo)
        {
            return (UnscramblerXEngineErrorCode) GetModelInfoInternal(handle, out modelInfo);
        }

        public static UnscramblerXEngineErrorCode GetAllYNames(uint handle, IntPtr names)
        {
            return (UnscramblerXEngineErrorCode) GetAllYNamesInternal(handle, names);
        }

        public static UnscramblerXEngineErrorCode Predict(uint handle, TMatrix matrix)
        {
            return (UnscramblerXEngineErrorCode) PredictInternal(handle, matrix);
        }

        /// <summary>
        /// The wrapper passes the numeric value of an UnscramblerXResultType as matrixId, along
        /// with an empty TMatrix that it reads back after the call.
        /// </summary>
        public static UnscramblerXEngineErrorCode GetResultMatrix(uint handle, int matrixId, TMatrix matrix)
        {
            return (UnscramblerXEngineErrorCode) GetResultMatrixInternal(handle, matrixId, matrix);
        }

        /// <summary>
        /// Releases a pointer the engine handed out, such as the name arrays read by the wrapper's
        /// GetAvailableModels and GetAllYNames.
        /// </summary>
        internal static UnscramblerXEngineErrorCode Free(uint handle, IntPtr pointer)
        {
            return (UnscramblerXEngineErrorCode) FreeInternal(handle, pointer);
        }
    }
}
