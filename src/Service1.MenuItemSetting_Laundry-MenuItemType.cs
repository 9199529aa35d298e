using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Data.SqlClient;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region MenuItemSetting_Laundry
        /// <summary>
        /// Runs one sync pass for MenuItemSetting_Laundry, using strMenuItemSetting_Laundry1 as the
        /// column list and strMenuItemSetting_Laundry2 as the SET list. Phase one pushes the row to
        /// the upload database. Phase two, gated on the affected-row count, flags the row in the
        /// source database. A row that fails at any point keeps ServerUpdate1=0, so a later tick
        /// selects it again, because the SELECT always takes the lowest pending key.
        /// </summary>
        private void tmrMenuItemSetting_Laundry_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is switched off for the whole pass. It is switched back on at the end
                // and also in the outer catch, so a slow pass is not overlapped by the next tick
                // and an exception does not leave polling stopped.
                tmrMenuItemSetting_Laundry.Enabled = false;
                // Sum of the rows affected by the upload-side UPDATE and INSERT. It stays 0 if
                // phase one fails before either statement runs, and a 0 blocks the flagging phase
                // below.
                int i = 0;

                string strSQL = "";

                // Source connection, used only to read the pending row. It is closed right after
                // Fill, and phase two opens a connection of its own.
                using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter adap = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY ID sends at most one row per tick: the
                                // pending row with the smallest ID for this branch. With IDs 7, 9
                                // and 12 pending, this tick sends 7, and 9 goes only after 7 has
                                // been flagged. The selected columns, and so the column order of
                                // the DataTable, are whatever strMenuItemSetting_Laundry1 holds.
                                strSQL = "SELECT TOP 1 "+ strMenuItemSetting_Laundry1 +" FROM MenuItemSetting_Laundry WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (Cn.State == ConnectionState.Open)
                                    Cn.Close();
                                Cn.Open();
                                com.CommandText = strSQL;
                                com.Connection = Cn;
                                // BranchId is passed as a value parameter. Table and column names
                                // are concatenated into the text, because SQL parameters can carry
                                // only values, not identifiers.
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adap.SelectCommand = com;
                                // Cn is already open, so Fill leaves it open afterwards; the
                                // explicit Close on the next line is what closes it.
                                adap.Fill(ds);
                                Cn.Close();

                                // When no row is pending, nothing is written anywhere and control
                                // goes straight to re-enabling the timer.
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Phase one runs against the upload database. Its try
                                        // catches every failure, so i keeps whatever was counted
                                        // before the failure and the gate below decides the
                                        // outcome.
                                        using (SqlConnection s = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand c = new SqlCommand("", s))
                                            {
                                                try
                                                {
                                                    s.Open();
                                                    // The single @BranchId parameter stays attached to
                                                    // c, so every command text set on c below can use it
                                                    // without adding it again.
                                                    c.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears only this branch's staging rows before the
                                                    // copy. Leftover rows from a pass that stopped
                                                    // part-way are therefore not merged again along with
                                                    // the new row, and other branches' staging rows are
                                                    // left alone.
                                                    c.CommandText = "DELETE FROM Z_Temp_MenuItemSetting_Laundry WHERE BranchId=@BranchId";
                                                    c.ExecuteNonQuery();

                                                    // No ColumnMappings are set, so SqlBulkCopy maps
                                                    // source columns to destination columns by position.
                                                    // The staging table's column order must match the
                                                    // order of the column list field.
                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(s))
                                                    {
                                                        try
                                                        {
                                                            // This timeout and CommandTimeout are both measured
                                                            // in seconds, so 60000 is about 16.7 hours; 0 would
                                                            // mean no limit.
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_MenuItemSetting_Laundry";
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A copy failure is logged as step 1 and not
                                                            // rethrown. The UPDATE and INSERT still run against
                                                            // a staging table with no row for this branch, each
                                                            // affects 0 rows, i stays 0, and the row is not
                                                            // flagged.
                                                            cn.write_Log("MenuItemSetting_Laundry", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }

                                                    // Applies only to the commands run after this line.
                                                    // The DELETE above ran with the default command
                                                    // timeout of 30 seconds.
                                                    c.CommandTimeout = 60;

                                                    // The SET list field is placed after UPDATE d1 SET,
                                                    // so it must be an assignment list written against
                                                    // the aliases d1 (the real table) and d2 (the
                                                    // staging table). Rows match on both ID and
                                                    // BranchId, and only this branch's staging rows take
                                                    // part.
                                                    strSQL = "UPDATE d1 SET "+ strMenuItemSetting_Laundry2 + " FROM MenuItemSetting_Laundry d1 INNER JOIN Z_Temp_MenuItemSetting_Laundry d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    
                                                    c.CommandText = strSQL;
                                                    // Counts rows that already existed on the upload
                                                    // side; for a row edited at the source this is 1.
                                                    i += c.ExecuteNonQuery();

                                                    // The same column list names both the INSERT target
                                                    // columns and the SELECT source columns, so every
                                                    // listed column must exist under that name in both
                                                    // the real table and the staging table.
                                                    strSQL = " INSERT INTO MenuItemSetting_Laundry ("+ strMenuItemSetting_Laundry1 + ")";
                                                    strSQL = strSQL + " SELECT " + strMenuItemSetting_Laundry1;
                                                    // NOT EXISTS on ID and BranchId inserts only staged
                                                    // rows that have no counterpart on the upload side.
                                                    strSQL = strSQL + " FROM Z_Temp_MenuItemSetting_Laundry tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM MenuItemSetting_Laundry tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";

                                                    c.CommandText = strSQL;
                                                    // The UPDATE runs before the INSERT so that each
                                                    // staged row is counted once: an existing row gives
                                                    // 1+0=1 and a new row gives 0+1=1. In the reverse
                                                    // order, a new row would be inserted and then also
                                                    // matched by the UPDATE, giving 2.
                                                    i += c.ExecuteNonQuery();

                                                    // Leaves no staging rows for this branch after a
                                                    // successful merge.
                                                    strSQL = " ;DELETE FROM Z_Temp_MenuItemSetting_Laundry WHERE BranchId=@BranchId";
                                                    c.CommandText = strSQL;
                                                    c.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 2 covers opening the upload connection, the
                                                    // first DELETE, the merge statements and the final
                                                    // DELETE. If only the final DELETE fails, i has
                                                    // already been counted, so the row is still flagged
                                                    // below.
                                                    cn.write_Log("MenuItemSetting_Laundry", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    s.Close();
                                                }
                                            }
                                        }

                                        // Gate for phase two. With one selected row, i must be at
                                        // least 1, so a row the upload side neither updated nor
                                        // inserted (i = 0) stays pending and is sent again on the
                                        // next tick. Because the test is >= rather than ==, higher
                                        // counts also pass, such as an UPDATE that hits two upload
                                        // rows sharing the same ID and BranchId.
                                        if (i >= ds.Tables[0].Rows.Count)
                                        {
                                            // Phase two reopens the source database. The flag is
                                            // set through a join with a staging table there too,
                                            // so the row is bulk-copied a second time, now into
                                            // the source side's Z_Temp_MenuItemSetting_Laundry.
                                            using (SqlConnection s = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand c = new SqlCommand("", s))
                                                {
                                                    try
                                                    {
                                                        s.Open();
                                                        c.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        // Same per-branch cleanup as on the upload side, so
                                                        // no rows this branch staged in an earlier pass
                                                        // remain.
                                                        c.CommandText = "DELETE FROM Z_Temp_MenuItemSetting_Laundry WHERE BranchId=@BranchId";
                                                        c.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(s))
                                                        {
                                                            try
                                                            {
                                                                sqlBulk.BulkCopyTimeout = 60000;
                                                                sqlBulk.DestinationTableName = "Z_Temp_MenuItemSetting_Laundry";
                                                                // Copies the same DataTable again. If this fails
                                                                // (step 3), the staging table has no row for this
                                                                // branch and the UPDATE below flags nothing. The row
                                                                // is then uploaded again on the next tick, where the
                                                                // upload-side UPDATE counts it instead of the
                                                                // INSERT.
                                                                sqlBulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("MenuItemSetting_Laundry", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlBulk.Close();
                                                            }
                                                        }

                                                        // This timeout covers the combined flag-and-cleanup
                                                        // batch below.
                                                        c.CommandTimeout = 60000;

                                                        // Sets ServerUpdate1=1 on every source row whose ID
                                                        // and BranchId match a staged row. The join on
                                                        // BranchId is this statement's only branch
                                                        // condition.
                                                        strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM MenuItemSetting_Laundry d1 INNER JOIN Z_Temp_MenuItemSetting_Laundry d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                        // Appended to the same batch, so the flag and the
                                                        // cleanup reach the server in one ExecuteNonQuery
                                                        // call; only this DELETE uses @BranchId.
                                                        strSQL = strSQL + " ;DELETE FROM Z_Temp_MenuItemSetting_Laundry WHERE BranchId=@BranchId";
                                                        c.CommandText = strSQL;
                                                        c.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Step 4. If the batch fails before the flag is
                                                        // written, the row keeps ServerUpdate1=0 and is
                                                        // selected again on the next tick.
                                                        cn.write_Log("MenuItemSetting_Laundry", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        s.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSQL = null;

                // Reached after a normal pass, including one where no row was pending.
                tmrMenuItemSetting_Laundry.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 catches failures outside the inner try blocks, such as the source SELECT
                // and Fill, and it also switches the timer back on.
                cn.write_Log("MenuItemSetting_Laundry", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMenuItemSetting_Laundry.Enabled = true;
            }
        }
        #endregion

        #region MenuItemSettingLog
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for MenuItemSettingLog and stores the first cell of its first
        /// two result sets in strMenuItemSettingLog1 and strMenuItemSettingLog2, which
        /// tmrMenuItemSettingLog_Tick reads on every pass. There is no try block here, so any
        /// exception goes to the caller.
        /// </summary>
        private void tmrMenuItemSettingLog_Get()
        {
            using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter adap = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // No @BranchId parameter here: the fragments are fetched per table,
                            // not per branch.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MenuItemSettingLog'";
                            if (Cn.State == ConnectionState.Open)
                                Cn.Close();
                            Cn.Open();
                            com.CommandText = strSQL;
                            com.Connection = Cn;
                            adap.SelectCommand = com;
                            adap.Fill(ds);
                            Cn.Close();
                            // Only the table count is checked before reading row 0 of both table 0
                            // and table 1. The procedure must therefore return at least two result
                            // sets, each with a row; otherwise an exception is thrown, possibly
                            // after the first field has already been updated. If no result set
                            // comes back at all, both fields keep their earlier values.
                            if (ds.Tables.Count > 0)
                            {
                                // Suffix 1 becomes the column list that the tick handler uses in
                                // its SELECT, in the INSERT column list and in the INSERT's
                                // SELECT.
                                strMenuItemSettingLog1 = ds.Tables[0].Rows[0][0].ToString();
                                // Suffix 2 becomes the SET list placed after UPDATE d1 SET.
                                strMenuItemSettingLog2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same two-phase pass as the MenuItemSetting_Laundry handler, applied to
        /// MenuItemSettingLog, whose key column is IDLog instead of ID. Every select, join and NOT
        /// EXISTS test here uses IDLog together with BranchId.
        /// </summary>
        private void tmrMenuItemSettingLog_Tick(object sender, EventArgs e)
        {
            try
            {
                // Same on/off bracketing as the other handlers: off here, on again at the end or
                // in the outer catch.
                tmrMenuItemSettingLog.Enabled = false;
                int i = 0;

                string strSQL = "";

                using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter adap = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // With IDLog 100 and 101 pending for this branch, 100 is sent
                                // first, and 101 waits until 100 has ServerUpdate1=1.
                                strSQL = "SELECT TOP 1 " + strMenuItemSettingLog1 + " FROM MenuItemSettingLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY IDLog";
                                if (Cn.State == ConnectionState.Open)
                                    Cn.Close();
                                Cn.Open();
                                com.CommandText = strSQL;
                                com.Connection = Cn;
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adap.SelectCommand = com;
                                adap.Fill(ds);
                                Cn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection s = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand c = new SqlCommand("", s))
                                            {
                                                try
                                                {
                                                    s.Open();
                                                    c.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Staging is per branch: only rows with this
                                                    // BranchId are removed.
                                                    c.CommandText = "DELETE FROM Z_Temp_MenuItemSettingLog WHERE BranchId=@BranchId";
                                                    c.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(s))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_MenuItemSettingLog";
                                                            // Positional column mapping again, so
                                                            // Z_Temp_MenuItemSettingLog must list its columns in
                                                            // the order of strMenuItemSettingLog1.
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("MenuItemSettingLog", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }

                                                    // 60 seconds, for the merge statements only.
                                                    c.CommandTimeout = 60;

                                                    // Matches on IDLog and BranchId;
                                                    // strMenuItemSettingLog2 must refer to the aliases
                                                    // d1 and d2.
                                                    strSQL = "UPDATE d1 SET " + strMenuItemSettingLog2 + " FROM MenuItemSettingLog d1 INNER JOIN Z_Temp_MenuItemSettingLog d2 ON d1.IDLog=d2.IDLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                    c.CommandText = strSQL;
                                                    i += c.ExecuteNonQuery();

                                                    strSQL = " INSERT INTO MenuItemSettingLog (" + strMenuItemSettingLog1 + ")";
                                                    strSQL = strSQL + " SELECT " + strMenuItemSettingLog1;
                                                    // A log row that already exists on the upload side
                                                    // was updated above and is skipped here.
                                                    strSQL = strSQL + " FROM Z_Temp_MenuItemSettingLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT IDLog,BranchId FROM MenuItemSettingLog tbl WHERE tbl.IDLog=tb.IDLog AND tbl.BranchId=tb.BranchId)";

                                                    c.CommandText = strSQL;
                                                    // For a log row that is new to the upload side, the
                                                    // UPDATE gives 0 and the INSERT gives 1, so i = 1.
                                                    i += c.ExecuteNonQuery();

                                                    strSQL = " ;DELETE FROM Z_Temp_MenuItemSettingLog WHERE BranchId=@BranchId";
                                                    c.CommandText = strSQL;
                                                    c.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 2 for this table. Whether i is 0 or 1 at this
                                                    // point depends on which statement failed.
                                                    cn.write_Log("MenuItemSettingLog", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    s.Close();
                                                }
                                            }
                                        }

                                        // i = 1 against 1 selected row passes; i = 0 does not.
                                        if (i >= ds.Tables[0].Rows.Count)
                                        {
                                            // The flag is written on the source side, through that
                                            // database's own staging table of the same name.
                                            using (SqlConnection s = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand c = new SqlCommand("", s))
                                                {
                                                    try
                                                    {
                                                        s.Open();
                                                        c.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        c.CommandText = "DELETE FROM Z_Temp_MenuItemSettingLog WHERE BranchId=@BranchId";
                                                        c.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(s))
                                                        {
                                                            try
                                                            {
                                                                sqlBulk.BulkCopyTimeout = 60000;
                                                                sqlBulk.DestinationTableName = "Z_Temp_MenuItemSettingLog";
                                                                // The source-side copy of the log row; if it fails,
                                                                // step 3 is logged and nothing is flagged.
                                                                sqlBulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("MenuItemSettingLog", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlBulk.Close();
                                                            }
                                                        }

                                                        c.CommandTimeout = 60000;

                                                        // Flags the source rows whose IDLog and BranchId
                                                        // match the staged row.
                                                        strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM MenuItemSettingLog d1 INNER JOIN Z_Temp_MenuItemSettingLog d2 ON d1.IDLog=d2.IDLog AND d1.BranchId=d2.BranchId;";
                                                        strSQL = strSQL + " ;DELETE FROM Z_Temp_MenuItemSettingLog WHERE BranchId=@BranchId";
                                                        c.CommandText = strSQL;
                                                        // The flag and the staging cleanup run as one batch.
                                                        c.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("MenuItemSettingLog", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        s.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSQL = null;

                tmrMenuItemSettingLog.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("MenuItemSettingLog", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Switched back on whether or not a row was sent.
                tmrMenuItemSettingLog.Enabled = true;
            }
        }
        #endregion

        #region MenuItemSettingUpdate
        /// <summary>
        /// Same as tmrMenuItemSettingLog_Get, but for MenuItemSettingUpdate: it fills
        /// strMenuItemSettingUpdate1 and strMenuItemSettingUpdate2 from the first cell of the
        /// procedure's first two result sets.
        /// </summary>
        private void tmrMenuItemSettingUpdate_Get()
        {
            using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter adap = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MenuItemSettingUpdate'";
                            if (Cn.State == ConnectionState.Open)
                                Cn.Close();
                            Cn.Open();
                            com.CommandText = strSQL;
                            com.Connection = Cn;
                            adap.SelectCommand = com;
                            adap.Fill(ds);
                            Cn.Close();
                            // If no result set comes back, the earlier fragments stay in the
                            // fields and the tick handler keeps using them.
                            if (ds.Tables.Count > 0)
                            {
                                strMenuItemSettingUpdate1 = ds.Tables[0].Rows[0][0].ToString();
                                strMenuItemSettingUpdate2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-phase pass for MenuItemSettingUpdate, keyed by ID and BranchId, with the same flow,
        /// step codes and gate as the MenuItemSetting_Laundry handler.
        /// </summary>
        private void tmrMenuItemSettingUpdate_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrMenuItemSettingUpdate.Enabled = false;
                int i = 0;

                string strSQL = "";

                using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter adap = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The pending test is ServerUpdate1=0. Once phase two sets the
                                // flag to 1, this query no longer selects that row.
                                strSQL = "SELECT TOP 1 " + strMenuItemSettingUpdate1 + " FROM MenuItemSettingUpdate WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (Cn.State == ConnectionState.Open)
                                    Cn.Close();
                                Cn.Open();
                                com.CommandText = strSQL;
                                com.Connection = Cn;
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adap.SelectCommand = com;
                                adap.Fill(ds);
                                Cn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection s = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand c = new SqlCommand("", s))
                                            {
                                                try
                                                {
                                                    s.Open();
                                                    c.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Upload-side staging cleanup for this branch, done
                                                    // before the copy.
                                                    c.CommandText = "DELETE FROM Z_Temp_MenuItemSettingUpdate WHERE BranchId=@BranchId";
                                                    c.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(s))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_MenuItemSettingUpdate";
                                                            // Copies the one selected row, by column position,
                                                            // into Z_Temp_MenuItemSettingUpdate.
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("MenuItemSettingUpdate", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }

                                                    c.CommandTimeout = 60;

                                                    // strMenuItemSettingUpdate2 supplies the SET list,
                                                    // and the WHERE clause limits the join to this
                                                    // branch's staged rows.
                                                    strSQL = "UPDATE d1 SET " + strMenuItemSettingUpdate2 + " FROM MenuItemSettingUpdate d1 INNER JOIN Z_Temp_MenuItemSettingUpdate d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                    c.CommandText = strSQL;
                                                    i += c.ExecuteNonQuery();

                                                    strSQL = " INSERT INTO MenuItemSettingUpdate (" + strMenuItemSettingUpdate1 + ")";
                                                    strSQL = strSQL + " SELECT " + strMenuItemSettingUpdate1;
                                                    // Inserts only when no row with the same ID and
                                                    // BranchId exists on the upload side.
                                                    strSQL = strSQL + " FROM Z_Temp_MenuItemSettingUpdate tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM MenuItemSettingUpdate tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";

                                                    c.CommandText = strSQL;
                                                    // For a single staged row, i is now 1 whether it was
                                                    // updated or inserted, and 0 if the staged row was
                                                    // missing.
                                                    i += c.ExecuteNonQuery();

                                                    strSQL = " ;DELETE FROM Z_Temp_MenuItemSettingUpdate WHERE BranchId=@BranchId";
                                                    c.CommandText = strSQL;
                                                    c.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("MenuItemSettingUpdate", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    s.Close();
                                                }
                                            }
                                        }

                                        // Zero affected rows, for example after a failed bulk copy
                                        // logged as step 1, skips flagging, and the same row is
                                        // tried again on the next tick.
                                        if (i >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection s = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand c = new SqlCommand("", s))
                                                {
                                                    try
                                                    {
                                                        s.Open();
                                                        c.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        c.CommandText = "DELETE FROM Z_Temp_MenuItemSettingUpdate WHERE BranchId=@BranchId";
                                                        c.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(s))
                                                        {
                                                            try
                                                            {
                                                                sqlBulk.BulkCopyTimeout = 60000;
                                                                sqlBulk.DestinationTableName = "Z_Temp_MenuItemSettingUpdate";
                                                                // Second copy of the same DataTable, this time into
                                                                // the source database's staging table.
                                                                sqlBulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("MenuItemSettingUpdate", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlBulk.Close();
                                                            }
                                                        }
                                                        c.CommandTimeout = 60000;

                                                        // Only source rows whose ID and BranchId appear in
                                                        // staging get ServerUpdate1=1.
                                                        strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM MenuItemSettingUpdate d1 INNER JOIN Z_Temp_MenuItemSettingUpdate d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                        strSQL = strSQL + " ;DELETE FROM Z_Temp_MenuItemSettingUpdate WHERE BranchId=@BranchId";
                                                        c.CommandText = strSQL;
                                                        c.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("MenuItemSettingUpdate", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        s.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSQL = null;

                tmrMenuItemSettingUpdate.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("MenuItemSettingUpdate", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Step 5 outer catch, which also switches the timer back on.
                tmrMenuItemSettingUpdate.Enabled = true;
            }
        }
        #endregion

        #region MenuItemsGroupSetting
        /// <summary>
        /// Fetches the column list and SET list for MenuItemsGroupSetting into
        /// strMenuItemsGroupSetting1 and strMenuItemsGroupSetting2, in the same way as the other
        /// _Get methods.
        /// </summary>
        private void tmrMenuItemsGroupSetting_Get()
        {
            using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter adap = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MenuItemsGroupSetting'";
                            if (Cn.State == ConnectionState.Open)
                                Cn.Close();
                            Cn.Open();
                            com.CommandText = strSQL;
                            com.Connection = Cn;
                            adap.SelectCommand = com;
                            adap.Fill(ds);
                            Cn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Both fields must be filled before tmrMenuItemsGroupSetting_Tick
                                // runs: its SELECT and INSERT are built from the first field and
                                // its UPDATE from the second.
                                strMenuItemsGroupSetting1 = ds.Tables[0].Rows[0][0].ToString();
                                strMenuItemsGroupSetting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-phase pass for MenuItemsGroupSetting, whose key column is MIGSId; every key test
        /// uses MIGSId together with BranchId.
        /// </summary>
        private void tmrMenuItemsGroupSetting_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrMenuItemsGroupSetting.Enabled = false;
                int i = 0;

                string strSQL = "";

                using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter adap = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the lowest pending MIGSId for this branch.
                                strSQL = "SELECT TOP 1 " + strMenuItemsGroupSetting1 + " FROM MenuItemsGroupSetting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY MIGSId";
                                if (Cn.State == ConnectionState.Open)
                                    Cn.Close();
                                Cn.Open();
                                com.CommandText = strSQL;
                                com.Connection = Cn;
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adap.SelectCommand = com;
                                adap.Fill(ds);
                                Cn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection s = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand c = new SqlCommand("", s))
                                            {
                                                try
                                                {
                                                    s.Open();
                                                    c.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Per-branch staging cleanup on the upload side.
                                                    c.CommandText = "DELETE FROM Z_Temp_MenuItemsGroupSetting WHERE BranchId=@BranchId";
                                                    c.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(s))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_MenuItemsGroupSetting";
                                                            // Positional copy into Z_Temp_MenuItemsGroupSetting.
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("MenuItemsGroupSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }

                                                    // The merge statements get a 60-second limit.
                                                    c.CommandTimeout = 60;

                                                    // Joins on MIGSId and BranchId, limited to this
                                                    // branch's staged rows.
                                                    strSQL = "UPDATE d1 SET " + strMenuItemsGroupSetting2 + " FROM MenuItemsGroupSetting d1 INNER JOIN Z_Temp_MenuItemsGroupSetting d2 ON d1.MIGSId=d2.MIGSId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                    c.CommandText = strSQL;
                                                    i += c.ExecuteNonQuery();

                                                    strSQL = " INSERT INTO MenuItemsGroupSetting (" + strMenuItemsGroupSetting1 + ")";
                                                    strSQL = strSQL + " SELECT " + strMenuItemsGroupSetting1;
                                                    // NOT EXISTS on MIGSId and BranchId keeps an
                                                    // existing group setting from being inserted a
                                                    // second time.
                                                    strSQL = strSQL + " FROM Z_Temp_MenuItemsGroupSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MIGSId,BranchId FROM MenuItemsGroupSetting tbl WHERE tbl.MIGSId=tb.MIGSId AND tbl.BranchId=tb.BranchId)";

                                                    c.CommandText = strSQL;
                                                    // Existing row: 1+0. New row: 0+1. Staged row
                                                    // missing: 0+0, which fails the gate below.
                                                    i += c.ExecuteNonQuery();

                                                    strSQL = " ;DELETE FROM Z_Temp_MenuItemsGroupSetting WHERE BranchId=@BranchId";
                                                    c.CommandText = strSQL;
                                                    c.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 2 for this table.
                                                    cn.write_Log("MenuItemsGroupSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    s.Close();
                                                }
                                            }
                                        }

                                        // Flags the row only when the upload side took it.
                                        if (i >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection s = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand c = new SqlCommand("", s))
                                                {
                                                    try
                                                    {
                                                        s.Open();
                                                        c.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        c.CommandText = "DELETE FROM Z_Temp_MenuItemsGroupSetting WHERE BranchId=@BranchId";
                                                        c.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(s))
                                                        {
                                                            try
                                                            {
                                                                sqlBulk.BulkCopyTimeout = 60000;
                                                                sqlBulk.DestinationTableName = "Z_Temp_MenuItemsGroupSetting";
                                                                // Stages the row on the source side so the flag
                                                                // UPDATE can join against it.
                                                                sqlBulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("MenuItemsGroupSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlBulk.Close();
                                                            }
                                                        }

                                                        c.CommandTimeout = 60000;

                                                        // Flags the source rows whose MIGSId and BranchId
                                                        // match a staged row.
                                                        strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM MenuItemsGroupSetting d1 INNER JOIN Z_Temp_MenuItemsGroupSetting d2 ON d1.MIGSId=d2.MIGSId AND d1.BranchId=d2.BranchId;";
                                                        strSQL = strSQL + " ;DELETE FROM Z_Temp_MenuItemsGroupSetting WHERE BranchId=@BranchId";
                                                        c.CommandText = strSQL;
                                                        // One call runs both the flag and the staging
                                                        // cleanup.
                                                        c.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("MenuItemsGroupSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        s.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSQL = null;

                tmrMenuItemsGroupSetting.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("MenuItemsGroupSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Switching the timer back on here keeps polling alive after a step 5 failure.
                tmrMenuItemsGroupSetting.Enabled = true;
            }
        }
        #endregion

        #region MenuItemType
        /// <summary>
        /// Fetches the two fragments for MenuItemType into strMenuItemType1 and strMenuItemType2,
        /// using the same procedure and the same first-cell reads as the other _Get methods.
        /// </summary>
        private void tmrMenuItemType_Get()
        {
            using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter adap = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name passed to the procedure is the only part of this text
                            // that differs between the _Get methods.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MenuItemType'";
                            if (Cn.State == ConnectionState.Open)
                                Cn.Close();
                            Cn.Open();
                            com.CommandText = strSQL;
                            com.Connection = Cn;
                            adap.SelectCommand = com;
                            adap.Fill(ds);
                            Cn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Column list for MenuItemType, taken from the first result set.
                                strMenuItemType1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET list for MenuItemType, taken from the second result set.
                                strMenuItemType2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
