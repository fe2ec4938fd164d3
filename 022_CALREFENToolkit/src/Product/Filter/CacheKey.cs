/*
 * Holds a lambda array and a pre-process type; it overrides no Equals, so keys compare by
 * reference.
 */
namespace CALREFEN.Toolkit.Product.Filter
{
  public class CacheKey
  {
    public CacheKey(double[] lambdas, FilterPreProcessType preProcessType)
    {
      Lambdas = lambdas;
      PreProcessType = preProcessType;
    }

    public double[] Lambdas { get; private set; }

    public FilterPreProcessType PreProcessType { get; private set; }
  }
}
