/*
 * Declares the platform services the shared code calls: opening settings, the store and location
 * service, checking the network, sharing and opening files, calling and mailing, hashing, logging
 * and a date picker.
 */
using System.Collections.Generic;
using System;

namespace WelmeBex.Utils
{
	public interface INativeApp
	{
        void OpenInternetSetting();

        bool IsCheckInternetConnection();

		int[] GetScreenSize();

		void ShareFiles(List<String> attachmentPaths, string fileType = null, string toAddress = null, string subject = null);

        void OpenFile(string filePath, string fileType = null);

        void CallToNumber(String number);

        void SendToMail(String address, string subject, string content);

		String SHA256String(String value);
		String SHA1String(String value);

        void WriteLog(string tag, string value);

		/// <summary>
		/// The chosen date is delivered later through the callback, not as a return value.
		/// </summary>
		void ShowDatePicker(DateTime setDate, Action<DateTime> callback);

        string SHA1(byte[] arr);

        string GetCheckSum(string fileName);
        
		/// <summary>
		/// storeInstalled is passed by ref, so the implementation can write a second value back
		/// alongside the returned version name.
		/// </summary>
		string GetVersionName(ref string storeInstalled);

        void OpenStore(string link);

		void OpenLocationService();
    }
}
