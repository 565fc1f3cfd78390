/*
 * Receives Bluetooth LE scan results from Android's scanner and passes each result's device,
 * device name and raw scan record bytes to the delegate given at construction.
 */
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;
using WelmeBex.Droid.Bluetooth;
using WelmeBex.Models;
using Java.Util;
using Plugin.CurrentActivity;
using System;
using System.Text;
using Xamarin.Forms;

namespace WelmeBex.Droid.Bluetooth
{
    public class LollipopScanCallback : ScanCallback
    {
        public Action<WelmeBex.Bluetooth.RibbonModel> _deviceDetectedCallback;
        public Action<BluetoothDevice, string, byte[]> _onScanResultCallback;
        public LollipopScanCallback(Action<BluetoothDevice, string, byte[]> onScanResultCallback)
        {
            this._onScanResultCallback = onScanResultCallback;
        }
        /// <summary>
        /// Android calls this once per scan result. A debug line is logged only when the device
        /// address equals the fixed address compared here.
        /// </summary>
        public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
            if (result.Device.Address.Equals("00:0B:57:7D:2D:09"))
            {
                Log.Debug("Scanner_BLE", "Detected local name FS");
            }
            // The raw scan record bytes are passed on unparsed, so the receiver does its own
            // decoding.
            byte[] data = result.ScanRecord.GetBytes();
            // With no delegate set, the result is dropped. The name passed on can be null when the
            // device exposes none.
            if (this._onScanResultCallback != null)
            {
                this._onScanResultCallback(result.Device, result.Device.Name, data);
            }   
        }
    }
}
