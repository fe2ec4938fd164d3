namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Properties
{
    /// <summary>
    /// Messages of the prediction calculation. Each value is its localization key, as the
    /// calculation passes nameof(...) of these members as message too; the text is looked up
    /// when the model check result is shown.
    /// </summary>
    internal static class Resources
    {
        internal static string Product_Calculation_PredictionProperties_ModelFileNotSet => nameof(Product_Calculation_PredictionProperties_ModelFileNotSet);

        internal static string Execution_PredictionCalculation_PasswordProtected_Message => nameof(Execution_PredictionCalculation_PasswordProtected_Message);

        internal static string Execution_PredictionCalculation_NoModels_Message => nameof(Execution_PredictionCalculation_NoModels_Message);

        internal static string Execution_PredictionCalculation_NoMatchingModel_Message => nameof(Execution_PredictionCalculation_NoMatchingModel_Message);

        internal static string Execution_PredictionCalculation_InvalidModelMethod_Message => nameof(Execution_PredictionCalculation_InvalidModelMethod_Message);
    }
}
