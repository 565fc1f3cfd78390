using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WelmeBex.Localize;
using Xamarin.Forms;
using SQLite;
using WelmeBex.Utils;

namespace WelmeBex.ViewModels.Base
{
    public class BaseViewModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Only the first call and calls at least one second after the last accepted one pass,
        /// which stops double taps from starting an action twice.
        /// </summary>
        private DateTime _lastClickTime = DateTime.Now;
        private bool _firstTimeClick = true;

        private object _lock = new object();

        public bool IsEventValid()
        {
            lock (_lock)
            {
                DateTime dt = DateTime.Now;
                // Math.Abs also lets a call through when the clock has moved backwards by a second
                // or more.
                bool result = Math.Abs((dt - _lastClickTime).TotalSeconds) >= 1 || _firstTimeClick;

                if (result)
                {
                    _firstTimeClick = false;
                    _lastClickTime = dt;

                    return true;
                }

                return false;
            }           
        }

        /// <summary>
        /// Counts the scan loops a screen has started. A delay of an older loop ends false, so a
        /// screen that appears again keeps one loop.
        /// </summary>
        private int _scanGeneration;

        /// <summary>
        /// Starts a new scan loop; the delays of the loops before it end false.
        /// </summary>
        protected void NewScanGeneration()
        {
            _scanGeneration++;
        }

        /// <summary>
        /// Waits ms and tells whether no newer scan loop started meanwhile.
        /// </summary>
        protected async Task<bool> IsScanDelayCurrent(int ms)
        {
            int generation = _scanGeneration;
            await Task.Delay(ms);
            return generation == _scanGeneration;
        }

        public virtual void PushPropertyChanged(string propertyName)
        {
            // An empty propertyName tells bindings to refresh every property, which the language
            // switch relies on.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
