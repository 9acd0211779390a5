using System;
using System.Threading;
using System.Windows;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Interfaces;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// Shows Wpf.Views.XView for Wpf.ViewModels.XViewModel as a modal window on its own STA thread.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;

        public DialogService(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public void ShowDialog<TViewModel>(params Parameter[] parameters)
        {
            var viewModel = _scope.Resolve<TViewModel>(parameters);
            var viewName = typeof(TViewModel).FullName.Replace(".ViewModels.", ".Views.").Replace("ViewModel", "View");
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    Show(typeof(TViewModel).Assembly.GetType(viewName, true), viewModel);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            if (error != null)
            {
                throw error;
            }
        }

        // WPF types stay in this method: where WPF can't load, only the call to it fails.
        private static void Show(Type viewType, object viewModel)
        {
            var view = (Window)Activator.CreateInstance(viewType);
            view.DataContext = viewModel;
            view.ShowDialog();
        }
    }
}
