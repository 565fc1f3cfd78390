/*
 * Declares an internal enum, usable only inside this assembly, with members Bar, Text and Views.
 */
using WelmeBex.Utils;
using Xamarin.Forms;

namespace WelmeBex.Views
{
    internal enum SettingItemViewType
    {
        Bar,
        Text,
        Views
    }
}
