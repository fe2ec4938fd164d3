/*
 * A product whose calculation and evaluation settings are settable and which takes its parts one
 * AddProductPart call at a time.
 */
using CALREFEN.Common;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Product
{
    public interface IProduct
    {
        void AddProductPart(ProductPart part);

        ProductCalculationSetting CalculationSetting { get; set; }
        ProductEvaluationSetting EvaluationSetting { get; set; }
    }
}
