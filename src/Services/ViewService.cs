/*
 * Opens plugin windows through the dialog service, handing each view model its inputs as Autofac
 * named parameters. ShowConfiguration passes the view manager, and ShowTipsDialog passes the
 * operation service, the order and the tips service, which NGeniusProcessor.OnPaymentAdded
 * supplies. An exception raised while showing either window is logged as an error with its message
 * and not rethrown, so callers such as the plugins-menu button and the payment hook carry on.
 */
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;

        public ViewService(IDialogService dialogService, ILogger logger)
        {
            _logger = logger;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Выводит окно настроек
        /// </summary>
        /// <param name="viewManager"></param>
        public void ShowConfiguration(IViewManager viewManager)
        {
            // Opens the plugin configuration window for the given view manager.
            try
            {
                // Autofac matches a NamedParameter by parameter name, so "viewManager" must equal
                // the view model constructor's parameter name.
                _dialogService.ShowDialog<ConfigurationViewModel>(
                    new NamedParameter("viewManager", viewManager)
                    );
            }
            catch (System.Exception ex)
            {
                // The exception is logged and swallowed; the caller gets no sign that the window
                // failed.
                _logger.Error(ex, "There was a crash when opening the plugin settings window: {exMessage}", ex.Message);
            }
        }

        /// <summary>
        /// Выводит окно чаевых
        /// </summary>
        public void ShowTipsDialog(IOperationService operationService, IOrder order, ITipsService tipsService)
        {
            // Opens the tips window for an order.
            try
            {
                // The three names must match the TipsViewModel constructor's parameter names for
                // Autofac to bind these values.
                _dialogService.ShowDialog<TipsViewModel>(
                    new NamedParameter("operationService", operationService),
                    new NamedParameter("order", order),
                    new NamedParameter("tipsService", tipsService)
                    );
            }
            catch (System.Exception ex)
            {
                // As with the configuration window, the failure is only logged, so the payment
                // flow that opened the dialog goes on.
                _logger.Error(ex,
                    "There was a crash when opening the plugin tips window: {exMessage}", ex.Message);
            }
        }
    }
}
