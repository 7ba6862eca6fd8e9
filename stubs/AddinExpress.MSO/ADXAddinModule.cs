// Stand-in for Add-in Express (AddinExpress.MSO, not served by NuGet): the add-in module with the
// framework's run-time part. The host (stubs/OfficeHost) hands the module its application
// (OnConnection), the end of start-up (OnStartupComplete), its disconnection (OnDisconnection),
// ribbon clicks (OnAction) and application events (RaiseAppEvent); an exception thrown out of any
// handler is raised as OnError. ADXRegister and ADXUnregister write and remove the add-in's
// registration for each app in SupportedApps.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    [Flags]
    public enum ADXOfficeHostApp
    {
        ohaWord = 1,
        ohaExcel = 2
    }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

    public delegate void ADXError_EventHandler(ADXErrorEventArgs e);

    public class ADXErrorEventArgs : EventArgs
    {
        public ADXErrorEventArgs(Exception error) => ADXError = error;

        public Exception ADXError { get; }

        public bool Handled { get; set; }
    }

    public class ADXAddinModule : Component
    {
        public static ADXAddinModule CurrentInstance { get; private set; }

        public object HostApplication { get; private set; }

        public string AddinName { get; set; }

        public string Description { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinInitialize;

        public event ADXEvents_EventHandler AddinStartupComplete;

        public event ADXEvents_EventHandler AddinFinalize;

        public event ADXError_EventHandler OnError;

        public virtual IContainer GetContainer() => null;

        public virtual void UninstallControls()
        {
        }

        /// <summary>
        /// HKCU\Software\Microsoft\Office\&lt;app&gt;\Addins, where the host looks for add-ins to load.
        /// </summary>
        public static string AddinsKey(ADXOfficeHostApp app) => $@"Software\Microsoft\Office\{app.ToString().Substring(3)}\Addins";

        public static string ProgId(Type t) =>
            t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().FirstOrDefault()?.Value ?? t.FullName;

        protected static void ADXRegister(Type t) => ForEachHostApp(t, (module, addinKey) =>
        {
            using (var key = Registry.CurrentUser.CreateSubKey(addinKey))
            {
                key.SetValue("FriendlyName", module.AddinName);
                key.SetValue("Description", module.Description);
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
        });

        protected static void ADXUnregister(Type t) => ForEachHostApp(t, (module, addinKey) => Registry.CurrentUser.DeleteSubKeyTree(addinKey, false));

        /// <summary>
        /// Calls action with a module of type t and its registration key, for each app in its
        /// SupportedApps.
        /// </summary>
        private static void ForEachHostApp(Type t, Action<ADXAddinModule, string> action)
        {
            using (var module = (ADXAddinModule)Activator.CreateInstance(t))
            {
                foreach (var app in new[] { ADXOfficeHostApp.ohaWord, ADXOfficeHostApp.ohaExcel }.Where(app => module.SupportedApps.HasFlag(app)))
                {
                    action(module, AddinsKey(app) + @"\" + ProgId(t));
                }
            }
        }

        public void OnConnection(object application)
        {
            HostApplication = application;
            CurrentInstance = this;
            Raise(() => AddinInitialize?.Invoke(this, EventArgs.Empty));
        }

        public void OnStartupComplete() => Raise(() => AddinStartupComplete?.Invoke(this, EventArgs.Empty));

        public void OnDisconnection()
        {
            Raise(() => AddinFinalize?.Invoke(this, EventArgs.Empty));
            HostApplication = null;
        }

        public IEnumerable<ADXRibbonTab> GetRibbonTabs(ADXRibbons ribbon) => Components<ADXRibbonTab>().Where(tab => tab.Ribbons.HasFlag(ribbon));

        public void OnAction(ADXRibbonButton button) => Raise(button.RaiseClick);

        public void RaiseAppEvent<T>(Action<T> raise)
        {
            foreach (var appEvents in Components<T>())
            {
                Raise(() => raise(appEvents));
            }
        }

        private IEnumerable<T> Components<T>() => GetContainer()?.Components.OfType<T>() ?? Enumerable.Empty<T>();

        /// <summary>
        /// Runs a handler as the framework does: what it throws is raised as OnError, and is
        /// thrown on only when no handler marks it handled.
        /// </summary>
        private void Raise(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                var e = new ADXErrorEventArgs(ex);
                OnError?.Invoke(e);
                if (!e.Handled)
                    throw;
            }
        }
    }
}
