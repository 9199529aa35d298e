/*
 * Pushes rows of several menu item tables, one row per timer tick, from the database reached
 * through cn.getConnection() to the one reached through cn.getConnectionServerUpload(), then flags
 * the pushed row at the source. Each tick handler disables its timer and reads the lowest-keyed
 * row for PageBase.BranchId whose ServerUpdate1 is 0. It bulk copies that row into a per-table
 * Z_Temp_ staging table on the upload side and merges it there, with an UPDATE for keys that
 * already exist and an INSERT for keys that don't. Only when those two statements together report
 * at least as many affected rows as were read does it copy the same row into the source's staging
 * table and set ServerUpdate1 to 1 there, so a failed push leaves the row to be read again on the
 * next tick. The column list and SET clause spliced into the SQL are string fields that the _Get
 * methods fill from the first cells of the first two result sets of Set_XMLdata1_TypeIUD, so a
 * handler needs its fields filled before it runs.
 */
#region

using System;
using System.Data.SqlClient;
using System.Data;
using System.ServiceProcess;
using System.Timers;
using System.Windows.Forms;
using System.Configuration.Install;
using System.Web;

#endregion

namespace TelvaRio {
    public partial class Service1 : ServiceBase {
        #region MenuItemMasterLog

        /// <summary>
        /// Runs one push-and-flag cycle for MenuItemMasterLog. The other tick handlers below follow
        /// the same steps and differ in table, key column, field and log section names.
        /// </summary>
        private void tmrMenuItemMasterLog_Tick(object sender, EventArgs e) {
            try {
                // Switching the timer off first keeps a new tick from starting while this cycle's
                // database work is still running; both the normal path and the outer catch switch
                // it back on.
                tmrMenuItemMasterLog.Enabled = false;
                // rowat adds up the rows affected by the UPDATE and the INSERT on the upload side.
                // It stays 0 if the upload phase throws before either statement completes, and
                // that later blocks flagging.
                int rowat = 0;
                var strQuery = "";

                using(var cnn = new SqlConnection(cn.getConnection()))
                using(var cmd = new SqlCommand())
                using(var sda = new SqlDataAdapter())
                using(var ds = new DataSet()) {
                    // TOP 1 with ORDER BY LogItemId picks the unsent row with the lowest LogItemId
                    // for this branch, so rows go up one per tick in key order.
                    // strMenuItemMasterLog1 is spliced in as the column list; only the branch id
                    // travels as a parameter.
                    strQuery = "SELECT TOP 1 " + strMenuItemMasterLog1 + " FROM MenuItemMasterLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY LogItemId";
                    if(cnn.State == ConnectionState.Open)
                        cnn.Close();
                    cnn.Open();
                    cmd.CommandText = strQuery;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.Connection = cnn;
                    sda.SelectCommand = cmd;
                    sda.Fill(ds);
                    cnn.Close();
                    // With no unsent row for the branch, Rows.Count is 0 and the upload and flag
                    // phases are skipped; the tick only re-enables the timer.
                    if(ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                        // Upload phase: stage, merge and clear on the connection from
                        // getConnectionServerUpload. An exception anywhere in it is logged with
                        // step code 2, and rowat keeps only what was added before the throw.
                        using(var cnUpload = new SqlConnection(cn.getConnectionServerUpload()))
                            using(var cmdUpload = new SqlCommand("", cnUpload))
                                try {
                                    cnUpload.Open();
                                    cmdUpload.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    // Clearing this branch's staging rows first means the merge
                                    // sees only the row copied in this tick. Without it, a row
                                    // left behind by an earlier tick that threw before its final
                                    // DELETE would be merged again and counted in rowat.
                                    cmdUpload.CommandText =
                                        "DELETE FROM Z_Temp_MenuItemMasterLog WHERE BranchId=@BranchId";
                                    cmdUpload.ExecuteNonQuery();
                                    // With no ColumnMappings, SqlBulkCopy pairs columns by
                                    // position, so the column order in strMenuItemMasterLog1 has
                                    // to line up with Z_Temp_MenuItemMasterLog. BulkCopyTimeout is
                                    // in seconds.
                                    using(
                                        var objSqlBulkCopy1 =
                                            new SqlBulkCopy(cnUpload) {
                                                BulkCopyTimeout = 60000,
                                                DestinationTableName = "Z_Temp_MenuItemMasterLog"
                                            }
                                    )
                                        try {
                                            // A failed bulk copy is logged as step 1 and
                                            // swallowed. The staging table then usually holds no
                                            // row for the branch, so both merge statements affect
                                            // 0 rows, rowat stays 0 and the source row is not
                                            // flagged.
                                            objSqlBulkCopy1.WriteToServer(ds.Tables[0]);
                                        }
                                        catch(Exception ex) {
                                            cn.write_Log("MenuItemMasterLog", "1",
                                                "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                    // CommandTimeout is in seconds and applies to the UPDATE,
                                    // INSERT and DELETE that run next on this command.
                                    cmdUpload.CommandTimeout = 60;
                                    // strMenuItemMasterLog2 supplies the SET clause, and the join
                                    // on LogItemId and BranchId limits the update to target rows
                                    // that already have the staged key. Example: if LogItemId 42
                                    // already exists on the target, this returns 1, the INSERT
                                    // below returns 0 and rowat is 1.
                                    strQuery = "UPDATE d1 SET " + strMenuItemMasterLog2 +
                                               " FROM MenuItemMasterLog d1 INNER JOIN Z_Temp_MenuItemMasterLog d2 ON d1.LogItemId=d2.LogItemId AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                    cmdUpload.CommandText = strQuery;
                                    rowat += cmdUpload.ExecuteNonQuery();

                                    // The INSERT copies the same column list from staging only
                                    // where no target row has that LogItemId and BranchId. Because
                                    // it runs after the UPDATE, a single staged row is either
                                    // updated or inserted. Example: for a new LogItemId 43 the
                                    // UPDATE returns 0 and this returns 1, so rowat is 1.
                                    strQuery = " INSERT INTO MenuItemMasterLog (" + strMenuItemMasterLog1 + ")";
                                    strQuery = strQuery + " SELECT " + strMenuItemMasterLog1;
                                    strQuery +=
                                        " FROM Z_Temp_MenuItemMasterLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT LogItemId,BranchId FROM MenuItemMasterLog tbl WHERE tbl.LogItemId=tb.LogItemId AND tbl.BranchId=tb.BranchId)";
                                    cmdUpload.CommandText = strQuery;
                                    rowat += cmdUpload.ExecuteNonQuery();

                                    // Removing the staged row leaves the upload staging table
                                    // empty for this branch until the next tick.
                                    strQuery =
                                        " ;DELETE FROM Z_Temp_MenuItemMasterLog WHERE BranchId=@BranchId";
                                    cmdUpload.CommandText = strQuery;
                                    cmdUpload.ExecuteNonQuery();
                                }
                                catch(Exception ex) {
                                    cn.write_Log("MenuItemMasterLog", "2",
                                        "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally {
                                    cnUpload.Close();
                                }
                        // The flag phase runs only when rowat is at least the number of rows read,
                        // which with TOP 1 means at least one affected row. With rowat at 0 the
                        // row keeps ServerUpdate1=0 and is selected again next tick.
                        if(rowat >= ds.Tables[0].Rows.Count)
                            using(var cnndown = new SqlConnection(cn.getConnection()))
                                using(var cmddown = new SqlCommand("", cnndown))
                                    try {
                                        // This connection comes from getConnection, the same one
                                        // the row was read from. The staging table and UPDATE
                                        // below therefore act on the source copy of
                                        // MenuItemMasterLog.
                                        cnndown.Open();
                                        cmddown.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmddown.CommandText =
                                            "DELETE FROM Z_Temp_MenuItemMasterLog WHERE BranchId=@BranchId";
                                        cmddown.ExecuteNonQuery();
                                        // The DataTable read at the top is bulk copied again, this
                                        // time into the source's staging table, so its key columns
                                        // can be joined against the source rows. A failure here is
                                        // logged as step 3.
                                        using(
                                            var objSqlBulkCopy2 =
                                                new SqlBulkCopy(cnndown) {
                                                    BulkCopyTimeout = 60000,
                                                    DestinationTableName = "Z_Temp_MenuItemMasterLog"
                                                }
                                        )
                                            try {
                                                // If this copy fails, the UPDATE below finds no
                                                // staged key and flags nothing. The row is then
                                                // pushed again on a later tick, where the UPDATE
                                                // branch of the merge picks it up.
                                                objSqlBulkCopy2.WriteToServer(ds.Tables[0]);
                                            }
                                            catch(Exception ex) {
                                                cn.write_Log("MenuItemMasterLog", "3",
                                                    "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                        cmddown.CommandTimeout = 60000; //command time OUT
                                        // Setting ServerUpdate1 to 1 takes the row out of the
                                        // SELECT at the top, so the next tick moves on to the next
                                        // LogItemId. The DELETE in the same batch clears the
                                        // source staging row.
                                        strQuery = "UPDATE d1 SET ServerUpdate1=1" +
                                                   " FROM MenuItemMasterLog d1 INNER JOIN Z_Temp_MenuItemMasterLog d2 ON d1.LogItemId=d2.LogItemId AND d1.BranchId=d2.BranchId;";
                                        strQuery += " ;DELETE FROM Z_Temp_MenuItemMasterLog WHERE BranchId=@BranchId";
                                        cmddown.CommandText = strQuery;
                                        cmddown.ExecuteNonQuery();
                                    }
                                    catch(Exception ex) {
                                        cn.write_Log("MenuItemMasterLog", "4",
                                            "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally {
                                        cnndown.Close();
                                    }
                    }
                }
                strQuery = null;
                tmrMenuItemMasterLog.Enabled = true;
            }
            catch(Exception ex) {
                // Anything thrown outside the inner try blocks, such as a failed open or Fill on
                // the source connection, is logged as step 5. The timer is still re-enabled, so
                // the cycle carries on at the next interval.
                cn.write_Log("MenuItemMasterLog", "5",
                    "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMenuItemMasterLog.Enabled = true;
            }
        }
        #endregion

        #region MenuitemMasterRateLog
        /// <summary>
        /// Loads the two SQL fragments for MenuitemMasterRateLog: the first cell of the first
        /// result set becomes strMenuitemMasterRateLog1 and the first cell of the second becomes
        /// strMenuitemMasterRateLog2. tmrMenuitemMasterRateLog_Tick splices both into its
        /// statements, so this has to run before that handler.
        /// </summary>
        private void tmrMenuitemMasterRateLog_Get() {
            using(var cnn = new SqlConnection(cn.getConnection()))
            using(var cmd = new SqlCommand())
            using(var sda = new SqlDataAdapter())
            using(var ds = new DataSet()) {
                // The table name is a literal inside the EXEC text, so the command carries no
                // parameters.
                const string strQuery = "EXEC Set_XMLdata1_TypeIUD 'MenuitemMasterRateLog'";
                if(cnn.State == ConnectionState.Open)
                    cnn.Close();
                cnn.Open();
                cmd.CommandText = strQuery;
                cmd.Connection = cnn;
                sda.SelectCommand = cmd;
                sda.Fill(ds);
                cnn.Close();

                // Only the number of result sets is checked before Tables[1] and each Rows[0] are
                // indexed directly. With no result set both fields keep their earlier values. An
                // empty first result set throws before either field is set. A missing second one
                // throws after strMenuitemMasterRateLog1 is already set. There is no catch here,
                // so the exception reaches the caller.
                if(ds.Tables.Count > 0) {
                    strMenuitemMasterRateLog1 = ds.Tables[0].Rows[0][0].ToString();
                    strMenuitemMasterRateLog2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        /// <summary>
        /// Same push-and-flag cycle as MenuItemMasterLog, keyed on LogID and BranchId and logged
        /// under MenuitemMasterRateLog with step codes 1 to 5.
        /// </summary>
        private void tmrMenuitemMasterRateLog_Tick(object sender, EventArgs e) {
            try {
                tmrMenuitemMasterRateLog.Enabled = false;
                int rowat = 0;
                var strQuery = "";

                using(var cnn = new SqlConnection(cn.getConnection()))
                using(var cmd = new SqlCommand())
                using(var sda = new SqlDataAdapter())
                using(var ds = new DataSet()) {
                    // ORDER BY LogID sends the unsent row with the lowest LogID for the branch
                    // first.
                    strQuery = "SELECT TOP 1 " + strMenuitemMasterRateLog1 + " FROM MenuitemMasterRateLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY LogID";
                    if (cnn.State == ConnectionState.Open)
                        cnn.Close();
                    cnn.Open();
                    cmd.CommandText = strQuery;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.Connection = cnn;
                    sda.SelectCommand = cmd;
                    sda.Fill(ds);
                    cnn.Close();

                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                        using (var cnUpload = new SqlConnection(cn.getConnectionServerUpload()))
                        using (var cmdUpload = new SqlCommand("", cnUpload))
                            try {
                                cnUpload.Open();
                                cmdUpload.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdUpload.CommandText =
                                    "DELETE FROM Z_Temp_MenuitemMasterRateLog WHERE BranchId=@BranchId";
                                cmdUpload.ExecuteNonQuery();
                                // strMenuitemMasterRateLog1 both selects the columns that are bulk
                                // copied here and names the INSERT columns below, so that one
                                // string fixes the column order for the staging table and for the
                                // target.
                                using (
                                    var objSqlBulkCopy1 =
                                        new SqlBulkCopy(cnUpload) {
                                            BulkCopyTimeout = 60000,
                                            DestinationTableName = "Z_Temp_MenuitemMasterRateLog"
                                        }
                                    )
                                    try {
                                        objSqlBulkCopy1.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception ex) {
                                        cn.write_Log("MenuitemMasterRateLog", "1",
                                            "***Error Found******" + ex + "******Error Found***");
                                    }
                                cmdUpload.CommandTimeout = 60;
                                // The branch filter sits on the staging side
                                // (d2.BranchId=@BranchId), and the BranchId equality in the join
                                // carries it to the target rows being updated.
                                strQuery =
                                    "UPDATE d1 SET " + strMenuitemMasterRateLog2 +
                                    " FROM MenuitemMasterRateLog d1 INNER JOIN Z_Temp_MenuitemMasterRateLog d2 ON d1.LogID=d2.LogID AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                cmdUpload.CommandText = strQuery;
                                rowat += cmdUpload.ExecuteNonQuery();

                                // NOT EXISTS on LogID and BranchId skips keys the UPDATE just
                                // matched. Example: a row with LogID 7 that is new to the target
                                // gives 0 from the UPDATE and 1 here, so rowat is 1 and passes the
                                // check below.
                                strQuery = " INSERT INTO MenuitemMasterRateLog (" + strMenuitemMasterRateLog1 + ")";
                                strQuery = strQuery + " SELECT " + strMenuitemMasterRateLog1;
                                strQuery += " FROM Z_Temp_MenuitemMasterRateLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT LogID,BranchId FROM MenuitemMasterRateLog tbl WHERE tbl.LogID=tb.LogID AND tbl.BranchId=tb.BranchId)";
                                cmdUpload.CommandText = strQuery;
                                rowat += cmdUpload.ExecuteNonQuery();

                                strQuery =
                                    " ;DELETE FROM Z_Temp_MenuitemMasterRateLog WHERE BranchId=@BranchId";
                                cmdUpload.CommandText = strQuery;
                                cmdUpload.ExecuteNonQuery();
                            }
                            catch (Exception ex) {
                                cn.write_Log("MenuitemMasterRateLog", "2",
                                  "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally {
                                cnUpload.Close();
                            }
                        // Example: if the upload connection cannot open, the catch logs step 2,
                        // rowat stays 0, 0 >= 1 is false and the row is left for the next tick.
                        if (rowat >= ds.Tables[0].Rows.Count)
                            using (var cnndown = new SqlConnection(cn.getConnection()))
                            using (var cmddown = new SqlCommand("", cnndown))
                                try {
                                    cnndown.Open();
                                    cmddown.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmddown.CommandText =
                                        "DELETE FROM Z_Temp_MenuitemMasterRateLog WHERE BranchId=@BranchId";
                                    cmddown.ExecuteNonQuery();
                                    using (
                                        var objSqlBulkCopy2 =
                                            new SqlBulkCopy(cnndown) {
                                                BulkCopyTimeout = 60000,
                                                DestinationTableName = "Z_Temp_MenuitemMasterRateLog"
                                            }
                                        )
                                        try {
                                            objSqlBulkCopy2.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception ex) {
                                            cn.write_Log("MenuitemMasterRateLog", "3",
                                                "***Error Found******" + ex + "******Error Found***");
                                        }
                                    // This value is in seconds and covers the flag UPDATE and
                                    // staging DELETE sent together below.
                                    cmddown.CommandTimeout = 60000; //command time OUT
                                    // The join flags each source row whose LogID and BranchId
                                    // match a row in the source staging table; here that is the
                                    // row copied in just above.
                                    strQuery = "UPDATE d1 SET ServerUpdate1=1" +
                                               " FROM MenuitemMasterRateLog d1 INNER JOIN Z_Temp_MenuitemMasterRateLog d2 ON d1.LogID=d2.LogID AND d1.BranchId=d2.BranchId;";
                                    strQuery += " ;DELETE FROM Z_Temp_MenuitemMasterRateLog WHERE BranchId=@BranchId";
                                    cmddown.CommandText = strQuery;
                                    cmddown.ExecuteNonQuery();
                                }
                                catch (Exception ex) {
                                    cn.write_Log("MenuitemMasterRateLog", "4",
                                        "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally {
                                    cnndown.Close();
                                }
                    }
                }
                strQuery = null;
                tmrMenuitemMasterRateLog.Enabled = true;
            }
            catch (Exception ex) {
                cn.write_Log("MenuitemMasterRateLog", "5",
                    "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMenuitemMasterRateLog.Enabled = true;
            }
        }
        #endregion

        #region MenuItemRateLog

        /// <summary>
        /// Same loader as tmrMenuitemMasterRateLog_Get with the same result set expectations. It
        /// passes 'MenuItemRateLog' and fills strMenuItemRateLog1 and strMenuItemRateLog2 for
        /// tmrMenuItemRateLog_Tick.
        /// </summary>
        private void tmrMenuItemRateLog_Get() {
            using(var cnn = new SqlConnection(cn.getConnection()))
            using(var cmd = new SqlCommand())
            using(var sda = new SqlDataAdapter())
            using(var ds = new DataSet()) {
                const string strQuery = "EXEC Set_XMLdata1_TypeIUD 'MenuItemRateLog'";
                if (cnn.State == ConnectionState.Open)
                    cnn.Close();
                cnn.Open();
                cmd.CommandText = strQuery;
                cmd.Connection = cnn;
                sda.SelectCommand = cmd;
                sda.Fill(ds);
                cnn.Close();

                if (ds.Tables.Count > 0) {
                    strMenuItemRateLog1 = ds.Tables[0].Rows[0][0].ToString();
                    strMenuItemRateLog2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }

        /// <summary>
        /// Push-and-flag cycle for MenuItemRateLog, keyed on LogId and BranchId and logged under
        /// MenuItemRateLog.
        /// </summary>
        private void tmrMenuItemRateLog_Tick(object sender, EventArgs e) {
            try {
                tmrMenuItemRateLog.Enabled = false;
                int rowat = 0;
                var strQuery = "";

                using(var cnn = new SqlConnection(cn.getConnection()))
                using(var cmd = new SqlCommand())
                using(var sda = new SqlDataAdapter())
                using(var ds = new DataSet()) {
                    //Get Data
                    strQuery = "SELECT TOP 1 " + strMenuItemRateLog1 + " FROM MenuItemRateLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY LogId";
                    if(cnn.State == ConnectionState.Open)
                        cnn.Close();
                    cnn.Open();
                    cmd.CommandText = strQuery;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.Connection = cnn;
                    sda.SelectCommand = cmd;
                    sda.Fill(ds);
                    cnn.Close();
                    // No row here means no MenuItemRateLog row for the branch has ServerUpdate1
                    // equal to 0, so nothing is sent this tick.
                    if(ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                        using(var cnUpload = new SqlConnection(cn.getConnectionServerUpload()))
                            using(var cmdUpload = new SqlCommand("", cnUpload))
                                try {
                                    cnUpload.Open();
                                    cmdUpload.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmdUpload.CommandText =
                                        "DELETE FROM Z_Temp_MenuItemRateLog WHERE BranchId=@BranchId";
                                    cmdUpload.ExecuteNonQuery();
                                    using(
                                        var objSqlBulkCopy1 =
                                            new SqlBulkCopy(cnUpload) {
                                                BulkCopyTimeout = 60000,
                                                DestinationTableName = "Z_Temp_MenuItemRateLog"
                                            }
                                    )
                                        try {
                                            objSqlBulkCopy1.WriteToServer(ds.Tables[0]);
                                        }
                                        catch(Exception ex) {
                                            cn.write_Log("MenuItemRateLog", "1",
                                                "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                    // The merge statements get 60 seconds each, while the bulk
                                    // copy above was given a BulkCopyTimeout of 60000 seconds.
                                    cmdUpload.CommandTimeout = 60;
                                    strQuery = "UPDATE d1 SET " + strMenuItemRateLog2 +
                                               " FROM MenuItemRateLog d1 INNER JOIN Z_Temp_MenuItemRateLog d2 ON d1.LogId=d2.LogId AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                    cmdUpload.CommandText = strQuery;
                                    // The UPDATE count is added first. With one staged row it is 1
                                    // when the LogId already exists on the target and 0 otherwise.
                                    rowat += cmdUpload.ExecuteNonQuery();

                                    strQuery = " INSERT INTO MenuItemRateLog (" + strMenuItemRateLog1 + ")";
                                    strQuery = strQuery + " SELECT " + strMenuItemRateLog1;
                                    strQuery +=
                                        " FROM Z_Temp_MenuItemRateLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT LogId,BranchId FROM MenuItemRateLog tbl WHERE tbl.LogId=tb.LogId AND tbl.BranchId=tb.BranchId)";
                                    cmdUpload.CommandText = strQuery;
                                    // The INSERT count completes rowat. For one staged row and a
                                    // target holding at most one row per LogId and BranchId, the
                                    // two counts sum to 1 whether the key was new or already
                                    // known.
                                    rowat += cmdUpload.ExecuteNonQuery();

                                    strQuery =
                                        " ;DELETE FROM Z_Temp_MenuItemRateLog WHERE BranchId=@BranchId";
                                    cmdUpload.CommandText = strQuery;
                                    cmdUpload.ExecuteNonQuery();
                                }
                                catch(Exception ex) {
                                    cn.write_Log("MenuItemRateLog", "2",
                                        "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally {
                                    cnUpload.Close();
                                }
                        // The keys flagged come from the DataTable read at the top of this tick,
                        // not from a fresh read of the source.
                        if(rowat >= ds.Tables[0].Rows.Count)
                            using(var cnndown = new SqlConnection(cn.getConnection()))
                                using(var cmddown = new SqlCommand("", cnndown))
                                    try {
                                        cnndown.Open();
                                        cmddown.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmddown.CommandText =
                                            "DELETE FROM Z_Temp_MenuItemRateLog WHERE BranchId=@BranchId";
                                        cmddown.ExecuteNonQuery();
                                        using(
                                            var objSqlBulkCopy2 =
                                                new SqlBulkCopy(cnndown) {
                                                    BulkCopyTimeout = 60000,
                                                    DestinationTableName = "Z_Temp_MenuItemRateLog"
                                                }
                                        )
                                            try {
                                                objSqlBulkCopy2.WriteToServer(ds.Tables[0]);
                                            }
                                            catch(Exception ex) {
                                                cn.write_Log("MenuItemRateLog", "3",
                                                    "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                        // 60000 seconds here, against 60 on the upload command.
                                        cmddown.CommandTimeout = 60000;
                                        strQuery = "UPDATE d1 SET ServerUpdate1=1" +
                                                   " FROM MenuItemRateLog d1 INNER JOIN Z_Temp_MenuItemRateLog d2 ON d1.LogId=d2.LogId AND d1.BranchId=d2.BranchId;";
                                        strQuery += " ;DELETE FROM Z_Temp_MenuItemRateLog WHERE BranchId=@BranchId";
                                        cmddown.CommandText = strQuery;
                                        // Once this batch succeeds, the row drops out of the
                                        // SELECT at the start of the next tick.
                                        cmddown.ExecuteNonQuery();
                                    }
                                    catch(Exception ex) {
                                        cn.write_Log("MenuItemRateLog", "4",
                                            "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally {
                                        cnndown.Close();
                                    }
                    }
                }
                strQuery = null;
                tmrMenuItemRateLog.Enabled = true;
            }
            catch(Exception ex) {
                cn.write_Log("MenuItemRateLog", "5",
                    "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMenuItemRateLog.Enabled = true;
            }
        }

        #endregion

        #region MenuItemSetting

        /// <summary>
        /// Loader for MenuItemSetting. It passes 'MenuItemSetting' to Set_XMLdata1_TypeIUD and
        /// fills strMenuItemSetting1 and strMenuItemSetting2 for tmrMenuItemSetting_Tick, with the
        /// same result set checks as the other loaders.
        /// </summary>
        private void tmrMenuItemSetting_Get() {
            using(var cnn = new SqlConnection(cn.getConnection()))
            using(var cmd = new SqlCommand())
            using(var sda = new SqlDataAdapter())
            using(var ds = new DataSet()) {
                const string strQuery = "EXEC Set_XMLdata1_TypeIUD 'MenuItemSetting'";
                if (cnn.State == ConnectionState.Open)
                    cnn.Close();
                cnn.Open();
                cmd.CommandText = strQuery;
                cmd.Connection = cnn;
                sda.SelectCommand = cmd;
                sda.Fill(ds);
                cnn.Close();

                if (ds.Tables.Count > 0) {
                    strMenuItemSetting1 = ds.Tables[0].Rows[0][0].ToString();
                    strMenuItemSetting2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }

        /// <summary>
        /// Push-and-flag cycle for MenuItemSetting, keyed on ID and BranchId instead of a log id
        /// and logged under MenuItemSetting.
        /// </summary>
        private void tmrMenuItemSetting_Tick(object sender, EventArgs e) {
            try {
                tmrMenuItemSetting.Enabled = false;
                int rowat = 0;
                var strQuery = "";

                using(var cnn = new SqlConnection(cn.getConnection()))
                using(var cmd = new SqlCommand())
                using(var sda = new SqlDataAdapter())
                using(var ds = new DataSet()) {
                    //Get Data
                    strQuery = "SELECT TOP 1 " + strMenuItemSetting1 + " FROM MenuItemSetting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                    if(cnn.State == ConnectionState.Open)
                        cnn.Close();
                    cnn.Open();
                    cmd.CommandText = strQuery;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.Connection = cnn;
                    sda.SelectCommand = cmd;
                    sda.Fill(ds);
                    cnn.Close();
                    // ORDER BY ID in the SELECT above sends settings rows one per tick in
                    // ascending ID order for the branch.
                    if(ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                        using(var cnUpload = new SqlConnection(cn.getConnectionServerUpload()))
                            using(var cmdUpload = new SqlCommand("", cnUpload))
                                try {
                                    cnUpload.Open();
                                    cmdUpload.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmdUpload.CommandText =
                                        "DELETE FROM Z_Temp_MenuItemSetting WHERE BranchId=@BranchId";
                                    cmdUpload.ExecuteNonQuery();
                                    using(
                                        var objSqlBulkCopy1 =
                                            new SqlBulkCopy(cnUpload) {
                                                BulkCopyTimeout = 60000,
                                                DestinationTableName = "Z_Temp_MenuItemSetting"
                                            }
                                    )
                                        try {
                                            objSqlBulkCopy1.WriteToServer(ds.Tables[0]);
                                        }
                                        catch(Exception ex) {
                                            cn.write_Log("MenuItemSetting", "1",
                                                "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                    cmdUpload.CommandTimeout = 60;
                                    // Applies the SET clause from strMenuItemSetting2 to target
                                    // rows that match the staged ID and BranchId.
                                    strQuery = "UPDATE d1 SET " + strMenuItemSetting2 +
                                               " FROM MenuItemSetting d1 INNER JOIN Z_Temp_MenuItemSetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                    cmdUpload.CommandText = strQuery;
                                    rowat += cmdUpload.ExecuteNonQuery();

                                    // strMenuItemSetting1 is both the target column list and the
                                    // select list, so Z_Temp_MenuItemSetting must carry every
                                    // column named in it.
                                    strQuery = " INSERT INTO MenuItemSetting (" + strMenuItemSetting1 + ")";
                                    strQuery = strQuery + " SELECT " + strMenuItemSetting1;
                                    strQuery +=
                                        " FROM Z_Temp_MenuItemSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM MenuItemSetting tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                    cmdUpload.CommandText = strQuery;
                                    rowat += cmdUpload.ExecuteNonQuery();

                                    strQuery =
                                        " ;DELETE FROM Z_Temp_MenuItemSetting WHERE BranchId=@BranchId";
                                    cmdUpload.CommandText = strQuery;
                                    cmdUpload.ExecuteNonQuery();
                                }
                                catch(Exception ex) {
                                    cn.write_Log("MenuItemSetting", "2",
                                        "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally {
                                    cnUpload.Close();
                                }
                        // Example: ID 5 is staged, the UPDATE returns 0 and the INSERT throws. The
                        // catch logs step 2, rowat is 0, 0 >= 1 is false, and ID 5 stays unsent
                        // for the next tick.
                        if(rowat >= ds.Tables[0].Rows.Count)
                            using(var cnndown = new SqlConnection(cn.getConnection()))
                                using(var cmddown = new SqlCommand("", cnndown))
                                    try {
                                        cnndown.Open();
                                        cmddown.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmddown.CommandText =
                                            "DELETE FROM Z_Temp_MenuItemSetting WHERE BranchId=@BranchId";
                                        cmddown.ExecuteNonQuery();
                                        using(
                                            var objSqlBulkCopy2 =
                                                new SqlBulkCopy(cnndown) {
                                                    BulkCopyTimeout = 60000,
                                                    DestinationTableName = "Z_Temp_MenuItemSetting"
                                                }
                                        )
                                            try {
                                                objSqlBulkCopy2.WriteToServer(ds.Tables[0]);
                                            }
                                            catch(Exception ex) {
                                                cn.write_Log("MenuItemSetting", "3",
                                                    "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                        cmddown.CommandTimeout = 60000;
                                        // Source rows are flagged by matching ID and BranchId
                                        // against the staged copy.
                                        strQuery = "UPDATE d1 SET ServerUpdate1=1" +
                                                   " FROM MenuItemSetting d1 INNER JOIN Z_Temp_MenuItemSetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                        strQuery += " ;DELETE FROM Z_Temp_MenuItemSetting WHERE BranchId=@BranchId";
                                        cmddown.CommandText = strQuery;
                                        cmddown.ExecuteNonQuery();
                                    }
                                    catch(Exception ex) {
                                        cn.write_Log("MenuItemSetting", "4",
                                            "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally {
                                        cnndown.Close();
                                    }
                    }
                }
                strQuery = null;
                // Re-enabling happens only after both using blocks have disposed their
                // connections, so the next interval starts once this cycle is fully over.
                tmrMenuItemSetting.Enabled = true;
            }
            catch(Exception ex) {
                cn.write_Log("MenuItemSetting", "5",
                    "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMenuItemSetting.Enabled = true;
            }
        }

        #endregion

        #region MenuItemSetting_Laundry

        /// <summary>
        /// Loads the fragments for MenuItemSetting_Laundry into strMenuItemSetting_Laundry1 and
        /// strMenuItemSetting_Laundry2, in the same way as the other loaders.
        /// </summary>
        private void tmrMenuItemSetting_Laundry_Get() {
            using(var cnn = new SqlConnection(cn.getConnection()))
            using(var cmd = new SqlCommand())
            using(var sda = new SqlDataAdapter())
            using(var ds = new DataSet()) {
                const string strQuery = "EXEC Set_XMLdata1_TypeIUD 'MenuItemSetting_Laundry'";
                if(cnn.State == ConnectionState.Open)
                    cnn.Close();
                cnn.Open();
                cmd.CommandText = strQuery;
                cmd.Connection = cnn;
                sda.SelectCommand = cmd;
                sda.Fill(ds);
                cnn.Close();

                // With no result set both fields keep their earlier values. With a first result
                // set but no second, only strMenuItemSetting_Laundry1 is updated before Tables[1]
                // throws to the caller.
                if(ds.Tables.Count > 0) {
                    strMenuItemSetting_Laundry1 = ds.Tables[0].Rows[0][0].ToString();
                    strMenuItemSetting_Laundry2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        #endregion
    }
}
