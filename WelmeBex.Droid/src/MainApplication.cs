/*
 * Keeps the CurrentActivity plugin pointing at the most recently active activity. The application
 * registers itself for activity lifecycle callbacks in OnCreate and stores the activity each time
 * one is created, started or resumed. Shared code can then reach the current Activity without
 * holding its own reference.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;

namespace WelmeBex.Droid
{

    [Application]
    public class MainApplication : Android.App.Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Xamarin.Android needs this handle-and-ownership constructor to wrap the Java-side
        /// Application instance.
        /// </summary>
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        /// <summary>
        /// The destroyed, paused and stopped callbacks leave the stored reference alone. The plugin
        /// therefore keeps the last activity set until another one is created, started or resumed.
        /// </summary>
        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }

}
