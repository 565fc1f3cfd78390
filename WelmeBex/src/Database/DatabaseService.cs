/*
 * Declares two storage contracts: ISQLite supplies an SQLiteConnection, and ISharePreference keeps
 * string values by key, with GetValue taking a fallback value.
 */
using System;
using Xamarin.Forms;
using SQLite;
using WelmeBex.Models;
using System.Linq.Expressions;
using WelmeBex.Utils;

namespace WelmeBex.Database
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }

    public interface ISharePreference
    {
        void UpdateValue(string key, string value);

        String GetValue(string key, string defaultValue);

        void DeleteValue(string key);
    }
}
