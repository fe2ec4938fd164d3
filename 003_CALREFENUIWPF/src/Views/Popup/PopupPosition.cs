/*
 * Popup placement choices. Members with the Container prefix position the popup relative to a
 * container; members without it have no such prefix. Mouse has value 0, so it is the default.
 */
namespace CALREFEN.UI.WPF.Views.Popup
{
    public enum PopupPosition
    {
        Mouse,
        Center,
        MinMin,
        MaxMax,
        MinMinOrMaxMax,
        Min,
        Max,
        MaxOrMin,
        MinOrMax,
        MinOrMaxBest,
        ContainerCenter,
        ContainerMin,
        ContainerMax,
        ContainerMaxOrMin,
        ContainerMinOrMax,
        ContainerMinGolden,
        ContainerMaxGolden
    }
}
