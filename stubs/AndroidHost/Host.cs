// Stand-in for the Android host (the launcher and the app process): creates the app's
// [Application] class, starts the activity marked MainLauncher = true (or, as `am start -n` does,
// the activity named), runs the main looper, and prints each activity (ACTIVITY lines, by the
// stand-in) and each page shown (PAGE lines).
// Tests start the app through this same code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Host
    {
        static readonly List<Page> s_shownPages = new List<Page>();
        static Xamarin.Forms.Application s_formsApplication;

        /// <summary>The longest wait of each call (start, main-thread work, idle).</summary>
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>The app's assembly: the one holding MainActivity.</summary>
        public static Assembly AppAssembly => typeof(WelmeBex.Droid.MainActivity).Assembly;

        /// <summary>The Forms application that the launcher loaded (ValviRa).</summary>
        public static Xamarin.Forms.Application FormsApplication => s_formsApplication;

        /// <summary>The page on top: the top popup, else the top of the navigation stack.</summary>
        public static Page CurrentPage => Rg.Plugins.Popup.Extensions.NavigationExtension.PopupStack.LastOrDefault()
            ?? (s_formsApplication?.MainPage as NavigationPage)?.CurrentPage ?? s_formsApplication?.MainPage;

        /// <summary>Each page shown since the start, in order.</summary>
        public static IReadOnlyList<Page> ShownPages
        {
            get
            {
                lock (s_shownPages)
                {
                    return s_shownPages.ToList();
                }
            }
        }

        /// <summary>
        /// Starts the app as Android does, and returns when its first page (TopScreen) shows and
        /// the main queue has drained. With an activity's class name (short or full), that activity
        /// is started by an explicit intent instead of the launcher, as `am start -n` does, and the
        /// start returns once it is created.
        /// </summary>
        public static void Start(string activity = null)
        {
            lock (s_shownPages)
            {
                s_shownPages.Clear();
            }

            FormsApplicationActivity.ApplicationLoading += OnApplicationLoading;
            var types = AppAssembly.GetTypes();
            var applicationType = types.Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var launcher = activity == null ? types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                : types.SingleOrDefault(t => t.GetCustomAttribute<ActivityAttribute>() != null && (t.Name == activity || t.FullName == activity))
                ?? throw new ArgumentException("Activity class " + activity + " does not exist.");
            var application = (Android.App.Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            Console.WriteLine("APPLICATION " + applicationType.FullName);
            ActivityThread.BindApplication(application);
            application.StartActivity(new Intent(application, launcher));
            if (activity != null)
            {
                if (!WaitFor(() => ActivityThread.Activities.Any(a => a.GetType() == launcher)))
                {
                    throw new TimeoutException("No " + launcher.Name + " was created.");
                }

                return;
            }

            if (!WaitFor(() => ShownPages.Count > 0))
            {
                throw new TimeoutException("No page was shown.");
            }

            RunOnMain(PrintTabs);
        }

        static void OnApplicationLoading(Xamarin.Forms.Application application)
        {
            s_formsApplication = application;
            Console.WriteLine("FORMS " + application.GetType().FullName);
            application.PageAppearing += (sender, page) =>
            {
                if (page is NavigationPage)
                {
                    return;
                }

                lock (s_shownPages)
                {
                    s_shownPages.Add(page);
                }

                Console.WriteLine("PAGE " + page.GetType().Name);
            };
        }

        /// <summary>Prints the tabs of TopScreen, with the tools each one lists.</summary>
        static void PrintTabs()
        {
            if (CurrentPage?.BindingContext is WelmeBex.ViewModels.TopViewModel top && top.ListPages != null)
            {
                foreach (var tab in top.ListPages)
                {
                    Console.WriteLine("TAB " + tab.Type + " \"" + tab.TabName + "\" " + (tab.ListItem?.Count ?? 0) + " tools");
                }
            }
        }

        /// <summary>Stops the app: its activities are destroyed on the main thread, then the looper quits.</summary>
        public static void Stop()
        {
            ActivityThread.Stop(Timeout);
            // The process ends here: the pages it leaves keep no subscriptions and no popups.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            foreach (var popup in Rg.Plugins.Popup.Extensions.NavigationExtension.PopupStack.ToList())
            {
                Rg.Plugins.Popup.Extensions.NavigationExtension.RemovePopupPageAsync(null, popup);
            }
            FormsApplicationActivity.ApplicationLoading -= OnApplicationLoading;
            Xamarin.Forms.Application.ClearCurrent();
            s_formsApplication = null;
        }

        /// <summary>Runs the work on the main thread, waits for it (and for what it awaits), then for the queue to drain.</summary>
        public static void RunOnMain(Func<Task> action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            new Handler(Looper.MainLooper).Post(async () =>
            {
                try
                {
                    await action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            if (!done.Task.Wait(Timeout))
            {
                throw new TimeoutException("The work on the main thread did not end.");
            }

            WaitIdle();
        }

        /// <summary>Runs the work on the main thread (at once when called there), then waits for the queue to drain.</summary>
        public static void RunOnMain(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
                return;
            }

            RunOnMain(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        public static T RunOnMain<T>(Func<T> func)
        {
            T result = default(T);
            RunOnMain(() => { result = func(); });
            return result;
        }

        /// <summary>Waits until nothing runs or is due on the main queue (later delayed work does not count).</summary>
        public static void WaitIdle()
        {
            if (!Looper.MainLooper.WaitIdle(Timeout))
            {
                throw new TimeoutException("The main queue did not drain.");
            }
        }

        /// <summary>Waits until the condition, checked on the main thread, holds; false on timeout.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Timeout;
            while (!RunOnMain(condition))
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }

                Thread.Sleep(20);
            }

            return true;
        }
    }
}
