// Stand-in for the maker's accessibility library: its engine finds windows and opens them as node
// trees over the stand-in desktop (Desktop.Current) that the Win32 stand-in also works on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BelveNex.Utilities.WinApi.NativeMethods;

namespace BelveNex.Accessibility
{
    /// <summary>The accessibility engines; where the plug-in names one engine two ways, both names share a value.</summary>
    public enum AccessibilityEngine
    {
        None = 0,
        Default = None,
        All = 1,
        ALL_ENGINES = All,
        Any = All,
        JavaAccessBridge = 2,
        Java = JavaAccessBridge,
        Automation = 3,
        UIA3 = Automation,
        UIA2 = 4,
        ActiveAccessibility = 5,
        MSAA = ActiveAccessibility,
        OverrideActiveAccessibility = 6,
        IACCESSIBLE2 = 7,
        Browser = 8,
        Pdf = 9,
        OpenOffice = 10
    }

    public class AccessibilityException : Exception
    {
        public AccessibilityException(string message) : base(message) { }
    }

    /// <summary>A rule that a node's property, named <see cref="Name"/>, fits <see cref="Value"/>, with * and ? as wildcards.</summary>
    public class PropertyMatchRule
    {
        public string Name { get; }
        public string Value { get; }

        public PropertyMatchRule(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public bool IsMatch(string text) => Wildcard.IsMatch(text, Value);
    }

    /// <summary>Patterns with * and ? as wildcards, as the host and the accessibility library both read them.</summary>
    internal static class Wildcard
    {
        /// <summary>An anchored, case-insensitive pattern; empty text gives null.</summary>
        public static Regex ToRegex(string pattern)
        {
            if (string.IsNullOrEmpty(pattern)) return null;
            var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return new Regex(regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>Whole, case-insensitive match; an empty pattern matches anything.</summary>
        public static bool IsMatch(string text, string pattern) => ToRegex(pattern)?.IsMatch(text ?? "") ?? true;
    }

    public static class Engine
    {
        /// <summary>Readies the engines; the stand-in desktop needs nothing readied, so any call order works.</summary>
        public static void Initialize() { }

        /// <summary>
        /// The handles of the top-level windows and MDI children, in z-order, whose title, class and
        /// handle fit the specs (wildcards; empty matches any; a handle as decimal or 0x hex).
        /// Hidden windows only when asked for.
        /// </summary>
        public static IList<IntPtr> FindWindows(string titleSpec, string classSpec, string handleSpec, bool includeHidden = false)
        {
            var desktop = Desktop.Current;
            desktop.Update();
            return desktop.AllWindows
                .Where(w => w.Parent == null || w.IsMdiChild)
                .Where(w => includeHidden || w.IsShown)
                .Where(w => Wildcard.IsMatch(w.Title, titleSpec) && Wildcard.IsMatch(w.Class, classSpec) && HandleFits(w.Handle, handleSpec))
                .Select(w => w.Handle)
                .ToList();
        }

        private static bool HandleFits(IntPtr handle, string spec)
        {
            if (string.IsNullOrEmpty(spec)) return true;
            if (spec.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return long.TryParse(spec.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hex) && hex == handle.ToInt64();
            return Wildcard.IsMatch(handle.ToInt64().ToString(CultureInfo.InvariantCulture), spec);
        }

        public static IWindow FromWindowHandle(IntPtr hwnd) => FromWindowHandle(AccessibilityEngine.All, hwnd);

        /// <summary>The window as a node tree; null when the window no longer exists. Every engine sees the same desktop.</summary>
        public static IWindow FromWindowHandle(AccessibilityEngine engine, IntPtr hwnd)
        {
            var window = Desktop.Current.Find(hwnd);
            return window == null ? null : new WindowNode(window);
        }
    }
}
