/*
 * Three tag options for digital channel bits, each displayed through a localized description key
 * given by LocalizedDescription.
 */
namespace CALREFEN.Toolkit.Composables
{
    using CALREFEN.Babel;
    
    public enum DigitalChannelBitTags
    {
        [LocalizedDescription("DigitalChannelBitTags_None")]
        None,
        [LocalizedDescription("DigitalChannelBitTags_ZeroBased")]
        ZeroBased,
        [LocalizedDescription("DigitalChannelBitTags_OneBased")]
        OneBased
    }
}
