/*
 * An algorithm run by one parameterless Calculate call that returns nothing.
 */
namespace CALREFEN.Math
{
    public interface IAlgorithm
    {
        void Calculate();
    }
}
