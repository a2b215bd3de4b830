/*
 * Drives the opened panel the way a user would: clicking buttons, using Ctrl+right-click and the
 * rename dialog, and toggling check boxes. After each step it checks what Rhino printed and what
 * the configuration file holds. A script that names no registered command prints "Unknown
 * command:", and most tests use those lines to see which script a button ran. Some tests exit the
 * host and start it again to check what a new panel reads back from the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Xunit;

namespace HotReloadDemo2.Tests
{
    public class PanelTests : RhinoSession
    {
        // A command that notes whether an undo record was open while it ran.
        private class UndoProbe : Command
        {
            private readonly string _name;
            public readonly List<bool> UndoRecordOpen = new List<bool>();
            /// <summary>
            /// Constructing any Command adds it to RhinoApp.Commands, so creating the probe is
            /// enough for RunScript to find it under this name.
            /// </summary>
            public UndoProbe(string name) => _name = name;
            public override string EnglishName => _name;

            protected override Result RunCommand(RhinoDoc doc, RunMode mode)
            {
                // Adds one entry per run. The value is true only while a serial from
                // BeginUndoRecord has not yet been ended.
                UndoRecordOpen.Add(doc.UndoRecordingIsActive);
                return Result.Success;
            }
        }

        [Fact]
        public void DisplayButtonRunsItsScriptInsideAnUndoRecord()
        {
            Start();
            // The probe must exist before the click, or the button's script would print Unknown
            // command instead.
            var probe = new UndoProbe("选相同图层");

            Button("按钮显示", "T选相同图层").PerformClick();

            // The command ran exactly once with a record open. The next assertion shows the record
            // was then ended, so EndUndoRecord was given the serial that BeginUndoRecord returned.
            Assert.Equal(new[] { true }, probe.UndoRecordOpen);
            Assert.False(RhinoDoc.ActiveDoc.UndoRecordingIsActive);
        }

        [Fact]
        public void CommandButtonRunsItsScriptAndCtrlRightClickRenamesAndRepointsIt()
        {
            Start();
            var button = Button("指令", "TGPD");
            // This first click runs the old script, which gives the first expected "Unknown
            // command: TGPD".
            button.PerformClick();

            CtrlRightClick(button, dialog =>
            {
                // After 清空 is pressed, the script becomes "TGPD 清空", as the assertions below
                // expect. Answer then types 平行 into the first text box as the display name.
                Find<Button>(dialog, b => b.Text == "清空").PerformClick();
                Answer("平行")(dialog);
            });
            button.PerformClick();

            Assert.Equal("平行", button.Text);
            Assert.Contains("对应指令: TGPD 清空", button.ToolTip);
            Assert.Contains("DisplayButton=TGPD=TGPD 清空=平行", Config);
            Assert.Equal(new[] { "Unknown command: TGPD", "Unknown command: TGPD 清空" },
                Lines.Where(l => l.StartsWith("Unknown command")));
        }

        [Fact]
        public void CtrlRightClickOnListHeaderRenamesTheListAndRebuildsTheCommandTab()
        {
            Start();

            // A list is found by its header label, so after the rename the lookup must use the new
            // title.
            CtrlRightClick(List("TG").Header, Answer("我的列表"));

            Assert.Contains("ExpanderName=TG=我的列表", Config);
            Assert.NotNull(List("我的列表"));
        }

        /// <summary>
        /// Each row gives whether the target is a list header or a button on the 指令 tab, the
        /// target's current title, the name typed and the expected warning. The second and fourth
        /// rows reuse a name that another button or list already has.
        /// </summary>
        [Theory]
        [InlineData(false, "TGPD", "", "显示名称不能为空")]
        [InlineData(false, "TGPD", "TGR", "显示名称 'TGR' 已被使用，请使用其他名称")]
        [InlineData(true, "TG", "", "名称不能为空")]
        [InlineData(true, "TG", "常用指令", "名称 '常用指令' 已被使用，请使用其他名称")]
        public void EmptyOrTakenNamesAreRefusedWithAMessageAndNothingIsSaved(bool list, string target, string name, string message)
        {
            Start();

            CtrlRightClick(list ? List(target).Header : Button("指令", target), Answer(name));

            Assert.Contains("[注意] " + message, Lines);
            // A fresh session starts with no config file, so its absence proves that the refused
            // rename wrote nothing.
            Assert.False(File.Exists(ConfigFile));
        }

        [Fact]
        public void PanelOpenedLaterReadsBackNamesScriptsTitlesAndListStates()
        {
            Start();
            // Setting Expanded saves the file at once, because the next line reads it before any
            // exit.
            List("TG").Expanded = true;
            Assert.Contains("ExpanderState=TG=True", Config);
            // Answer fills the text boxes in order: the name first, then the script.
            CtrlRightClick(Button("指令", "TGR"), Answer("圆角", "FilletEdge"));
            CtrlRightClick(List("设置工具").Header, Answer("工具"));

            // Exit clears the commands and panels. Start then loads a new plug-in, which must
            // rebuild every name and state from the file.
            RhinoHost.Exit();
            Start();

            Assert.Contains("对应指令: FilletEdge", Button("指令", "圆角").ToolTip);
            Assert.True(List("TG").Expanded);
            Assert.NotNull(List("工具"));
        }

        [Fact]
        public void CheckingTheCharacterSwitchIsRefusedByTheLicenceAndUncheckedAgain()
        {
            Start();
            var aiguoxi = CheckBox("切换法国字符");
            var enable = CheckBox("切换ENABLED");

            // The refusing licence check prints the failure, unchecks this box and saves it as
            // False. The second box stays checked and runs AutoSwitchInputMethod, a name that no
            // loaded command has.
            aiguoxi.Checked = true;
            enable.Checked = true;

            Assert.Contains("授权验证失败: 授权服务器拒绝了 HotReloadDemo2", Lines);
            Assert.False(aiguoxi.Checked);
            Assert.Contains("iguoChecked=False", Config);
            Assert.Contains("EnableCtrlEChecked=True", Config);
            Assert.Contains("Unknown command: AutoSwitchInputMethod", Lines);
        }

        [Fact]
        public void SavedCheckedStatesRunTheirCommandsWhenThePanelIsBuilt()
        {
            // Writing the file before Start makes the panel apply these states while it is built.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllLines(ConfigFile, new[] { "iguoChecked=True", "EnableCtrlEChecked=True" });

            Start();

            Assert.True(CheckBox("切换ENABLED").Checked);
            Assert.Contains("Unknown command: AutoSwitchInputMethod", Lines);
            Assert.Contains("授权验证失败: 授权服务器拒绝了 HotReloadDemo2", Lines);
            // A saved True still goes through the licence check, which refuses it and rewrites it
            // as False.
            Assert.False(CheckBox("切换法国字符").Checked);
            Assert.Contains("iguoChecked=False", Config);
        }

        [Fact]
        public void ColourHelpAndSettingsButtonsRunTheirScripts()
        {
            Start();

            // Buttons are clicked in the tab's tree order, and the expected order of the Unknown
            // command lines depends on that order.
            foreach (var button in All(Tab("按钮显示")).OfType<Button>().Where(b => b.Text is "🎨" or "📱 使用帮助"))
            {
                button.PerformClick();
            }
            Button("设置", "重置所有配置").PerformClick();
            Button("设置", "清除配置文件").PerformClick();

            Assert.Equal(
                new[] { "Layerdel_black", "Layerdel_white", "Getsomehelp", "Getsomehelp", "zhuangtaijieshu" }
                    .Select(s => "Unknown command: " + s),
                Lines.Where(l => l.StartsWith("Unknown command")));
        }

        [Fact]
        public void ConfigAndHelpButtonsOpenTheirAddressesOrShowTheError()
        {
            Start();
            // PATH is restored in finally so that later tests in the same process do not inherit
            // the temporary directory.
            var path = Environment.GetEnvironmentVariable("PATH");
            var bin = Directory.CreateTempSubdirectory().FullName;
            var opened = Path.Combine(bin, "opened");
            try
            {
                // An empty directory on PATH leaves no xdg-open to run, so opening fails and the
                // panel prints its error.
                Environment.SetEnvironmentVariable("PATH", bin);
                Button("设置", "打开配置文件").PerformClick();
                Assert.Contains(Lines, l => l.StartsWith("[ERROR] 无法打开配置文件,BUG暂感谢您: "));

                var opener = Path.Combine(bin, "xdg-open");
                // This script appends its first argument to a file, which lets the test see each
                // address that a button passes on.
                File.WriteAllText(opener, $"#!/bin/sh\necho \"$1\" >> '{opened}'\n");
                File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                Button("设置", "打开配置文件").PerformClick();
                Button("设置", "在线帮助").PerformClick();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // The opener runs as a separate process, so the test polls up to 100 times at 100 ms,
            // about ten seconds, until two lines arrive.
            for (var i = 0; i < 100 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 2); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            // The lines are sorted because the two processes may finish in either order.
            Assert.Equal(new[] { "https://docs.example/", "https://support.example/" }, File.ReadAllLines(opened).Order());
        }
    }
}
