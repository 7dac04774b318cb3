// Stand-in for the Android.App API (Activity, Application, Dialog, ActivityAttribute) with a plain activity stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public string Theme { get; set; }

        public string Icon { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        internal readonly Window Window;

        public Activity()
        {
            Window = new Window(this);
        }

        public Intent Intent { get; set; }

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        internal bool NoHistory => GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;

        public virtual void OnBackPressed()
        {
            Activities.Finish(this);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
        }

        public View FindViewById(int id) => Window.Content.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// Runs at once on the UI thread, otherwise posts to it.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (UiThread.Main.IsCurrent)
            {
                action();
            }
            else
            {
                UiThread.Main.Enqueue(action);
            }
        }

        /// <summary>
        /// The animation ids are ignored in this stub, unlike Android, which applies them to the
        /// next activity change.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        /// <summary>
        /// OnCreate always gets a null bundle in this stub; Android passes the saved state when it
        /// recreates an activity.
        /// </summary>
        internal void Create() => OnCreate(null);

        internal void Resume() => OnResume();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }
    }

    public class Application : Context
    {
        internal static Application Current { get; private set; }

        /// <summary>
        /// Starts the app in the given assembly: its resources, a new UI thread, its Application
        /// subclass and then the activity marked MainLauncher.
        /// </summary>
        internal static void Start(Assembly app)
        {
            AppResources.Load(app);
            PreferenceFile.Clear();
            Activities.Clear();
            AndroidHUD.AndHUD.Shared.Dismiss(null);
            UiThread.Main = new UiThread { Idle = LayoutPass.Run };
            UiThread.Main.Run(() =>
            {
                var types = app.GetTypes();
                var appType = types.FirstOrDefault(t => t.IsSubclassOf(typeof(Application)) && !t.IsAbstract) ?? typeof(Application);
                Current = (Application)Activator.CreateInstance(appType);
                var main = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                    ?? throw new InvalidOperationException("No activity has MainLauncher = true");
                Current.StartActivity(main);
            });
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Owner = context as Activity;
            Window = new Window(context);
        }

        public Window Window { get; }

        internal Activity Owner { get; }

        internal string Title { get; private set; }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
        }

        public View FindViewById(int id) => Window.Content.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void Show()
        {
            Activities.Show(this);
        }

        public void Hide()
        {
            Activities.Hide(this);
        }

        /// <summary>
        /// Dismiss only hides the dialog in this stub, the same as Hide; on Android a dismissed
        /// dialog is also torn down and its dismiss listener runs.
        /// </summary>
        public void Dismiss()
        {
            Activities.Hide(this);
        }
    }

    /// <summary>
    /// The activity stack and the dialogs on screen. Changed only on the UI thread.
    /// </summary>
    internal static class Activities
    {
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Showing = new List<Dialog>();

        internal static Activity Top => Stack.LastOrDefault();

        /// <summary>
        /// The dialog on top of the top activity, if any.
        /// </summary>
        internal static Dialog TopDialog => Showing.LastOrDefault(d => d.Owner == null || d.Owner == Top);

        internal static void Clear()
        {
            Stack.Clear();
            Showing.Clear();
        }

        internal static void Start(Intent intent)
        {
            UiThread.Main.Enqueue(() => Launch(intent));
        }

        internal static void Finish(Activity activity)
        {
            var wasTop = Top == activity;
            Stack.Remove(activity);
            Showing.RemoveAll(d => d.Owner == activity);
            if (wasTop)
            {
                Top?.Resume();
            }
        }

        /// <summary>
        /// Back closes the top dialog, otherwise it goes to the top activity.
        /// </summary>
        internal static void Back()
        {
            var dialog = TopDialog;
            if (dialog != null)
            {
                dialog.Dismiss();
            }
            else
            {
                Top?.OnBackPressed();
            }
        }

        internal static void Show(Dialog dialog)
        {
            Showing.Remove(dialog);
            Showing.Add(dialog);
        }

        internal static void Hide(Dialog dialog)
        {
            Showing.Remove(dialog);
        }

        private static void Launch(Intent intent)
        {
            // The intent's flags, such as SingleTop or NewTask, are never read here, unlike
            // Android, which applies them when it starts the activity.
            var type = intent.Component ?? throw new InvalidOperationException("No activity class in the intent");
            Activity activity;
            try
            {
                activity = (Activity)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            activity.Intent = intent;
            var previous = Top;
            Stack.Add(activity);
            // A NoHistory activity is dropped once another one starts over it.
            if (previous != null && previous.NoHistory)
            {
                Stack.Remove(previous);
                Showing.RemoveAll(d => d.Owner == previous);
            }

            // Only OnCreate and OnResume run in this stub; Android also calls OnStart on the new
            // activity, and OnPause and OnStop on the activity it covers.
            activity.Create();
            activity.Resume();
        }
    }
}
