/*
 * Names the three reference standards: black, gray and white.
 */
using CALREFEN.Babel;

namespace Tool.TestCenter.Workflow.FieldService
{
    public enum PhotometricVerificationStandardType { Black,Gray,White}
}
