/*
 * Stores a heat preset under an auto-incremented Id; the constants supply a default level,
 * completion time and title, and no column may be null.
 */
using SQLite;

namespace WelmeBex.Models
{
    public class HeatConditions : BaseEntity
    {
        public const int DEFAULT_HEAT_LEVEL = 4;
        public const int DEFAULT_REGULAR_COMPLETE_TIME = 6;
        public const string DEFAULT_TITLE = "No Title";

        [PrimaryKey, AutoIncrement]
        public uint Id { get; set; }
        [NotNull]
        public string Title { get; set; }
        [NotNull]
        public uint HeatLevel { get; set; }
        [NotNull]
        public uint RegularCompletionTime { get; set; }
    }
}
