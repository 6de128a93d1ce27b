// A stand-in for AutoCAD's ribbon (Autodesk.Windows): plain data that a plug-in's ribbon code sets
// and reads, with nothing drawn. It is not AutoCAD.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>
        /// Ribbon is there from the start and ItemInitialized is never raised in this stub, unlike
        /// AutoCAD, where Ribbon is null until the ribbon has been built.
        /// </summary>
        private static readonly RibbonControl HostRibbon = new RibbonControl();

        public static event EventHandler<RibbonItemEventArgs> ItemInitialized;

        /// <summary>
        /// The host's ribbon, there from the start.
        /// </summary>
        public static RibbonControl Ribbon
        {
            get { return HostRibbon; }
        }
    }

    public class RibbonItemEventArgs : EventArgs
    {
    }

    public enum RibbonItemSize
    {
        Standard,
        Large
    }

    public class RibbonControl
    {
        public RibbonControl()
        {
            Tabs = new List<RibbonTab>();
        }

        public List<RibbonTab> Tabs { get; private set; }

        public RibbonTab FindTab(string id)
        {
            return Tabs.Find(delegate(RibbonTab tab) { return tab.Id == id; });
        }
    }

    public class RibbonTab
    {
        public RibbonTab()
        {
            Panels = new List<RibbonPanel>();
        }

        public string Title { get; set; }

        public string Id { get; set; }

        public List<RibbonPanel> Panels { get; private set; }
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public RibbonPanelSource()
        {
            Items = new List<RibbonItem>();
        }

        public string Title { get; set; }

        public string Id { get; set; }

        public List<RibbonItem> Items { get; private set; }
    }

    public class RibbonItem
    {
    }

    /// <summary>
    /// The WPF-typed members keep their values as object, so the class also loads where WPF is
    /// absent.
    /// </summary>
    public class RibbonButton : RibbonItem
    {
        private object _orientation;
        private object _image;
        private object _largeImage;

        public string Id { get; set; }

        public string Text { get; set; }

        public bool ShowText { get; set; }

        public bool ShowImage { get; set; }

        public RibbonItemSize Size { get; set; }

        public object ToolTip { get; set; }

        public object CommandParameter { get; set; }

        public ICommand CommandHandler { get; set; }

        public Orientation Orientation
        {
            get { return (Orientation)_orientation; }
            set { _orientation = value; }
        }

        public ImageSource Image
        {
            get { return (ImageSource)_image; }
            set { _image = value; }
        }

        public ImageSource LargeImage
        {
            get { return (ImageSource)_largeImage; }
            set { _largeImage = value; }
        }
    }
}
