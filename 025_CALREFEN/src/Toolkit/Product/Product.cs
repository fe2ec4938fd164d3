using CALREFEN.Common.Constants;
using CALREFEN.Common.License;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Resources;
using CALREFEN.Common.Xml;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Serialization;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Describes a product that contains all required information to evaluate and calculate the results of a product.
    /// </summary>
    public partial class Product : IProduct, CALREFEN.Toolkit.IDiagnosticCaseProvider
    {
    }
}
