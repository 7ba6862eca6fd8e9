// Stand-in for Add-in Express (AddinExpress.MSO, not served by NuGet): the ribbon controls that the
// add-in's InitializeComponent builds. Each one joins the module's container, where the host finds
// the tabs for its ribbon.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    [System.Flags]
    public enum ADXRibbons
    {
        msrWordDocument = 1,
        msrExcelWorkbook = 2
    }

    public enum ADXRibbonXControlSize
    {
        RibbonXControlRegular,
        RibbonXControlLarge
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public abstract class ADXRibbonControl : Component, IRibbonControl
    {
        protected ADXRibbonControl(IContainer container) => container.Add(this);

        public string Caption { get; set; }

        public string Id { get; set; }

        public ADXRibbons Ribbons { get; set; }

        public Color ImageTransparentColor { get; set; }

        public List<ADXRibbonControl> Controls { get; } = new List<ADXRibbonControl>();
    }

    public class ADXRibbonTab : ADXRibbonControl
    {
        public ADXRibbonTab(IContainer container) : base(container)
        {
        }
    }

    public class ADXRibbonGroup : ADXRibbonControl
    {
        public ADXRibbonGroup(IContainer container) : base(container)
        {
        }
    }

    public class ADXRibbonButton : ADXRibbonControl
    {
        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        public int Image { get; set; }

        public ImageList ImageList { get; set; }

        public string ScreenTip { get; set; }

        public ADXRibbonXControlSize Size { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>
        /// Every click passes false for pressed, so the state of a toggle button, which the real
        /// ribbon reports, is never given.
        /// </summary>
        internal void RaiseClick() => OnClick?.Invoke(this, this, false);
    }
}
