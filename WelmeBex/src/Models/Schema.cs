/*
 * Stores one row with a schema version number plus the BaseEntity timestamps.
 */
using System;
using SQLite;

namespace WelmeBex.Models
{
    public class Schema : BaseEntity
    {
        public uint Version { get; set; }
    }
}
