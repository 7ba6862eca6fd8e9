// Stand-in for Add-in Express (AddinExpress.MSO, not served by NuGet): the Word and Excel
// application events. The host reports each event through ADXAddinModule.RaiseAppEvent.
using System;
using System.ComponentModel;

namespace AddinExpress.MSO
{
    public delegate void ADXWordProtectedViewWindowOpen_EventHandler(object sender, object protectedViewWindow);

    public delegate void ADXWordProtectedViewWindowBeforeClose_EventHandler(object sender, ADXWordProtectedViewWindowBeforeCloseEventArgs e);

    public delegate void ADXExcelProtectedViewWindowOpen_EventHandler(object sender, object protectedViewWindow);

    public delegate void ADXExcelProtectedViewWindowBeforeClose_EventHandler(object sender, ADXExcelProtectedViewWindowBeforeCloseEventArgs e);

    /// <summary>
    /// Word's own ProtectedViewWindowBeforeClose event also passes a Cancel flag that can keep the
    /// window open. These arguments carry none, so a handler here cannot stop the close.
    /// </summary>
    public class ADXWordProtectedViewWindowBeforeCloseEventArgs : EventArgs
    {
        public ADXWordProtectedViewWindowBeforeCloseEventArgs(object protectedViewWindow, int closeReason)
        {
            ProtectedViewWindow = protectedViewWindow;
            CloseReason = closeReason;
        }

        public object ProtectedViewWindow { get; }

        public int CloseReason { get; }
    }

    /// <summary>
    /// Excel's own event also has a Cancel flag, and these arguments leave it out as the Word ones
    /// do.
    /// </summary>
    public class ADXExcelProtectedViewWindowBeforeCloseEventArgs : EventArgs
    {
        public ADXExcelProtectedViewWindowBeforeCloseEventArgs(object protectedViewWindow, int reason)
        {
            ProtectedViewWindow = protectedViewWindow;
            Reason = reason;
        }

        public object ProtectedViewWindow { get; }

        public int Reason { get; }
    }

    public class ADXWordAppEvents : Component
    {
        public ADXWordAppEvents(IContainer container) => container.Add(this);

        public event EventHandler DocumentChange;

        public event ADXWordProtectedViewWindowOpen_EventHandler ProtectedViewWindowOpen;

        public event ADXWordProtectedViewWindowBeforeClose_EventHandler ProtectedViewWindowBeforeClose;

        public void RaiseDocumentChange() => DocumentChange?.Invoke(this, EventArgs.Empty);

        public void RaiseProtectedViewWindowOpen(object window) => ProtectedViewWindowOpen?.Invoke(this, window);

        public void RaiseProtectedViewWindowBeforeClose(object window, int closeReason) =>
            ProtectedViewWindowBeforeClose?.Invoke(this, new ADXWordProtectedViewWindowBeforeCloseEventArgs(window, closeReason));
    }

    public class ADXExcelAppEvents : Component
    {
        public ADXExcelAppEvents(IContainer container) => container.Add(this);

        public event EventHandler CommandBarsUpdate;

        public event ADXExcelProtectedViewWindowOpen_EventHandler ProtectedViewWindowOpen;

        public event ADXExcelProtectedViewWindowBeforeClose_EventHandler ProtectedViewWindowBeforeClose;

        public void RaiseCommandBarsUpdate() => CommandBarsUpdate?.Invoke(this, EventArgs.Empty);

        public void RaiseProtectedViewWindowOpen(object window) => ProtectedViewWindowOpen?.Invoke(this, window);

        public void RaiseProtectedViewWindowBeforeClose(object window, int reason) =>
            ProtectedViewWindowBeforeClose?.Invoke(this, new ADXExcelProtectedViewWindowBeforeCloseEventArgs(window, reason));
    }
}
