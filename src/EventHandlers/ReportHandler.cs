/*
 * Asks the N-Genius terminal client for a Z report each time the cafe session is closing. The
 * client is obtained from the injected factory at the moment of each report, not stored. A client
 * error is logged as a warning and not thrown, so closing the session goes on. The subscription is
 * held in a composite disposable that Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using Clients.NGenius.Enums;
using Clients.NGenius.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.EventHandlers
{
    [Precreation]
    public class ReportHandler : IEventsHandler, IDisposable
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public ReportHandler(ILogger logger, Func<INGeniusClient> client, INotificationService notificationService)
        {
            // Each report builds its client from the current configuration.
            notificationService.CafeSessionClosing
                .Subscribe(args =>
                {
                    // The report data is discarded; only the error half of the returned tuple is
                    // checked.
                    var (_, error) = client().Report(ReportType.ZReport);

                    if (error != null)
                    {
                        logger.Warning("calling Z report return error: {0}", error.Message);
                    }
                })
                .DisposeWith(_disposable);
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
