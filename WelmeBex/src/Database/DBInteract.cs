/*
 * Stores the app's devices, settings and logs in SQLite. The constructor creates each table and
 * gives untyped ribbon stripper rows a type, and after that each entity has its own Add, Update,
 * Delete and Get methods over the same connection. Single-entity writes go through three private
 * helpers that skip null entities and take the shared static lock, while queries and bulk deletes
 * take the lock themselves. Fusion splicer reads rebuild each Fibers array from its stored JSON
 * text, and single-row lookups return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeBex.Models;
using WelmeBex.Csv;
using WelmeBex.Utils;
using Newtonsoft.Json;
using SQLite;

namespace WelmeBex.Database
{
    /// <summary>
    /// Wraps the shared SQLite connection; every access is serialized through one static lock
    /// across all instances.
    /// </summary>
    public class DBInteract
    {
        /// <summary>
        /// Each public method takes this lock for its own connection calls, so a method that makes
        /// two calls releases it between them.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Set once by the constructor and never replaced or closed here; the caller that passed it
        /// in owns its lifetime.
        /// </summary>
        private SQLiteConnection _Connection;

        /// <summary>
        /// No other method can run on this instance before the tables are created here. The
        /// connection is not null-checked, so a null connection throws at the first CreateTable.
        /// </summary>
        public DBInteract(SQLiteConnection connection)
        {
            _Connection = connection;
            // CreateTable adds missing tables and columns, so this runs safely on every start.
            _Connection.CreateTable<Schema>();
            _Connection.CreateTable<RibbonStrippers>();
            _Connection.CreateTable<HeatConditions>();
            _Connection.CreateTable<RibbonStripperLogs>();
            _Connection.CreateTable<ExportHistories>();
            _Connection.CreateTable<Firmware>();
            _Connection.CreateTable<FusionSplicerLog> ();
            _Connection.CreateTable<CleaverLog> ();

            // Runs after the tables exist; rows saved without a Type become 'RS' so filtering by
            // type still finds them.
            UpdateRibbonStripperDefaultType();
        }

        /// <summary>
        /// The table is chosen from the entity's runtime type, so a RibbonStrippers object passed
        /// as BaseEntity still goes to the RibbonStrippers table.
        /// </summary>
        private void InserBaseEntity(BaseEntity baseEntity)
        {
            // A null entity is ignored rather than passed to SQLite.
            if (baseEntity == null) return;
            lock (locker) _Connection.Insert(baseEntity);
        }

        /// <summary>
        /// Update and Delete find the row by the entity's primary key, so the entity must carry the
        /// key of a stored row.
        /// </summary>
        private void UpdateBaseEntity(BaseEntity baseEntity)
        {
            if (baseEntity == null) return;
            lock (locker) _Connection.Update(baseEntity);
        }

        private void DeleteBaseEntity(BaseEntity baseEntity)
        {
            if (baseEntity == null) return;
            lock (locker) _Connection.Delete(baseEntity);
        }

        /*****************Schema ***********/
        public void AddSchema(Schema schema)
        {
            // Read outside the lock because GetSchemas takes the lock itself; the lock object is
            // reentrant for the same thread anyway.
            var schemaList = GetSchemas();
            lock (locker)
            {
                // A null or empty list leads to an insert, and a non-empty one to an update. For
                // example, saving Version 1 on a new database inserts one row, and saving Version
                // 2 later changes that row to 2.
                if (schemaList != null && schemaList.Count > 0)
                {
                    // Only one schema row is kept; later versions overwrite it in place instead of
                    // adding rows.
                    _Connection.Execute("UPDATE SCHEMA SET Version = ?", schema.Version);
                }
                else
                {
                    InserBaseEntity(schema);
                }
            }
        }

        public List<Schema> GetSchemas()
        {
            List<Schema> schema;
            // Returns every row. There is at most one row as long as rows are added only through
            // AddSchema.
            lock (locker) schema = _Connection.Query<Schema>("SELECT * FROM [Schema]");
            return schema;
        }

        /*****************Ribbon Stripper ***********/
        public void AddRibbonStripper(RibbonStrippers rs)
        {
            // Created_At is always reset on insert, while a preset Updated_At is kept.
            rs.Created_At = DateTime.Now;
            // DateTime.MinValue is the default of an unset DateTime, so this tells a new object
            // apart from one whose Updated_At the caller has already filled in.
            if (rs.Updated_At == DateTime.MinValue)
                rs.Updated_At = DateTime.Now;
            InserBaseEntity(rs);
        }

        public void UpdateRibbonStripper(RibbonStrippers rs)
        {
            // Every update stamps the current local time and overwrites any Updated_At the caller
            // set.
            rs.Updated_At = DateTime.Now;
            UpdateBaseEntity(rs);
        }

        /// <summary>
        /// rs must not be null, because rs.Id is read before DeleteBaseEntity's null check. The two
        /// deletes each take the lock on their own, not as one unit.
        /// </summary>
        public void DeleteRibbonStripper(RibbonStrippers rs)
        {
            // Its logs are removed first so none are left pointing to a deleted stripper.
            DeleteRibbonStripperLogsByRsID((int)rs.Id);
            DeleteBaseEntity(rs);
        }

        public RibbonStrippers GetRibbonStripper(string address)
        {
            lock (locker)
            {
                // The address is bound as a parameter, so quote characters in it need no escaping.
                var rsMode = _Connection.Query<RibbonStrippers>("SELECT * FROM [RibbonStrippers] WHERE Address = ?", address);
                // When several strippers share the address, only the first is returned.
                if (rsMode == null || rsMode.Count <= 0) return null;
                return rsMode.FirstOrDefault();
            }
        }

        /// <summary>
        /// Only rows whose Type text equals the enum member's name match, so rows given the default
        /// 'RS' are found only through a member named exactly RS.
        /// </summary>
        public List<RibbonStrippers> GetRibbonStrippers(Constants.DeviceType type)
        {
            List<RibbonStrippers> rs = null;
            lock (locker)
            {
                // The enum is matched by its name text, the same form the default-type update
                // writes.
                rs = _Connection.Query<RibbonStrippers>("SELECT * FROM [RibbonStrippers] WHERE Type = ?", type.ToString());
            }
            return rs;
        }

        /// <summary>
        /// It is public and also runs from the constructor. Calling it again does nothing harmful
        /// because it only touches rows whose Type is still NULL.
        /// </summary>
        public int UpdateRibbonStripperDefaultType()
        {
            int updateSuccess;
            lock (locker)
            {
                // Returns the number of rows changed; zero when every row already has a type.
                updateSuccess = _Connection.Execute("UPDATE [RibbonStrippers] SET Type = 'RS' WHERE Type IS NULL");
            }
            return updateSuccess;
        }
        /***************************************/

        /***************** Ribbon Stripper Log***********/

        public void AddRibbonStripperLogs(RibbonStripperLogs rsLogs)
        {
            InserBaseEntity(rsLogs);
        }

        public void UpdateRibbonStripperLogs(RibbonStripperLogs rsLogs)
        {
            UpdateBaseEntity(rsLogs);
        }

        public void DeleteRibbonStripperLogs(RibbonStripperLogs rsLogs)
        {
            DeleteBaseEntity(rsLogs);
        }

        /// <summary>
        /// All logs of one stripper go in a single statement. Nothing is returned, so the caller
        /// cannot tell whether any rows matched.
        /// </summary>
        public void DeleteRibbonStripperLogsByRsID(int rsId)
        {
            lock (locker) _Connection.Execute("DELETE FROM [RibbonStripperLogs] WHERE RibbonStripperId = ?", rsId);
        }

        /// <summary>
        /// Removes every row but keeps the table, so later inserts need no CreateTable call.
        /// </summary>
        public void DeleteAllRibbonStripperLogs()
        {
            lock (locker) _Connection.DeleteAll<RibbonStripperLogs>();
        }

        public List<RibbonStripperLogs> GetRibbonStrippersLogs()
        {
            List<RibbonStripperLogs> rsLogs = null;
            lock (locker)
            {
                rsLogs = _Connection.Query<RibbonStripperLogs>("SELECT * FROM [RibbonStripperLogs]");
            }
            return rsLogs;
        }

        /// <summary>
        /// rsID is a uint here, but DeleteRibbonStripperLogsByRsID takes an int. Both are bound as
        /// parameters against the same RibbonStripperId column.
        /// </summary>
        public List<RibbonStripperLogs> GetRibbonStrippersLogsWithID(uint rsID)
        {
            List<RibbonStripperLogs> rsLogs = null;
            lock (locker)
            {
                rsLogs = _Connection.Query<RibbonStripperLogs>("SELECT * FROM [RibbonStripperLogs] WHERE RibbonStripperId = ?", rsID);
            }
            return rsLogs;
        }

        /*****************Fusion Spliter Log ***********/

        public void AddFusionSplicerLog(FusionSplicerLog fsLog)
        {
            InserBaseEntity(fsLog);
        }

        public void UpdateFusionSplicerLog(FusionSplicerLog fsLog)
        {
            UpdateBaseEntity(fsLog);
        }

        public void DeleteFusionSplicerLog(FusionSplicerLog fsLog)
        {
            DeleteBaseEntity(fsLog);
        }

        public void DeleteFusionSplicerLogByID(int id)
        {
            lock (locker) _Connection.Execute("DELETE FROM [FusionSplicerLog] WHERE Id = ?", id);
        }

        public void DeleteAllFusionSplicerLog()
        {
            lock (locker) _Connection.DeleteAll<FusionSplicerLog>();
        }

        public List<FusionSplicerLog> GetFusionSplicerLogs()
        {
            List<FusionSplicerLog> fsLogs;
            lock (locker)
            {
                // string.Format with no arguments returns the query text unchanged.
                fsLogs = _Connection.Query<FusionSplicerLog>(string.Format("SELECT * FROM [FusionSplicerLog]"));
                // Fibers stays null for rows with no FibersString, so callers must check before
                // ToString.
                for (int i = 0; i < fsLogs.Count(); i++)
                {
                    if (fsLogs[i].FibersString != null)
                    {
                        // Malformed JSON makes DeserializeObject throw. The lock statement still
                        // releases the lock, but the whole list is lost, not just one row.
                        fsLogs[i].Fibers = JsonConvert.DeserializeObject<Fiber[]>(fsLogs[i].FibersString);
                    }
                }
            }
            return fsLogs;
        }

        public FusionSplicerLog GetFusionSplicerLog(uint id)
        {
            lock (locker)
            {
                // Ids are uint in the lookups but int in DeleteFusionSplicerLogByID.
                var fsLogs = _Connection.Query<FusionSplicerLog>("SELECT * FROM [FusionSplicerLog] WHERE Id = ?", id);
                if (fsLogs != null && fsLogs.Count > 0)
                {
                    FusionSplicerLog fsLog = fsLogs.FirstOrDefault();
                    // FirstOrDefault cannot be null here because the count was checked above.
                    if (fsLog.FibersString != null)
                    {
                        // This is the same JSON rebuild as in GetFusionSplicerLogs, so a single
                        // read and a list read fill Fibers the same way.
                        fsLog.Fibers = JsonConvert.DeserializeObject<Fiber[]>(fsLog.FibersString);
                    }
                    return fsLog;
                }
            }
            return null;
        }

        /*****************Cleaver Log ***********/
        public void AddCleaverLog(CleaverLog ctLog)
        {
            InserBaseEntity(ctLog);
        }

        public void UpdateCleaverLog(CleaverLog ctLog)
        {
            UpdateBaseEntity(ctLog);
        }

        public void DeleteCleaverLog(CleaverLog ctLog)
        {
            DeleteBaseEntity(ctLog);
        }

        public void DeleteCleaverLogByID(int id)
        {
            lock (locker) _Connection.Execute("DELETE FROM [CleaverLog] WHERE Id = ?", id);
        }

        public void DeleteAllCleaverLog()
        {
            lock (locker) _Connection.DeleteAll<CleaverLog>();
        }

        public List<CleaverLog> GetCleaverLogs()
        {
            List<CleaverLog> ctLogs;
            lock (locker)
            {
                // Unlike fusion splicer logs, cleaver logs are returned straight from the query
                // with nothing filled in afterwards.
                ctLogs = _Connection.Query<CleaverLog>(string.Format("SELECT * FROM [CleaverLog]"));
            }
            return ctLogs;
        }

        public CleaverLog GetCleaverLog(uint  id)
        {
            lock (locker)
            {
                var ctLog = _Connection.Query<CleaverLog>("SELECT * FROM [CleaverLog] WHERE Id = ?", id);
                // An empty result returns null after the lock is released.
                if (ctLog != null && ctLog.Count > 0)
                {
                    return ctLog.FirstOrDefault();
                }
            }
            return null;
        }

        /*****************Heat Condition ***********/
        public void AddHeatCondition(HeatConditions heatcondition)
        {
            // No timestamps are set here, so Created_At, which GetHeatConditions sorts on, is
            // whatever the caller put on the object.
            InserBaseEntity(heatcondition);
        }

        public void UpdateHeatCondition(HeatConditions heatcondition)
        {
            UpdateBaseEntity(heatcondition);
        }

        public void DeleteHeatCondition(HeatConditions heatcondition)
        {
            DeleteBaseEntity(heatcondition);
        }

        public List<HeatConditions> GetHeatConditions()
        {
            List<HeatConditions> result;
            lock (locker)
            {
                // Newest first.
                result = _Connection.Query<HeatConditions>("SELECT * FROM [HeatConditions] ORDER BY Created_At DESC");
            }
            return result;
        }

        /***************** Export History ***********/
        public void AddExportHistory(ExportHistories export)
        {
            // Like heat conditions, export history rows are stored with no timestamps added here.
            InserBaseEntity(export);
        }

        public void UpdateExportHistory(ExportHistories export)
        {
            UpdateBaseEntity(export);
        }

        public void DeleteExportHistory(ExportHistories export)
        {
            DeleteBaseEntity(export);
        }

        public void DeleteAllExportHistory()
        {
            lock (locker) _Connection.DeleteAll<ExportHistories>();
        }

        public List<ExportHistories> GetExportHistories()
        {
            List<ExportHistories> histories;
            lock (locker)
            {
                // With no ORDER BY, rows come back in whatever order SQLite returns them.
                histories = _Connection.Query<ExportHistories>("SELECT * FROM [ExportHistories]");
            }
            return histories;
        }

        /*****************Firmware ***********/
        public void AddFirmware(Firmware firmware)
        {
            this.InserBaseEntity(firmware);
        }

        public void UpdateFirmware(Firmware firmware)
        {
            this.UpdateBaseEntity(firmware);
        }

        public void DeleteFirmware(Firmware firmware)
        {
            this.DeleteBaseEntity(firmware);
        }

        public List<Firmware> GetFirmware()
        {
            List<Firmware> result;
            lock (locker)
            {
                // Returns every firmware row, unordered, as a new list from the query.
                result = this._Connection.Query<Firmware>("SELECT * FROM [Firmware]");
            }
            return result;
        }
    }
}
