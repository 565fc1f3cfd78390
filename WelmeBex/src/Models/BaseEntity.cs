/*
 * Gives every stored model subclass non-null creation and update timestamp columns.
 */
using System;
using SQLite;

namespace WelmeBex.Models
{
    public class BaseEntity
    {
        [NotNull]
        public DateTime Created_At { get; set; }
        [NotNull]
        public DateTime Updated_At { get; set; }
    }
}
