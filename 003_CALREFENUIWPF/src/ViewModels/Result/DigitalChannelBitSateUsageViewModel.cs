/*
 * Describes one place where a digital I/O configuration is used: the composable kind, a path text,
 * the property that uses it and an optional invert marker, all fixed at construction.
 */
using System.Linq;
using CALREFEN.Toolkit.Process;
using CALREFEN.UI.Base;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public class DigitalChannelBitSateUsageViewModel : ViewModelBase
    {
        public DigitalChannelBitSateUsageViewModel(Common.Data.DigitalIOConfigurationBase model, Composables.IComposable composable, LazyLocalizationString propertyName)
        {
            Model = model;
            ComposableKind = composable.ComposableKind;

            var pc = composable.FindParentComponentsOfTypeRecursive<ProcessControllerBase>().FirstOrDefault();
            // The path ends with " / " so the property name can follow; e.g. controller PC1 and
            // composable Out3 give "PC1 / Out3 / ", and a composable with no controller found, or
            // that is itself the controller, gives "Out3 / ".
            ComposablePath = pc != null && pc != composable ? pc.Name + " / " + composable.Name + " / " : composable.Name + " / ";

            PropertyName = propertyName;

            // Shown as " | Invert" after the property name when Model.Invert is set; null
            // otherwise.
            Value = Model.Invert ? (LazyLocalizationString)new LocalizableText(false, " | {0}", "Invert".ToLocalizableText()) : null;
        }

        public Common.Data.DigitalIOConfigurationBase Model { get; }
        public Composables.ComposableKind ComposableKind { get; }
        public string ComposablePath { get; }
        public LazyLocalizationString PropertyName { get; }
        public LazyLocalizationString? Value { get; }
    }
}
