/*
 * Puts an "N-Genius: Configuration" button into the front's plugins menu that opens the
 * configuration window through the view service. The button callback hands the first item of its
 * argument tuple, a view manager, to ShowConfiguration. The registration returned by
 * AddButtonToPluginsMenu goes into a composite disposable, so Dispose releases the button.
 */
using System;
using System.Reactive.Disposables;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.EventHandlers
{
    [Precreation]
    public class PluginButtonHandler : IEventsHandler, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IViewService _viewService;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        /// <summary>
        /// The operation service is used only here to register the button and is not kept.
        /// </summary>
        public PluginButtonHandler(ILogger logger, IViewService viewService, IOperationService operationService)
        {
            _logger = logger;
            _viewService = viewService;

            operationService
                .AddButtonToPluginsMenu("N-Genius: Configuration", args => _viewService.ShowConfiguration(args.Item1))
                .DisposeWith(_disposable);
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
