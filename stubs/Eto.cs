// Stand-in for Eto.Forms and Eto.Drawing, the UI toolkit of Rhino's panels, which can't be had here.
// Nothing is drawn: plain controls keep what the panel sets and raise the events that it handles where Eto
// raises them. The user's side, not in Eto: Control.RaiseMouseDown (a click with buttons and modifiers),
// Button.PerformClick, and Dialog<T>.Opened, raised inside ShowModal for the user to fill in and close the dialog.
using System;
using System.Collections.Generic;
using Eto.Drawing;

namespace Eto.Drawing
{
    public readonly record struct Color(float R, float G, float B, float A)
    {
        public static Color FromArgb(int red, int green, int blue, int alpha = 255) =>
            new Color(red / 255f, green / 255f, blue / 255f, alpha / 255f);
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255);
        public static Color Gray => Color.FromArgb(128, 128, 128);
        public static Color Red => Color.FromArgb(255, 0, 0);
        public static Color DarkRed => Color.FromArgb(139, 0, 0);
    }

    public readonly record struct Size(int Width, int Height);

    public readonly record struct Padding(int Left, int Top, int Right, int Bottom)
    {
        public Padding(int all) : this(all, all, all, all) { }
        public Padding(int horizontal, int vertical) : this(horizontal, vertical, horizontal, vertical) { }
    }

    public enum FontStyle { None, Bold }

    public record Font(string Family, float Size, FontStyle Style);

    public static class Fonts
    {
        public static Font Sans(float size, FontStyle style = FontStyle.None) => new Font("Sans", size, style);
    }
}

namespace Eto.Forms
{
    public enum Orientation { Vertical, Horizontal }
    public enum TextAlignment { Left, Center }
    public enum VerticalAlignment { Stretch, Center }
    public enum BorderType { Bezel, None }
    public enum WrapMode { None, Word }
    [Flags] public enum MouseButtons { None = 0, Primary = 1, Alternate = 2 }
    [Flags] public enum Keys { None = 0, Control = 0x40000 }
    public enum MessageBoxButtons { OK }
    public enum MessageBoxType { Information, Warning, Error }
    public enum MessageBoxDefaultButton { Default }

    public class Cursor { }

    public static class Cursors
    {
        public static Cursor Default { get; } = new Cursor();
    }

    public class MouseEventArgs : EventArgs
    {
        public MouseEventArgs(MouseButtons buttons, Keys modifiers)
        {
            Buttons = buttons;
            Modifiers = modifiers;
        }

        public MouseButtons Buttons { get; }
        public Keys Modifiers { get; }
        public bool Handled { get; set; }
    }

    public class Control : IDisposable
    {
        public Size Size { get; set; }
        public Size MinimumSize { get; set; }
        /// <summary>
        /// Width and Height are stored apart from Size in this stub, so setting one leaves Size
        /// unchanged, unlike Eto, where they read and write the parts of Size.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public Padding Padding { get; set; }
        public Color BackgroundColor { get; set; }
        public string ToolTip { get; set; }
        public Cursor Cursor { get; set; }
        public object Tag { get; set; }
        public event EventHandler<MouseEventArgs> MouseDown;

        public void RaiseMouseDown(MouseButtons buttons, Keys modifiers) =>
            MouseDown?.Invoke(this, new MouseEventArgs(buttons, modifiers));

        /// <summary>
        /// Does nothing in this stub, unlike Eto, which moves keyboard focus to the control.
        /// </summary>
        public void Focus() { }

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing) { }
    }

    public class Panel : Control
    {
        public Control Content { get; set; }
    }

    public class Scrollable : Panel
    {
        public BorderType Border { get; set; }
        public bool ExpandContentWidth { get; set; }
    }

    public class TabPage : Panel
    {
        public string Text { get; set; }
    }

    public class TabControl : Control
    {
        public List<TabPage> Pages { get; } = new List<TabPage>();
    }

    public class StackLayout : Control
    {
        public int Spacing { get; set; }
        public Orientation Orientation { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
        public List<Control> Items { get; } = new List<Control>();
    }

    public class Expander : Panel
    {
        private bool _expanded;
        public Control Header { get; set; }
        public event EventHandler<EventArgs> ExpandedChanged;

        public bool Expanded
        {
            get => _expanded;
            set
            {
                if (_expanded == value) return;
                _expanded = value;
                ExpandedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class TextControl : Control
    {
        public string Text { get; set; }
        public Font Font { get; set; }
        public Color TextColor { get; set; }
    }

    public class Label : TextControl
    {
        public TextAlignment TextAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public WrapMode Wrap { get; set; }
    }

    public class TextBox : TextControl { }

    public class Button : TextControl
    {
        public event EventHandler<EventArgs> Click;

        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class CheckBox : TextControl
    {
        private bool? _checked = false;
        public event EventHandler<EventArgs> CheckedChanged;

        public bool? Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class Dialog<T> : Panel
    {
        private T _result;
        public static event Action<Dialog<T>> Opened;
        public string Title { get; set; }
        public Size ClientSize { get; set; }
        public bool Resizable { get; set; }

        /// <summary>
        /// Returns at once without showing anything, giving default(T) unless an Opened handler
        /// calls Close, whereas Eto's ShowModal blocks until the dialog is closed.
        /// </summary>
        public T ShowModal(Control owner)
        {
            _result = default;
            Opened?.Invoke(this);
            return _result;
        }

        public void Close(T result) => _result = result;
    }

    public static class MessageBox
    {
        /// <summary>
        /// Only writes the caption and text to the console and returns, unlike Eto, which shows a
        /// modal message box.
        /// </summary>
        public static void Show(string text, string caption, MessageBoxButtons buttons, MessageBoxType type, MessageBoxDefaultButton defaultButton) =>
            Console.WriteLine($"[{caption}] {text}");
    }
}
