/*
 * Wraps one firmware file name in an Update object for a selectable list row, with change
 * notification for Selected.
 */
using Xamarin.Forms;
using WelmeBex.Utils;
using WelmeBex.Models;
using WelmeBex.ViewModels.Base;
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.LanguagesModel;
using WelmeBex.Bluetooth;

namespace WelmeBex.ViewModels
{
    public class FirmwareFileViewModel : BaseViewModel
    {
        public FirmwareFileViewModel(string fileName)
        {
            Firmware.file_name = fileName;
            _selected = false;
        }
        bool _selected;
        /// <summary>
        /// Initialised before the constructor body runs, so Firmware is non-null when the file name
        /// is stored.
        /// </summary>
        public Update Firmware = new Update();

        public string Name { get { return Firmware.file_name; } }

        public bool Selected
        {
            get
            {
                return _selected;
            }

            set
            {
                // Notifies only on an actual change.
                if (_selected != value)
                {
                    _selected = value;
                    PushPropertyChanged("Selected");
                }
            }
        }
    }
}
