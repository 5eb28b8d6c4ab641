/*
 * Turns the ribbon's save and load buttons into Prism events with an empty payload; subscribers to
 * SaveProfileEvent and LoadProfileEvent do the work.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Shell.Infrastructure;

namespace Thorlabs.Device.Shell.ViewModel
{

    public class RibbonContentViewModel : BindableBase
    {
        public ICommand SaveConfigCommand { get; set; }
        public ICommand LoadConfigCommand { get; set; }

        /// <summary>
        /// Being static, this is resolved from the service locator when the type is first used, so
        /// the container must be configured before that.
        /// </summary>
        private static Prism.Events.EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        public RibbonContentViewModel()
        {
            SaveConfigCommand = new Prism.Commands.DelegateCommand(SaveConfigCommandExecute);
            LoadConfigCommand = new Prism.Commands.DelegateCommand(LoadConfigCommandExecute);
        }

        private void SaveConfigCommandExecute() { eventAggregator.GetEvent<Thorlabs.Device.Plugin.Event.SaveProfileEvent>().Publish(""); }
        private void LoadConfigCommandExecute() { eventAggregator.GetEvent<Thorlabs.Device.Plugin.Event.LoadProfileEvent>().Publish(""); }
    }
}
