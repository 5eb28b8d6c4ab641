/*
 * Stand-in for Prism 6 (Prism.Core, Prism.Wpf and Prism.Unity), which no package registry here
 * serves. It holds only the members this program calls: change notification, delegate commands,
 * the event aggregator, the view-model locator and the Unity bootstrapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ViewModelLocationProvider
    {
        /// <summary>
        /// Always appends ViewModel, so a view named MainView maps to MainViewViewModel here,
        /// whereas Prism appends only Model to names that end in View and maps it to MainViewModel.
        /// </summary>
        private static Func<Type, Type> viewTypeToViewModelType = viewType =>
            viewType.Assembly.GetType(viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
        private static Func<Type, object> viewModelFactory = Activator.CreateInstance;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> resolver)
        {
            viewTypeToViewModelType = resolver;
        }

        public static void SetDefaultViewModelFactory(Func<Type, object> factory)
        {
            viewModelFactory = factory;
        }

        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            Type viewModelType = viewTypeToViewModelType(view.GetType());
            if (viewModelType != null)
                setDataContext(view, viewModelFactory(viewModelType));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, AutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && !DesignerProperties.GetIsInDesignMode(d))
                ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, viewModel) => ((FrameworkElement)view).DataContext = viewModel);
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// CanExecute is always true and this event never fires; Prism's DelegateCommand takes an
        /// optional canExecute delegate and raises the event on RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute((T)parameter);
    }
}

namespace Prism.Events
{
    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Holds a strong reference to the action and gives back no token to unsubscribe with;
        /// Prism's Subscribe keeps only a weak reference by default and returns a
        /// SubscriptionToken.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers)
                subscribers.Add(action);
        }

        /// <summary>Calls every subscriber on the publisher's thread, in the order they subscribed.</summary>
        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers)
                current = subscribers.ToArray();
            foreach (var action in current)
                action(payload);
        }
    }

    public class EventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}

namespace Prism.Unity
{
    using Prism.Events;
    using Prism.Mvvm;

    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; protected set; }

        protected DependencyObject Shell { get; set; }

        /// <summary>
        /// Builds the container with one shared EventAggregator, makes it the ServiceLocator, then
        /// creates and initializes the shell and the modules.
        /// </summary>
        public void Run()
        {
            Container = new UnityContainer();
            // Registered as the concrete EventAggregator type only; Prism registers it under
            // IEventAggregator.
            Container.RegisterInstance(new EventAggregator());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(Container));
            ConfigureViewModelLocator();
            Shell = CreateShell();
            if (Shell != null)
                InitializeShell();
            InitializeModules();
        }

        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.SetDefaultViewModelFactory(type => Container.Resolve(type));
        }

        protected virtual DependencyObject CreateShell() => null;

        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
        }
    }
}
