/*
 * Abstracts access to an UnscramblerX prediction engine. It lists the models in a file, selects a
 * file and model, sets options, and reads model information and Y variable names. It also runs a
 * prediction on input data and fetches result matrices by type.
 */
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX
{
    // ReSharper disable InconsistentNaming
    interface IUnscramblerXWrapper
    // ReSharper restore InconsistentNaming
    {
        /// <summary>Initialize and create instance.</summary>
        void Init();

        /// <summary>
        /// Release instance.
        /// </summary>
        void DeInit();

        string[] GetAvailableModels(string fileName, string password);

        void SetFile(string fileName, string modelName, string password);

        void SetOptions(UnscramblerXOptions unscramblerXOptions);

        UnscramblerXModelInfo GetModelInfo();

        string[] GetAllYNames();

        void Predict(float[][] input);

        float[][][] GetResultMatrix(UnscramblerXResultType resultType);
    }
}
