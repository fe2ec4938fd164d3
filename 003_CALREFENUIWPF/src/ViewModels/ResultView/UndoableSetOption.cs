using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Edit that changes an undoable <see cref="IResult"/> option of one or more result views.
    /// </summary>
    public class UndoableSetOption : UndoableEdit
    {
        readonly ViewItemSetting _itemSetting;
        public string Name { get; }
        object _value;
        readonly object _oldValue;
        public DateTime CreateTimeStamp { get; set; }

        /// <summary>
        /// Constructor of <see cref="UndoableSetOption"/>.
        /// </summary>
        public UndoableSetOption(UndoManagerViewModel undoManager, ViewSetting model,
            ViewItemSetting itemSetting, IProperty option, object oldValue) : base(undoManager, model)
        {
            _itemSetting = itemSetting;
            Name = option.Name;
            CreateTimeStamp = CalrefenDateTime.UtcNow;
            // The new value is read from the option when the edit is built, so the option must
            // already hold the changed value by then.
            _value = option.Value;
            _oldValue = oldValue;
            Hint = "ResultViewEditorUndoableSetOptionHint".ToLocalizableText();
        }

        /// <summary>
        /// Restores the UI state to what it was before this <see cref="UndoableSetOption"/> was created.
        /// </summary>
        public override void Undo()
        {
            SetOption(_oldValue);
        }

        /// <summary>
        /// Restores the UI state to what it was after this <see cref="UndoableSetOption"/> was created.
        /// </summary>
        public override void Redo()
        {
            SetOption(_value);
        }

        /// <summary>
        /// Tries to absorb an <paramref name="edit"/> into this <see cref="UndoableSetOption"/>.
        /// </summary>
        public override bool TryAbsorb(UndoableEdit edit)
        {
            // Only a change to the same option of the same item made within 250 ms of the last
            // merged change is merged. Because the timestamp moves forward on each merge, steady
            // dragging keeps extending one step; for example, changes at 0, 200 and 400 ms all
            // merge into one.
            if (edit is UndoableSetOption option && option._itemSetting == _itemSetting && option.Name == Name &&
                (option.CreateTimeStamp - CreateTimeStamp).TotalMilliseconds < 250)
            {
                // Absorb 'option' into 'this' ('this' stays in the UndoManager, 'option' does not).
                _value = option._value;
                // Moving the timestamp forward measures the 250 ms window from the latest merged
                // change rather than the first.
                CreateTimeStamp = option.CreateTimeStamp;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the value in every open editor of the same view, so all of them stay in step.
        /// </summary>
        private void SetOption(object value)
        {
            foreach (var viewEditor in UndoManager.EditorsProvider.GetResultViewEditorsByModel(Model))
            {
                var item = viewEditor.View.GetItemForModel(_itemSetting);
                if (item == null)
                    continue;
                var result = (ResultViewItemResultViewModelBase)item.Content;
                // History editors and other editors ask for different option sets. First throws if
                // no option in the set has this name.
                var option = result.GetOptions(!viewEditor.IsHistory, viewEditor.IsHistory).First(x => x.Name == Name);
                option.Value = value;
                result.SetOption(option.Name, option);
                // Selecting the item shows the user which item the undo or redo changed.
                item.Select();
                viewEditor.InvokeConfigurationModified();
            }
        }
    }
}
