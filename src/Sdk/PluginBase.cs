/*
 * Sets up the container in a fixed order: host services, logger and configuration first, then the
 * [Precreation] classes, then the derived plug-in's registrations through the register callback.
 * Because of that order, a later registration of the same service replaces an earlier one. The
 * built container is also stored in the static PluginContext.Container. Payment-system
 * registrations enter the disposables before the container does, so Dispose unregisters them
 * before it disposes the container and its instances.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk
{
    /// <summary>
    /// Builds the container, creates the [Precreation] classes and registers the payment systems among them with
    /// the host; Dispose releases all of it.
    /// </summary>
    public abstract class PluginBase : IFrontPlugin
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        protected PluginBase(Action<ContainerBuilder> register)
        {
            var operations = Resto.Front.Api.PluginContext.Operations;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(operations);
            builder.RegisterInstance(Resto.Front.Api.PluginContext.Notifications);
            // Credentials are read once at start and shared by every service that takes
            // ICredentials.
            builder.RegisterInstance(operations.GetCredentials());
            builder.RegisterInstance<ILogger>(new LoggerConfiguration()
                .WriteTo.File(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "logs", "plugin.log")).CreateLogger());
            // SingleInstance gives one ConfigurationService per settings type, so a Save reaches
            // every subscriber to that type's Changed.
            builder.RegisterGeneric(typeof(ConfigurationService<>)).SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>();

            // Types that can't load, such as WPF views where WPF is missing, are left out.
            Type[] types;
            try
            {
                types = GetType().Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            var precreated = types.Where(t => t.GetCustomAttribute<PrecreationAttribute>() != null).ToList();
            precreated.ForEach(t => builder.RegisterType(t).AsSelf().AsImplementedInterfaces().SingleInstance());
            register(builder);

            var container = builder.Build();
            PluginContext.Container = container;
            // Resolving here creates each marked class at start rather than on first use;
            // SingleInstance makes the same object serve later resolutions.
            foreach (var instance in precreated.Select(container.Resolve))
            {
                if (instance is IPaymentProcessor paymentProcessor)
                {
                    _disposables.Add(operations.RegisterPaymentSystem(paymentProcessor));
                }
            }

            _disposables.Add(container);
        }

        public void Dispose() => _disposables.Dispose();
    }
}
