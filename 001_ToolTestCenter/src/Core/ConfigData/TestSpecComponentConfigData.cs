/*
 * Immutable description of one component: its material number, identifier, name and a mask, plus a
 * display form of the material number derived from the number and the mask.
 */
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.MatrixCode;

namespace Tool.TestCenter.Core.ConfigData
{
    public class TestSpecComponentConfigData
    {
        public TestSpecComponentConfigData(MaterialNumberModel materialNumber,
            string identifier,
            string name,
            string mask)
        {
            MaterialNumber = materialNumber;

            Identifier = identifier;
            Name = name;
            Mask = mask;
        }

        public MaterialNumberModel MaterialNumber { get; }
        public string Identifier { get; }
        public string Name { get; }
        public string Mask { get; }

        public string FormattedMaterialNumber
        {
            get
            {
                // The SAP number is formatted through the mask. When that gives null or empty, the
                // SPC Excel number is used instead, and a null MaterialNumber yields null.
                var formattedMaterialNumber =
                    MatrixCodeModel.GetFormattedCode(MaterialNumber?.NumberSap, Mask,
                        MatrixCodeModel.PlaceholderMaterialNo);

                if (string.IsNullOrEmpty(formattedMaterialNumber))
                    formattedMaterialNumber = MaterialNumber?.GetSpcNumberExcel();

                return formattedMaterialNumber;
            }
        }
    }
}
