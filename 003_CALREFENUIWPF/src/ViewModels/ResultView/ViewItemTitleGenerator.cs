/*
 * Builds chart titles for result view items. Title settings decide first: Hidden gives no title
 * and Custom gives the custom text. Otherwise the title comes from the passed result, or failing
 * that the item's effective result, and depends on the mode. Garmerio mode uses the result graph
 * node when one exists; InProcess mode uses the name with an optional unit and an optional prefix
 * from ResultPrefixMap. With neither mode it returns null.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using UserInterface = CALREFEN.Toolkit.UserInterface;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public class ViewItemTitleGenerator : IViewItemTitleGenerator
{
    public Dictionary<Guid, string> ResultPrefixMap { get; set; }

    public LazyLocalizationString ComputeSingleResultTitle(ResultViewItemResultViewModelBase itemContent, ChartTitle titleSettings, ResultDescription resultInfo)
    {
        if ((titleSettings != null) && (titleSettings.ChartTitleMode == ChartTitleMode.Hidden))
            return null;
        if ((titleSettings != null) && (titleSettings.ChartTitleMode == ChartTitleMode.Custom))
            return new LazyLocalizationString(titleSettings.CustomTitle);
        if (resultInfo != null)
            return ComputeClassicSingleResultTitle(itemContent, resultInfo);
        var effectiveResultInfo = itemContent.EffectiveResultDescription;
        return effectiveResultInfo == null ? null : ComputeClassicSingleResultTitle(itemContent, effectiveResultInfo);
    }

    protected virtual LazyLocalizationString ComputeClassicSingleResultTitle(ResultViewItemResultViewModelBase itemContent,
        ResultDescription info)
    {
        if (UserInterface.IsGarmerio)
        {
            // With no graph node or no ResultGraph, this falls through to the InProcess check.
            var graphNode = itemContent.ResultGraph?[info.ResultID];
            if (graphNode != null)
                return graphNode.GetLocalizableResultNameWithPelbeVelCategory(true);
        }

        if (UserInterface.IsInProcess)
        {
            // The prefix is looked up by the global id when that is non-empty, and otherwise by
            // the local result id.
            var resId = info.GlobalResultId != Guid.Empty ? info.GlobalResultId : info.ResultID;
            var prefix = (ResultPrefixMap?.ContainsKey(resId) ?? false) ? ResultPrefixMap[resId] : null;
            var sResult = info.GetResultName();
            var unit = info.UnitLabel;
            if (string.IsNullOrEmpty(prefix))
            {
                if (string.IsNullOrEmpty(unit))
                    return new LazyLocalizationString(sResult);
                // The result name is localized when the title is built. Example: name Flow, unit
                // l/h and prefix A give "A / Flow [l/h]" in the last branch; with no prefix the
                // result is "Flow [l/h]".
                return new LazyLocalizationString(new LocalizableText(false, "{0} [{1}]", new object[] { new LazyLocalizationString(sResult).LocalizedValue, unit }));
            }
            if (string.IsNullOrEmpty(unit))
                return new LazyLocalizationString(new LocalizableText(false, "{1} / {0}", new object[] { new LazyLocalizationString(sResult).LocalizedValue, prefix }));
            return new LazyLocalizationString(new LocalizableText(false, "{2} / {0} [{1}]", new object[] { new LazyLocalizationString(sResult).LocalizedValue, unit, prefix }));
        }

        return null;
    }
}
