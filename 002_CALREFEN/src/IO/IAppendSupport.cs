/*
 * Appends a MetaDataSpectrum, with a flag saying whether it is of the same type.
 */
namespace CALREFEN.IO
{
    public interface IAppendSupport
    {
        void Append(MetaDataSpectrum spectrum, bool ofSameType);
    }
}
