/*
 * Declares the P/Invoke bindings to the native prediction library, with thin managed methods that
 * cast each native int return code to UnscramblerXPredictionEngineErrorCode and never throw. The
 * handle that OpenPredictor writes is passed to every later call, so a session is opened first and
 * closed last. TMatrix and the two structs mirror native layouts field by field in declared order.
 * The extension methods convert between jagged float arrays and the flat unmanaged buffer a
 * TMatrix points to, walking it row by row.
 */
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.PredictionEngine
{
    /// <summary>
    /// Provides a managed wrapper around the underlying unmanaged functions.
    /// </summary>
    internal static class UnscramblerXPredictionEngineAPI
    {

        /// <summary>
        /// Because TMatrix is a class with only int and IntPtr fields, the marshaller passes a
        /// pointer to it. GetResultMatrix relies on this: the native call fills the dimensions and
        /// aData of an empty instance.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class TMatrix
        {
            internal int NumColumns;
            internal int NumRows;
            internal int NumPlanes;
            /// <summary>
            /// Points to NumRows × NumColumns × NumPlanes floats in row-major order, with planes
            /// innermost, which is how the conversion methods below read and write it.
            /// </summary>
            internal IntPtr aData;
        }

        /// <summary>
        /// Passed by ref to SetOptions and received as out from GetOptions.
        /// </summary>
        internal struct TOptions
        {
            public uint VersionID;
            public uint ResultLevel;
            public uint OutlierDetection;
            public uint DoPretreatments;
            /// <summary>
            /// ByValArray with SizeConst 18 embeds 18 ints inline, which gives the struct a fixed
            /// native size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
            public int[] _Reserved;
        }

        /// <summary>
        /// Filled by GetModelInfo through an out parameter. The wrapper hands it to the
        /// UnscramblerXModelInfo constructor.
        /// </summary>
        internal struct TModelInfo
        {
            public uint VersionID;
            public int CalMethod;
            public int CompsUsed;
            public int CompsOpt;
            public int NumComps;
            public int NumXVars;
            public int NumYVars;
            public int NumXMappedVars;
            public int NumXOriginalVars;
            public uint ModelSize;
            public int DigitalSigned;
            public int NumCalSamp;
            public int NumValSamp;
            /// <summary>
            /// Embeds 13 ints inline so that aData comes after them at a fixed offset.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public int[] _Reserved;
            public IntPtr aData;
        }

        /// <summary>
        /// The marshaller loads this file on the first call to any extern method below, not when
        /// the class is first used.
        /// </summary>
        internal const string LibraryFileName = "olupx32.dll";

        /// <summary>
        /// Every entry point below uses StdCall.
        /// </summary>
        private const CallingConvention LibraryCallingConvention = CallingConvention.StdCall;
        private const string OpenPredictorEntryPoint = "olpOpenPredictor";
        private const string ClosePredictorEntryPoint = "olpClosePredictor";
        private const string SelectProjectFileEntryPoint = "olpSelectProjectFile";
        private const string GetAvailableModelsEntryPoint = "olxGetAvailableModels";
        private const string SetOptionsEntryPoint = "olpSetOptions";
        private const string GetOptionsEntryPoint = "olpGetOptions";
        private const string GetModelInfoEntryPoint = "olpGetModelInfo";
        private const string GetAllYNamesEntryPoint = "olpGetAllYNames";
        private const string PredictEntryPoint = "olpPredict";
        private const string GetResultMatrixEntryPoint = "olpGetResultMatrix";
        private const string FreeEntryPoint = "olpFree";

        public const uint OptionsVersion = 1; // defines current options version (for compatibility check)
        public const uint ModelInfoVersion = 3;

        #region res:
        /// <summary>
        /// Writes the session handle into the out parameter and returns a native status code.
        /// </summary>
        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = OpenPredictorEntryPoint)]
        private static extern int OpenPredictorInternal(out uint handle);
        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = ClosePredictorEntryPoint)]
        private static extern int ClosePredictorInternal(uint handle);

        /// <summary>
        /// The strings use the default DllImport CharSet, which is Ansi. The wrapper reads names
        /// back with PtrToStringAnsi to match.
        /// </summary>
        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = SelectProjectFileEntryPoint)]
        private static extern int SelectProjectFileInternal(uint ohPred, string filePath, string modelName, string password);

        /// <summary>
        /// As the wrapper uses it, names is a caller-allocated pointer-sized slot. The library
        /// writes into it the address of an array of modelCount string pointers.
        /// </summary>
        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = GetAvailableModelsEntryPoint)]
        private static extern int GetAvailableModelsInternal(uint handle, string filePath, string password, out int modelCount, IntPtr names);

        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = SetOptionsEntryPoint)]
        private static extern int SetOptionsInternal(uint handle, ref TOptions options);
        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = GetOptionsEntryPoint)]
        private static extern int GetOptionsInternal(uint handle, out TOptions options);
        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = GetModelInfoEntryPoint)]
        private static extern int GetModelInfoInternal(uint handle, out TModelInfo modelInfo);
        /// <summary>
        /// Fills the slot the same way, but returns no count. The wrapper takes the count from the
        /// model info.
        /// </summary>
        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = GetAllYNamesEntryPoint)]
        private static extern int GetAllYNamesInternal(uint handle, IntPtr names);

        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = PredictEntryPoint)]
        private static extern int PredictInternal(uint handle, TMatrix matrix);
        /// <summary>
        /// matrixId is an UnscramblerXResultType cast to int by the wrapper.
        /// </summary>
        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = GetResultMatrixEntryPoint)]
        private static extern int GetResultMatrixInternal(uint handle, int matrixId, TMatrix matrix);

        /// <summary>
        /// Hands memory returned by the library back to it, such as the name arrays read by the
        /// wrapper.
        /// </summary>
        [DllImport(LibraryFileName, CallingConvention = LibraryCallingConvention, EntryPoint = FreeEntryPoint)]
        private static extern int FreeInternal(uint handle, IntPtr pointer);
        #endregion

        #region API calls
        /// <summary>
        /// Each method below casts the native int straight to the enum. A code with no matching
        /// member still comes through, carrying its number.
        /// </summary>
        internal static UnscramblerXPredictionEngineErrorCode OpenPredictor(out uint handle)
        {
            return (UnscramblerXPredictionEngineErrorCode)OpenPredictorInternal(out handle);
        }

        internal static UnscramblerXPredictionEngineErrorCode ClosePredictor(uint handle)
        {
            return (UnscramblerXPredictionEngineErrorCode)ClosePredictorInternal(handle);
        }

        internal static UnscramblerXPredictionEngineErrorCode SelectProjectFile(uint handle,
            string filePath, string modelName, string password)
        {
            return (UnscramblerXPredictionEngineErrorCode)SelectProjectFileInternal(handle, filePath, modelName, password);
        }

        public static UnscramblerXPredictionEngineErrorCode GetAvailableModels(uint handle,
            string filePath, string password, out int modelCount, IntPtr modelNames)
        {
            return (UnscramblerXPredictionEngineErrorCode)GetAvailableModelsInternal
                (handle, filePath, password, out modelCount, modelNames);
        }

        internal static UnscramblerXPredictionEngineErrorCode SetOptions(uint handle, ref TOptions options)
        {
            return (UnscramblerXPredictionEngineErrorCode)SetOptionsInternal(handle, ref options);
        }

        internal static UnscramblerXPredictionEngineErrorCode GetOptions(uint handle, out TOptions options)
        {
            return (UnscramblerXPredictionEngineErrorCode)GetOptionsInternal(handle, out options);
        }

        internal static UnscramblerXPredictionEngineErrorCode GetModelInfo(uint handle, out TModelInfo modelInfo)
        {
            return (UnscramblerXPredictionEngineErrorCode)GetModelInfoInternal(handle, out modelInfo);
        }

        public static UnscramblerXPredictionEngineErrorCode GetAllYNames(uint handle, IntPtr names)
        {
            return (UnscramblerXPredictionEngineErrorCode)GetAllYNamesInternal(handle, names);
        }

        public static UnscramblerXPredictionEngineErrorCode Predict(uint handle, TMatrix matrix)
        {
            return (UnscramblerXPredictionEngineErrorCode)PredictInternal(handle, matrix);
        }

        public static UnscramblerXPredictionEngineErrorCode GetResultMatrix(uint handle,
            int matrixId, TMatrix matrix)
        {
            return (UnscramblerXPredictionEngineErrorCode)GetResultMatrixInternal(handle, matrixId, matrix);
        }

        internal static UnscramblerXPredictionEngineErrorCode Free(uint handle, IntPtr pointer)
        {
            return (UnscramblerXPredictionEngineErrorCode)FreeInternal(handle, pointer);
        }

        /// <summary>
        /// Takes the row count from input.Length and the column count from input[0], so input must
        /// have at least one row. Every row must have the first row's length, because the buffer is
        /// sized from input[0] but each row is copied at its own length. Example: 2 rows of 3 give
        /// 6 floats (24 bytes), and the second row starts at byte 12. Releasing the unmanaged
        /// buffer is left to the caller.
        /// </summary>
        internal static TMatrix FromFloatMatrix(this float[][] input)
        {
            var matrix = new TMatrix();
            matrix.NumRows = input.Length;
            matrix.NumColumns = input[0].Length;
            matrix.NumPlanes = 1;

            var dataSize = matrix.NumRows * matrix.NumColumns * matrix.NumPlanes;

            matrix.aData = Marshal.AllocHGlobal(dataSize * Marshal.SizeOf(typeof(float)));
            var dataPtr = matrix.aData;

            for (var i = 0; i < input.Length; i++)
            {
                Marshal.Copy(input[i], 0, dataPtr, input[i].Length);
                // Moves the write position forward by the byte length of the row just copied.
                dataPtr = dataPtr + (Marshal.SizeOf(typeof(float)) * input[i].Length);
            }

            return matrix;
        }

        /// <summary>
        /// Reads only NumRows × NumColumns floats and ignores NumPlanes, so it fits single-plane
        /// matrices such as those FromFloatMatrix builds.
        /// </summary>
        internal static float[][] ToFloatMatrix(this TMatrix matrix)
        {
            var returnValue = new float[matrix.NumRows][];
            var dataPtr = matrix.aData;

            for (var i = 0; i < matrix.NumRows; i++)
            {
                returnValue[i] = new float[matrix.NumColumns];
                Marshal.Copy(dataPtr, returnValue[i], 0, matrix.NumColumns);
                dataPtr = dataPtr + (Marshal.SizeOf(typeof(float)) * matrix.NumColumns);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the data as [row][column][plane]. Example: with 1 row, 2 columns and 3 planes,
        /// floats 0–2 go to [0][0] and floats 3–5 go to [0][1].
        /// </summary>
        internal static float[][][] ToPlaneMatrix(this TMatrix matrix)
        {
            var returnValue = new float[matrix.NumRows][][];
            var dataPtr = matrix.aData;

            for (var i = 0; i < matrix.NumRows; i++)
            {
                returnValue[i] = new float[matrix.NumColumns][];
                for (var j = 0; j < matrix.NumColumns; j++)
                {
                    returnValue[i][j] = new float[matrix.NumPlanes];

                    Marshal.Copy(dataPtr, returnValue[i][j], 0, matrix.NumPlanes);
                    dataPtr = dataPtr + (Marshal.SizeOf(typeof(float)) * matrix.NumPlanes);
                }
            }

            return returnValue;
        }

        #endregion
    }
}
