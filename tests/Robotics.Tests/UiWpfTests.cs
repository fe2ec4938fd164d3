/*
 * Tests for the generic list, tree, dialog-host, enum and text-fragment view models, where each
 * test builds its own objects and no state is shared between tests. The nested ModeList/ModeItem
 * and CommandTree/CommandNode classes add nothing, so the list and tree assertions exercise only
 * the base classes, whose type parameters name both the container and the item type. Selection is
 * mostly driven from the item side (IsSelected, Select, ToggleSelection) and checked on the
 * container (SelectedItem, SelectedItems, events).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;
using Xunit;

namespace Robotics.Tests
{
    public class UiWpfTests
    {
        // Declared like the programs' lists (e.g. TestModeListViewModel): all behaviour from the bases.
        private class ModeList : ListViewModelBase<ModeList, ModeItem> { }
        private class ModeItem : ListItemViewModelBase<ModeList, ModeItem> { }
        /// <summary>
        /// Like the list pair, each type names both sides, which is how a node reaches ParentItem
        /// and the tree reports SelectedItem.
        /// </summary>
        private class CommandTree : TreeViewModelBase<CommandTree, CommandNode> { }
        private class CommandNode : TreeItemViewModelBase<CommandTree, CommandNode> { }

        [Fact]
        public void SingleSelectionListKeepsOneSelectedItemAndReportsChanges()
        {
            var list = new ModeList { Items = new UIObservableCollection<ModeItem>(new List<ModeItem> { new(), new() }) };
            var changes = 0;
            list.SelectedItemChanged += (s, e) => changes++;

            // Both ways of selecting raise SelectedItemChanged, and in the default single mode the
            // second one deselects item 0, so changes ends at 2.
            list.Items[0].IsSelected = true;
            list.Items[1].Select();

            Assert.False(list.Items[0].IsSelected);
            Assert.Same(list.Items[1], list.SelectedItem);
            Assert.Equal(2, changes);
            Assert.Same(list, list.Items[1].List);

            list.SelectedItem = null;
            Assert.Empty(list.SelectedItems);
        }

        [Fact]
        public void MultipleSelectionListKeepsEverySelectedItem()
        {
            var list = new ModeList { SelectionMode = ListSelectionMode.Multiple, Items = new UIObservableCollection<ModeItem> { new(), new(), new() } };

            // Item 2 is toggled first, yet SelectedItems comes back in list order (0, 2) while
            // SelectedItem stays on item 2.
            list.Items[2].ToggleSelection();
            list.Items[0].ToggleSelection();

            Assert.Equal(new[] { list.Items[0], list.Items[2] }, list.SelectedItems);
            Assert.Same(list.Items[2], list.SelectedItem);

            // Removing the item that was SelectedItem moves it to the remaining selected item 0.
            list.Items.RemoveAt(2);
            Assert.Same(list.Items[0], list.SelectedItem);
        }

        [Fact]
        public void TreeBuiltBottomUpSelectsAndRevealsSubItem()
        {
            // As CenServiceTool builds its command tree: sub-items first, then the top level.
            var leaf = new CommandNode();
            var category = new CommandNode { SubItems = new UIObservableCollection<CommandNode> { leaf } };
            var tree = new CommandTree { ExpansionMode = TreeExpansionMode.RevealSelectedItem, Items = new UIObservableCollection<CommandNode> { category } };

            // The leaf is selected once the tree holds the category, so the tree then reports it
            // and RevealSelectedItem expands its parent.
            leaf.IsSelected = true;

            Assert.Same(leaf, tree.SelectedItem);
            Assert.Same(category, leaf.ParentItem);
            Assert.True(category.IsExpanded);
            Assert.Equal(new[] { category, leaf }, tree.EnumerateItemsDepthFirst());
        }

        [Fact]
        public void DialogHostShowsTheHighestPriorityDialogAndQueuesLowerOnesSilently()
        {
            // Every program shows its dialogs through one host (e.g. GalmeDor's MainViewModel.MessageDialogHost).
            var host = new MessageDialogHostViewModel();
            var error = new MessageDialogViewModel();
            var question = new MessageDialogViewModel();
            var fatal = new MessageDialogViewModel();
            var changes = 0;
            host.PropertyChanged += (s, e) => changes++;

            host.ShowDialog(error, DialogPriority.High);
            // With default priority this dialog is queued behind the High one, so it gets no Host
            // and raises no PropertyChanged, which keeps changes at 1.
            host.ShowDialog(question);

            Assert.Same(error, host.ActiveDialog);
            Assert.Same(host, error.Host);
            Assert.Null(question.Host);
            Assert.Equal(1, changes);

            // Highest outranks the active High dialog, replacing it and raising one more change.
            host.ShowDialog(fatal, DialogPriority.Highest);
            Assert.Same(fatal, host.ActiveDialog);
            Assert.Equal(2, changes);
        }

        [Flags]
        private enum Channels { A = 1, B = 2, AB = A | B, C = 4 }

        [Fact]
        public void FlagsEnumListSelectsACombinedMemberOnlyWhenAllItsBitsAreSet()
        {
            var list = new EnumViewModel<Channels> { SelectedValue = Channels.A };

            // AB needs bits A and B but only A is set, so it stays unselected, and selecting C
            // then ORs its bit into SelectedValue.
            Assert.False(list.Items.Single(x => x.Value == Channels.AB).IsSelected);
            list.Items.Single(x => x.Value == Channels.C).IsSelected = true;
            Assert.Equal(Channels.A | Channels.C, list.SelectedValue);
        }

        [Fact]
        public void TextFragmentsWithAnAmpersandGiveWellFormedXaml()
        {
            var xaml = new[] { new TextFragment { Text = "R&D <" }, new TextFragment { Text = "1", IsSubscript = true } }.ToXaml();

            // Parsing fails if the ampersand or angle bracket were left raw, and Value joins the
            // fragment texts to R&D <1.
            Assert.Equal("R&D <1", System.Xml.Linq.XElement.Parse("<Span>" + xaml + "</Span>").Value);
        }
    }
}
