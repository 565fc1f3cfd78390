/*
 * Defines a fusion splicer log entry stored through SQLite and the per-fiber measurements it
 * carries. FusionSplicerLog.ToString builds one CSV row: seven general fields followed by six
 * unit-suffixed fields for each of FiberCount fibers, every value escaped through CSVFormatHelper.
 * Fiber holds one fiber's measurements, and only its ErrorIndivString raises change notifications.
 */
using System;
using System.Collections.Generic;
using WelmeBex.Csv;
using WelmeBex.Utils;
using Newtonsoft.Json;
using SQLite;

namespace WelmeBex.Models
{
    public class FusionSplicerLog : BaseEntity
    {
        [PrimaryKey , AutoIncrement]
        public uint Id { get; set; }

        public DateTime LogDate { get; set; }

        public int FiberCount { get; set; }

        /// <summary>
        /// Excluded from the SQLite table by Ignore, so Fibers is not stored or loaded there;
        /// FibersString is a stored column.
        /// </summary>
        [Ignore]
        public Fiber[] Fibers { get; set; }

        public string FibersString { get; set; }

        public float FiberAngle { get; set; }

        public float OffsetCoreFINISH { get; set; }

        public string ModeTitle { get; set; }

        public string Comment { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// NotNull makes SQLite reject a row without this value.
        /// </summary>
        [NotNull]
        public uint FusionSplicerId { get; set; }

        public override string ToString()
        {
            string fdInfo = "";
            // Reads Fibers[0] to Fibers[FiberCount - 1], so Fibers must hold at least FiberCount
            // entries. Units are appended as text, so a Loss of 0.02 becomes "0.02dB", and the
            // error column comes from Utils.GetErrorIndivFS applied to ErrorIndiv.
            for (int i = 0; i < FiberCount; i++)
            {
                fdInfo += string.Format("{0},{1},{2},{3},{4},{5}{6}"
                                        , CSVFormatHelper.ValidateCsvFormat(Utils.Utils.GetErrorIndivFS(Fibers[i].ErrorIndiv))
                                        , CSVFormatHelper.ValidateCsvFormat(Fibers[i].Loss + "dB")
                                        , CSVFormatHelper.ValidateCsvFormat(Fibers[i].CleaveLeft + "°")
                                        , CSVFormatHelper.ValidateCsvFormat(Fibers[i].CleaveRight + "°")
                                        , CSVFormatHelper.ValidateCsvFormat(Fibers[i].Gap + "μm")
                                        , CSVFormatHelper.ValidateCsvFormat(Fibers[i].OffseCladFINISH + "μm")
                                        , (i != FiberCount - 1) ? "," : "");
            }

            // A coordinate of 361 is written as an empty field, because the helper turns null into
            // an empty string. The fiber part is appended without a leading comma check, so a
            // FiberCount of 0 leaves the row ending in a comma.
            string rsInfo = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}"
                                          , CSVFormatHelper.ValidateCsvFormat(LogDate.ToString())
                                          , CSVFormatHelper.ValidateCsvFormat(ModeTitle)
                                          , CSVFormatHelper.ValidateCsvFormat(Comment)
                                          , CSVFormatHelper.ValidateCsvFormat(Latitude == 361d ? null : Latitude.ToString())
                                          , CSVFormatHelper.ValidateCsvFormat(Longitude == 361d ? null : Longitude.ToString())
                                          , CSVFormatHelper.ValidateCsvFormat(FiberAngle + "°")
                                          , CSVFormatHelper.ValidateCsvFormat(OffsetCoreFINISH + "μm")
                                          , fdInfo
                                         );
            return rsInfo;
        }
    }

    /// <summary>
    /// Only ErrorIndivString notifies on change; the numeric properties and ErrorIndiv are plain
    /// auto-properties.
    /// </summary>
    public class Fiber : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private string _errorIndivString;

        public int FiberIndex { get; set; }

        public float Loss { get; set; }

        public float CleaveLeft { get; set; }

        public float CleaveRight { get; set; }

        public float Gap { get; set; }

        public float OffseCladFINISH { get; set; }

        public List<String> ErrorIndiv { get; set; }

        public String ErrorIndivString
        {
            get
            {
                return _errorIndivString;
            }
            set
            {
                // Raises the event only when the text differs from the stored value.
                if (_errorIndivString != value)
                {
                    _errorIndivString = value;
                    PushPropertyChanged("ErrorIndivString");
                }
            }
        }

        public virtual void PushPropertyChanged(string propertyName)
        {
            // A local copy of the delegate prevents a null call if the last handler unsubscribes
            // after the check.
            var eh = this.PropertyChanged;
            if (eh != null)
            {
                eh(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
