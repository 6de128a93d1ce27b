/*
 * One check: a display name, and Run, which appends the issues it finds to the list.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PrePlotCheck.Model;
using System.Collections.Generic;

namespace PrePlotCheck.Checks
{
    public interface ICheck
    {
        string Name { get; }
        void Run(Database db, Transaction tr, List<Issue> issues);
    }
}
