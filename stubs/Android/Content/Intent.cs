// Stand-in for Mono.Android's Android.Content.Intent: an action, data, type, extras, or the
// activity class to start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>An explicit intent for the activity class <paramref name="type"/>.</summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>The activity class of an explicit intent.</summary>
        public Type ComponentType { get; set; }

        /// <summary>
        /// The same live bundle, never null, unlike Android's Extras, which gives a copy, or null
        /// when no extras were put.
        /// </summary>
        public Bundle Extras { get; } = new Bundle();

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras.Values[ExtraIntent] = target;
            chooser.Extras.Values[ExtraTitle] = title;
            return chooser;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Any type set before stays set here, while Android's SetData clears it.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        /// <summary>
        /// Any data set before stays set here, while Android's SetType clears it.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        Intent Put(string name, object value)
        {
            Extras.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, string[] value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value);

        public string GetStringExtra(string name) => Extras.Get(name) as string;

        public string[] GetStringArrayExtra(string name) => Extras.Get(name) as string[];

        public int GetIntExtra(string name, int defaultValue) => Extras.Get(name) is int value ? value : defaultValue;

        public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;

        /// <summary>One line: the action, then data, type and extras, e.g. `android.intent.action.CALL data=tel:0123`.</summary>
        public override string ToString()
        {
            // Android's ToString gives a different shape, "Intent { act=... }", and only notes
            // that extras exist; this one lists each extra's value, with lists in brackets.
            var parts = new List<string> { Action ?? ComponentType?.FullName };
            if (Data != null)
            {
                parts.Add("data=" + Data);
            }

            if (Type != null)
            {
                parts.Add("type=" + Type);
            }

            foreach (var extra in Extras.Values)
            {
                parts.Add(extra.Key + "=" + (extra.Value is IEnumerable list && !(extra.Value is string) ? "[" + string.Join(",", list.Cast<object>()) + "]" : extra.Value));
            }

            return string.Join(" ", parts);
        }
    }
}
