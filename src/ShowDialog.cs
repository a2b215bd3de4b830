/*
 * Defines two Rhino commands. One opens the dockable panel identified by MyDockablePanel.PanelId
 * and reports progress and any exception on the command line. The other removes the mouse hook
 * through AutoSwitchInputMethodCommand.Stop.
 */
using Localization;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using System;
using System.Runtime.InteropServices;

namespace HotReloadDemo2
{
    /// <summary>
    /// The fixed Guid gives Rhino a stable identifier for this command.
    /// </summary>
    [Guid("2F70BF15-A535-4D78-A78D-02E8D54FD006")]
    public class ShowDialog : Command
    {
        public ShowDialog()
        {
            Instance = this;
        }

        public static ShowDialog Instance { get; private set; }

        public override string EnglishName => PanelStrings.ShowDialogCommandName();

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            try
            {
                RhinoApp.WriteLine(PanelStrings.OpeningPanel());

                Rhino.UI.Panels.OpenPanel(MyDockablePanel.PanelId, true);//打开MyDockablePanel面板

                RhinoApp.WriteLine(PanelStrings.PanelOpened());
                
                return Rhino.Commands.Result.Success;
            }
            catch (Exception ex)
            {
                // Any exception from opening the panel is reported with its message and turned
                // into Failure instead of escaping to Rhino.
                RhinoApp.WriteLine(PanelStrings.ErrorOpeningPanel() + ex.Message);

                return Rhino.Commands.Result.Failure;
            }
        }
    }
    public class StopZysrfCommand : Command
    {
        public StopZysrfCommand()
        {
            Instance = this;
        }

        public static StopZysrfCommand Instance { get; private set; }

        public override string EnglishName => PanelStrings.StopZysrfCommandName();

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            // Returns Success even when no hook is running, since Stop handles that case by only
            // resetting the flag.
            AutoSwitchInputMethodCommand.Stop();

            return Rhino.Commands.Result.Success;
        }
    }
}
