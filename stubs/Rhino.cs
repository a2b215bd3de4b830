// Stand-in for Rhino 8 and its RhinoCommon, the CAD host that loads this plug-in. Not a rebuild: there is no
// geometry, view or window, only what the plug-in calls and Rhino's part in loading it.
// The host's side, not in RhinoCommon, kept to what a program or a test needs to play Rhino:
//   RhinoHost.Load(path)    loads a plug-in assembly: creates its PlugIn, calls OnLoad (prints the error when it
//                           fails), then creates and registers each Command class in it
//   RhinoHost.Exit()        Rhino exits: calls the plug-in's OnShutdown, then forgets its commands and panels
//   Panels.Registrations    the panels that RegisterPanel kept
//   Panels.GetPanel(id)     the open panel with that id, or null
// RhinoApp.RunScript runs a registered command by its English name and raises Idle once it has finished.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.UI;

namespace Rhino
{
    public static class RhinoApp
    {
        internal static readonly List<Command> Commands = new List<Command>();
        private static int _running;

        public static event EventHandler Idle;

        public static void WriteLine(string message) => Console.WriteLine(message);

        public static void InvokeOnUiThread(Delegate method, params object[] args) => method.DynamicInvoke(args);

        public static bool RunScript(string script, bool echo)
        {
            var name = script.Trim();
            if (name.StartsWith('_')) name = name.Substring(1);
            if (name.Length == 0) return true;
            var command = Commands.LastOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
            if (command == null)
            {
                WriteLine("Unknown command: " + name);
                return false;
            }
            if (echo) WriteLine("Command: " + command.EnglishName);
            _running++;
            try
            {
                command.Run(RhinoDoc.ActiveDoc, RunMode.Scripted);
            }
            finally
            {
                _running--;
            }
            if (_running == 0) Idle?.Invoke(null, EventArgs.Empty);
            return true;
        }
    }

    public class RhinoDoc
    {
        private static uint _lastUndoSerial;
        private uint _openUndoRecord;

        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public bool UndoRecordingIsActive => _openUndoRecord != 0;

        public uint BeginUndoRecord(string description) => _openUndoRecord = ++_lastUndoSerial;

        public bool EndUndoRecord(uint undoRecordSerialNumber)
        {
            if (undoRecordSerialNumber != _openUndoRecord) return false;
            _openUndoRecord = 0;
            return true;
        }
    }

    public static class RhinoHost
    {
        private static PlugIn _plugIn;

        public static bool Load(string assemblyPath)
        {
            var types = Assembly.LoadFrom(assemblyPath).GetTypes().Where(t => !t.IsAbstract).ToList();
            _plugIn = (PlugIn)Activator.CreateInstance(types.Single(t => t.IsSubclassOf(typeof(PlugIn))));
            string errorMessage = null;
            if (_plugIn.Load(ref errorMessage) != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine(errorMessage);
                _plugIn = null;
                return false;
            }
            foreach (var type in types.Where(t => t.IsSubclassOf(typeof(Command))))
            {
                Activator.CreateInstance(type);
            }
            return true;
        }

        public static void Exit()
        {
            _plugIn?.Shutdown();
            _plugIn = null;
            RhinoApp.Commands.Clear();
            Panels.Forget();
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success, Failure }

    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        protected Command() => RhinoApp.Commands.Add(this);

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success, ErrorShowDialog }

    public class PlugIn
    {
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        protected virtual void OnShutdown() { }

        internal LoadReturnCode Load(ref string errorMessage) => OnLoad(ref errorMessage);

        internal void Shutdown() => OnShutdown();
    }
}

namespace Rhino.UI
{
    public static class Panels
    {
        public record Registration(PlugIn PlugIn, Type PanelType, string Caption, Icon Icon);

        private static readonly List<Registration> _registrations = new List<Registration>();
        private static readonly Dictionary<Guid, object> _open = new Dictionary<Guid, object>();

        public static IReadOnlyList<Registration> Registrations => _registrations;

        public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, Icon icon) =>
            _registrations.Add(new Registration(plugIn, panelType, caption, icon));

        public static void OpenPanel(Guid panelId, bool makeSelectedPanel)
        {
            if (_open.ContainsKey(panelId)) return;
            var registration = _registrations.FirstOrDefault(r => r.PanelType.GUID == panelId)
                ?? throw new ArgumentException("No panel is registered with id " + panelId);
            _open[panelId] = Activator.CreateInstance(registration.PanelType);
        }

        public static object GetPanel(Guid panelId) => _open.GetValueOrDefault(panelId);

        internal static void Forget()
        {
            _registrations.Clear();
            _open.Clear();
        }
    }
}
