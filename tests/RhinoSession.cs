/*
 * A base class in which each test instance is one Rhino session; Dispose exits the host afterwards
 * and restores the console. The constructor points XDG_CONFIG_HOME at a new temporary directory
 * and redirects the console. As a result, ConfigFile starts out absent and Lines holds only this
 * test's output. Helpers walk the Eto control tree to find tabs, buttons, check boxes and lists by
 * their text. CtrlRightClick together with Answer plays the user filling in the rename dialog.
 * Parallel runs are switched off because the host, the environment and the console are shared by
 * the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using HotReloadDemo2;
using Rhino;
using Rhino.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HotReloadDemo2.Tests
{
    // One Rhino session a test: the plug-in loaded through the host stand-in, its configuration in a new
    // XDG_CONFIG_HOME, what Rhino prints caught, and Rhino exited at the end.
    public abstract class RhinoSession : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can put the real console back.
        /// </summary>
        private readonly TextWriter _console = Console.Out;
        protected readonly StringWriter Output = new StringWriter();
        protected readonly string ConfigFile;
        protected Panel Panel;

        protected RhinoSession()
        {
            var home = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            // This is where the plug-in is expected to write under XDG_CONFIG_HOME. Tests read it
            // through Config and check that it is absent with File.Exists.
            ConfigFile = Path.Combine(home, "Rhino8", "Scripts", "rhino9", "MyConfig", "HotReloadDemo2_Config.txt");
            Console.SetOut(Output);
        }

        public void Dispose()
        {
            RhinoHost.Exit();
            Console.SetOut(_console);
        }

        protected static void Load() =>
            Assert.True(RhinoHost.Load(typeof(HotReloadDemoPlugin2).Assembly.Location));

        // Rhino starts with the plug-in and the user types ShowDialog.
        protected void Start()
        {
            Load();
            RhinoApp.RunScript("ShowDialog", true);
            // This is null if ShowDialog did not open the panel, and then every helper that reads
            // Panel.Content throws.
            Panel = (Panel)Panels.GetPanel(MyDockablePanel.PanelId);
        }

        /// <summary>
        /// The last element is empty because each message ends with a newline.
        /// </summary>
        protected string[] Lines => Output.ToString().Split(Environment.NewLine);

        /// <summary>
        /// This throws while the file does not exist, which is why tests check for absence with
        /// File.Exists.
        /// </summary>
        protected string[] Config => File.ReadAllLines(ConfigFile);

        protected Control Tab(string text) => ((TabControl)Panel.Content).Pages.Single(p => p.Text == text).Content;

        protected Button Button(string tab, string text) => Find<Button>(Tab(tab), b => b.Text == text);

        protected CheckBox CheckBox(string text) => Find<CheckBox>(Tab("按钮显示"), c => c.Text == text);

        /// <summary>
        /// A list is matched by the Label held in its Tag tuple, so a rename that updates that
        /// label is found under the new title.
        /// </summary>
        protected Expander List(string title) =>
            Find<Expander>(Tab("指令"), e => ((Tuple<string, Label>)e.Tag).Item2.Text == title);

        protected static T Find<T>(Control root, Func<T, bool> match) where T : Control =>
            All(root).OfType<T>().FirstOrDefault(match);

        protected static IEnumerable<Control> All(Control control)
        {
            if (control == null) yield break;
            yield return control;
            // Only these container kinds are descended into; controls inside any other kind of
            // layout are not reached.
            var children = control switch
            {
                Expander expander => new[] { expander.Header, expander.Content },
                Panel panel => new[] { panel.Content },
                StackLayout stack => stack.Items.ToArray(),
                TabControl tabs => tabs.Pages.ToArray<Control>(),
                _ => Array.Empty<Control>()
            };
            // Traversal is depth-first with the parent first, so Find returns the earliest match
            // in this order.
            foreach (var descendant in children.SelectMany(All)) yield return descendant;
        }

        // Ctrl+right-click on a control; the user answers the dialog that it opens.
        protected static void CtrlRightClick(Control control, Action<Dialog<bool?>> user)
        {
            // Opened is static, so the handler is attached only around the click and removed in
            // finally. Otherwise it would answer dialogs in later tests.
            Dialog<bool?>.Opened += user;
            try
            {
                // Alternate together with Keys.Control is a right-click with Ctrl held.
                control.RaiseMouseDown(MouseButtons.Alternate, Keys.Control);
            }
            finally
            {
                Dialog<bool?>.Opened -= user;
            }
        }

        protected static Action<Dialog<bool?>> Answer(params string[] texts) => dialog =>
        {
            var boxes = All(dialog).OfType<TextBox>().ToList();
            // Texts go into the dialog's text boxes in tree order, and passing more texts than
            // there are boxes throws.
            for (var i = 0; i < texts.Length; i++) boxes[i].Text = texts[i];
            Find<Button>(dialog, b => b.Text == "确定").PerformClick();
        };
    }
}
