/*
 * Stores a log entry that carries a stripper's number, kept in SQLite and written out as a
 * three-field CSV row.
 */
using System;
using SQLite;

using WelmeBex.Csv;

namespace WelmeBex.Models
{
    public class RibbonStripperLogs : BaseEntity
    {
        [AutoIncrement, PrimaryKey]
        public uint Id { get; set; }
        [NotNull]
        public DateTime LogDate { get; set; }
        [NotNull]
        public uint HeatLevel { get; set; }
        /// <summary>
        /// HeatLevel is stored zero-based and shown one-based: a stored 0 displays as 1, and a
        /// stored 4 as 5.
        /// </summary>
        public int HeatLevelDisplay
        {
            get
            {
                return (int)HeatLevel + 1;
            }
        }
        [NotNull]
        public uint RegularCompletionTime { get; set; }
        /// <summary>
        /// This is a plain number column; nothing in this class checks that it matches a stored
        /// stripper row.
        /// </summary>
        [NotNull]
        public uint RibbonStripperId { get; set; }

        public override string ToString()
        {
            // Writes the display level, as the log list shows it. LogDate uses the current culture's
            // format.
            return CSVFormatHelper.ValidateCsvFormat(LogDate.ToString()) + "," + CSVFormatHelper.ValidateCsvFormat(HeatLevelDisplay.ToString()) + "," + CSVFormatHelper.ValidateCsvFormat(RegularCompletionTime.ToString());
        }
    }
}
