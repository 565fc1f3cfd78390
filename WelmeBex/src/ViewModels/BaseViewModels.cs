/*
 * Declares enums for view models: input check kinds, display and graph modes, notification kinds
 * and setting item view types.
 */
using System.Runtime.CompilerServices;

using WelmeBex.Utils;
using Xamarin.Forms;
using WelmeBex.Bluetooth;
using WelmeBex.Views.Customs;
using SQLite;

namespace WelmeBex.ViewModels
{
    public enum InputCheckType
    {
        BYTES,
        NUMBER,
        TEXT,
        REGEX,
        NONE,
        INTEGER,
    }

    public enum DisplayType
    {
        Normal,
        SerialCTA,
        SerialCTB
    }

    public enum GraphMode
    {
        Daily,
        Weekly,
        Monthly
    }

    public enum NotifyType
    {
        None,
        ReplaceBlade,
        ChangeHeight,
        Rotate,
        MotorStateError,
        MotorStateNotAcceptable
    }

    /// <summary>
    /// WelmeBex.Views declares a separate enum with the same name and members; the two are distinct
    /// types and do not convert implicitly.
    /// </summary>
    internal enum SettingItemViewType
    {
        Bar,
        Text,
        Views
    }
}
