using System;

namespace Plugin.Sdk.Attributes
{
    /// <summary>
    /// The plug-in's start creates the class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Handles front-office events while it exists.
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
