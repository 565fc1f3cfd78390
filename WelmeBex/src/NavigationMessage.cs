/*
 * Property bag that goes with a navigation or popup request. It holds untyped arguments, a result
 * callback, progress settings, two flags and dialog texts. It has no logic of its own, so each
 * caller decides which properties it reads.
 */
using System;
using Xamarin.Forms;
using WelmeBex.ViewModels;
using WelmeBex.Utils;
using WelmeBex.Views.Base;

namespace WelmeBex
{
    public class NavigationMessage
    {
        public object Parameter { get; set; }
        public object Parameter2 { get; set; }
        public Action<object> CallBack { get; set; }

        public double ProgressValue { get; set; }

        public uint ProgressTime { get; set; }

        public bool Flag { get; set; }

        public bool DestroyFlag { get; set; }

        public string Title { get; set; }
        public string Message { get; set; }
        public string Yes { get; set; }
        public string No { get; set; }
    }
}
