// Stand-in for the Android resource table: maps the app's generated Resource constants to files beside the app assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Host
{
    /// <summary>
    /// Resource kinds are the nested classes of the app's top-level Resource class (Layout, Id,
    /// Drawable, Animation, Raw); files live under &lt;appdir&gt;/Resources and &lt;appdir&gt;/Assets.
    /// </summary>
    internal static class AppResources
    {
        private static readonly Dictionary<string, Dictionary<string, int>> ByName = new Dictionary<string, Dictionary<string, int>>();
        private static readonly Dictionary<string, Dictionary<int, string>> ByValue = new Dictionary<string, Dictionary<int, string>>();

        internal static Assembly App { get; private set; }

        internal static string AppDir { get; private set; }

        internal static void Load(Assembly app)
        {
            App = app;
            // CodeBase is where the assembly was loaded from, also when a test runner shadow-copies it.
            AppDir = Path.GetDirectoryName(new Uri(app.CodeBase).LocalPath);
            ByName.Clear();
            ByValue.Clear();
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.BaseType == typeof(object))
                ?? throw new InvalidOperationException($"No Resource class in {app.GetName().Name}");
            foreach (var kind in resource.GetNestedTypes())
            {
                var names = new Dictionary<string, int>();
                var values = new Dictionary<int, string>();
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var value = (int)field.GetValue(null);
                    names[field.Name] = value;
                    values[value] = field.Name;
                }

                ByName[kind.Name] = names;
                ByValue[kind.Name] = values;
            }
        }

        internal static int Value(string kind, string name)
        {
            if (ByName.TryGetValue(kind, out var names) && names.TryGetValue(name, out var value))
            {
                return value;
            }

            throw new KeyNotFoundException($"No resource {kind}.{name}");
        }

        /// <summary>
        /// The field name of a resource value, or null.
        /// </summary>
        internal static string Name(string kind, int value)
        {
            return ByValue.TryGetValue(kind, out var values) && values.TryGetValue(value, out var name) ? name : null;
        }

        /// <summary>
        /// The file of a resource: &lt;appdir&gt;/Resources/&lt;folder&gt;/&lt;FieldName&gt;.*
        /// </summary>
        internal static string File(string kind, string folder, int value)
        {
            var name = Name(kind, value) ?? throw new KeyNotFoundException($"No resource {kind} 0x{value:x8}");
            var dir = Path.Combine(AppDir, "Resources", folder);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*").FirstOrDefault() : null;
            return file ?? throw new FileNotFoundException($"Resource file {folder}/{name} not found", Path.Combine(dir, name + ".xml"));
        }
    }
}
