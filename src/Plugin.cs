using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PrePlotCheck
{
    // Plug-in entry point called by AutoCAD when the assembly is loaded.
    public class Plugin : IExtensionApplication
    {
        public void Initialize()
        {
            // Any exception from the ribbon is swallowed here, so Initialize itself never fails
            // because of it.
            try
            {
                RibbonBuilder.Create();
            }
            catch
            {
                // The ribbon must never stop the plug-in from loading. The command
                // line still works (PREPLOTCHECK).
            }

            // No drawing may be open when the assembly loads. The welcome line is only written
            // when one is active.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.Editor.WriteMessage("\nPre-Plot Check loaded. Use the Evdador ribbon tab or type PREPLOTCHECK.");
            }
        }

        public void Terminate()
        {
        }
    }
}
