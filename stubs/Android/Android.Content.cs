// Stand-in for the Android.Content, Android.Content.PM and Android.Content.Res APIs (Context, Intent, shared preferences, resources, assets).
using System;
using System.Collections.Generic;
using System.IO;
using Android.Host;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        private static readonly Res.Resources SharedResources = new Res.Resources();
        private static readonly Res.AssetManager SharedAssets = new Res.AssetManager();

        public virtual Context ApplicationContext => App.Application.Current;

        public Res.Resources Resources => SharedResources;

        public Res.AssetManager Assets => SharedAssets;

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService: return new Views.InputMethods.InputMethodManager();
                case ConnectivityService: return new Net.ConnectivityManager();
                default: return null;
            }
        }

        /// <summary>
        /// Starts the activity named by the intent's class; it is created on the UI thread after
        /// the current work.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            App.Activities.Start(intent);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent().SetClass(this, type));
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        internal Type Component { get; private set; }

        internal ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, double value) => Put(name, value);

        /// <summary>
        /// Null when the extra is missing or not a string.
        /// </summary>
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;

        /// <summary>
        /// The default when the extra is missing or not an int (as on a device, a long is not
        /// read as an int).
        /// </summary>
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        /// <summary>
        /// The package context is ignored in this stub; Android takes the component's package name
        /// from it.
        /// </summary>
        public Intent SetClass(Context packageContext, Type type)
        {
            Component = type;
            return this;
        }

        private Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    /// <summary>
    /// Preferences in a file; edits are kept in the editor until Commit writes them.
    /// </summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        private readonly PreferenceFile file;

        internal SharedPreferences(string name)
        {
            file = PreferenceFile.Get(name);
        }

        public string GetString(string key, string defValue)
        {
            lock (file)
            {
                return file.Values.TryGetValue(key, out var value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(file);

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly PreferenceFile file;
            private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            internal Editor(PreferenceFile file)
            {
                this.file = file;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                changes[key] = null;
                return this;
            }

            public bool Commit()
            {
                lock (file)
                {
                    foreach (var change in changes)
                    {
                        if (change.Value == null)
                        {
                            file.Values.Remove(change.Key);
                        }
                        else
                        {
                            file.Values[change.Key] = change.Value;
                        }
                    }

                    changes.Clear();
                    file.Save();
                }

                // Commit returns true whenever it returns in this stub, while Android returns
                // false when the write fails.
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        SensorLandscape = 6
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// Raw resources are the files &lt;appdir&gt;/Resources/raw/&lt;name&gt;.*
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

        public Stream OpenRawResource(int id) => File.OpenRead(AppResources.File("Raw", "raw", id));
    }

    /// <summary>
    /// Assets are the files under &lt;appdir&gt;/Assets.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppResources.AppDir, "Assets", fileName));
    }
}
