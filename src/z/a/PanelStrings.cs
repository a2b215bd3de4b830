namespace a
{
    internal static class PanelStrings
    {
        internal static string pm() => "AutoSwitchInputMethodByViewport";
        internal static string pn() => "StopZysrf";
        internal static string qc() => "PanelIcon";
        internal static string qd() => "ShowDialog";
        internal static string qe() => "正在打开面板...";
        internal static string qf() => "面板已打开";
        internal static string qg() => "打开面板失败: ";
        internal static string qh() => "HotReloadDemo2";
        internal static string qi() => "授权时间不匹配，请校准系统时间";
        internal static string qj() => "授权验证失败: ";
        internal static string qk() => "自动切换已在运行中";
        internal static string ql() => "无法设置鼠标钩子";
        internal static string qm() => "已启动：按点击的窗口自动切换大写锁定";
        internal static string qn() => "AfxFrameOrView";
        internal static string qo() => "RhinoView";
        internal static string qp() => "CommandPrompt";
        internal static string qq() => "CommandLine";
        internal static string qr() => "RhinoViewport";
        internal static string qs() => "RhinoCommandPrompt";
        internal static string qt() => "RhinoCommandLine";
        internal static string qu() => "Rhino.UI.CommandPrompt";
        internal static string qv() => "Edit";
        internal static string qw() => "Command";
        internal static string qx() => "大写锁定已切换为: ";
        internal static string qy() => "关";
        internal static string qz() => "开";
        internal static string ra() => "已停止自动切换输入法";
    }
}
