using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PrePlotCheck
{
    // Adds a "Evdador" ribbon tab with a single "Pre-Plot Check" button beside the
    // toolset tabs. Wrapped in a Try/Catch by the caller: the ribbon is optional and
    // the command-line command always works without it.
    internal static class RibbonBuilder
    {
        private const string TabId = "EVDADOR_RIBBON_TAB";
        private const string TabTitle = "Evdador";
        private const string PanelId = "EVDADOR_PREPLOTCHECK_PANEL";

        /// <summary>
        /// Makes Create safe to call again: the system variable and document handlers are attached
        /// only on the first call.
        /// </summary>
        private static bool _hooked;
        /// <summary>
        /// UTC time before which OnIdle does nothing. Each ScheduleBuild overwrites it, so the
        /// latest request decides when the build runs.
        /// </summary>
        private static DateTime _due;

        public static void Create()
        {
            if (!_hooked)
            {
                _hooked = true;
                Application.SystemVariableChanged += OnSystemVariableChanged;
                Application.DocumentManager.DocumentActivated += OnDocumentActivated;
            }

            // The ribbon is not always ready at plug-in load: the workspace SWITCH that
            // creates the tab happens after AutoCAD has loaded the plug-in. So: if the
            // ribbon is already there, build now; otherwise wait for it, then let the
            // switch settle before building.
            if (ComponentManager.Ribbon != null)
            {
                ScheduleBuild(0);
            }
            else
            {
                ComponentManager.ItemInitialized += OnItemInitialized;
            }
        }

        private static void OnItemInitialized(object sender, RibbonItemEventArgs e)
        {
            // Items can initialise before the ribbon itself exists. Keep listening until it does,
            // then unsubscribe so this path schedules only one build.
            if (ComponentManager.Ribbon == null)
            {
                return;
            }

            ComponentManager.ItemInitialized -= OnItemInitialized;
            ScheduleBuild(0);
        }

        private static void OnSystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
        {
            // WSCURRENT changes when you switch workspaces. Rebuild after a short
            // delay so the new palette set is fully in place first.
            if (string.Equals(e.Name, "WSCURRENT", StringComparison.OrdinalIgnoreCase))
            {
                ScheduleBuild(1.5);
            }
        }

        private static void OnDocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            // Every document switch asks for a build. Repeats add nothing, because Build returns
            // once the panel is on the tab.
            ScheduleBuild(0.5);
        }

        // Wait delaySeconds, and keep pushing the wait back for each new request, then
        // build on the first AutoCAD idle tick after the wait is up.
        private static void ScheduleBuild(double delaySeconds)
        {
            _due = DateTime.UtcNow.AddSeconds(delaySeconds);
            // Removing before adding keeps exactly one Idle handler however many builds are
            // requested. Without it, each request would add a handler and Build would run several
            // times.
            Application.Idle -= OnIdle;
            Application.Idle += OnIdle;
        }

        private static void OnIdle(object sender, EventArgs e)
        {
            // Idle fires on every idle tick, so this returns until the delay has passed.
            if (DateTime.UtcNow < _due)
            {
                return;
            }

            // Unsubscribe before building, so a Build that throws is not retried on every idle
            // tick.
            Application.Idle -= OnIdle;
            try
            {
                Build();
            }
            catch
            {
                // Never let the optional ribbon break anything.
            }
        }

        private static void Build()
        {
            RibbonControl ribbon = ComponentManager.Ribbon;
            if (ribbon == null)
            {
                return;
            }

            // Look the tab up by Id, then by title. A tab titled "Evdador" under another Id is
            // reused instead of a second one being added.
            RibbonTab tab = ribbon.FindTab(TabId);
            if (tab == null)
            {
                foreach (RibbonTab existing in ribbon.Tabs)
                {
                    if (string.Equals(existing.Title, TabTitle, StringComparison.OrdinalIgnoreCase))
                    {
                        tab = existing;
                        break;
                    }
                }
            }
            if (tab == null)
            {
                tab = new RibbonTab();
                tab.Title = TabTitle;
                tab.Id = TabId;
                ribbon.Tabs.Add(tab);
            }

            // This check keeps Build repeatable: workspace switches and document activations call
            // it again and again, and only the first run on a tab adds the panel.
            foreach (RibbonPanel existing in tab.Panels)
            {
                if (existing.Source != null && existing.Source.Id == PanelId)
                {
                    return;
                }
            }

            var panel = new RibbonPanelSource();
            panel.Title = "Drawing Checks";
            panel.Id = PanelId;

            var button = new RibbonButton();
            button.Id = "EVDADOR_PREPLOTCHECK_BUTTON";
            button.Text = "Pre-Plot\nCheck";
            button.ShowText = true;
            button.ShowImage = true;
            button.Size = RibbonItemSize.Large;
            button.Orientation = Orientation.Vertical;
            button.LargeImage = LoadIcon("icon32.png");
            button.Image = LoadIcon("icon16.png");
            button.ToolTip = "Check the drawing for problems before plotting to PDF";
            // The trailing space ends the command the way Enter would once SendStringToExecute
            // feeds it to the command line.
            button.CommandParameter = "PREPLOTCHECK ";
            button.CommandHandler = new RunCommandHandler();

            panel.Items.Add(button);

            var panelControl = new RibbonPanel();
            panelControl.Source = panel;
            tab.Panels.Add(panelControl);
        }

        private static BitmapImage LoadIcon(string resourceName)
        {
            try
            {
                // The name is looked up exactly as given, with no namespace prefix. A missing
                // resource gives null and the button shows no image.
                using (Stream stream = typeof(RibbonBuilder).Assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        return null;
                    }

                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole image during EndInit, so the stream can be disposed
                    // when the using block ends. Freeze makes the image read-only and usable from
                    // any thread.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch
            {
                return null;
            }
        }

        private class RunCommandHandler : ICommand
        {
            /// <summary>
            /// CanExecute is always true, so there is never a change to raise and the accessors are
            /// empty.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                var button = parameter as RibbonButton;
                if (button == null)
                {
                    return;
                }

                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    // Sends the command to the command line with the document activated and the
                    // command echoed, so it runs like one the user typed.
                    doc.SendStringToExecute(button.CommandParameter as string, true, false, true);
                }
            }
        }
    }
}
