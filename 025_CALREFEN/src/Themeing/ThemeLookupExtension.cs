/*
 * A binding whose path reads the given key through the attached ThemeManager2Base.Theme property
 * of the element it is set on.
 */
using System.Windows.Markup;
using E=System.Windows.Data;

namespace CALREFEN.Themeing
{
  [MarkupExtensionReturnType(typeof(object))]
  public class ThemeLookupExtension : E.Binding
  {
    public ThemeLookupExtension(string key) : base("(ThemeManager2Base.Theme)." + key)
    {
      RelativeSource = new E.RelativeSource(E.RelativeSourceMode.Self);
    }
  }
}
