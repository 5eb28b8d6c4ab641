/*
 * A bindable view model with no members beyond those of BindableBase; its constructor does
 * nothing.
 */
namespace Thorlabs.Device.Plugin.ViewModel
{
   using System.Collections.Concurrent;

   using Microsoft.Practices.ServiceLocation;

   using Prism.Events;
   using Prism.Mvvm;

   using Thorlabs.Device.Plugin.Event;
   using Thorlabs.Device.Plugin.Localization;
   using Thorlabs.Device.Plugin.Model;
   using Thorlabs.Device.Shared.Common;

   using Thorlabs.Device.Shared.PollingService;


   public class TopViewViewModel : BindableBase
   {
      public TopViewViewModel()
      {
            
      }
   }
}
