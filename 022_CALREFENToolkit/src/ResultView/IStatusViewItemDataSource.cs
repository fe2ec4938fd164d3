/*
 * Plain interface with no WCF contract; it returns the status data for one channel.
 */
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.ResultView
{
    public interface IStatusViewItemDataSource
    {
        StatusViewItemData GetStatusViewItemData(StatusChannel channel);
    }
}
