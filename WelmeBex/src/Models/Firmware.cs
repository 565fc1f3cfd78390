/*
 * Stores a firmware record with an auto-incremented Id; its version, date and size are kept as
 * text, next to the path of its data.
 */
using System;
using SQLite;

namespace WelmeBex.Models
{
    public class Firmware : BaseEntity
    {
        [PrimaryKey, AutoIncrement]
        public uint Id { get; set; }
        [NotNull]
        public string Version { get; set; }
        [NotNull]
        public string Date { get; set; }
        [NotNull]
        public string Size { get; set; }
        [NotNull]
        public string DataPath { get; set; }
    }
}
