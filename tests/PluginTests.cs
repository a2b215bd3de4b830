/*
 * Checks the plug-in's side of loading, opening and exiting through RhinoHost. Load alone
 * registers one panel. Start also runs ShowDialog, and the panel builds its three tabs. Exit
 * releases the panel, which then writes its configuration. The two commands are also run by name,
 * so the licence refusal can be seen blocking the start message while StopZysrf still prints its
 * own message.
 */
using System;
using System.IO;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Xunit;

namespace HotReloadDemo2.Tests
{
    public class PluginTests : RhinoSession
    {
        [Fact]
        public void LoadingRegistersThePanelWithItsTitleAndIcon()
        {
            Load();

            var registration = Assert.Single(Panels.Registrations);
            Assert.Equal(typeof(MyDockablePanel), registration.PanelType);
            Assert.Equal("XGJKKZpaidanjiaoben", registration.Caption);
            Assert.Equal(16, registration.Icon.Width);
        }

        [Fact]
        public void ShowDialogOpensThePanelWhichBuildsItsThreeTabsOnIdle()
        {
            Start();

            Assert.Equal(new[] { "按钮显示", "指令", "设置" }, ((TabControl)Panel.Content).Pages.Select(p => p.Text));
            // The index comparison shows the tabs are built after the open message. That matches
            // the Idle event that RunScript raises once ShowDialog has finished.
            Assert.True(Array.IndexOf(Lines, "面板已打开") < Array.IndexOf(Lines, "INFO: UI构建完成"));
        }

        [Fact]
        public void RhinoExitClosesThePanelWhichSavesItsConfiguration()
        {
            Start();
            // The file is absent until the panel is released at exit.
            Assert.False(File.Exists(ConfigFile));

            RhinoHost.Exit();

            Assert.Contains("iguoChecked=False", Config);
            Assert.Contains("INFO: 面板已释放", Lines);
        }

        [Fact]
        public void CommandsTypedAloneStopAtTheLicenceCheckAndStop()
        {
            Load();

            RhinoApp.RunScript("AutoSwitchInputMethodByViewport", true);
            RhinoApp.RunScript("StopZysrf", true);

            Assert.Contains("授权验证失败: 授权服务器拒绝了 HotReloadDemo2", Lines);
            Assert.DoesNotContain("已启动：按点击的窗口自动切换大写锁定", Lines);
            Assert.Contains("已停止自动切换输入法", Lines);
        }
    }
}
