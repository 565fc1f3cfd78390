/*
 * Holds the cleaver log's column titles as strings and joins them, each escaped through
 * CSVFormatHelper, into one header row in the order Date, Location, RotatePosition,
 * HeightPosition.
 */
using WelmeBex.Csv;

namespace WelmeBex.Models
{
    public class CleaverHeaderLog
    {
        public string Date { get; set; }

        public string Location { get; set; }

        public string RotatePosition { get; set; }

        public string HeightPosition { get; set; }

        public override string ToString()
        {
            string rsInfo = CSVFormatHelper.ValidateCsvFormat(Date) + "," +
                CSVFormatHelper.ValidateCsvFormat(Location) + "," +
                    CSVFormatHelper.ValidateCsvFormat(RotatePosition) + "," +
                        CSVFormatHelper.ValidateCsvFormat(HeightPosition);
            return rsInfo;
        }

    }
}
