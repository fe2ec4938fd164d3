/*
 * Declares the frame type for the revolver multiplexer. Its duplicate check compares the effective
 * bus address, which is LogicalAddress plus the hidden LogicalAddressOffset, against other frames
 * of the same type on the same interface. Configuration fails only when both parent devices are
 * enabled.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.SpectrometerFrame, "Cen OSS Revolver Frame")]
    public class CenRevolverMultiplexerOssFrame : CenFrameBase 
    {
        [Property("logicalAddressOffset", "Logical Address Offset", "Hardware Reference", "Offset for logical address of frame",
          0xcf, IsVisible = false)]
        public override uint LogicalAddressOffset { get; set; } // 0xcf is offset for revolver otherwise no differentiation with XL cen

        [Property("logicalAddress", "Logical address", "Hardware Reference", "FrameD0_Description",
         1u, AvailableValues = new object[] { 1u, 2u, 3u, 4u, 5u }, EditorType = EditorType.Dropdown)]
        public override uint LogicalAddress { get; set; }

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            var frame = composable as CenRevolverMultiplexerOssFrame;
            if (frame == null)
                return;

            // only check for same interface (e.g. another Lambda A10 on interface 2 is allowed!)
            if (this.Interface != frame.Interface)
                return;

            // Example: two frames at LogicalAddress 3 with the default offset 0xcf both give 0xd2.
            // If both parent devices are enabled, a DuplicateObjectException names both frames. A
            // disabled parent on either side lets the pair stand.
            if ((LogicalAddress + LogicalAddressOffset) == (frame.LogicalAddress + frame.LogicalAddressOffset) &&
                IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "OSS revolver multiplexer frame", Name, composable.Name);
        }
    }

}
