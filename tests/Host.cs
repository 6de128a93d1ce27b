using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using PrePlotCheck.UI;
using Forms = System.Windows.Forms;

namespace PrePlotCheck.Tests
{
    /// <summary>
    /// Plays the host and the user: opens drawings, types commands and drives the report window.
    /// Windows Forms under Mono keeps each window's messages on the thread that made it, so every
    /// test that shows a window runs on one thread through Run.
    /// </summary>
    internal static class Host
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static Host()
        {
            // The thread reads the queue through a local: Host's own fields wait for this
            // constructor to end.
            BlockingCollection<Action> work = Work;
            var thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Run(() => ExtensionLoader.Load(typeof(Plugin).Assembly));
        }

        public static void Run(Action test)
        {
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try
                    {
                        test();
                    }
                    catch (System.Exception ex)
                    {
                        failure = ExceptionDispatchInfo.Capture(ex);
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
            {
                failure.Throw();
            }
        }

        /// <summary>
        /// Runs the message loop until it is first idle, as the host's loop does between commands.
        /// </summary>
        public static void Pump()
        {
            var loop = new Forms.ApplicationContext();
            EventHandler stop = null;
            stop = (a, b) =>
            {
                Forms.Application.Idle -= stop;
                loop.ExitThread();
            };
            Forms.Application.Idle += stop;
            Forms.Application.Run(loop);
        }

        /// <summary>
        /// The next modal window (a message box or the save dialog) is handed to answer once shown.
        /// </summary>
        public static void Answer(Action<Forms.Form> answer)
        {
            EventHandler idle = null;
            idle = (a, b) =>
            {
                Forms.Form modal = Forms.Application.OpenForms.Cast<Forms.Form>().FirstOrDefault(f => f.Modal);
                if (modal != null)
                {
                    Forms.Application.Idle -= idle;
                    answer(modal);
                }
            };
            Forms.Application.Idle += idle;
        }

        public static Document Open(Database db)
        {
            var doc = new Document(db);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = doc;
            return doc;
        }

        /// <summary>
        /// What the command line shows while action runs.
        /// </summary>
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public static string Type(Document doc, string input)
        {
            return Output(() => doc.SendStringToExecute(input, true, false, true));
        }

        public static ReportForm Report()
        {
            return Forms.Application.OpenForms.OfType<ReportForm>().Single();
        }

        public static IEnumerable<Forms.Control> Controls(Forms.Control parent)
        {
            foreach (Forms.Control child in parent.Controls)
            {
                yield return child;
                foreach (Forms.Control grandchild in Controls(child))
                {
                    yield return grandchild;
                }
            }
        }

        public static Forms.DataGridView Grid(ReportForm form)
        {
            return Controls(form).OfType<Forms.DataGridView>().Single();
        }

        /// <summary>
        /// The bold summary line at the top, or the hint strip above the buttons.
        /// </summary>
        public static string Label(ReportForm form, Forms.DockStyle dock)
        {
            return form.Controls.OfType<Forms.Label>().Single(l => l.Dock == dock).Text;
        }

        public static List<string> Rows(ReportForm form)
        {
            return Grid(form).Rows.Cast<Forms.DataGridViewRow>()
                .Select(r => string.Join("|", r.Cells.Cast<Forms.DataGridViewCell>().Select(c => c.Value)))
                .ToList();
        }

        public static void Select(ReportForm form, int row)
        {
            Forms.DataGridView grid = Grid(form);
            grid.CurrentCell = grid.Rows[row].Cells[0];
        }

        public static void Click(ReportForm form, string button)
        {
            Controls(form).OfType<Forms.Button>().Single(b => b.Text == button).PerformClick();
        }
    }
}
