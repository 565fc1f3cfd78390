/*
 * Holds the fusion splicer log's column titles and turns them into one escaped CSV header row.
 * Seven general titles come first, then six per-fiber titles repeated for fibers 1 to 12, each
 * with " No " and the fiber number appended.
 */
using WelmeBex.Csv;

namespace WelmeBex.Models
{
    public class FusionHeaderLog
    {
        public string Date { get; set; }

        public string Mode { get; set; }

        public string Memo { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public string FiberAngle { get; set; }

        public string OffsetCore { get; set; }

        public string Loss { get; set; }

        public string CleaveLeft { get; set; }

        public string CleaveRight { get; set; }

        public string Gap { get; set; }

        public string OffseClad { get; set; }

        public string Error { get; set; }

        public override string ToString()
        {
            string fdInfo = "";
            // Always emits twelve fiber groups of six columns, giving 72 fiber columns plus the 7
            // general ones, 79 in all. A null title such as Loss gives " No 3", which the helper
            // trims to "No 3".
            for (int i = 1; i <= 12; i++)
            {
                var fiberSuffix = " No " + i;
                fdInfo += CSVFormatHelper.ValidateCsvFormat(Error + fiberSuffix) + "," +
                    CSVFormatHelper.ValidateCsvFormat(Loss + fiberSuffix) + "," +
                        CSVFormatHelper.ValidateCsvFormat(CleaveLeft + fiberSuffix) + "," +
                            CSVFormatHelper.ValidateCsvFormat(CleaveRight + fiberSuffix) + "," +
                                CSVFormatHelper.ValidateCsvFormat(Gap + fiberSuffix) + "," +
                                    CSVFormatHelper.ValidateCsvFormat(OffseClad + fiberSuffix) + ((i != 12) ? "," : "");
            }

            // The general titles end with a comma, and the fiber titles follow directly after it.
            string rsInfo = CSVFormatHelper.ValidateCsvFormat(Date) + "," +
                CSVFormatHelper.ValidateCsvFormat(Mode) + "," +
                    CSVFormatHelper.ValidateCsvFormat(Memo) + "," +
                        CSVFormatHelper.ValidateCsvFormat(Latitude) + "," +
                            CSVFormatHelper.ValidateCsvFormat(Longitude) + "," +
                                CSVFormatHelper.ValidateCsvFormat(FiberAngle) + "," +
                                    CSVFormatHelper.ValidateCsvFormat(OffsetCore) + "," +
                                         fdInfo;
            return rsInfo;
        }

    }
}
