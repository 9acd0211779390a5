/*
 * Loads the stored settings into two editable properties; the Save command builds a new settings
 * object from their current values and passes it to the configuration service, which writes the
 * file and notifies its subscribers.
 */
using System.Reactive;
using Clients.NGenius.Models;
using Plugin.Sdk.Services;
using ReactiveUI;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// The settings window; Save writes the settings, and the payment system rebuilds its client.
    /// </summary>
    public class ConfigurationViewModel : ReactiveObject
    {
        public ConfigurationViewModel(ConfigurationService<NGeniusConfiguration> configurationService)
        {
            var configuration = configurationService.Get();
            Address = configuration.Address;
            Debug = configuration.Debug;
            // The lambda reads Address and Debug when the command runs, so edits made in the
            // window are saved.
            Save = ReactiveCommand.Create(() => configurationService.Save(new NGeniusConfiguration { Address = Address, Debug = Debug }));
        }

        public string Address { get; set; }

        public bool Debug { get; set; }

        public ReactiveCommand<Unit, Unit> Save { get; }
    }
}
