/*
 * Exercises WPF view models: enum choice lists for flags and plain enums, the input result list's
 * validation, the shared movement lock of axis controls, and a frame that processes queued
 * navigation requests asynchronously.
 */
using System;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.ViewModels.Measurement;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common;
using Xunit;

namespace Robotics.Tests
{
    public class UiPagesTests
    {
        /// <summary>
        /// None is the zero member, so the flags list is expected to offer only Dark, White and
        /// Sample.
        /// </summary>
        [Flags]
        public enum Conditions { None = 0, Dark = 1, White = 2, Sample = 4 }

        public enum Mode { Off, Single, Continuous }

        [Fact]
        public void FlagsEnumListLeavesOutNoneAndMapsValueToSelectedMembersBothWays()
        {
            // The property editor's enum choices (BrushPropertyViewModel, FlagsEnumProperty...) are such lists.
            var list = new EnumViewModel<Conditions>();
            var changes = 0;
            list.SelectedValueChanged += (s, e) => changes++;

            // Dark | Sample is 1 | 4 = 5, which selects the first and third items.
            list.SelectedValue = Conditions.Dark | Conditions.Sample;

            Assert.Equal(new[] { Conditions.Dark, Conditions.White, Conditions.Sample }, list.Items.Select(x => x.Value));
            Assert.Equal(new[] { true, false, true }, list.Items.Select(x => x.IsSelected));

            // Toggling White on and then Dark off leaves 2 | 4 = 6, which is White | Sample. The
            // count of three changes is the assignment plus the two toggles.
            list.Items[1].ToggleSelection();
            list.Items[0].ToggleSelection();

            Assert.Equal(Conditions.White | Conditions.Sample, list.SelectedValue);
            Assert.Equal(3, changes);
        }

        [Fact]
        public void PlainEnumListSelectsTheMemberOfTheValue()
        {
            var list = new EnumViewModel<Mode>();

            list.SelectedValue = Mode.Continuous;
            Assert.Same(list.Items[2], list.SelectedItem);

            list.Items[1].Select();
            Assert.Equal(Mode.Single, list.SelectedValue);

            // A null value clears the selection instead of picking a member.
            list.SelectedValue = null;
            Assert.Null(list.SelectedItem);
        }

        [Fact]
        public void InputListBuildsAnItemWhoseDefaultIsNoNumberAndFlagsIt()
        {
            // A Number input whose default "abc" cannot be read as a number must still produce an
            // item, flagged with HasError.
            var inputs = new InputResultDescriptionCollection
            {
                new InputResultDescription("Thickness", InputResultType.Number, Guid.NewGuid()) { DefaultValue = "abc" }
            };
            var list = new InputResultListViewModel();

            list.Update(inputs);

            Assert.True(list.Items.Single().HasError);
        }

        [Fact]
        public void AnAxisThatStartsMovingLocksTheOtherAxesUntilItStops()
        {
            var first = new AxisControlViewModel("X", null, 0, null);
            var second = new AxisControlViewModel("Y", null, 1, null);
            try
            {
                // The second axis reports IsMoving while the first moves; both axes are disposed
                // even when an assertion fails.
                first.IsMoving = true;
                Assert.True(second.IsMoving);

                first.IsMoving = false;
                Assert.False(second.IsMoving);
            }
            finally
            {
                first.Dispose();
                second.Dispose();
            }
        }

        private class Page : PageViewModelBase { }

        [Fact]
        public void FrameStillNavigatesAfterASecondBackWithNoPageLeft()
        {
            var frame = new FrameViewModel();
            var first = new Page();
            var second = new Page();

            // Queued in order: the second back finds no page left on the stack.
            frame.RequestNavigate(first);
            frame.RequestGoBack();
            frame.RequestGoBack();
            frame.RequestNavigate(second);

            // Navigation runs asynchronously, so this polls for up to 30 seconds until the content
            // is the second page instance.
            Assert.True(SpinWait.SpinUntil(() => frame.Content == second, 30000));
        }
    }
}
