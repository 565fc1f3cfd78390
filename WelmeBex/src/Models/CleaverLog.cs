/*
 * A cleaver log entry stored through SQLite with an auto-incremented key. Its ToString yields one
 * four-field CSV row in the same column order as CleaverHeaderLog.
 */
using System;
using WelmeBex.Csv;
using SQLite;

namespace WelmeBex.Models
{
    public class CleaverLog : BaseEntity
    {
        [PrimaryKey , AutoIncrement]
        public uint Id { get; set; }

        public DateTime LogDate { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public int RotatePosition { get; set; }

        public string HeightPosition { get; set; }

        public override string ToString()
        {
            // Latitude and longitude share one field as "lat - lon", and 361 on either side prints
            // "-"; for example, 361 and 2.5 give "- - 2.5". Date and numbers use the current
            // culture's formatting, and the field is quoted if that produces a comma.
            string rsInfo = String.Format("{0},{1},{2},{3}"
                                          , CSVFormatHelper.ValidateCsvFormat(LogDate.ToString())
                                          , CSVFormatHelper.ValidateCsvFormat((Latitude == 361d ? "-" : Latitude.ToString()) + " - " + (Longitude == 361d ? "-" : Longitude.ToString()))
                                          , CSVFormatHelper.ValidateCsvFormat(RotatePosition.ToString())
                                          , CSVFormatHelper.ValidateCsvFormat(HeightPosition)
                                         );
            return rsInfo;
        }
    }
}
