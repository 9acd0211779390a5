using Clients.NGenius;
using Clients.NGenius.Interfaces;
using Clients.NGenius.Models;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk;
using Plugin.Sdk.Services;
using Autofac;

namespace Plugin.App
{
    /// <summary>
    /// The entry class that the front office creates: it starts the plug-in, and its Dispose stops it.
    /// </summary>
    public class NGeniusPlugin : PluginBase
    {
        public NGeniusPlugin() : base(builder =>
        {
            // A client for each use, with the current settings unless a configuration is passed.
            builder.Register(c => c.Resolve<ConfigurationService<NGeniusConfiguration>>().Get());
            builder.RegisterType<NGeniusClient>().As<INGeniusClient>();
            builder.RegisterType<ViewService>().As<IViewService>();
            builder.RegisterType<OrderService>().As<IOrderService>().SingleInstance().AutoActivate();
            builder.RegisterType<PaymentService>().As<IPaymentService>();
            builder.RegisterType<TipsService>().As<ITipsService>().SingleInstance();
            builder.RegisterType<PaymentProcessorService>().As<IPaymentProcessorService>();
            builder.RegisterType<TipsViewModel>();
            builder.RegisterType<ConfigurationViewModel>();
        })
        {
        }
    }
}
