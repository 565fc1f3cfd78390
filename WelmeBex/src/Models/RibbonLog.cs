/*
 * Builds one CSV row from three text fields, each passed through CSVFormatHelper.ValidateCsvFormat
 * and joined with commas in the order date, heat level, completion time.
 */
using WelmeBex.Csv;

namespace WelmeBex.Models
{
    public class RibbonLog
    {
        public string LogDate { get; set; }
        public string HeatLevel { get; set; }
        public string RegularCompletionTime { get; set; }

        public override string ToString()
        {
            return CSVFormatHelper.ValidateCsvFormat(LogDate) + "," 
                + CSVFormatHelper.ValidateCsvFormat(HeatLevel) + "," 
                + CSVFormatHelper.ValidateCsvFormat(RegularCompletionTime);
        }
    }
}
