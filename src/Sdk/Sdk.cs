using System;

namespace Plugin.Sdk.Attributes
{
    /// <summary>
    /// The plug-in's start creates an instance of the class, which lives until the plug-in stops.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// A class that handles front-office events for as long as it exists.
    /// </summary>
    public interface IEventsHandler
    {
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        void ShowDialog<TViewModel>(params Autofac.Core.Parameter[] parameters);
    }
}

namespace Plugin
{
    public static class PluginContext
    {
        public static Autofac.IContainer Container { get; set; }
    }
}
