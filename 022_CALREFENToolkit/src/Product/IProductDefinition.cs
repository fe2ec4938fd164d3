/*
 * Contract for a cloneable product definition that holds a Current ProductContainer, a History
 * sequence and a Description, and takes new containers through AddProduct. It looks up result
 * descriptions by Guid key, lists result and output result definitions, and finds the root inputs
 * of a result. It also declares UpdateCaches and UpdateAfterDeserialization as separate calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Calculation;

namespace CALREFEN.Toolkit.Product
{
    public interface IProductDefinition : ICloneable
    {
        IEnumerable<ProductContainer> History { get; }

        ProductContainer Current { get; }
        ProductDescription Description { get; }

        void AddProduct(ProductContainer product);
        List<ResultDescription> FindRootInputsForResult(ResultDescription resultDescription);

        IEnumerable<ResultDescription> GetResultDescriptions();
        IEnumerable<OutputResultDefinition> GetOutputResultDefintions();
        void UpdateCaches();
        void UpdateAfterDeserialization();

        ResultDescription GetResultDescription(Guid key);
    }
}
