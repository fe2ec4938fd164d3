/*
 * Result content for an XY aggregate result. SetValue accepts null or an XYAggregateResult and
 * returns false for any other type without changing the stored value. Reading Theme throws
 * NotSupportedException.
 */
using System;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
  public class ResultViewItemXYViewModel : ResultViewItemResultViewModelBase
  {
    public ResultViewItemXYViewModel(ResultViewItemViewModel item)
      : base(item)
    {
    }

    private XYAggregateResult _result;

    public override object Result => _result;

    public override Theme3Base Theme => throw new NotSupportedException();

    protected override bool SetValue(object value)
    {
      if (value != null && value is not XYAggregateResult)
        return false;

      _result = (XYAggregateResult)value;
      return true;
    }
  }
}
