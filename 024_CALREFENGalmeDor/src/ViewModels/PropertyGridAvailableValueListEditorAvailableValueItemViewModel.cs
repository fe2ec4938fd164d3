/*
 * Wraps one available property value for a list editor, pairing the value to assign with a
 * localizable header.
 */
namespace CALREFEN.GalmeDor.ViewModels
{
  using CALREFEN.Babel;
  using CALREFEN.Common;
  using CALREFEN.UI.Base;

  public class PropertyGridAvailableValueListEditorAvailableValueItemViewModel : ViewModelBase
  {
    public LazyLocalizationString Header { get; private set; }

    public object Value { get; private set; }

    public PropertyGridAvailableValueListEditorAvailableValueItemViewModel(object value)
    {
      var x = value as AnnotatedValue;

      // An AnnotatedValue is unwrapped and supplies its display name; otherwise null shows "Null",
      // an enum shows its description, and other values show ToString, e.g. integer 5 shows "5".
      if (x != null)
      {
        Value = x.Value;
        Header = new LazyLocalizationString(x.DisplayName);
      }
      else
      {
        Value = value;

        if (value == null)
        {
          Header = new LazyLocalizationString("Null".ToLocalizableText());
        }
        else if (value.GetType().IsEnum)
        {
          Header = new LazyLocalizationString(EnumDescriptionReflector.GetDescription(value, true).ToLocalizableText());
        }
        else
        {
          Header = new LazyLocalizationString(value.ToString());
        }
      }
    }
  }
}
