/*
 * Converts an integer to ActionId by a direct cast.
 */
namespace CALREFEN.Driver.Data.Positioning.Constants
{
    public abstract class ActionIdConverter
    {
        public static ActionId Convert(int id)
        {
            return (ActionId) id;
        }
    }
}
