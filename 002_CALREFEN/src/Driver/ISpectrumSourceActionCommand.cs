/*
 * A spectrum source that is also a switchable action command.
 */
namespace CALREFEN.Driver
{
    public interface ISpectrumSourceActionCommand : ISpectrumSource, IActionCommand
    {
        ActionCommandState Switch();
    }
}
