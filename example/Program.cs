// The host's part of running a task, and no more: reads a task file, runs its steps through the
// host stand-in (AmRuntime) against the stand-in desktop, and prints what each step did.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BelveNex.Plugins;
using BelveNex.Plugins.Dissection;
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.WinApi.NativeMethods;

namespace Example
{
    public static class Program
    {
        private static readonly Assembly Plugin = typeof(ActiveAccessibilityError).Assembly;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe TASK.xml [DESKTOP.xml]");
                // Exit code 2 marks a usage error, apart from 1, which Main returns when a step
                // fails.
                return 2;
            }
            // The desktop is replaced before any variable or step is read, so every step runs
            // against it.
            if (args.Length > 1)
                Desktop.Current = Desktop.Load(args[1]);

            var task = XDocument.Load(args[0]).Root;
            // A task without a stopOnError attribute runs with it off.
            var runtime = new AmRuntime { StopOnError = (bool?)task.Attribute("stopOnError") ?? false };
            foreach (var variable in task.Elements("variable"))
                runtime.DeclareVariable((string)variable.Attribute("name"), (string)variable.Attribute("value"));

            var failed = false;
            var number = 0;
            // The count of log lines already shown; Print returns the new count, so each call
            // shows only the lines added since.
            var printed = 0;
            foreach (var step in task.Elements("step"))
            {
                number++;
                var activity = FindType((string)step.Attribute("activity"), null);
                // The binder must be a GenericBinder. Fill skips the two attributes that named the
                // types, and every other attribute or child must name a binder property.
                var binder = (GenericBinder)Activator.CreateInstance(FindType((string)step.Attribute("binder"), typeof(GenericBinder)));
                Fill(binder, step, "activity", "binder");
                Console.WriteLine($"== step {number}: {activity.Name}");
                try
                {
                    var iteration = 0;
                    // The callback runs once per iteration, so each iteration's log lines appear
                    // under its own heading.
                    var result = runtime.RunStep(activity, binder, () =>
                    {
                        Console.WriteLine($"-- iteration {++iteration}");
                        printed = Print(runtime, printed);
                    });
                    // Shows what was logged after the last iteration, or all of a step that does
                    // not iterate.
                    printed = Print(runtime, printed);
                    if (result is bool outcome) Console.WriteLine($"outcome: {outcome}");
                    if (result is int iterations) Console.WriteLine($"iterations: {iterations}");
                }
                catch (Exception ex)
                {
                    // No new count is kept, as the loop ends here.
                    Print(runtime, printed);
                    Console.WriteLine($"step failed: {ex.GetType().Name}: {ex.Message}");
                    failed = true;
                    // The first failing step ends the run and later steps never start, but EndTask
                    // below still runs.
                    break;
                }
            }

            runtime.EndTask();
            Console.WriteLine("== desktop");
            Console.WriteLine(Desktop.Current);
            return failed ? 1 : 0;
        }

        /// <summary>Prints the log lines after <paramref name="from"/>, then the variables and datasets.</summary>
        private static int Print(AmRuntime runtime, int from)
        {
            foreach (var line in runtime.LogLines.Skip(from))
                Console.WriteLine("log " + line);
            foreach (var variable in runtime.Variables)
                Console.WriteLine($"variable {variable.Key} = {variable.Value}");
            foreach (var dataset in runtime.Datasets)
            {
                Console.WriteLine($"dataset {dataset.Key}: {string.Join(" | ", dataset.Value.Columns)}");
                foreach (var row in dataset.Value.Rows)
                    Console.WriteLine("  " + row);
            }
            // This is the total, not the number shown, so the next call starts after the last line
            // printed.
            return runtime.LogLines.Count;
        }

        /// <summary>A plug-in type by its name, or by as much of its namespace as tells it apart.</summary>
        private static Type FindType(string name, Type baseType)
        {
            // A name matches the full name or a dotted tail of it. "Tab" finds "A.B.Tab" but not
            // "A.B.NewTab", because the dot is required.
            var types = Plugin.GetTypes()
                .Where(t => (t.FullName == name || t.FullName.EndsWith("." + name)) && (baseType == null || baseType.IsAssignableFrom(t)))
                .ToList();
            // There is no guessing between several matches; none and several both throw with the
            // count found.
            if (types.Count != 1)
                throw new ArgumentException($"'{name}' names {types.Count} types of the plug-in; give more of its namespace.");
            return types[0];
        }

        /// <summary>Sets the object's properties from the element's attributes and child elements.</summary>
        private static void Fill(object target, XElement element, params string[] skip)
        {
            // skip holds the attribute names already used to choose types.
            foreach (var attribute in element.Attributes().Where(a => !skip.Contains(a.Name.LocalName)))
            {
                var property = Property(target, attribute.Name.LocalName);
                property.SetValue(target, FromText(property.PropertyType, attribute.Value));
            }
            // Child elements carry the settings that attributes cannot, such as lists and nested
            // objects.
            foreach (var child in element.Elements())
            {
                var property = Property(target, child.Name.LocalName);
                property.SetValue(target, FromElement(property.PropertyType, child));
            }
        }

        private static PropertyInfo Property(object target, string name)
        {
            // The name must match a public property exactly, case included.
            return target.GetType().GetProperty(name) ?? throw new ArgumentException($"{target.GetType().Name} has no setting {name}.");
        }

        private static object FromElement(Type type, XElement element)
        {
            // Arrays and List<T> take one item per child element; the child's own name is not
            // checked.
            var itemType = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (itemType != null)
            {
                var values = element.Elements().Select(e => FromElement(itemType, e)).ToList();
                if (!type.IsArray)
                {
                    var list = (IList)Activator.CreateInstance(type);
                    values.ForEach(v => list.Add(v));
                    return list;
                }
                var array = Array.CreateInstance(itemType, values.Count);
                for (var i = 0; i < values.Count; i++) array.SetValue(values[i], i);
                return array;
            }
            // Strings, primitives, enums and nullables are read from the element's text.
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum || Nullable.GetUnderlyingType(type) != null)
                return FromText(type, element.Value);
            // Any other type needs a public parameterless constructor. Its settings come from the
            // element's own attributes and children.
            var value = Activator.CreateInstance(type);
            Fill(value, element);
            return value;
        }

        private static object FromText(Type type, string text)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return text;
            // Enum names match without regard to case.
            if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
            // The invariant culture reads "1.5" the same on every machine.
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }
    }
}
