// Stand-in for Mono.Android's Android.App.Activity: created and driven by ActivityThread
// (OnCreate, OnStart, OnResume; Finish leads to OnPause, OnStop, OnDestroy). A content view set in
// code goes into the window's decor view, where FindViewById finds it; views are shells.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Activity()
        {
        }

        public Intent Intent { get; set; }

        public Application Application => ActivityThread.Application;

        public override Context ApplicationContext => Application.Context;

        public bool IsFinishing { get; internal set; }

        public ActionBar ActionBar { get; } = new ActionBar();

        public Window Window { get; } = new Window();

        public virtual void Finish() => ActivityThread.Finish(this);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);

        internal void PerformStart() => OnStart();

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        internal void PerformStop() => OnStop();

        internal void PerformDestroy() => OnDestroy();

        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        public void SetContentView(int layoutResId)
        {
        }

        View _contentView;

        /// <summary>As Android: the view replaces the activity's content, inside the window's decor view.</summary>
        public void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveView(_contentView);
            _contentView = view;
            decor.AddView(view);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
    }

    public class ActionBar : Java.Lang.Object
    {
        public void SetIcon(Android.Graphics.Drawables.Drawable icon)
        {
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
        }

        public virtual void Show()
        {
        }
    }

    /// <summary>A date dialog: shows nothing; a test can pick a date through <see cref="Pick"/>.</summary>
    public class DatePickerDialog : Dialog
    {
        readonly EventHandler<DateSetEventArgs> _callback;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            _callback = callBack;
            // Lenient as Java's Calendar: month 12 is January of the next year, and day 31 of a short month runs on.
            Date = new DateTime(year, 1, 1).AddMonths(monthOfYear).AddDays(dayOfMonth - 1);
        }

        /// <summary>The last dialog shown, for tests.</summary>
        public static DatePickerDialog Current { get; private set; }

        public DateTime Date { get; private set; }

        public void UpdateDate(DateTime date) => Date = date;

        public override void Show() => Current = this;

        public void Pick(DateTime date) => _callback?.Invoke(this, new DateSetEventArgs(date));

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }
    }
}
