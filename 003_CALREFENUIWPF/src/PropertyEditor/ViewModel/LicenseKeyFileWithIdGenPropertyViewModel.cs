/*
 * Adds a command to the single-file byte-data editor that calls a parameterless method on the
 * object owning the property. The method is found by name through reflection when the view model
 * is built.
 */
using CALREFEN.Common;
using CALREFEN.UI.Base;
using System.Linq;
using System.Reflection;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class LicenseKeyFileWithIdGenPropertyViewModel : NamedByteDataFromFilePropertyViewModel
    {
        #region Readonly fields

        private readonly object _propertyOwner;
        private readonly MethodInfo _generateIdMethod;

        #endregion

        #region Relay commands

        public RelayCommand GenerateIdCommand { get; }

        #endregion

        #region Helper functions

        private void GenerateId()
        {
            // Passing null invokes the method with no arguments; any return value is discarded.
            _generateIdMethod.Invoke(_propertyOwner, null);
        }

        private bool CanGenerateId()
        {
            return _generateIdMethod != null;
        }

        #endregion

        #region Constructors

        public LicenseKeyFileWithIdGenPropertyViewModel(IProperty property, object propertyOwner)
            : base(property)
        {
            _propertyOwner = propertyOwner;

            string[] editorHint = property.EditorHint as string[];
            // The entry after the name/extension pairs; e.g. 3 entries give index 2, 5 give
            // index 4.
            string methodName = editorHint?.Skip(editorHint.Length / 2 * 2).FirstOrDefault();
            // GetMethod finds only public methods. The method stays null, and the command stays
            // disabled, in three cases: there is no hint, the hint has an even length (4 entries
            // skip all 4, leaving null), or the owner is null.
            _generateIdMethod = methodName == null ? null : propertyOwner?.GetType().GetMethod(methodName);
            GenerateIdCommand = new RelayCommand(GenerateId, CanGenerateId);
        }

        #endregion
    }
}
