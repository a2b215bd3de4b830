/*
 * Returns the plug-in's fixed texts from parameterless static methods, each giving one literal.
 * The texts include the panel's caption, command names, Chinese status and error messages, and
 * strings such as "RhinoView" and "Edit". The tests assert several of these literals exactly, so a
 * change here needs the same change there.
 */
namespace Localization
{
    internal static class PanelStrings
    {
        /// <summary>
        /// The panel is registered with this text as its caption, and PluginTests compares the
        /// caption with this exact value.
        /// </summary>
        internal static string PanelCategoryName() => "XGJKKZpaidanjiaoben";
        /// <summary>
        /// Texts ending in ": " are prefixes, and the caller appends the error text after them.
        /// </summary>
        internal static string ErrorLoadingPlugin() => "加载插件失败: ";
        /// <summary>
        /// Rhino's command line runs a command by this name. RunScript matches names
        /// case-insensitively, and when two commands share a name the one registered last wins.
        /// </summary>
        internal static string AutoSwitchInputMethodCommandName() => "AutoSwitchInputMethodByViewport";
        internal static string StopZysrfCommandName() => "StopZysrf";
        internal static string PanelIconName() => "PanelIcon";
        internal static string ShowDialogCommandName() => "ShowDialog";
        internal static string OpeningPanel() => "正在打开面板...";
        internal static string PanelOpened() => "面板已打开";
        internal static string ErrorOpeningPanel() => "打开面板失败: ";
        /// <summary>
        /// The tests expect the line "授权验证失败: 授权服务器拒绝了 HotReloadDemo2". That is qj's prefix, then
        /// the refusal message for a product whose text equals qh's.
        /// </summary>
        internal static string qh() => "HotReloadDemo2";
        internal static string qi() => "授权时间不匹配，请校准系统时间";
        internal static string qj() => "授权验证失败: ";
        internal static string AutoSwitchAlreadyRunning() => "自动切换已在运行中";
        internal static string ErrorSettingMouseHook() => "无法设置鼠标钩子";
        /// <summary>
        /// PluginTests asserts that this text is absent when the licence refuses, and that
        /// AutoSwitchStopped's text is present.
        /// </summary>
        internal static string AutoSwitchStarted() => "已启动：按点击的窗口自动切换大写锁定";
        internal static string AfxFrameOrViewClassName() => "AfxFrameOrView";
        internal static string RhinoViewClassName() => "RhinoView";
        internal static string CommandPromptClassName() => "CommandPrompt";
        internal static string CommandLineClassName() => "CommandLine";
        internal static string RhinoViewportClassName() => "RhinoViewport";
        internal static string RhinoCommandPromptClassName() => "RhinoCommandPrompt";
        internal static string RhinoCommandLineClassName() => "RhinoCommandLine";
        internal static string RhinoUICommandPromptClassName() => "Rhino.UI.CommandPrompt";
        internal static string EditClassName() => "Edit";
        internal static string CommandClassName() => "Command";
        internal static string CapsLockSwitchedTo() => "大写锁定已切换为: ";
        internal static string Off() => "关";
        internal static string On() => "开";
        internal static string AutoSwitchStopped() => "已停止自动切换输入法";
    }
}
