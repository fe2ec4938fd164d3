/*
 * Exposes a settable flag telling an implementation whether to suppress its exceptions.
 */
namespace CALREFEN.Math
{
    public interface ICanSuppressExceptions 
    {
        bool SuppressExceptions
        {
            get;
            set;
        }
    }
}
