/*
 * Stores one row per export, keyed by TimeStamp, so two exports with equal timestamps collide;
 * NickName is the only column allowed to be null.
 */
using SQLite;

namespace WelmeBex.Models
{
    public class ExportHistories : BaseEntity
    {
        [NotNull, PrimaryKey]
        public double TimeStamp { get; set; }
        [NotNull]
        public string Destination { get; set; }
        [NotNull]
        public string LogsPath { get; set; }
        [NotNull]
        public string ModelName { get; set; }
        public string NickName { get; set; }
        [NotNull]
        public string SerialNo { get; set; }
    }
}
