/*
 * Opens the plugin configuration window for a view manager and the tips dialog for an order.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface IViewService
    {
        void ShowConfiguration(IViewManager viewManager);

        void ShowTipsDialog(IOperationService operationService, IOrder order, ITipsService tipsService);
    }
}
