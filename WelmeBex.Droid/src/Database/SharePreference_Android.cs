using Android.App;
using Android.Content;
using WelmeBex.Database;

[assembly: Xamarin.Forms.Dependency(typeof(WelmeBex.Droid.Database.SharePreference_Android))]

namespace WelmeBex.Droid.Database
{
	internal class SharePreference_Android : ISharePreference
	{
		/// <summary>
		/// Gets the share preference.
		/// </summary>
		/// <returns>The share preference.</returns>
		private ISharedPreferences GetSharePreference()
		{
			// Every call opens the same private "system_config" file, so all keys share one store.
			return Application.Context.GetSharedPreferences("system_config", FileCreationMode.Private);
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>The value.</returns>
		/// <param name="key">Key.</param>
		/// <param name="defaultValue">Default value.</param>
		public string GetValue(string key, string defaultValue)
		{
			return GetSharePreference().GetString(key, defaultValue);
		}

		/// <summary>
		/// Updates the value.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void UpdateValue(string key, string value)
		{
			var editor = GetSharePreference().Edit();
			editor.PutString(key, value);
			// Commit writes at once and blocks until done, so a value read right after this sees
			// the change.
			editor.Commit();
		}

		/// <summary>
		/// Deletes the value.
		/// </summary>
		/// <param name="key">Key.</param>
		public void DeleteValue(string key)
		{
			GetSharePreference().Edit().Remove(key).Commit();
		}
	}
}
