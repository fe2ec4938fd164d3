/*
 * Builds a warning-style dialog listing selectable items with OK and Cancel buttons. OK passes the
 * values of the selected items to the supplied callback, while Cancel runs no action of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.UI;
using CALREFEN.Babel;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels
{
    public class MultipleChoiceListDialogViewModel : MessageDialogViewModel
    {
        private readonly Action<List<object>> _okAction;

        public MultipleChoiceListDialogViewModel(LazyLocalizationString caption, LazyLocalizationString message, IEnumerable<SimpleListBoxItemViewModel> items, Action<List<object>> okAction)
        {
            Items = items;
            _okAction = okAction;

            Style = MessageDialogStyle.Warning; //or anything generic with no Symbol
            Caption = caption;
            Message = message;
            // Dialog is set here because the parameterless base constructor does not wire buttons
            // to the dialog.
            Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), Ok, isDefault: true) { Dialog = this });
            Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), isCancel: true) { Dialog = this });
        }

        private void Ok()
        {
            // Items is enumerated on each press, so the list reflects the selection at that
            // moment, in item order.
            _okAction(Items.Where(x => x.IsSelected).Select(x => x.Value).ToList());
        }

        public IEnumerable<SimpleListBoxItemViewModel> Items { get; }
    }
}
