/*
 * Selects a light source by uint index and lists the available indexes.
 */
namespace CALREFEN.Driver
{
    public interface ILightSource
    {
        uint GetLightSource();

        void SetLightSource(uint index);

        uint[] GetAvailableLightSourceIndexes();
    }
}
