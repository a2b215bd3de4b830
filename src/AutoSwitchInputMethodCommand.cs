/*
 * Turns Caps Lock on when the user clicks a Rhino viewport or command area, and off on other
 * clicks inside Rhino, for as long as the hook is installed. RunCommand first checks a timestamp
 * returned by Validation against the current time, then installs a system-wide low-level mouse
 * hook. HookCallback sees every mouse event and keeps only button presses made while this
 * process's window is in front. It classifies the window under the cursor with CheckAndSwitchIME
 * and hands the result to SetCapsLockState. RunCommand and Stop share the static hook handle and
 * running flag.
 */
using Localization;
using Rhino;
using Rhino.Commands;
using RhinoConmon;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace HotReloadDemo2
{
    public class AutoSwitchInputMethodCommand : Command
    {
        /// <summary>
        /// Held in a static field so the delegate passed to native code stays referenced and is not
        /// garbage collected while the hook is installed.
        /// </summary>
        private static HookProcedure _proc = HookCallback;
        private static IntPtr _hookID = IntPtr.Zero;
        private static bool _isRunning = false;
        /// <summary>
        /// Captured once when the type loads; window owners are compared with it so the hook reacts
        /// only inside this process.
        /// </summary>
        private static readonly uint CurrentPID = (uint)Process.GetCurrentProcess().Id;
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int HC_ACTION = 0;

        // 中文输入法快捷键状态
        private const int VK_CAPITAL = 0x14;      // Caps Lock 控制大小写,是否输入大时母啊
        private const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProcedure lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(NativePoint point);

        [DllImport("user32.dll")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Raised on each failure path of RunCommand: a time check that fails, any exception during
        /// that check, and failure to install the hook.
        /// </summary>
        public static event Action OnAuthorizationFailed;

        public AutoSwitchInputMethodCommand()
        {
            Instance = this;
        }

        /// <summary>
        /// Set by the constructor, so it refers to the last instance created, or null before any
        /// exists.
        /// </summary>
        public static AutoSwitchInputMethodCommand Instance { get; private set; }

        public override string EnglishName => PanelStrings.AutoSwitchInputMethodCommandName();

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            try
            {
                // The value at index 0 of the validation result is read as Unix seconds, and the
                // run is refused unless it lies less than 300 seconds before or after now. For
                // example, a value of 1000 passes at 1299 and fails at 1300.
                var dateStr = Validation.Validate(PanelStrings.qh());
                var dt = double.Parse(dateStr[0].ToString());
                if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - dt) >= 300)
                {
                    RhinoApp.WriteLine(PanelStrings.qi());

                    // 触发授权失败事件
                    OnAuthorizationFailed?.Invoke();
                    return Rhino.Commands.Result.Failure;

                }
            }
            catch (Exception ex)
            {
                // Parse failures, a bad index or any error thrown by Validation land here and are
                // treated like a failed time check.
                RhinoApp.WriteLine(PanelStrings.qj() + ex.Message);


                // 触发授权失败事件
                OnAuthorizationFailed?.Invoke();
                return Rhino.Commands.Result.Failure;
            }

            // A second run while the hook is installed reports success without adding a hook, so
            // only one hook handle is ever tracked.
            if (_isRunning)
            {
                RhinoApp.WriteLine(PanelStrings.AutoSwitchAlreadyRunning()); return Rhino.Commands.Result.Success;
            }

            // A thread id of 0 makes the low-level hook global, so the handle of the process's
            // main module is passed with it.
            IntPtr hMod = GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName);
            _hookID = SetWindowsHookEx(WH_MOUSE_LL, _proc, hMod, 0);

            // On failure the running flag stays false, and the same event as a failed check is
            // raised.
            if (_hookID == IntPtr.Zero)
            {
                RhinoApp.WriteLine(PanelStrings.ErrorSettingMouseHook());

                // 触发授权失败事件
                OnAuthorizationFailed?.Invoke();
                return Rhino.Commands.Result.Failure;
            }

            _isRunning = true;
            RhinoApp.WriteLine(PanelStrings.AutoSwitchStarted());

            return Rhino.Commands.Result.Success;
        }

        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Only button-down messages with HC_ACTION are handled; moves, releases and wheel
            // events go straight to the next hook.
            if (nCode == HC_ACTION && (wParam == (IntPtr)WM_LBUTTONDOWN ||
                wParam == (IntPtr)WM_RBUTTONDOWN ||
                wParam == (IntPtr)WM_MBUTTONDOWN))
            {
                GetWindowThreadProcessId(GetForegroundWindow(), out uint window_pid);
                // Clicks made while another application is in front are ignored, so Caps Lock is
                // never changed for other programs.
                if (window_pid != CurrentPID)
                {
                    return CallNextHookEx(_hookID, nCode, wParam, lParam);
                }

                // lParam points to the native low-level mouse structure; MouseHookData mirrors its
                // layout, so Location holds the screen coordinates of the click.
                MouseHookData hookStruct = (MouseHookData)Marshal.PtrToStructure(
                    lParam, typeof(MouseHookData));

                IntPtr hWnd = WindowFromPoint(hookStruct.Location);
                if (hWnd != IntPtr.Zero)
                {
                    SetCapsLockState(CheckAndSwitchIME(hWnd));
                }
            }
            // The event is passed on in every case so later hooks in the chain still receive it.
            return CallNextHookEx(_hookID, nCode, wParam, lParam);
        }

        /// <summary>
        /// Returns false for windows of other processes or with no class name. It returns true if
        /// the window's own class contains one of four names, or if the window or any ancestor
        /// matches a viewport or command-line name. It also returns true for an edit control nested
        /// under a window whose class contains the command name. Every other case returns false.
        /// </summary>
        private static bool CheckAndSwitchIME(IntPtr hWnd)
        {
            GetWindowThreadProcessId(hWnd, out uint pid);
            if (pid != CurrentPID) return false;

            string className = GetClassNameString(hWnd);
            if (string.IsNullOrEmpty(className)) return false;

            if (className.Contains(PanelStrings.AfxFrameOrViewClassName(), StringComparison.OrdinalIgnoreCase) ||
                className.Contains(PanelStrings.RhinoViewClassName(), StringComparison.OrdinalIgnoreCase) ||
                className.Contains(PanelStrings.CommandPromptClassName(), StringComparison.OrdinalIgnoreCase) ||
                className.Contains(PanelStrings.CommandLineClassName(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // The walk starts at hWnd itself, so the clicked window is tested against the second
            // set of names before its parents are.
            IntPtr parentHandle = hWnd;
            while (parentHandle != IntPtr.Zero)
            {
                string parentClass = GetClassNameString(parentHandle);
                if (!string.IsNullOrEmpty(parentClass))
                {
                    if (parentClass.Contains(PanelStrings.RhinoViewportClassName(), StringComparison.OrdinalIgnoreCase) ||
                        parentClass.Contains(PanelStrings.RhinoCommandPromptClassName(), StringComparison.OrdinalIgnoreCase) ||
                        parentClass.Contains(PanelStrings.RhinoCommandLineClassName(), StringComparison.OrdinalIgnoreCase) ||
                         parentClass.Equals(PanelStrings.RhinoUICommandPromptClassName(), StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                // GetParent returns zero above the top-level window, which ends the loop.
                parentHandle = GetParent(parentHandle);
            }

            // Only edit-style controls get this extra ancestor search for the command name.
            if (className.StartsWith(PanelStrings.EditClassName(), StringComparison.OrdinalIgnoreCase))
            {
                IntPtr parent = GetParent(hWnd);
                while (parent != IntPtr.Zero)
                {
                    string parentClass = GetClassNameString(parent);
                    if (!string.IsNullOrEmpty(parentClass))
                    {
                        if (parentClass.Contains(PanelStrings.CommandClassName(), StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                    parent = GetParent(parent);
                }
            }

            return false;
        }

        private static void SetCapsLockState(bool desiredState)
        {
            // The low bit of GetKeyState is the toggle state of Caps Lock, whether or not the key
            // is currently held.
            bool currentState = (GetKeyState(VK_CAPITAL) & 0x0001) != 0;
            if (currentState != desiredState)
            {
                // One synthesized press followed by a release toggles the key once; 0x45 is passed
                // as the scan code.
                keybd_event(VK_CAPITAL, 0x45, KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
                keybd_event(VK_CAPITAL, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, UIntPtr.Zero);

                // Printed only when a toggle was actually sent, so repeated clicks in the same
                // kind of window produce no output.
                RhinoApp.WriteLine(PanelStrings.CapsLockSwitchedTo() + (desiredState ? PanelStrings.On() : PanelStrings.Off()));
            }
        }

        /// <summary>
        /// Class names longer than 255 characters are cut off; a failed call returns null, which
        /// callers treat as no match.
        /// </summary>
        private static string GetClassNameString(IntPtr hWnd)
        {
            StringBuilder sb = new StringBuilder(256);
            return GetClassName(hWnd, sb, 256) > 0 ? sb.ToString() : null;
        }

        /// <summary>
        /// When no hook is installed, this only clears the flag and prints the stopped message.
        /// </summary>
        public static void Stop()
        {
            if (_hookID != IntPtr.Zero)
            {
                UnhookWindowsHookEx(_hookID);
                _hookID = IntPtr.Zero;
            }
            _isRunning = false;
            RhinoApp.WriteLine(PanelStrings.AutoSwitchStopped());
        }

        /// <summary>
        /// Instance-level entry point that delegates to the static Stop.
        /// </summary>
        public void Cleanup()
        {
            Stop();
        }

        private struct NativePoint
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Field order and types follow the native structure the hook receives; changing them
        /// breaks the marshalling in HookCallback.
        /// </summary>
        private struct MouseHookData
        {
            public NativePoint Location;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// Matches the native hook procedure signature the system calls for each mouse event.
        /// </summary>
        private delegate IntPtr HookProcedure(int nCode, IntPtr wParam, IntPtr lParam);
    }
}
