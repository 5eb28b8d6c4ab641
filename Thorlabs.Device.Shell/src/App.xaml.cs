/*
 * Starts the WPF shell through a Prism Unity bootstrapper. It applies the saved theme, hooks the
 * shell's localization service to the shared language manager and restores the saved language. It
 * then registers the manager and resolves and shows the main window. After the modules initialize
 * it creates the plug-in entries, and it maps each view type to its view model by name.
 */
using Microsoft.Practices.Unity;
using Prism.Mvvm;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using Telerik.Windows.Controls;
using Thorlabs.Device.Shell.View;
using Thorlabs.Device.Shared.Localization;
using Thorlabs.Device.Shared.Shell;

namespace Thorlabs.Device.Shell
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            var bootstrapper = new CustomBootstrapper();
            bootstrapper.Run();
        }
    }

    class CustomBootstrapper : Prism.Unity.UnityBootstrapper
    {
        protected override System.Windows.DependencyObject CreateShell()
        {
            InitTelerikTheme(); //disable Telerik floder to apply default theme

            LocalizationManager manager = LocalizationManager.GetInstance();
            manager.AddListener(Localization.LocalizationService.GetInstance());

            // On a first run the current language is stored, so later runs have a saved value to
            // compare against.
            if (string.IsNullOrEmpty(Properties.Settings.Default.Language))
            {
                Properties.Settings.Default.Language = manager.CurrentLanguage;
                Properties.Settings.Default.Save();
            }

            if (Properties.Settings.Default.Language != manager.CurrentLanguage)
            {
                try
                {
                    // An unsupported saved name makes SetLanguage throw an ArgumentException; the
                    // fallback takes the first entry of Languages and overwrites the saved name.
                    manager.SetLanguage(Properties.Settings.Default.Language);
                }
                catch
                {
                    manager.SetLanguage(manager.Languages[0]);
                    Properties.Settings.Default.Language = manager.CurrentLanguage;
                    Properties.Settings.Default.Save();
                }
            }

            // The manager must be registered before MainWindow is resolved, because the window's
            // static field fetches it through the service locator when the class is first used.
            // That must be this instance, which already holds the listener and the chosen
            // language.
            Container.RegisterInstance(manager);
            var window = Container.Resolve<MainWindow>();
            window.Show();
            // MainWindow is a RadWindow, so once it is shown, the WPF Window that hosts it is
            // found up the tree and set as the application's main window.
            Application.Current.MainWindow = window.ParentOfType<Window>();
            return window;
        }

        private void InitTelerikTheme()
        {
            Infrastructure.ApplicationTheme.SetFontFamily();
            // Any saved value other than the dark theme name, including an empty one, gives the
            // light style.
            Infrastructure.ApplicationTheme.SetColorStyle(Properties.Settings.Default.ColorStyle == Infrastructure.ApplicationTheme.DarkThemeName ? ColorStyle.Dark : ColorStyle.Light);
        }

        protected override void InitializeShell()
        {
        }

        protected override void InitializeModules()
        {
            base.InitializeModules();

            // The entries are created only after the base module initialization has finished.
            Infrastructure.CommonServices.GetInstance().CreateEntry();
        }

        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();

            // For example, Thorlabs.Device.Shell.View.MainWindow becomes
            // Thorlabs.Device.Shell.ViewModel.MainWindowViewModel, and X.View.FooView becomes
            // X.ViewModel.FooViewModel, because a name that already ends in View only gains Model.
            Prism.Mvvm.ViewModelLocationProvider.SetDefaultViewTypeToViewModelTypeResolver((viewType) =>
            {
                string viewName = viewType.FullName;
                viewName = viewName.Replace(".View.", ".ViewModel.");
                string suffix = viewName.EndsWith("View") ? "Model" : "ViewModel";
                string viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", viewName, suffix);
                var asm = viewType.GetTypeInfo().Assembly;
                // The lookup is made only in the view's own assembly; with throwOnError set to
                // true, a missing view model throws instead of returning null.
                Type viewModelType = asm.GetType(viewModelName, true);
                return viewModelType;
            });
        }
    }
}
