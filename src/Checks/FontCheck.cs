using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Model;

namespace PrePlotCheck.Checks
{
    /// <summary>
    /// Reports fonts used by text styles that cannot be found.
    /// </summary>
    internal partial class FontCheck : ICheck
    {
        /// <summary>
        /// Short group label; the other checks pass their Name with each issue.
        /// </summary>
        public string Name
        {
            get { return "Fonts"; }
        }
    }
}
