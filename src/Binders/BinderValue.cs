using System.Globalization;
using System.Text.RegularExpressions;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Dissection;

namespace BelveNex.Plugins.Dissection.Binders
{
    /// <summary>Turns a binder's text settings into their run-time values through the attached step context.</summary>
    internal static class BinderValue
    {
        public static string Text(GenericBinder binder, string text) => binder.Context?.ExpandBelveNexString(text) ?? text;

        public static int Int(GenericBinder binder, string text, string name)
        {
            var value = Text(binder, text)?.Trim();
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                return number;
            throw new ActivityException(ActiveAccessibilityError.InvalidParameter, R.ErrorInvalidNumber_f, name, value);
        }

        /// <summary>An anchored wildcard pattern; empty text gives null.</summary>
        public static Regex Pattern(GenericBinder binder, string text) => binder.Context.GetRegexFromExpression(text);
    }
}
