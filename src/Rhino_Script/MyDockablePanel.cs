/*
 * Builds a dockable Rhino panel of Eto buttons that run Rhino command macros. The buttons are
 * grouped in collapsible sections across a display tab, a command tab and a settings tab. The
 * constructor shows only a placeholder; the first Rhino idle event triggers the real build, which
 * registers default button keys, overlays them with values read from a plain-text key=value file,
 * and only then creates controls. A button key is the shared identity across all the dictionaries:
 * script names, captions, live button references and the set of editable command buttons. Edits
 * from Ctrl+right-click dialogs, expander toggles and checkboxes rewrite the whole file, and
 * disposal unhooks events and saves one last time.
 */
using System;
using System.IO;
using Eto.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.UI;
using Rhino.Commands;
using System.Text.Json;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace HotReloadDemo2
{
    /// <summary>
    /// The attribute fixes this type's GUID, which PanelId reads back through reflection, so the
    /// identifier stays the same on every load.
    /// </summary>
    [System.Runtime.InteropServices.Guid("22B87BFC-60EE-4BB9-B9E7-26089CA30101")]
    public class MyDockablePanel : Panel
    {
        /// <summary>
        /// Type.GUID returns the value from the Guid attribute above rather than a generated one.
        /// </summary>
        public static Guid PanelId => typeof(MyDockablePanel).GUID;
        /// <summary>
        /// Set at the end of a constructor that did not throw, and cleared by Dispose or
        /// ClosePanel; the static ClosePanel acts only on this reference.
        /// </summary>
        private static MyDockablePanel _instance = null;
        /// <summary>
        /// Set by Dispose(bool) so its cleanup block runs a single time even if Dispose is called
        /// again.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// True only after BuildUI has completed; BuildUI and OnAppIdle both test it so the
        /// controls are not built twice.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// True from the moment a build is queued until OnBuildUI finishes, whether it succeeds or
        /// not, so a second idle callback in between cannot queue another build.
        /// </summary>
        private bool _isBuilding;
        /// <summary>
        /// Every script button is 105 by 24; two columns plus the 8-pixel gap take 218 pixels,
        /// which fits inside the 280-pixel expanders.
        /// </summary>
        private const int BUTTON_HEIGHT = 24;
        private const int BUTTON_WIDTH = 105;
        private const int PADDING = 10;
        private const int SPACING = 11;
        /// <summary>
        /// Starting panel size; the tab control is made 10 narrower and 20 shorter, giving 330 by
        /// 330.
        /// </summary>
        private const int PANEL_WIDTH = 340;
        private const int PANEL_HEIGHT = 350;
        private string _configPath;
        /// <summary>
        /// Header symbol colours passed to CreateExpander and two settings labels. Eto's FromArgb
        /// takes red, green, blue and then alpha, so every one of these is fully opaque. The first
        /// four colour the display-tab sections and the last four the command-tab sections.
        /// </summary>
        private static readonly Color MenuBlue = Color.FromArgb(60, 140, 230, 255);
        private static readonly Color MenuPurple = Color.FromArgb(60, 200, 120, 255);
        private static readonly Color MenuCyan = Color.FromArgb(200, 100, 220, 255);
        private static readonly Color MenuOrange = Color.FromArgb(60, 200, 200, 255);
        private static readonly Color MenuPink = Color.FromArgb(100, 180, 240, 255);
        private static readonly Color MenuTeal = Color.FromArgb(220, 120, 200, 255);
        private static readonly Color MenuRose = Color.FromArgb(80, 180, 160, 255);
        private static readonly Color MenuLime = Color.FromArgb(160, 140, 220, 255);
        /// <summary>
        /// Each checkbox has a mirrored flag. LoadConfiguration fills the flag and
        /// SaveConfiguration writes it, because the checkbox does not exist until CreateDisplayTab
        /// runs, which is after loading.
        /// </summary>
        private CheckBox _aiguoxiCheckBox;
        private bool _aiguoxiChecked;
        /// <summary>
        /// Same pairing as above, for the second checkbox and its persisted flag.
        /// </summary>
        private CheckBox _enableCheckBox;
        private bool _enableCtrlEChecked;
        /// <summary>
        /// Maps a button key to the macro the button runs. Keys come only from
        /// InitializeDefaultButtons; LoadConfiguration and the settings dialog change values for
        /// existing keys.
        /// </summary>
        private Dictionary<string, string> _buttonScriptNames = new Dictionary<string, string>();
        /// <summary>
        /// Maps a button key to its caption. The caption defaults to the key itself, and only
        /// rename-enabled command-tab buttons can change it.
        /// </summary>
        private Dictionary<string, string> _buttonDisplayNames = new Dictionary<string, string>();
        /// <summary>
        /// Maps a section key to its expanded state. The same-named section on both tabs shares one
        /// entry, and a missing key means collapsed.
        /// </summary>
        private Dictionary<string, bool> _allExpanderStates = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a button key to the most recently created button with that key. A repeated key in a
        /// name list, or a rebuilt command tab, replaces the entry, so renames and
        /// RefreshAllButtons reach only the latest control.
        /// </summary>
        private Dictionary<string, Button> _buttonReferences = new Dictionary<string, Button>();
        /// <summary>
        /// Keys whose mappings are editable and persisted; SaveConfiguration writes only these and
        /// LoadConfiguration accepts only these.
        /// </summary>
        private HashSet<string> _commandButtons = new HashSet<string>();
        /// <summary>
        /// Maps a section key to its displayed title. After InitializeExpanderDisplayNames every
        /// key in _expanderKeys has an entry, which the rename dialog's uniqueness check indexes
        /// directly.
        /// </summary>
        private Dictionary<string, string> _expanderDisplayNames = new Dictionary<string, string>();
        /// <summary>
        /// The four section keys that may be renamed and whose titles are persisted.
        /// </summary>
        private HashSet<string> _expanderKeys = new HashSet<string>();
        /// <summary>
        /// Only sizes the panel, shows the placeholder and subscribes to events; the real controls
        /// come later from the idle callback. _instance is assigned last, so if the constructor
        /// throws, the previous instance stays recorded and the panel shows the error text instead.
        /// </summary>
        public MyDockablePanel()
        {
            try
            {
                Size = new Eto.Drawing.Size(PANEL_WIDTH, PANEL_HEIGHT);
                // The minimum of 260 by 250 is smaller than the 280-pixel expanders, so the
                // scrollables handle a narrower dock.
                MinimumSize = new Eto.Drawing.Size(260, 250);
                InitializePanel();
                // Defers the expensive build until Rhino is idle; the handler unsubscribes itself
                // on its first call.
                RhinoApp.Idle += OnAppIdle;
                // Static event owned by another command. Dispose(bool) removes the subscription;
                // otherwise the static event would keep a reference to this panel and call into it
                // after disposal.
                AutoSwitchInputMethodCommand.OnAuthorizationFailed += OnAuthorizationFailed;
                _instance = this;
            }
            catch (Exception ex)
            {
                LogMessage("构造函数错误: " + ex.Message, MessageLevel.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Runs once, because unsubscribing comes first and later idle events no longer arrive even
        /// if the build fails. The flag checks plus setting _isBuilding before dispatch prevent a
        /// duplicate build. OnBuildUI clears _isBuilding in its finally block; the catch here
        /// clears it only when the dispatch itself threw.
        /// </summary>
        private void OnAppIdle(object sender, EventArgs e)
        {
            try
            {
                RhinoApp.Idle -= OnAppIdle;
                if (_isInitialized || _isBuilding) return;
                _isBuilding = true;
                RhinoApp.InvokeOnUiThread(new Action(OnBuildUI));
            }
            catch (Exception ex)
            {
                LogMessage("OnAppIdle错误: " + ex.Message, MessageLevel.Error);
                _isBuilding = false;
            }
        }
        /// <summary>
        /// Severity used only to choose the prefix that LogMessage writes.
        /// </summary>
        private enum MessageLevel
        {
            Info,
            Warning,
            Error
        }
        /// <summary>
        /// Shows a centred bold grey label as temporary content, until BuildUI replaces Content
        /// with the tab control.
        /// </summary>
        private void InitializePanel()
        {
            try
            {
                var placeholder = new StackLayout();
                placeholder.Padding = new Eto.Drawing.Padding(20);
                placeholder.Spacing = 10;
                placeholder.VerticalContentAlignment = VerticalAlignment.Center;
                var loadingLabel = new Label
                {
                    Text = "🔧 XGJKKZpaidanjiaoben",
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Font = Fonts.Sans(14, FontStyle.Bold),
                    TextColor = Colors.Gray,
                };
                placeholder.Items.Add(loadingLabel);
                Content = placeholder;
            }
            catch (Exception ex)
            {
                LogMessage("InitializePanel错误: " + ex.Message, MessageLevel.Error);
            }
        }
        /// <summary>
        /// Wraps BuildUI so that any failure is logged and shown in place of the panel content.
        /// _isInitialized is set only on success, and _isBuilding is cleared either way. Since the
        /// idle handler is already gone, a failed build is not retried automatically.
        /// </summary>
        private void OnBuildUI()
        {
            try
            {
                BuildUI();
                _isInitialized = true;
                LogMessage("UI构建完成", MessageLevel.Info);
            }
            catch (Exception ex)
            {
                LogMessage("UI构建失败: " + ex.Message, MessageLevel.Error);
                ShowError(ex.Message);
            }
            finally
            {
                _isBuilding = false;
            }
        }
        private void BuildUI()
        {
            // Guards against a second build, which would create duplicate controls and re-run the
            // checkbox commands.
            if (_isInitialized) return;

            try
            {
                LogMessage("开始构建UI...");



                // Order matters. Section keys and default button keys must exist before
                // LoadConfiguration, because it accepts only lines for keys already registered.
                // Loading must come before CreateMainContent, because controls read captions,
                // expander states and the checkbox flags as they are created. RefreshAllButtons
                // then resets every captured button's text and tooltip from the dictionaries.
                _configPath = GetConfigFilePath();
                InitializeExpanderDisplayNames();
                InitializeDefaultButtons();
                LoadConfiguration();
                CreateMainContent();
                RefreshAllButtons();


                // Re-runs the command for each box that was checked in the saved file. The null
                // test limits this to a build where the display tab was actually created. In a
                // Rhino macro the trailing space ends the command name as Enter would.
                if (_aiguoxiCheckBox != null && _aiguoxiChecked)
                {
                    RhinoApp.InvokeOnUiThread(new Action(() =>
                        RhinoApp.RunScript("_AutoSwitchInputMethodByViewport ", false)));
                }
                if (_enableCheckBox != null && _enableCtrlEChecked)
                {
                    RhinoApp.InvokeOnUiThread(new Action(() =>
                        RhinoApp.RunScript("_AutoSwitchInputMethod ", false)));
                }

            }
            catch (Exception ex)
            {
                LogMessage("BuildUI错误: " + ex.Message, MessageLevel.Error);
                // Rethrown so OnBuildUI shows the error view and leaves _isInitialized false.
                throw;
            }
        }
        /// <summary>
        /// Ensures the four section keys exist. An existing title is kept, so calling this again
        /// does not reset renamed titles, and HashSet.Add ignores keys already present.
        /// </summary>
        private void InitializeExpanderDisplayNames()
        {
            var requiredKeys = new[] { "常用指令", "TG", "设置工具", "曲面工具" };
            foreach (var key in requiredKeys)
            {
                if (!_expanderDisplayNames.ContainsKey(key))
                {
                    _expanderDisplayNames[key] = key;
                }
                _expanderKeys.Add(key);
            }
        }
        /// <summary>
        /// Registers each default key once; a non-empty script dictionary means defaults are
        /// already present and the method returns at once. The first group (isCommand false) feeds
        /// the display tab and is never saved. The second group is registered as command buttons,
        /// whose macros and captions are editable and persisted.
        /// </summary>
        private void InitializeDefaultButtons()
        {
            if (_buttonScriptNames.Count > 0) return;

            AddDefaultButton("自动切换字母A", "自动切换字母A", false);
            AddDefaultButton("自动切换字母S", "自动切换字母S", false);
            AddDefaultButton("自动切换字母D", "自动切换字母D", false);
            AddDefaultButton("开启单位设置", "开启单位设置", false);
            AddDefaultButton("无忧工作站", "无忧工作站", false);
            AddDefaultButton("TSCW", "TSCW", false);
            AddDefaultButton("C面", "C面", false);
            AddDefaultButton("Shallcar", "Shallcar", false);
            AddDefaultButton("润和软件", "润和软件", false);
            AddDefaultButton("BF面，BFSM", "BF面，BFSM", false);
            AddDefaultButton("交线，线面带交线", "交线，线面带交线", false);
            AddDefaultButton("刺削面，反解面，Q面", "刺削面，反解面，Q面", false);
            AddDefaultButton("Orca面Orcasg", "Orca面Orcasg", false);
            AddDefaultButton("TAGS", "TAGS", false);
            AddDefaultButton("TBFH", "TBFH", false);
            AddDefaultButton("风阻fen", "风阻fen", false);
            AddDefaultButton("方框", "方框", false);
            AddDefaultButton("模型方框", "模型方框", false);
            AddDefaultButton("模型方框位置", "模型方框位置", false);
            AddDefaultButton("TFCCJQ", "TFCCJQ", false);
            AddDefaultButton("TTCCJQ", "TTCCJQ", false);
            AddDefaultButton("抽芯工具", "抽芯工具", false);
            AddDefaultButton("抽芯取件", "抽芯取件", false);
            AddDefaultButton("TYZCZ", "TYZCZ", false);
            // Key and macro differ here: the button is looked up by "T选相同图层" but runs "选相同图层".
            AddDefaultButton("T选相同图层", "选相同图层", false);
            AddDefaultButton("属性刷", "属性刷", false);
            AddDefaultButton("颜色刷", "颜色刷", false);
            AddDefaultButton("图层刷", "图层刷", false);
            AddDefaultButton("LL", "LL", false);
            AddDefaultButton("LLD", "LLD", false);
            AddDefaultButton("隔LLDBB", "隔LLDBB", false);
            AddDefaultButton("Delxyz", "Delxyz", false);
            AddDefaultButton("X轴镜像", "X轴镜像", false);
            AddDefaultButton("Y轴镜像", "Y轴镜像", false);
            AddDefaultButton("Z轴镜像", "Z轴镜像", false);
            AddDefaultButton("48平面", "48平面", false);
            AddDefaultButton("XY平面", "XY平面", false);
            AddDefaultButton("YZ平面", "YZ平面", false);
            AddDefaultButton("XZ平面", "XZ平面", false);

            AddDefaultButton("TG定数等分", "TG定数等分", true);
            AddDefaultButton("TGPD", "TGPD", true);
            AddDefaultButton("TGSL", "TGSL", true);
            AddDefaultButton("TGR", "TGR", true);
            AddDefaultButton("TGD", "TGD", true);
            AddDefaultButton("TGQ", "TGQ", true);
            AddDefaultButton("TGDL", "TGDL", true);
            AddDefaultButton("TGSD", "TGSD", true);
            AddDefaultButton("TGDG", "TGDG", true);
            AddDefaultButton("TGQY", "TGQY", true);
            AddDefaultButton("角度标注", "角度标注", true);
            AddDefaultButton("半径标注", "半径标注", true);
            AddDefaultButton("点倒角", "点倒角", true);
            AddDefaultButton("标注云", "标注云", true);
            AddDefaultButton("Altaire", "Altaire", true);
            AddDefaultButton("安始", "安始", true);
            AddDefaultButton("Satvis3d", "Satvis3d", true);
            AddDefaultButton("全方位", "全方位", true);
            AddDefaultButton("DMC", "DMC", true);
            AddDefaultButton("工作路径", "工作路径", true);
            AddDefaultButton("XCOM", "XCOM", true);
            AddDefaultButton("创建曲面库", "创建曲面库", true);
            AddDefaultButton("IPaer", "IPaer", true);
            AddDefaultButton("CSTM", "CSTM", true);
            AddDefaultButton("SoudAndReadWgtOnSurf", "SoudAndReadWgtOnSurf", true);
            AddDefaultButton("小测试", "小测试", true);
            AddDefaultButton("GSDC", "GSDC", true);
            AddDefaultButton("Lftxtr", "Lftxtr", true);
            AddDefaultButton("WNML", "WNML", true);
            AddDefaultButton("CFH", "CFH", true);
            AddDefaultButton("D50FYS", "D50FYS", true);
            AddDefaultButton("CSHT", "CSHT", true);
            AddDefaultButton("BH3", "BH3", true);
            AddDefaultButton("ZHJ", "ZHJ", true);
            AddDefaultButton("TCH", "TCH", true);
            AddDefaultButton("PYCH", "PYCH", true);
            // AddDefaultButton ignores repeated keys, so the three single-space entries register
            // one key; the two-space entry is a separate key.
            AddDefaultButton(" ", " ", true);
            AddDefaultButton(" ", " ", true);
            AddDefaultButton(" ", " ", true);
            AddDefaultButton("  ", "  ", true);
        }
        /// <summary>
        /// Adds a key only if it is absent, setting its macro, a caption equal to the key, and
        /// command membership. A repeat call for the same key changes nothing, even with different
        /// arguments.
        /// </summary>
        private void AddDefaultButton(string key, string scriptName, bool isCommand = false)
        {
            if (!_buttonScriptNames.ContainsKey(key))
            {
                _buttonScriptNames[key] = scriptName;
                _buttonDisplayNames[key] = key;
                if (isCommand)
                {
                    _commandButtons.Add(key);
                }
            }
        }

        /// <summary>
        /// Builds the three tabs in a fixed order; RebuildCommandTab relies on the command tab
        /// being page index 1. Exceptions are logged and then propagate to BuildUI.
        /// </summary>
        private void CreateMainContent()
        {
            try
            {
                var tabControl = new TabControl();
                tabControl.Size = new Eto.Drawing.Size(PANEL_WIDTH - 10, PANEL_HEIGHT - 20);
                var displayTab = new TabPage();
                displayTab.Text = "按钮显示";
                displayTab.Padding = new Eto.Drawing.Padding(8);
                displayTab.Content = CreateDisplayTab();
                tabControl.Pages.Add(displayTab);
                var commandTab = new TabPage();
                commandTab.Text = "指令";
                commandTab.Padding = new Eto.Drawing.Padding(8);
                commandTab.Content = CreateCommandTab();
                tabControl.Pages.Add(commandTab);
                var settingsTab = new TabPage();
                settingsTab.Text = "设置";
                settingsTab.Padding = new Eto.Drawing.Padding(8);
                settingsTab.Content = CreateSettingsTab();
                tabControl.Pages.Add(settingsTab);
                Content = tabControl;
            }
            catch (Exception ex)
            {
                LogMessage("CreateMainContent错误: " + ex.Message, MessageLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// Creates three sections of ten fixed-mapping buttons without rename, plus a fourth
        /// section holding the checkboxes, two colour buttons and a help button. The sections use
        /// the same keys as the command tab, so their titles come from _expanderDisplayNames and
        /// their open state is shared through _allExpanderStates. A rename rebuilds only the
        /// command tab, so titles on this tab change only after a new build.
        /// </summary>
        private Eto.Forms.Control CreateDisplayTab()
        {
            var displayNames = new[]
            {
                "自动切换字母A", "自动切换字母S", "自动切换字母D", "开启单位设置",
                "无忧工作站", "TSCW", "C面", "Shallcar", "润和软件", "BF面，BFSM"
            };
            // With ten names each list yields two columns of five.
            var displayCommonPart = CreateDisplayButtonPanel(displayNames, false);
            var displayCommonExpander = CreateExpander("●", "常用指令", displayCommonPart, MenuBlue);
            SetupExpanderEvents(displayCommonExpander, "常用指令");
            var displayScriptNames = new[]
            {
                "交线，线面带交线", "刺削面，反解面，Q面", "Orca面Orcasg", "TAGS", "TBFH",
                "风阻fen", "方框", "模型方框", "模型方框位置", "TFCCJQ"
            };
            var displayScriptPart = CreateDisplayButtonPanel(displayScriptNames, false);
            var displayScriptExpander = CreateExpander("●", "TG", displayScriptPart, MenuPurple);
            SetupExpanderEvents(displayScriptExpander, "TG");
            var displaySettingNames = new[]
            {
                "TTCCJQ", "抽芯工具", "抽芯取件", "TYZCZ", "T选相同图层", "属性刷",
                "颜色刷", "图层刷", "LL", "LLD"
            };
            var displaySettingPart = CreateDisplayButtonPanel(displaySettingNames, false);
            var displaySettingExpander = CreateExpander("●", "设置工具", displaySettingPart, MenuCyan);
            SetupExpanderEvents(displaySettingExpander, "设置工具");
            var toolLayout = new StackLayout();
            toolLayout.Spacing = 4;
            toolLayout.Orientation = Orientation.Vertical;
            // Checked is set from the loaded flag before the handler is attached, so restoring the
            // initial value does not run the handler's save and command.
            _aiguoxiCheckBox = new CheckBox();
            _aiguoxiCheckBox.Text = "切换法国字符";
            _aiguoxiCheckBox.Checked = _aiguoxiChecked;
            _aiguoxiCheckBox.CheckedChanged += AiguoxiCheckBox_CheckedChanged;
            toolLayout.Items.Add(_aiguoxiCheckBox);
            _enableCheckBox = new CheckBox();
            _enableCheckBox.Text = "切换ENABLED";
            _enableCheckBox.Checked = _enableCtrlEChecked;
            _enableCheckBox.CheckedChanged += EnableCheckBox_CheckedChanged;
            toolLayout.Items.Add(_enableCheckBox);
            var colorButtonLayout = new StackLayout();
            colorButtonLayout.Orientation = Orientation.Horizontal;
            colorButtonLayout.Spacing = 4;
            colorButtonLayout.VerticalContentAlignment = VerticalAlignment.Center;
            var blackColorButton = new Eto.Forms.Button();
            blackColorButton.Text = "🎨";
            blackColorButton.Size = new Eto.Drawing.Size(22, 18);
            blackColorButton.BackgroundColor = Colors.White;
            // Each colour button runs a fixed command by name and has no editable mapping.
            blackColorButton.Click += (s, e) => RhinoApp.RunScript("Layerdel_black ", false);

            var whiteColorButton = new Eto.Forms.Button();
            whiteColorButton.Text = "🎨";
            whiteColorButton.Size = new Eto.Drawing.Size(22, 18);
            whiteColorButton.BackgroundColor = Colors.Black;
            whiteColorButton.Click += (s, e) => RhinoApp.RunScript("Layerdel_white ", false);

            var colorChangeLabel = new Label();
            colorChangeLabel.Text = "颜色变换";
            colorChangeLabel.VerticalAlignment = VerticalAlignment.Center;
            colorChangeLabel.Font = Fonts.Sans(10);

            colorButtonLayout.Items.Add(blackColorButton);
            colorButtonLayout.Items.Add(whiteColorButton);
            colorButtonLayout.Items.Add(colorChangeLabel);
            toolLayout.Items.Add(colorButtonLayout);
            var helpButton = new Eto.Forms.Button();
            helpButton.Text = "📱 使用帮助";
            helpButton.Width = 80;
            helpButton.Height = BUTTON_HEIGHT;
            helpButton.Font = Fonts.Sans(10);
            // Runs a command by name; the settings tab's reset button runs the same command.
            helpButton.Click += (s, e) => RhinoApp.RunScript("Getsomehelp ", false);
            toolLayout.Items.Add(helpButton);
            var displaySurfaceExpander = CreateExpander("●", "曲面工具", toolLayout, MenuOrange);
            SetupExpanderEvents(displaySurfaceExpander, "曲面工具");
            var displayLayout = new StackLayout();
            displayLayout.Spacing = 6;
            displayLayout.Items.Add(displayCommonExpander);
            displayLayout.Items.Add(displayScriptExpander);
            displayLayout.Items.Add(displaySettingExpander);
            displayLayout.Items.Add(displaySurfaceExpander);
            // The fixed width of 290 leaves room beside the 280-pixel expanders, and
            // ExpandContentWidth stretches the stack to the viewport.
            return new Scrollable
            {
                Content = displayLayout,
                Border = BorderType.None,
                ExpandContentWidth = true,
                Width = 290
            };
        }
        /// <summary>
        /// Four sections of ten editable command buttons, with rename enabled for both the buttons
        /// and the section headers. RebuildCommandTab calls this again, which creates fresh
        /// expanders and buttons, re-subscribes their events and replaces the entries in
        /// _buttonReferences.
        /// </summary>
        private Eto.Forms.Control CreateCommandTab()
        {
        var commandNames = new[]
        {
            "TG定数等分", "TGPD", "TGSL", "TGR", "TGD", "TGQ", "TGDL", "TGSD", "TGDG", "TGQY"
        };
        var commandCommonPart = CreateDisplayButtonPanel(commandNames, true);
        // allowRename true enables the Ctrl+right-click title rename on this tab's headers, since
        // all four keys are in _expanderKeys.
        var commandCommonExpander = CreateExpander("●", "常用指令", commandCommonPart, MenuPink, true);
        SetupExpanderEvents(commandCommonExpander, "常用指令");
        var commandScriptNames = new[]
        {
            "角度标注", "半径标注", "点倒角", "标注云", "Altaire", "安始", "Satvis3d", "全方位", "DMC", "工作路径"
        };
        var commandScriptPart = CreateDisplayButtonPanel(commandScriptNames, true);
        var commandScriptExpander = CreateExpander("●", "TG", commandScriptPart, MenuTeal, true);
        SetupExpanderEvents(commandScriptExpander, "TG");
        var commandSettingNames = new[]
        {
            "XCOM", "创建曲面库", "IPaer", "CSTM", "SoudAndReadWgtOnSurf", "小测试", "GSDC", "Lftxtr", "WNML", "CFH"
        };
        var commandSettingPart = CreateDisplayButtonPanel(commandSettingNames, true);
        var commandSettingExpander = CreateExpander("●", "设置工具", commandSettingPart, MenuRose, true);
        SetupExpanderEvents(commandSettingExpander, "设置工具");
        // The single-space key appears three times. Each occurrence gets its own button, but all
        // three share one macro, so editing any one of them changes what all three run, while only
        // the last one created receives caption and tooltip updates.
        var commandSurfaceNames = new[]
        {
           "D50FYS", "CSHT", "BH3", "ZHJ", "TCH", "PYCH", " ", " ", " ", "  "
        };
        var commandSurfacePart = CreateDisplayButtonPanel(commandSurfaceNames, true);
        var commandSurfaceExpander = CreateExpander("●", "曲面工具", commandSurfacePart, MenuLime, true);
        SetupExpanderEvents(commandSurfaceExpander, "曲面工具");
            var commandLayout = new StackLayout();
            commandLayout.Spacing = 6;
            commandLayout.Items.Add(commandCommonExpander);
            commandLayout.Items.Add(commandScriptExpander);
            commandLayout.Items.Add(commandSettingExpander);
            commandLayout.Items.Add(commandSurfaceExpander);
            return new Scrollable
            {
                Content = commandLayout,
                Border = BorderType.None,
                ExpandContentWidth = true,
                Width = 290
            };
        }
        /// <summary>
        /// Static labels, four action buttons wired to the handlers near the end of the class, and
        /// a 1-pixel grey panel used as a divider.
        /// </summary>
        private Eto.Forms.Control CreateSettingsTab()
        {
            var settingsLayout = new StackLayout();
            settingsLayout.Spacing = 6;
            settingsLayout.Padding = new Eto.Drawing.Padding(12);
            settingsLayout.Items.Add(new Label
            {
                Text = "线面检查工具",
                TextColor = MenuPurple,
                Font = Fonts.Sans(11, FontStyle.Bold)
            });
            settingsLayout.Items.Add(new Label
            {
                Text = "勾选法国锡可以解决CASCOM不启动的问题",
                TextColor = Colors.Gray
            });
            settingsLayout.Items.Add(new Label
            {
                Text = "确保法国锡和ENABLED输出框一致",
                TextColor = MenuBlue,
                Font = Fonts.Sans(9)
            });
            var resetButton = new Eto.Forms.Button();
            resetButton.Text = "重置所有配置";
            resetButton.Width = 140;
            resetButton.Height = 28;
            resetButton.Font = Fonts.Sans(10);
            resetButton.TextColor = Colors.Black;
            resetButton.Click += ResetButton_Click;
            var clearButton = new Eto.Forms.Button();
            clearButton.Text = "清除配置文件";
            clearButton.Width = 140;
            clearButton.Height = 28;
            clearButton.Font = Fonts.Sans(10);
            clearButton.TextColor = Colors.Black;
            clearButton.Click += ClearButton_Click;
            var openButton = new Eto.Forms.Button();
            openButton.Text = "打开配置文件";
            openButton.Width = 140;
            openButton.Height = 28;
            openButton.Font = Fonts.Sans(10);
            openButton.TextColor = Colors.Black;
            openButton.Click += OpenButton_Click;
            var supportButton = new Eto.Forms.Button();
            supportButton.Text = "在线帮助";
            supportButton.Width = 140;
            supportButton.Height = 28;
            supportButton.Font = Fonts.Sans(10);
            supportButton.TextColor = Colors.Black;
            supportButton.Click += SupportButton_Click;
            var buttonLayout = new StackLayout();
            buttonLayout.Spacing = 6;
            buttonLayout.Items.Add(resetButton);
            buttonLayout.Items.Add(clearButton);
            buttonLayout.Items.Add(openButton);
            buttonLayout.Items.Add(supportButton);
            settingsLayout.Items.Add(buttonLayout);
            var line = new Panel
            {
                Height = 1,
                BackgroundColor = Colors.Gray,
                Padding = new Eto.Drawing.Padding(0, 6, 0, 6)
            };
            settingsLayout.Items.Add(line);
            return new Scrollable
            {
                Content = settingsLayout,
                Border = BorderType.None
            };
        }
        /// <summary>
        /// The header shows the symbol and the current title for the section key; a non-default
        /// titleColor tints only the symbol. When renaming is allowed and the key is one of the
        /// four known sections, Ctrl plus the right mouse button on the header opens the rename
        /// dialog, and Handled stops further processing of that click. The initial expansion comes
        /// from the saved state, collapsed when there is none. Tag holds the key and the title
        /// label as a Tuple.
        /// </summary>
        private Expander CreateExpander(string symbol, string originalName, Eto.Forms.Control content, Color titleColor = default(Color), bool allowRename = false)
        {
            var displayName = _expanderDisplayNames.ContainsKey(originalName) ? _expanderDisplayNames[originalName] : originalName;
            var headerPanel = new Panel();
            headerPanel.Padding = new Eto.Drawing.Padding(3, 2);
            headerPanel.Size = new Eto.Drawing.Size(280, 28);
            var headerLayout = new StackLayout();
            headerLayout.Orientation = Orientation.Horizontal;
            headerLayout.Spacing = 6;
            headerLayout.VerticalContentAlignment = VerticalAlignment.Center;
            var symbolLabel = new Label();
            symbolLabel.Text = symbol;
            symbolLabel.Font = Fonts.Sans(13);
            symbolLabel.VerticalAlignment = VerticalAlignment.Center;
            symbolLabel.Width = 32;
            // default(Color) stands for no colour, which leaves the label's own text colour in
            // place.
            if (titleColor != default(Color))
            {
                symbolLabel.TextColor = titleColor;
            }
            headerLayout.Items.Add(symbolLabel);
            var titleLabel = new Label();
            titleLabel.Text = displayName;
            titleLabel.Font = Fonts.Sans(11);
            titleLabel.TextColor = Colors.Black;
            titleLabel.VerticalAlignment = VerticalAlignment.Center;
            titleLabel.Cursor = Cursors.Default;
            headerLayout.Items.Add(titleLabel);
            headerPanel.Content = headerLayout;
            if (allowRename && _expanderKeys.Contains(originalName))
            {
                headerPanel.MouseDown += (sender, s) =>
                {
                    if (s.Buttons == MouseButtons.Alternate && (s.Modifiers & Keys.Control) == Keys.Control)
                    {
                        s.Handled = true;
                        ShowExpanderRenameDialog(originalName);
                    }
                };
            }
            var isExpanded = _allExpanderStates.ContainsKey(originalName) ? _allExpanderStates[originalName] : false;
            return new Expander
            {
                Header = headerPanel,
                Content = content,
                Expanded = isExpanded,
                Padding = new Eto.Drawing.Padding(3),
                Width = 280,
                Tag = new Tuple<string, Label>(originalName, titleLabel)
            };
        }
        /// <summary>
        /// Every toggle rewrites the whole config file. Because both tabs register the same key,
        /// toggling a section on one tab stores the state that the other tab's section reads the
        /// next time it is built.
        /// </summary>
        private void SetupExpanderEvents(Expander expander, string originalName)
        {
            expander.ExpandedChanged += (sender, s) =>
            {
                _allExpanderStates[originalName] = expander.Expanded;
                SaveConfiguration();
            };
        }
        /// <summary>
        /// Splits the names into two vertical columns, with the extra name going left on odd
        /// counts. The integer division (n+1)/2 gives 5 and 5 for ten names, 4 and 3 for seven, and
        /// 0 and 0 for an empty array.
        /// </summary>
        private Eto.Forms.Control CreateDisplayButtonPanel(string[] buttonNames, bool allowRename)
        {
            var buttonsPerColumn = (buttonNames.Length + 1) / 2;
            var leftColumn = new StackLayout();
            leftColumn.Spacing = 2;
            for (int i = 0; i < buttonsPerColumn; i++)
            {
                leftColumn.Items.Add(CreateDisplayButton(buttonNames[i], allowRename));
            }
            var rightColumn = new StackLayout();
            rightColumn.Spacing = 2;
            for (int i = buttonsPerColumn; i < buttonNames.Length; i++)
            {
                rightColumn.Items.Add(CreateDisplayButton(buttonNames[i], allowRename));
            }
            return new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Items = { leftColumn, rightColumn }
            };
        }
        /// <summary>
        /// The caption is read once at creation. The click handler looks up the macro at click
        /// time, so a macro edited later takes effect without a rebuild. The button is recorded in
        /// _buttonReferences, replacing any earlier button with the same key.
        /// </summary>
        private Eto.Forms.Button CreateDisplayButton(string buttonKey, bool allowRename)
        {
            var displayName = _buttonDisplayNames.ContainsKey(buttonKey) ? _buttonDisplayNames[buttonKey] : buttonKey;
            var button = new Eto.Forms.Button();
            button.Text = displayName;
            button.Size = new Eto.Drawing.Size(BUTTON_WIDTH, BUTTON_HEIGHT);
            button.Font = Fonts.Sans(10);
            button.TextColor = Colors.Black;
            UpdateButtonToolTip(button, buttonKey, allowRename);
            _buttonReferences[buttonKey] = button;
            button.Click += (sender, e) =>
            {
                string scriptToExecute = GetButtonScriptName(buttonKey);
                if (!string.IsNullOrEmpty(scriptToExecute))
                {
                    ExecuteScript(scriptToExecute);
                }
                else
                {
                    // An empty macro, including for an unregistered key, only logs a warning and
                    // runs nothing.
                    LogMessage($"按钮 '{buttonKey}' 未配置脚本名称，请通过右键菜单 → 指令设置 配置", MessageLevel.Warning);
                }
            };
            // Only rename-enabled command-tab buttons open the settings dialog, and only on Ctrl
            // plus the right mouse button.
            if (allowRename)
            {
                button.MouseDown += (sender, s) =>
                {
                    if (s.Buttons == MouseButtons.Alternate && (s.Modifiers & Keys.Control) == Keys.Control)
                    {
                        s.Handled = true;

                        ShowRenameDialog(buttonKey, allowRename);
                    }
                };
            }
            return button;
        }
        /// <summary>
        /// Uses two tooltip formats: rename-enabled buttons show caption and macro, the others show
        /// usage text and macro. An unregistered key shows an empty macro.
        /// </summary>
        private void UpdateButtonToolTip(Eto.Forms.Button button, string buttonKey, bool allowRename)
        {
            var scriptToExecute = GetButtonScriptName(buttonKey);
            var displayName = _buttonDisplayNames.ContainsKey(buttonKey) ? _buttonDisplayNames[buttonKey] : buttonKey;
            if (allowRename)
            {
                button.ToolTip = $"显示名: {displayName}\n对应指令: {scriptToExecute}";
            }
            else
            {
                button.ToolTip = $"左键点击执行指令。请在该标签页中配置指令\n当前执行的指令名称:{scriptToExecute}";
            }
        }
        /// <summary>
        /// Returns an empty string, never null, for an unknown key; callers treat empty as not
        /// configured.
        /// </summary>
        private string GetButtonScriptName(string buttonKey)
        {
            return _buttonScriptNames.TryGetValue(buttonKey, out var scriptName) ? scriptName : string.Empty;
        }
        /// <summary>
        /// Adds or replaces the entry, the same effect as assigning through the indexer.
        /// </summary>
        private void SetButtonScriptName(string buttonKey, string scriptName)
        {
            if (_buttonScriptNames.ContainsKey(buttonKey))
            {
                _buttonScriptNames[buttonKey] = scriptName;
            }
            else
            {
                _buttonScriptNames.Add(buttonKey, scriptName);
            }
        }
        /// <summary>
        /// Runs the macro on the UI thread inside an undo record named after it when a document is
        /// open. BeginUndoRecord returns 0 when no record was started, and the end call is then
        /// skipped. A failure inside the dispatched action is logged and shown in a message box;
        /// the outer catch covers only a failure to dispatch.
        /// </summary>
        private void ExecuteScript(string scriptName)
        {
            if (string.IsNullOrEmpty(scriptName))
            {
                LogMessage("脚本名称为空", MessageLevel.Warning);
                return;
            }
            try
            {
                RhinoApp.InvokeOnUiThread(new Action(() =>
                {
                    try
                    {
                        var doc = RhinoDoc.ActiveDoc;
                        uint undoRecord = 0;
                        if (doc != null)
                        {
                            undoRecord = doc.BeginUndoRecord("执行指令: " + scriptName);
                        }
                        // Echo false keeps the macro text off the command line; the explicit log
                        // line below records it instead.
                        RhinoApp.RunScript(scriptName, false);
                        LogMessage("执行指令: " + scriptName, MessageLevel.Info);
                        if (doc != null && undoRecord != 0)
                        {
                            doc.EndUndoRecord(undoRecord);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessage("执行指令 '" + scriptName + "' 失败: " + ex.Message, MessageLevel.Error);
                        ShowMessage("执行失败: " + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxType.Error);
                    }
                }));
            }
            catch (Exception ex)
            {
                LogMessage("调度指令失败: " + ex.Message, MessageLevel.Error);
            }
        }
        /// <summary>
        /// Resets every captured button's caption and tooltip from the dictionaries. It passes true
        /// for every button, so display-tab buttons also get the caption-and-macro tooltip format.
        /// </summary>
        private void RefreshAllButtons()
        {
            foreach (var kvp in _buttonReferences)
            {
                var buttonKey = kvp.Key;
                var displayName = _buttonDisplayNames.TryGetValue(buttonKey, out var name) ? name : buttonKey;
                kvp.Value.Text = displayName;
                UpdateButtonToolTip(kvp.Value, buttonKey, true);
            }
        }
        /// <summary>
        /// Dispatches the settings dialog through InvokeOnUiThread; a dispatch failure is only
        /// logged.
        /// </summary>
        private void ShowRenameDialog(string originalName, bool allowRename)
        {
            try
            {
                RhinoApp.InvokeOnUiThread(new Action(() => ShowButtonSettingsDialog(originalName, allowRename)));
            }
            catch (Exception ex)
            {
                LogMessage("打开按钮设置失败: " + ex.Message, MessageLevel.Error);
            }
        }
        /// <summary>
        /// Modal dialog that edits one key's macro, and its caption when allowRename is true.
        /// displayNameBox stays null without rename, and the OK handler reads it only in rename
        /// mode.
        /// </summary>
        private void ShowButtonSettingsDialog(string originalName, bool allowRename)
        {
            var currentDisplayName = _buttonDisplayNames.ContainsKey(originalName)
                ? _buttonDisplayNames[originalName]
                : originalName;
            var currentScriptName = GetButtonScriptName(originalName);
            var dialog = new Dialog<bool?>();
            dialog.Title = $"按钮设置: {currentDisplayName}";
            dialog.ClientSize = new Eto.Drawing.Size(480, 220);
            dialog.Padding = new Eto.Drawing.Padding(20);
            dialog.Resizable = false;
            var layout = new StackLayout();
            layout.Spacing = 8;
            TextBox displayNameBox = null;
            if (allowRename)
            {
                var displayNameLabel = new Label
                {
                    Text = "显示名称:",
                    VerticalAlignment = VerticalAlignment.Center
                };
                displayNameBox = new TextBox();
                displayNameBox.Text = currentDisplayName;
                displayNameBox.Width = 440;
                var displayNamePanel = new StackLayout();
                displayNamePanel.Orientation = Orientation.Horizontal;
                displayNamePanel.Spacing = 6;
                displayNamePanel.Items.Add(displayNameLabel);
                displayNamePanel.Items.Add(displayNameBox);
                layout.Items.Add(displayNamePanel);
            }
            var scriptNameLabel = new Label
            {
                Text = "脚本名称:",
                VerticalAlignment = VerticalAlignment.Center
            };
            var scriptNameBox = new TextBox();
            // The null fallback is redundant here, because GetButtonScriptName never returns null.
            scriptNameBox.Text = currentScriptName ?? string.Empty;
            scriptNameBox.Width = 440;
            var scriptNamePanel = new StackLayout();
            scriptNamePanel.Orientation = Orientation.Horizontal;
            scriptNamePanel.Spacing = 6;
            scriptNamePanel.Items.Add(scriptNameLabel);
            scriptNamePanel.Items.Add(scriptNameBox);
            layout.Items.Add(scriptNamePanel);
            var quickButtonsLayout = new StackLayout();
            quickButtonsLayout.Orientation = Orientation.Horizontal;
            quickButtonsLayout.Spacing = 4;
            // Quick buttons append their word to the macro box separated by a space: an empty box
            // plus "图层" gives "图层", and a box holding "清空" then becomes "清空 图层".
            var quickCommands = new[] { "清空", "图层", "X轴", "Y轴", "Z轴", "插值" };
            foreach (var cmd in quickCommands)
            {
                var quickButton = new Eto.Forms.Button();
                quickButton.Text = cmd;
                quickButton.Size = new Eto.Drawing.Size(60, 22);
                quickButton.Font = Fonts.Sans(8);
                quickButton.Click += (s, e) =>
                {
                    if (string.IsNullOrEmpty(scriptNameBox.Text))
                    {
                        scriptNameBox.Text = cmd;
                    }
                    else
                    {
                        scriptNameBox.Text += " " + cmd;
                    }
                    scriptNameBox.Focus();
                };
                quickButtonsLayout.Items.Add(quickButton);
            }
            layout.Items.Add(quickButtonsLayout);
            var noteLabel = new Label
            {
                Text = "注意: 指令先清空再插值，如果不清空会出错。",
                TextColor = Colors.Gray,
                Font = Fonts.Sans(9)
            };
            layout.Items.Add(noteLabel);
            var buttonLayout = new StackLayout();
            buttonLayout.Orientation = Orientation.Horizontal;
            buttonLayout.Spacing = 10;
            buttonLayout.Padding = new Eto.Drawing.Padding(0, 10, 0, 0);
            var okButton = new Eto.Forms.Button();
            okButton.Text = "确定";
            okButton.Size = new Eto.Drawing.Size(80, 35);
            okButton.Click += (s, e) =>
            {
                // Trimming means a caption made only of spaces is rejected as empty.
                var newDisplayName = allowRename ? displayNameBox.Text.Trim() : currentDisplayName;
                var newScriptName = scriptNameBox.Text.Trim();
                if (string.IsNullOrEmpty(newDisplayName))
                {
                    ShowMessage("显示名称不能为空", "注意", MessageBoxButtons.OK, MessageBoxType.Warning);
                    return;
                }
                // A new caption must differ from the caption of every other key in
                // _buttonDisplayNames, display-tab keys included. Keeping the current caption
                // skips the check.
                if (allowRename && newDisplayName != currentDisplayName &&
                    _buttonDisplayNames.Any(kvp => kvp.Key != originalName && kvp.Value == newDisplayName))
                {
                    ShowMessage($"显示名称 '{newDisplayName}' 已被使用，请使用其他名称", "注意", MessageBoxButtons.OK, MessageBoxType.Warning);
                    return;
                }
                // Only changed values are applied, and a single save covers both the caption and
                // the macro.
                var needsSave = false;
                if (allowRename && newDisplayName != currentDisplayName)
                {
                    _buttonDisplayNames[originalName] = newDisplayName;
                    if (_buttonReferences.TryGetValue(originalName, out var button))
                    {
                        button.Text = newDisplayName;
                    }
                    needsSave = true;
                }
                if (newScriptName != currentScriptName)
                {
                    SetButtonScriptName(originalName, newScriptName);
                    needsSave = true;
                }
                if (needsSave)
                {
                    // The tooltip is rebuilt after both edits so it shows the final caption and
                    // macro together.
                    if (_buttonReferences.TryGetValue(originalName, out var grabButton))
                    {
                        UpdateButtonToolTip(grabButton, originalName, allowRename);
                    }
                    SaveConfiguration();
                }
                dialog.Close(true);
            };
            var cancelButton = new Eto.Forms.Button();
            cancelButton.Text = "取消";
            cancelButton.Size = new Eto.Drawing.Size(80, 35);
            cancelButton.Click += (s, e) => dialog.Close(false);
            buttonLayout.Items.Add(okButton);
            buttonLayout.Items.Add(cancelButton);
            layout.Items.Add(buttonLayout);
            dialog.Content = layout;
            dialog.ShowModal(this);
        }
        /// <summary>
        /// Dispatches the section rename dialog through InvokeOnUiThread; a dispatch failure is
        /// only logged.
        /// </summary>
        private void ShowExpanderRenameDialog(string originalName)
        {
            try
            {
                RhinoApp.InvokeOnUiThread(new Action(() => BuildExpanderRenameDialog(originalName)));
            }
            catch (Exception ex)
            {
                LogMessage("打开重命名对话框失败: " + ex.Message, MessageLevel.Error);
            }
        }
        /// <summary>
        /// Renames one section key. The new title must be non-empty after trimming and must differ
        /// from the titles of the other three keys. On success the title is saved and the command
        /// tab is rebuilt so its headers show it, while the display tab keeps its old header text.
        /// </summary>
        private void BuildExpanderRenameDialog(string originalName)
        {
            var currentDisplayName = _expanderDisplayNames.ContainsKey(originalName)
                ? _expanderDisplayNames[originalName]
                : originalName;
            var dialog = new Dialog<bool?>();
            dialog.Title = "重命名列表";
            dialog.ClientSize = new Eto.Drawing.Size(400, 180);
            dialog.Padding = new Eto.Drawing.Padding(20);
            dialog.Resizable = false;
            var layout = new StackLayout();
            layout.Spacing = 10;
            var label = new Label
            {
                Text = "新名称:",
                VerticalAlignment = VerticalAlignment.Center
            };
            var textBox = new TextBox();
            textBox.Text = currentDisplayName;
            textBox.Width = 360;
            var buttonLayout = new StackLayout();
            buttonLayout.Orientation = Orientation.Horizontal;
            buttonLayout.Spacing = 10;
            buttonLayout.Padding = new Eto.Drawing.Padding(0, 10, 0, 0);
            var okButton = new Eto.Forms.Button();
            okButton.Text = "确定";
            okButton.Size = new Eto.Drawing.Size(80, 30);
            okButton.Click += (s, e) =>
            {
                var newName = textBox.Text.Trim();
                if (string.IsNullOrEmpty(newName))
                {
                    ShowMessage("名称不能为空", "注意", MessageBoxButtons.OK, MessageBoxType.Warning);
                    return;
                }
                // Indexes _expanderDisplayNames directly for each key, which relies on every key
                // having an entry from InitializeExpanderDisplayNames.
                if (_expanderKeys.Any(key => key != originalName && _expanderDisplayNames[key] == newName))
                {
                    ShowMessage($"名称 '{newName}' 已被使用，请使用其他名称", "注意", MessageBoxButtons.OK, MessageBoxType.Warning);
                    return;
                }
                _expanderDisplayNames[originalName] = newName;
                SaveConfiguration();

                RebuildCommandTab();
                dialog.Close(true);
            };
            var cancelButton = new Eto.Forms.Button();
            cancelButton.Text = "取消";
            cancelButton.Size = new Eto.Drawing.Size(80, 30);
            cancelButton.Click += (s, e) => dialog.Close(false);
            buttonLayout.Items.Add(okButton);
            buttonLayout.Items.Add(cancelButton);
            layout.Items.Add(label);
            layout.Items.Add(textBox);
            layout.Items.Add(buttonLayout);
            dialog.Content = layout;
            dialog.ShowModal(this);
        }
        /// <summary>
        /// Replaces only the command page's content, and does nothing while Content is the
        /// placeholder or the error view. The new buttons re-register in _buttonReferences, so the
        /// old ones drop out of later updates.
        /// </summary>
        private void RebuildCommandTab()
        {
            if (Content is TabControl mainTabControl && mainTabControl.Pages.Count >= 2)
            {
                mainTabControl.Pages[1].Content = CreateCommandTab();
            }
        }
        /// <summary>
        /// Reads the file line by line and overlays values on the defaults. Splitting on "=" yields
        /// the forms handled here: two parts for a flag, an Expander_ state or a bare
        /// command-button macro; three for ExpanderName or ExpanderState; four for DisplayButton.
        /// For example "DisplayButton=TGR=MyMacro=Round" sets TGR's macro to MyMacro and its
        /// caption to Round. A line without "=" matches neither branch and is skipped without being
        /// counted.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                // BuildUI normally sets the path already; this covers a call made before that.
                if (string.IsNullOrEmpty(_configPath))
                {
                    _configPath = GetConfigFilePath();
                }
                if (!File.Exists(_configPath))
                {
                    LogMessage("配置文件不存在", MessageLevel.Info);
                    return;
                }
                var lines = File.ReadAllLines(_configPath);
                var loadedButtonCount = 0;
                var loadedExpanderCount = 0;
                var loadedExpanderStatesCount = 0;
                var unknownCount = 0;
                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;
                    // Every "=" splits, so a macro or caption that contains "=" adds parts. A
                    // DisplayButton line with five parts fails the length test and is dropped
                    // without being counted.
                    var parts = line.Split(new[] { "=" }, StringSplitOptions.None);
                    if (parts.Length == 2)
                    {
                        var key = parts[0];
                        var value = parts[1];
                        switch (key)
                        {
                            // These key names must match what SaveConfiguration writes.
                            // bool.TryParse accepts the "True"/"False" that bool.ToString
                            // produces, and an unparsable value leaves the flag unchanged.
                            case "iguoChecked":
                                if (bool.TryParse(value, out bool aiguoChecked))
                                {
                                    _aiguoxiChecked = aiguoChecked;
                                }
                                break;
                            case "EnableCtrlEChecked":
                                if (bool.TryParse(value, out bool enablectrlechecked))
                                {
                                    _enableCtrlEChecked = enablectrlechecked;
                                }
                                break;
                                default:
                                    // "Expander_" is nine characters, so Substring(9) leaves the
                                    // section key: "Expander_TG=true" marks TG expanded. Any
                                    // section name is accepted.
                                    if (key.StartsWith("Expander_"))
                                    {
                                        var expanderName = key.Substring(9);
                                        if (bool.TryParse(value, out bool isExpanded))
                                        {
                                            _allExpanderStates[expanderName] = isExpanded;
                                            loadedExpanderStatesCount++;
                                        }
                                    }
                                    else if (_commandButtons.Contains(key) && _buttonScriptNames.ContainsKey(key))
                                    {
                                        _buttonScriptNames[key] = value;
                                        loadedButtonCount++;
                                    }
                                    else
                                    {
                                        unknownCount++;
                                    }
                                    break;
                            }
                    }
                    else if (parts.Length >= 3)
                    {
                        switch (parts[0])
                        {
                            case "DisplayButton":
                                if (parts.Length == 4)
                                {
                                    var buttonKey = parts[1];
                                    var commandName = parts[2];
                                    var displayName = parts[3];
                                    // Only registered command buttons are updated. An empty
                                    // caption keeps the current one, but the macro is replaced
                                    // even when it is empty.
                                    if (_commandButtons.Contains(buttonKey) && _buttonScriptNames.ContainsKey(buttonKey))
                                    {
                                        _buttonScriptNames[buttonKey] = commandName;
                                        if (!string.IsNullOrEmpty(displayName))
                                        {
                                            _buttonDisplayNames[buttonKey] = displayName;
                                        }
                                        loadedButtonCount++;
                                    }
                                    else
                                    {
                                        unknownCount++;
                                    }
                                }
                                break;
                            case "ExpanderName":
                                if (parts.Length == 3)
                                {
                                    var originalName = parts[1];
                                    var expanderDisplayName = parts[2];
                                    // Only the four known section keys can be renamed from the
                                    // file.
                                    if (_expanderKeys.Contains(originalName) && _expanderDisplayNames.ContainsKey(originalName))
                                    {
                                        _expanderDisplayNames[originalName] = expanderDisplayName;
                                        loadedExpanderCount++;
                                    }
                                    else
                                    {
                                        unknownCount++;
                                    }
                                }
                                break;
                            case "ExpanderState":
                                if (parts.Length == 3)
                                {
                                    // Unlike ExpanderName, any section name is stored here, and
                                    // the entry is written back on the next save.
                                    var expanderName = parts[1];
                                    if (bool.TryParse(parts[2], out bool isExpanded))
                                    {
                                        _allExpanderStates[expanderName] = isExpanded;
                                        loadedExpanderStatesCount++;
                                    }
                                    else
                                    {
                                        unknownCount++;
                                    }
                                }
                                break;

                            default:
                                unknownCount++;
                                break;
                        }
                    }
                }
                // The counts only go to the command line as a summary.
                if (loadedButtonCount > 0)
                {
                    LogMessage($"加载了 {loadedButtonCount} 个按钮配置", MessageLevel.Info);
                }
                if (loadedExpanderCount > 0)
                {
                    LogMessage($"加载了 {loadedExpanderCount} 个列表标题", MessageLevel.Info);
                }
                if (loadedExpanderStatesCount > 0)
                {
                    LogMessage($"加载了 {loadedExpanderStatesCount} 个列表状态", MessageLevel.Info);
                }
                if (unknownCount > 0)
                {
                    LogMessage($"忽略了 {unknownCount} 行无法识别的配置", MessageLevel.Info);
                }
            }
            catch (Exception ex)
            {
                // A read failure is only logged. Values applied before the failure stay in place,
                // and the rest keep their defaults.
                LogMessage($"加载配置文件失败: {ex.Message}", MessageLevel.Error);
            }
        }
        /// <summary>
        /// Returns the config file path under the roaming application data folder and creates its
        /// folder if needed. Any file-system exception is logged and a path in the temp folder is
        /// returned instead, so callers always receive a path.
        /// </summary>
        private string GetConfigFilePath()
        {
            try
            {
                var configDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Rhino8",
                    "Scripts",
                    "rhino9",
                    "MyConfig"
                );
                var backupConfigDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Rhino8",
                    "Scripts",
                    "rhino9",
                    "MyConfig"
                );
                var currentConfigPath = Path.Combine(configDir, "HotReloadDemo2_Config.txt");
                var backupConfigPath = Path.Combine(backupConfigDir, "HotReloadDemo2_Config.txt");
                if (!File.Exists(currentConfigPath) && File.Exists(backupConfigPath))
                {
                    if (!Directory.Exists(configDir))
                    {
                        Directory.CreateDirectory(configDir);
                    }
                    File.Copy(backupConfigPath, currentConfigPath);
                    LogMessage($"已从备份目录复制配置文件: {backupConfigPath} -> {currentConfigPath}", MessageLevel.Info);
                }
                if (!Directory.Exists(configDir))
                {
                    Directory.CreateDirectory(configDir);
                }
                return currentConfigPath;
            }
            catch (Exception ex)
            {
                LogMessage($"获取配置文件路径失败: {ex.Message}", MessageLevel.Error);
                return Path.Combine(Path.GetTempPath(), "HotReloadDemo2_Config.txt");
            }
        }
        /// <summary>
        /// Rewrites the whole file from memory in the formats LoadConfiguration reads: a
        /// DisplayButton line per command button, an ExpanderName line per known section, an
        /// ExpanderState line per stored state, then both checkbox flags. Display-tab macros are
        /// not written, so they always come from the defaults. A failure is only logged.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                if (string.IsNullOrEmpty(_configPath))
                {
                    _configPath = GetConfigFilePath();
                }
                var lines = new List<string>();
                foreach (var kvp in _buttonScriptNames)
                {
                    var buttonKey = kvp.Key;
                    if (_commandButtons.Contains(buttonKey))
                    {
                        var commandName = kvp.Value;
                        var displayName = _buttonDisplayNames.TryGetValue(buttonKey, out var name) ? name : buttonKey;
                        // A caption or macro containing "=" is written as-is, and adds parts when
                        // the line is read back.
                        lines.Add($"DisplayButton={buttonKey}={commandName}={displayName}");
                    }
                }
                foreach (var kvp in _expanderDisplayNames)
                {
                    var originalName = kvp.Key;
                    if (_expanderKeys.Contains(originalName))
                    {
                        lines.Add($"ExpanderName={originalName}={kvp.Value}");
                    }
                }
                foreach (var kvp in _allExpanderStates)
                {
                    lines.Add($"ExpanderState={kvp.Key}={kvp.Value}");
                }
                // Booleans format as "True" or "False", which bool.TryParse reads back.
                lines.Add($"iguoChecked={_aiguoxiChecked}");
                lines.Add($"EnableCtrlEChecked={_enableCtrlEChecked}");
                // WriteAllLines replaces the previous file content entirely.
                File.WriteAllLines(_configPath, lines);
                LogMessage($"配置已保存: {_configPath}", MessageLevel.Info);
            }
            catch (Exception ex)
            {
                LogMessage($"保存配置文件失败: {ex.Message}", MessageLevel.Error);
            }
        }
        /// <summary>
        /// Handling is marshalled to the UI thread before the checkbox is touched, since Eto
        /// controls belong to that thread.
        /// </summary>
        private void OnAuthorizationFailed()
        {
            RhinoApp.InvokeOnUiThread(new Action(() => HandleAuthorizationFailed()));
        }
        /// <summary>
        /// Clears the first checkbox and its flag and saves, but only when the box exists and is
        /// checked; before the UI is built nothing changes.
        /// </summary>
        private void HandleAuthorizationFailed()
        {
            if (_aiguoxiCheckBox != null)
            {
                if (_aiguoxiCheckBox.Checked == true)
                {
                    _aiguoxiCheckBox.Checked = false;
                    _aiguoxiChecked = false;
                    SaveConfiguration();
                }
            }
        }
        /// <summary>
        /// Shows a message box on the UI thread. If dispatch throws, the text goes to the command
        /// line with the title in brackets.
        /// </summary>
        private void ShowMessage(string message, string title = "提示", MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxType type = MessageBoxType.Information)
        {
            try
            {
                RhinoApp.InvokeOnUiThread(new Action(() =>
                {
                    MessageBox.Show(message, title, buttons, type, MessageBoxDefaultButton.Default);
                }));
            }
            catch (Exception ex)
            {
                LogMessage("显示消息失败: " + ex.Message, MessageLevel.Error);
                RhinoApp.WriteLine("[" + title + "] " + message);
            }
        }
        /// <summary>
        /// Logs and runs a command by name; it does not touch the dictionaries or the file.
        /// </summary>
        private void ResetButton_Click(object sender, EventArgs e)
        {
            LogMessage("开始重置所有内容...", MessageLevel.Info);
            RhinoApp.RunScript("Getsomehelp ", false);
        }
        /// <summary>
        /// Runs a command by name; the config file and in-memory values are not changed here.
        /// </summary>
        private void ClearButton_Click(object sender, EventArgs e)
        {
            LogMessage("开始清除配置...", MessageLevel.Info);
            try
            {
                RhinoApp.RunScript("zhuangtaijieshu ", false);
            }
            catch (Exception ex)
            {
                LogMessage($"清除配置失败: {ex.Message}", MessageLevel.Error);
                ShowMessage($"清除配置失败: {ex.Message}", "ERROR", MessageBoxButtons.OK, MessageBoxType.Error);
            }
        }
        /// <summary>
        /// Opens the address in FileName with the system handler. UseShellExecute must be true for
        /// a non-executable target on .NET Core, where it defaults to false. A failure is logged
        /// and shown.
        /// </summary>
        private void OpenButton_Click(object sender, EventArgs e)
        {
            LogMessage("开始打开配置文件...", MessageLevel.Info);
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://docs.example/",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                LogMessage($"打开配置文件失败: {ex.Message}", MessageLevel.Error);
                ShowMessage($"无法打开配置文件,BUG暂感谢您: {ex.Message}", "ERROR", MessageBoxButtons.OK, MessageBoxType.Error);
            }
        }
        /// <summary>
        /// Same pattern as the handler above, with a different address.
        /// </summary>
        private void SupportButton_Click(object sender, EventArgs e)
        {
            LogMessage("开始打开帮助页面...", MessageLevel.Info);
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://support.example/",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                LogMessage($"打开配置文件失败: {ex.Message}", MessageLevel.Error);
                ShowMessage($"无法打开配置文件,BUG暂感谢您: {ex.Message}", "ERROR", MessageBoxButtons.OK, MessageBoxType.Error);
            }
        }
        /// <summary>
        /// The flag is saved before the command runs, so the file reflects the new state even if
        /// the command fails. Checked is a nullable bool, so comparing it with true treats null as
        /// unchecked; unchecking runs a blank macro.
        /// </summary>
        private void AiguoxiCheckBox_CheckedChanged(object sender, EventArgs s)
        {
            _aiguoxiChecked = _aiguoxiCheckBox.Checked == true;
            SaveConfiguration();
            if (_aiguoxiCheckBox.Checked == true)
            {
                RhinoApp.RunScript("_AutoSwitchInputMethodByViewport ", false);
            }
            else
            {
                RhinoApp.RunScript(" ", false);
            }
        }

        /// <summary>
        /// Same sequence as the first checkbox: flag, save, then the command or a blank macro.
        /// </summary>
        private void EnableCheckBox_CheckedChanged(object sender, EventArgs s)
        {
            _enableCtrlEChecked = _enableCheckBox.Checked == true;
            SaveConfiguration();
            if (_enableCheckBox.Checked == true)
            {
                RhinoApp.RunScript("_AutoSwitchInputMethod ", false);
            }
            else
            {
                RhinoApp.RunScript(" ", false);
            }
        }

        /// <summary>
        /// Replaces the whole panel content with an error view. After this, RebuildCommandTab does
        /// nothing because Content is no longer a tab control.
        /// </summary>
        private void ShowError(string errorMessage)
        {
            try
            {
                var content = new StackLayout();
                content.Padding = new Eto.Drawing.Padding(20);
                content.Spacing = 10;
                var titleLabel = new Label
                {
                    Text = "❌ 初始化错误",
                    TextColor = Colors.Red,
                    Font = Fonts.Sans(12, FontStyle.Bold)
                };
                var messageLabel = new Label
                {
                    Text = errorMessage,
                    TextColor = Colors.DarkRed,
                    Wrap = WrapMode.Word
                };
                content.Items.Add(titleLabel);
                content.Items.Add(messageLabel);
                Content = content;
            }
            catch (Exception ex)
            {
                LogMessage($"ShowError失败: {ex.Message}", MessageLevel.Error);
            }
        }
        /// <summary>
        /// Writes "LEVEL: message" to the Rhino command line; any level other than Warning and
        /// Error prints INFO.
        /// </summary>
        private void LogMessage(string message, MessageLevel level = MessageLevel.Info)
        {
            string levelString;
            switch (level)
            {
                case MessageLevel.Warning:
                    levelString = "WARNING";
                    break;
                case MessageLevel.Error:
                    levelString = "ERROR";
                    break;
                default:
                    levelString = "INFO";
                    break;
            }
            RhinoApp.WriteLine($"{levelString}: {message}");
        }
        /// <summary>
        /// Runs the full cleanup path and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Cleanup runs once. It unhooks both events, saves the config a final time, disposes the
        /// content tree, and clears the static instance only if it points here. Errors are logged
        /// so that base.Dispose is still reached, and _isDisposed is set whether or not cleanup
        /// completed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    try
                    {
                        RhinoApp.Idle -= OnAppIdle;
                        AutoSwitchInputMethodCommand.OnAuthorizationFailed -= OnAuthorizationFailed;
                        SaveConfiguration();
                        // Disposes the content tree here, so the controls and their handlers are
                        // released along with the panel.
                        Content?.Dispose();
                        LogMessage("面板已释放", MessageLevel.Info);
                        if (_instance == this)
                        {
                            _instance = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Dispose错误: " + ex.Message, MessageLevel.Error);
                    }
                }
                _isDisposed = true;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Disposes the recorded instance if it exists and is not yet disposed. Dispose normally
        /// clears _instance itself; the assignment here also covers a cleanup that threw before
        /// reaching that step.
        /// </summary>
        public static void ClosePanel()
        {
            if (_instance != null && !_instance._isDisposed)
            {
                _instance.Dispose();
                _instance = null;
            }
        }
    }
}
