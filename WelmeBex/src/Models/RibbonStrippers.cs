/*
 * Stores one row per stripper, where only Id and SerialNo are required; the other columns hold
 * names, pairing data, device settings, counters and maintenance values.
 */
using System;
using SQLite;

namespace WelmeBex.Models
{
    public class RibbonStrippers : BaseEntity
    {
        [AutoIncrement, PrimaryKey]
        public uint Id { get; set; }
        [NotNull]
        public string SerialNo { get; set; }
        public string NickName { get; set; }
        public string ModelName { get; set; }
        public string Address { get; set; }
        public string PairingPassword { get; set; }
        public uint PreheatMode { get; set; }
        public uint PreheatTemperatureLevel { get; set; }
        public uint PowerOffTime { get; set; }
        /// <summary>
        /// Because this is a byte, single bits can be changed with Utils.SetBit and Utils.UnsetBit,
        /// which return a new value that must be assigned back.
        /// </summary>
        public byte BuzzerFlags { get; set; }
        public uint HeatLevel { get; set; }
        public uint RegularCompletionTime { get; set; }
        public uint BuzzerVolume { get; set; }
        public string MacAddress { get; set; }
        public uint HeatTimeExtension { get; set; }
        public string Type { get; set; }
        public uint ArcCount { get; set; }
        public uint TotalCount { get; set; }
        public double LastAuthorizedMaintainance { get; set; }
        public double NextAuthorizedMaintainance { get; set; }
    }
}
