// Stand-in for Word and Excel: one host session, run in the add-in's own AppDomain as the add-in
// framework's loader runs it, with OfficeAddin.dll.config (or the given file) as its configuration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AddinExpress.MSO;
using Microsoft.Win32;

namespace OfficeHost
{
    public class Host : MarshalByRefObject
    {
        private const string Help =
            "commands: open <path> | new | activate <name> | close <name> | view <path> (Protected View) | " +
            "edit <path> (enable editing) | closeview <path> | click <button caption> | list | quit";

        private HostApplication _app;

        public static string Folder => Path.GetDirectoryName(typeof(Host).Assembly.Location);

        public static string AddinPath => Path.Combine(Folder, "OfficeAddin.dll");

        public static Host Create(string configFile, out AppDomain domain)
        {
            domain = AppDomain.CreateDomain("OfficeAddin", null, new AppDomainSetup
            {
                ApplicationBase = Folder,
                ConfigurationFile = configFile ?? AddinPath + ".config"
            });
            return (Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
        }

        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// Loads the add-in registered for this app with LoadBehavior 3, connects it, shows its
        /// ribbon and completes start-up.
        /// </summary>
        public string Load(string app)
        {
            var hostApp = app == "word" ? ADXOfficeHostApp.ohaWord : ADXOfficeHostApp.ohaExcel;
            _app = hostApp == ADXOfficeHostApp.ohaWord ? (HostApplication)new WordApplication() : new ExcelApplication();
            Type moduleType;
            // Only HKCU is read. Word and Excel also read the same key under HKLM, and they load
            // add-ins with other LoadBehavior values, such as 9 on demand, which this host never
            // loads.
            using (var addins = Registry.CurrentUser.OpenSubKey(ADXAddinModule.AddinsKey(hostApp)))
            {
                // Office creates an add-in through its COM registration. Here the first exported
                // module type in OfficeAddin.dll whose ProgId key has LoadBehavior 3 is created,
                // so at most one module loads.
                moduleType = Assembly.LoadFrom(AddinPath).GetExportedTypes().FirstOrDefault(t =>
                    typeof(ADXAddinModule).IsAssignableFrom(t) &&
                    addins?.OpenSubKey(ADXAddinModule.ProgId(t))?.GetValue("LoadBehavior") as int? == 3);
            }

            if (moduleType == null)
                return $"{_app.Name} started; no add-in is registered for it\n{Help}";

            _app.Module = (ADXAddinModule)Activator.CreateInstance(moduleType);
            _app.Module.OnConnection(_app);
            var ribbon = new StringBuilder($"{_app.Name} started with {ADXAddinModule.ProgId(moduleType)}; ribbon:");
            foreach (var tab in Visible(_app.Module.GetRibbonTabs(_app.Ribbon)))
            {
                ribbon.Append($"\n  tab {tab.Caption}");
                foreach (var group in Visible(tab.Controls))
                {
                    ribbon.Append($"\n    group {group.Caption}");
                    foreach (var control in Visible(group.Controls))
                        ribbon.Append($"\n      {(control is ADXRibbonButton ? "button" : "control")} {control.Caption}");
                }
            }

            _app.Module.OnStartupComplete();
            return ribbon + "\n" + Help;
        }

        public string Run(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var argument = words.ElementAtOrDefault(1)?.Trim() ?? string.Empty;
            try
            {
                switch (words[0])
                {
                    case "open":
                        return "opened " + _app.Open(argument).FullName;
                    case "new":
                        return "created " + _app.Open(null).FullName;
                    case "activate":
                        _app.Activate(_app.Find(argument));
                        return "activated " + _app.ActiveFile.FullName;
                    case "close":
                        var file = _app.Find(argument);
                        file.Close();
                        return "closed " + file.FullName;
                    case "view":
                        return "opened in Protected View " + _app.View(argument).FullName;
                    case "edit":
                        return "editing " + _app.CloseView(argument, true).FullName;
                    case "closeview":
                        return "closed Protected View of " + _app.CloseView(argument, false).FullName;
                    case "click":
                        var button = Visible(_app.Module?.GetRibbonTabs(_app.Ribbon) ?? Enumerable.Empty<ADXRibbonTab>())
                            .SelectMany(tab => Visible(tab.Controls)).SelectMany(group => Visible(group.Controls))
                            .OfType<ADXRibbonButton>().FirstOrDefault(b => b.Caption == argument)
                            ?? throw new ArgumentException("no ribbon button " + argument);
                        _app.Module.OnAction(button);
                        return "clicked " + argument;
                    case "list":
                        return string.Join("\n", _app.Files.Select(f => (f == _app.ActiveFile ? "* " : "  ") + f.FullName)
                            .Concat(_app.Views.Select(v => "  (Protected View) " + v.File.FullName)));
                    case "quit":
                        // This only disconnects the add-in. Unlike Word and Excel, the host does
                        // not close the files that are still open first, so the add-in hears no
                        // close or change for them.
                        _app.Module?.OnDisconnection();
                        return _app.Name + " closed";
                    default:
                        return Help;
                }
            }
            catch (Exception ex)
            {
                return "error: " + ex.Message;
            }
        }

        private IEnumerable<T> Visible<T>(IEnumerable<T> controls) where T : ADXRibbonControl =>
            controls.Where(c => c.Ribbons.HasFlag(_app.Ribbon));
    }
}
