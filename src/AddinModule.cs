/*
 * Runs an Add-in Express COM add-in for Word and Excel that shows one ribbon button and keeps a
 * set of open file paths for each host in step with what the host has open.
 * AddinModule_AddinInitialize sets up logging and then builds the Autofac container. Every later
 * handler opens a lifetime scope on that container, so initialisation must run first. Word's
 * DocumentChange and Excel's CommandBarsUpdate collect every open and protected-view path in lower
 * case and pass them to FileChange, which adds those paths and drops any tracked path missing from
 * the list. Protected-view open and close events add or remove single paths, and finalisation
 * passes empty lists so every tracked path is removed before the log is flushed.
 */
using AddinExpress.MSO;
using Autofac;
using OfficeAddin.AppModules;
using OfficeAddin.Helpers;
using OfficeAddin.Utils;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeAddin
{
    /// <summary>
    /// ADX Managed COM Add-in
    /// </summary>
    [ProgId("OfficeAddin.AddinModule")]
    [Guid("8342E722-196E-4D2A-80AF-0640BEBC6D98")]
    public class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Container shared by every instance and handler. It stays null until
        /// AddinModule_AddinInitialize runs, so a handler that begins a lifetime scope before then
        /// gets a NullReferenceException.
        /// </summary>
        private static Autofac.IContainer _container;

        #region ADX Visual Designer generated code

        private AddinExpress.MSO.ADXRibbonTab adxRibbonHowNowTab;

        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup1;

        private AddinExpress.MSO.ADXRibbonButton adxRibbonAddToHowNowButton;

        private ImageList imageList1;

        private ADXWordAppEvents adxWordAppEvents1;

        private ADXExcelAppEvents adxExcelAppEvents1;

        private System.ComponentModel.IContainer components;

        public AddinModule()
        {
            // Visual styles are turned on before InitializeComponent creates the designer
            // controls.
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeComponent();
        }

        /// <summary>
        /// Hides the base CurrentInstance with a typed cast, which gives null if the running module
        /// is not an AddinModule.
        /// </summary>
        public static new AddinModule CurrentInstance => ADXAddinModule.CurrentInstance as AddinModule;

        /// <summary>
        /// Each of ExcelApp and WordApp is null unless it matches the host, so only one of them is
        /// non-null at a time.
        /// </summary>
        public Excel._Application ExcelApp => HostApplication as Excel._Application;

        public Word._Application WordApp => HostApplication as Word._Application;

        /// <summary>
        /// Creates the component container lazily when InitializeComponent has not already set it.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer() => this.components ?? (this.components = new System.ComponentModel.Container());

        /// <summary>
        /// COM registration hooks that pass registration and unregistration of the type to Add-in
        /// Express.
        /// </summary>
        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            ADXRegister(t);
        }

        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        private void adxRibbonAddToHowNowButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Each click resolves IAppModule in a new lifetime scope and passes both host
            // properties; only the one for the running host is non-null.
            using (var scope = _container.BeginLifetimeScope())
            {
                var appModule = scope.Resolve<IAppModule>();
                appModule.AddToHowNowButtonClicked(this.WordApp, this.ExcelApp);
            }
        }

        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            // GetApplicationVersion sets appType from whichever host property is non-null, so the
            // logger is tagged with Word or Excel and its version before the container is built.
            var applicationVersion = OfficeAppHelper.GetApplicationVersion(WordApp, ExcelApp, out var appType);
            LogBootstrapper.Bootstrap(appType.ToString(), applicationVersion);

            _container = IoC.LetThereBeIoC();
        }

        private async void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            Log.Debug("Addin startup complete");
            // The await sits inside the using block, so the scope is disposed only after
            // AddinStartupComplete has finished.
            using (var scope = _container.BeginLifetimeScope())
            {
                var appModule = scope.Resolve<IAppModule>();
                await appModule.AddinStartupComplete();
            }
        }

        private void AddinModule_OnError(ADXErrorEventArgs e)
        {
            // Every error Add-in Express reports is logged and then marked as handled.
            Log.Error(e.ADXError, "Unhandled error from Addin Express");
            e.Handled = true;
        }

        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            // Empty lists make FileChange treat every tracked file as closed, so each one goes
            // through RemoveOpenFileAndUpdateRegistry before the logger is closed and flushed.
            ExcelDocumentChange(new List<string>());
            WordDocumentChange(new List<string>());
            Log.Debug("Addin finalising");
            Log.CloseAndFlush();
        }

        private void adxWordAppEvents1_DocumentChange(object sender, EventArgs e)
        {
            // Lower-cased full names of the normal documents plus those shown in protected-view
            // windows, so a protected file still counts as open. The other handlers lower-case
            // their paths the same way.
            var documents = this.WordApp.Documents
                .Cast<Word.Document>()
                .Select(d => d.FullName.ToLower())
                .Concat(this.WordApp.ProtectedViewWindows
                    .Cast<Word.ProtectedViewWindow>()
                    .Select(w => w.Document.FullName.ToLower()))
                .ToList();

            WordDocumentChange(documents);
        }

        private void adxExcelAppEvents1_CommandBarsUpdate(object sender, EventArgs e)
        {
            // Excel is rescanned on CommandBarsUpdate; the list joins workbooks and protected-view
            // workbooks in the same way as the Word handler.
            var documents = this.ExcelApp.Workbooks
                .Cast<Excel.Workbook>()
                .Select(w => w.FullName.ToLower())
                .Concat(this.ExcelApp.ProtectedViewWindows
                    .Cast<Excel.ProtectedViewWindow>()
                    .Select(w => w.Workbook.FullName.ToLower()))
                .ToList();

            ExcelDocumentChange(documents);
        }

        private void WordDocumentChange(List<string> fileNames)
        {
            using (var scope = _container.BeginLifetimeScope())
            {
                var openFileState = scope.Resolve<IWordOpenFileState>();

                FileChange(openFileState, fileNames);
            }
        }

        /// <summary>
        /// Every listed path is added first, then each tracked path missing from fileNames is
        /// removed with a registry update. For example, with tracked {a, b} and the list {b, c}, c
        /// is added and a is removed.
        /// </summary>
        private void FileChange(IOpenFileState openFileState, List<string> fileNames)
        {
            foreach (var fileName in fileNames)
            {
                openFileState.AddOpenFile(fileName);
            }

            var removedFiles = openFileState.GetAllNotInList(fileNames);

            foreach (var file in removedFiles)
            {
                openFileState.RemoveOpenFileAndUpdateRegistry(file, true);
            }
        }

        private void ExcelDocumentChange(List<string> fileNames)
        {
            using (var scope = _container.BeginLifetimeScope())
            {
                var openFileState = scope.Resolve<IExcelOpenFileState>();

                FileChange(openFileState, fileNames);
            }
        }

        private void adxExcelAppEvents1_ProtectedViewWindowBeforeClose(object sender, ADXExcelProtectedViewWindowBeforeCloseEventArgs e)
        {
            var protectedViewWindow = e.ProtectedViewWindow as Excel.ProtectedViewWindow;
            if (protectedViewWindow == null)
            {
                Log.Warning("Unable to find protectedViewWindow after an Excel protected workbook was closed.");
                return;
            }

            // The path is rebuilt from SourcePath and SourceName and lower-cased to match the keys
            // the scans produce.
            var filename = Path.Combine(protectedViewWindow.SourcePath, protectedViewWindow.SourceName).ToLower();

            using (var scope = _container.BeginLifetimeScope())
            {
                var openFileState = scope.Resolve<IExcelOpenFileState>();

                // When the window closes because the user chose to edit, the workbook goes on in a
                // normal window, so it is only dropped from the tracked set and the registry is
                // left alone. Any other close reason removes it and updates the registry.
                if (e.Reason == (int)Excel.XlProtectedViewCloseReason.xlProtectedViewCloseEdit)
                {
                    Log.Verbose("Protected workbook was enabled for editing {FileName}", filename);
                    Log.Verbose("Protected workbook removed from opened workbooks list {FileName}", filename);
                    openFileState.RemoveOpenFile(filename);
                    return;
                }

                openFileState.RemoveOpenFileAndUpdateRegistry(filename, true);
            }
        }

        private void adxWordAppEvents1_ProtectedViewWindowBeforeClose(object sender, ADXWordProtectedViewWindowBeforeCloseEventArgs e)
        {
            var protectedViewWindow = e.ProtectedViewWindow as Word.ProtectedViewWindow;
            if (protectedViewWindow == null)
            {
                Log.Warning("Unable to find protectedViewWindow after a Word protected document was closed.");
                return;
            }

            var filename = Path.Combine(protectedViewWindow.SourcePath, protectedViewWindow.SourceName).ToLower();

            using (var scope = _container.BeginLifetimeScope())
            {
                var openFileState = scope.Resolve<IWordOpenFileState>();

                // Same rule as the Excel handler, using Word's close reason: editing only drops
                // the entry, and any other reason also updates the registry.
                if (e.CloseReason == (int)Word.WdProtectedViewCloseReason.wdProtectedViewCloseEdit)
                {
                    Log.Verbose("Protected document was enabled for editing {FileName}", filename);
                    Log.Verbose("Protected document removed from opened documents list {FileName}", filename);
                    openFileState.RemoveOpenFile(filename);
                    return;
                }

                openFileState.RemoveOpenFileAndUpdateRegistry(filename, true);
            }
        }

        private void adxExcelAppEvents1_ProtectedViewWindowOpen(object sender, object window)
        {
            var protectedViewWindow = window as Excel.ProtectedViewWindow;
            // A window that is not an Excel.ProtectedViewWindow gives a null filename, and that
            // null is still passed to AddOpenFile.
            var filename = protectedViewWindow?.Workbook.FullName.ToLower();
            
            using (var scope = _container.BeginLifetimeScope())
            {
                var openFileState = scope.Resolve<IExcelOpenFileState>();
                openFileState.AddOpenFile(filename);
            }
        }

        private void adxWordAppEvents1_ProtectedViewWindowOpen(object sender, object window)
        {
            var protectedViewWindow = window as Word.ProtectedViewWindow;
            // As in the Excel handler, a window of another type leads to AddOpenFile being called
            // with null.
            var filename = protectedViewWindow?.Document.FullName.ToLower();

            using (var scope = _container.BeginLifetimeScope())
            {
                var openFileState = scope.Resolve<IWordOpenFileState>();
                openFileState.AddOpenFile(filename);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns the ribbon controls, the image list and
            // the event components created in InitializeComponent.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for ADX Visual Designer support. Do not 
        /// modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxRibbonHowNowTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonAddToHowNowButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.adxWordAppEvents1 = new AddinExpress.MSO.ADXWordAppEvents(this.components);
            this.adxExcelAppEvents1 = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            // 
            // adxRibbonHowNowTab
            // 
            this.adxRibbonHowNowTab.Caption = "HowNow";
            this.adxRibbonHowNowTab.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonHowNowTab.Id = "adxRibbonTab_1b22e6cd36ed412582a27d098ee39d2c";
            this.adxRibbonHowNowTab.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrExcelWorkbook)));
            // 
            // adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Caption = "Office Add-in";
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonAddToHowNowButton);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_d55e763c69994531a22df53b5b565101";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrExcelWorkbook)));
            // 
            // adxRibbonAddToHowNowButton
            // 
            this.adxRibbonAddToHowNowButton.Caption = "Add To HowNow";
            this.adxRibbonAddToHowNowButton.Id = "adxRibbonButton_4dff8dc214644723a92419d6c836d5e4";
            this.adxRibbonAddToHowNowButton.Image = 1;
            this.adxRibbonAddToHowNowButton.ImageList = this.imageList1;
            this.adxRibbonAddToHowNowButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonAddToHowNowButton.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrWordDocument | AddinExpress.MSO.ADXRibbons.msrExcelWorkbook)));
            this.adxRibbonAddToHowNowButton.ScreenTip = "Add to HowNow";
            this.adxRibbonAddToHowNowButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlLarge;
            this.adxRibbonAddToHowNowButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonAddToHowNowButton_OnClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "HowNowIcon.png");
            this.imageList1.Images.SetKeyName(1, "HowNowIcon.png");
            // 
            // adxWordAppEvents1
            // 
            this.adxWordAppEvents1.DocumentChange += new System.EventHandler(this.adxWordAppEvents1_DocumentChange);
            this.adxWordAppEvents1.ProtectedViewWindowBeforeClose += new AddinExpress.MSO.ADXWordProtectedViewWindowBeforeClose_EventHandler(this.adxWordAppEvents1_ProtectedViewWindowBeforeClose);
            this.adxWordAppEvents1.ProtectedViewWindowOpen += new AddinExpress.MSO.ADXWordProtectedViewWindowOpen_EventHandler(this.adxWordAppEvents1_ProtectedViewWindowOpen);
            // 
            // adxExcelAppEvents1
            // 
            this.adxExcelAppEvents1.ProtectedViewWindowOpen += new AddinExpress.MSO.ADXExcelProtectedViewWindowOpen_EventHandler(this.adxExcelAppEvents1_ProtectedViewWindowOpen);
            this.adxExcelAppEvents1.ProtectedViewWindowBeforeClose += new AddinExpress.MSO.ADXExcelProtectedViewWindowBeforeClose_EventHandler(this.adxExcelAppEvents1_ProtectedViewWindowBeforeClose);
            this.adxExcelAppEvents1.CommandBarsUpdate += new EventHandler(this.adxExcelAppEvents1_CommandBarsUpdate);
            // 
            // AddinModule
            // 
            this.AddinName = "HowNow Office Add-in";
            this.Description = " ";
            this.SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)((AddinExpress.MSO.ADXOfficeHostApp.ohaWord | AddinExpress.MSO.ADXOfficeHostApp.ohaExcel)));
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.OnError += new AddinExpress.MSO.ADXError_EventHandler(this.AddinModule_OnError);

        }

        #endregion
    }

    static class IoC
    {
        public static Autofac.IContainer LetThereBeIoC()
        {
            var builder = new ContainerBuilder();
            // Every Autofac module in this assembly, such as AppModuleModule, is registered, so
            // adding a module class is enough for it to take part.
            builder.RegisterAssemblyModules(typeof(IoC).Assembly);
            return builder.Build();
        }
    }
}
