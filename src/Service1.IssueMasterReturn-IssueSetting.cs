/*
 * Copies rows, one per timer tick, from local tables to an upload server and then flags each sent
 * row locally. Each `_Get` method runs the `Set_XMLdata1_TypeIUD` procedure for one table name. It
 * stores two strings in fields: a column list and an UPDATE SET clause. Each `_Tick` handler
 * splices those strings into its SQL, so the matching `_Get` has to fill them before the first
 * tick. A tick reads the oldest row for `PageBase.BranchId` with `ServerUpdate1=0` and bulk-copies
 * it into a `Z_Temp_` staging table on the server. It updates or inserts the real server row from
 * that staging table, and only if enough rows were affected does it stage the row locally and set
 * `ServerUpdate1=1`.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {

        #region "IssueMasterReturn"
        /// <summary>
        /// Uploads the lowest pending `IssueReturnID` for this branch. The row is flagged locally
        /// only when the server UPDATE plus INSERT affected at least as many rows as were read. If
        /// the upload fails, the row keeps `ServerUpdate1=0`, so the next tick picks the same row
        /// and retries it.
        /// </summary>
        private void tmrIssueMasterReturn_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is switched off for the whole run so a slow upload cannot overlap with
                // the next tick; both exits below switch it back on.
                tmrIssueMasterReturn.Enabled = false;
                // Sums the rows affected by the server UPDATE and INSERT. Example: a row already
                // on the server gives 1+0, a new row gives 0+1; either way 1, which passes the
                // check against the single row read.
                int ins_upd = 0;
                string strSql = "";
                using (SqlConnection Con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand Cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds = new System.Data.DataSet())
                            {
                                // `TOP 1` with `ORDER BY IssueReturnID` makes each tick move at
                                // most one row, oldest key first. `strIssueMasterReturn1` supplies
                                // the column list, so the `DataTable` columns come out in that
                                // order.
                                strSql = "SELECT TOP 1 " + strIssueMasterReturn1 + " FROM IssueMasterReturn WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY IssueReturnID";
                                if (Con.State == System.Data.ConnectionState.Open) Con.Close();
                                Con.Open();
                                Cmd.CommandText = strSql;
                                Cmd.Connection = Con;
                                // The branch id is bound as a parameter rather than spliced into
                                // the text; every statement in this handler that names `@BranchId`
                                // gets it this way.
                                Cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = Cmd;
                                da.Fill(ds);
                                // The `DataSet` keeps the rows after the connection closes, so the
                                // local connection is released before the slower server work
                                // starts.
                                Con.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // With no pending row for this branch, the handler does
                                    // nothing and simply re-enables the timer.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        #region "upload Data to Server" 
                                        // This connection goes to the upload server, not the local
                                        // database; the staging, update and insert below all run
                                        // there.
                                        using (SqlConnection Con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand Cmd1 = new SqlCommand(""))
                                            {
                                                try
                                                {
                                                    Cmd1.Connection = Con1;
                                                    // Added once and kept on `Cmd1` while its
                                                    // `CommandText` is swapped, so every statement run
                                                    // on this command can refer to `@BranchId`.
                                                    Cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    Con1.Open();
                                                    // Clears this branch's staging rows first, so rows
                                                    // left by an earlier failed run cannot join into the
                                                    // UPDATE below.
                                                    Cmd1.CommandText = "DELETE FROM Z_Temp_IssueMasterReturn WHERE BranchId=@BranchId";
                                                    Cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlcopy = new SqlBulkCopy(Con1))
                                                    {
                                                        // A bulk-copy failure is only logged with code 1.
                                                        // The statements below still run; with an empty
                                                        // staging table they affect 0 rows, `ins_upd` stays
                                                        // 0, and the row is not flagged.
                                                        try
                                                        {
                                                            // `BulkCopyTimeout` is in seconds, so 60000 allows
                                                            // about 16.7 hours.
                                                            sqlcopy.BulkCopyTimeout = 60000;
                                                            sqlcopy.DestinationTableName = "Z_Temp_IssueMasterReturn";
                                                            // With no `ColumnMappings` set, `SqlBulkCopy` maps
                                                            // columns by position. The order of
                                                            // `strIssueMasterReturn1` therefore has to line up
                                                            // with the layout of `Z_Temp_IssueMasterReturn`.
                                                            sqlcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("IssueMasterReturn", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlcopy.Close();
                                                        }
                                                    }

                                                    // `CommandTimeout` is also in seconds; the server
                                                    // merge statements each get 60.
                                                    Cmd1.CommandTimeout = 60;

                                                    // Overwrites server rows that share the staged
                                                    // `IssueReturnID` and `BranchId`, using the SET
                                                    // clause from `strIssueMasterReturn2`. The affected
                                                    // count goes into `ins_upd`.
                                                    strSql = "UPDATE d1 SET " + strIssueMasterReturn2 + " FROM IssueMasterReturn d1 INNER JOIN Z_Temp_IssueMasterReturn d2 ON d1.IssueReturnID=d2.IssueReturnID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    Cmd1.CommandText = strSql;
                                                    ins_upd = ins_upd + Cmd1.ExecuteNonQuery();

                                                    // Runs after the UPDATE and skips any key pair
                                                    // already in the target, so a row just updated is
                                                    // not inserted a second time; only new keys are
                                                    // added here.
                                                    strSql = " INSERT INTO IssueMasterReturn (" + strIssueMasterReturn1 + ")";
                                                    strSql = strSql + " SELECT " + strIssueMasterReturn1;
                                                    strSql = strSql + " FROM Z_Temp_IssueMasterReturn tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT IssueReturnID,BranchId FROM IssueMasterReturn tbl WHERE tbl.IssueReturnID=tb.IssueReturnID AND tbl.BranchId=tb.BranchId)";
                                                    Cmd1.CommandText = strSql;
                                                    ins_upd = ins_upd + Cmd1.ExecuteNonQuery();

                                                    // Empties this branch's staging rows on the server
                                                    // once the merge is done; the leading semicolon has
                                                    // no effect on the statement.
                                                    strSql = " ;DELETE FROM Z_Temp_IssueMasterReturn WHERE BranchId=@BranchId";
                                                    Cmd1.CommandText = strSql;
                                                    Cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception exp)
                                                {
                                                    // Code 2 marks a failure on the server connection or
                                                    // in the merge; `ins_upd` keeps whatever was counted
                                                    // before the failure.
                                                    cn.write_Log("IssueMasterReturn", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    Con1.Close();
                                                }
                                            }
                                        }
                                        #endregion

                                        // The row is flagged only when the server confirmed at
                                        // least one affected row per row read. With 1 row read,
                                        // `ins_upd` 0 leaves it pending for the next tick.
                                        if (ins_upd >= ds.Tables[0].Rows.Count)
                                        {
                                            // This block runs against the local database, which
                                            // has its own `Z_Temp_IssueMasterReturn` table used to
                                            // pick out exactly the uploaded rows.
                                            using (SqlConnection Con1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand Cmd1 = new SqlCommand(""))
                                                {
                                                    try
                                                    {
                                                        Cmd1.Connection = Con1;
                                                        Cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        Con1.Open();
                                                        // Clears the local staging rows for this branch
                                                        // before the copy, for the same reason as on the
                                                        // server side.
                                                        Cmd1.CommandText = "DELETE FROM Z_Temp_IssueMasterReturn WHERE BranchId=@BranchId";
                                                        Cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlcopy = new SqlBulkCopy(Con1))
                                                        {
                                                            try
                                                            {
                                                                sqlcopy.BulkCopyTimeout = 60000;
                                                                sqlcopy.DestinationTableName = "Z_Temp_IssueMasterReturn";
                                                                // The same in-memory rows that were sent are written
                                                                // locally, so the join below matches exactly the
                                                                // keys that went up.
                                                                sqlcopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Code 3 is a local bulk-copy failure. The UPDATE
                                                                // below still runs, but with nothing staged it flags
                                                                // nothing.
                                                                cn.write_Log("IssueMasterReturn", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlcopy.Close();
                                                            }
                                                        }

                                                        // Local commands here may wait 60000 seconds, unlike
                                                        // the 60-second server merge.
                                                        Cmd1.CommandTimeout = 60000;

                                                        // Setting `ServerUpdate1=1` removes the row from the
                                                        // SELECT above, so the next tick moves on to the
                                                        // next `IssueReturnID`. The DELETE in the same batch
                                                        // clears the local staging rows for this branch.
                                                        strSql = "UPDATE d1 SET ServerUpdate1=1 FROM IssueMasterReturn d1 INNER JOIN Z_Temp_IssueMasterReturn d2 ON d1.IssueReturnID=d2.IssueReturnID AND d1.BranchId=d2.BranchId;";
                                                        strSql = strSql + " ;DELETE FROM Z_Temp_IssueMasterReturn WHERE BranchId=@BranchId";
                                                        Cmd1.CommandText = strSql;
                                                        Cmd1.ExecuteNonQuery();

                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        // Code 4 is a local flagging failure. The server
                                                        // already holds the row, so the next tick uploads it
                                                        // again, where it counts as an UPDATE.
                                                        cn.write_Log("IssueMasterReturn", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        Con1.Close();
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
                strSql = null;
                // Reached after a normal run, whether or not a row was found, so polling
                // continues.
                tmrIssueMasterReturn.Enabled = true;
            }
            catch (Exception exp)
            {
                // Catches failures outside the inner `try` blocks, such as the local read; it logs
                // code 5 and keeps the timer running.
                cn.write_Log("IssueMasterReturn", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrIssueMasterReturn.Enabled = true;
            }
        }//Start Function tmrIssueMasterReturn_Tick
        #endregion

        #region "IssueMasterTransction"

        /// <summary>
        /// Fills `strIssueMasterTransction1`, the column list, and `strIssueMasterTransction2`, the
        /// SET clause, from the procedure's first two result sets. `tmrIssueMasterTransction_Tick`
        /// builds its SQL from these two fields.
        /// </summary>
        void tmrIssueMasterTransction_Get()
        {
            using (SqlConnection Con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand Cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (System.Data.DataSet ds = new System.Data.DataSet())
                        {
                            // The table name is a literal in the text and no parameters are bound;
                            // the procedure is trusted to return one result set for each string.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'IssueMasterTransction'";
                            if (Con.State == System.Data.ConnectionState.Open) Con.Close();
                            Con.Open();
                            Cmd.CommandText = strSql;
                            Cmd.Connection = Con;
                            da.SelectCommand = Cmd;
                            da.Fill(ds);
                            Con.Close();
                            // Only the first cell of each result set is kept. If nothing comes
                            // back, both fields keep their earlier values.
                            if (ds.Tables.Count > 0)
                            {
                                strIssueMasterTransction1 = ds.Tables[0].Rows[0][0].ToString();
                                strIssueMasterTransction2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        } //Start Function tmrIssueMasterTransction_Get

        /// <summary>
        /// Uploads the lowest pending `TransID` for this branch to `IssueMasterTransction` on the
        /// server, then flags it locally. It follows the same steps and log codes 1 to 5 as the
        /// IssueMasterReturn handler, with `TransID` as the key.
        /// </summary>
        private void tmrIssueMasterTransction_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled so a tick that is still uploading cannot be re-entered by the timer.
                tmrIssueMasterTransction.Enabled = false;
                int ins_upd = 0;
                string strSql = "";
                using (SqlConnection Con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand Cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds = new System.Data.DataSet())
                            {
                                // Picks at most one unsent row per tick, oldest `TransID` first.
                                // Its columns follow `strIssueMasterTransction1`, which
                                // `tmrIssueMasterTransction_Get` must already have set.
                                strSql = "SELECT TOP 1 " + strIssueMasterTransction1 + " FROM IssueMasterTransction WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TransID";
                                if (Con.State == System.Data.ConnectionState.Open) Con.Close();
                                Con.Open();
                                Cmd.CommandText = strSql;
                                Cmd.Connection = Con;
                                Cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = Cmd;
                                da.Fill(ds);
                                Con.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        #region "upload Data to Server" 
                                        // Server side: staging, update and insert all run on the
                                        // upload connection.
                                        using (SqlConnection Con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand Cmd1 = new SqlCommand(""))
                                            {
                                                try
                                                {
                                                    Cmd1.Connection = Con1;
                                                    Cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    Con1.Open();
                                                    // This branch's old staging rows go first so they
                                                    // cannot take part in the join.
                                                    Cmd1.CommandText = "DELETE FROM Z_Temp_IssueMasterTransction WHERE BranchId=@BranchId";
                                                    Cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlcopy = new SqlBulkCopy(Con1))
                                                    {
                                                        try
                                                        {
                                                            sqlcopy.BulkCopyTimeout = 60000;
                                                            sqlcopy.DestinationTableName = "Z_Temp_IssueMasterTransction";
                                                            // Columns are matched by position, so the column
                                                            // list order must match
                                                            // `Z_Temp_IssueMasterTransction`.
                                                            sqlcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Logged but not rethrown; an empty staging table
                                                            // then yields 0 affected rows and the row stays
                                                            // pending.
                                                            cn.write_Log("IssueMasterTransction", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlcopy.Close();
                                                        }
                                                    }

                                                    Cmd1.CommandTimeout = 60;

                                                    // Updates the server row with the same `TransID` and
                                                    // `BranchId` through the fetched SET clause; its
                                                    // affected count starts `ins_upd`.
                                                    strSql = "UPDATE d1 SET " + strIssueMasterTransction2 + " FROM IssueMasterTransction d1 INNER JOIN Z_Temp_IssueMasterTransction d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    Cmd1.CommandText = strSql;
                                                    ins_upd = ins_upd + Cmd1.ExecuteNonQuery();

                                                    strSql = " INSERT INTO IssueMasterTransction (" + strIssueMasterTransction1 + ")";
                                                    strSql = strSql + " SELECT " + strIssueMasterTransction1;
                                                    // The `NOT EXISTS` test on `TransID` and `BranchId`
                                                    // limits the insert to keys the UPDATE could not
                                                    // match, so an existing row is counted once, by the
                                                    // UPDATE.
                                                    strSql = strSql + " FROM Z_Temp_IssueMasterTransction tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransID,BranchId FROM IssueMasterTransction tbl WHERE tbl.TransID=tb.TransID AND tbl.BranchId=tb.BranchId)";
                                                    Cmd1.CommandText = strSql;
                                                    ins_upd = ins_upd + Cmd1.ExecuteNonQuery();

                                                    // Clears the server staging rows for this branch
                                                    // after the merge.
                                                    strSql = " ;DELETE FROM Z_Temp_IssueMasterTransction WHERE BranchId=@BranchId";
                                                    Cmd1.CommandText = strSql;
                                                    Cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception exp)
                                                {
                                                    cn.write_Log("IssueMasterTransction", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    Con1.Close();
                                                }
                                            }
                                        }
                                        #endregion

                                        // Example: one row read, UPDATE 0 and INSERT 1 gives 1 ≥
                                        // 1, so the local flag is set; 0 leaves it for a retry.
                                        if (ins_upd >= ds.Tables[0].Rows.Count)
                                        {
                                            // Local database again; the sent rows are staged here
                                            // only to drive the flagging join.
                                            using (SqlConnection Con1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand Cmd1 = new SqlCommand(""))
                                                {
                                                    try
                                                    {
                                                        Cmd1.Connection = Con1;
                                                        Cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        Con1.Open();
                                                        // Clears this branch's local staging rows before
                                                        // copying the sent rows in.
                                                        Cmd1.CommandText = "DELETE FROM Z_Temp_IssueMasterTransction WHERE BranchId=@BranchId";
                                                        Cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlcopy = new SqlBulkCopy(Con1))
                                                        {
                                                            try
                                                            {
                                                                sqlcopy.BulkCopyTimeout = 60000;
                                                                sqlcopy.DestinationTableName = "Z_Temp_IssueMasterTransction";
                                                                // Writes exactly the rows that were uploaded, so
                                                                // only their keys get flagged.
                                                                sqlcopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("IssueMasterTransction", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlcopy.Close();
                                                            }
                                                        }

                                                        Cmd1.CommandTimeout = 60000;

                                                        // Flags the row by `TransID` and `BranchId` so the
                                                        // next SELECT skips it, and clears the local staging
                                                        // rows in the same batch.
                                                        strSql = "UPDATE d1 SET ServerUpdate1=1 FROM IssueMasterTransction d1 INNER JOIN Z_Temp_IssueMasterTransction d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId;";
                                                        strSql = strSql + " ;DELETE FROM Z_Temp_IssueMasterTransction WHERE BranchId=@BranchId";
                                                        Cmd1.CommandText = strSql;
                                                        Cmd1.ExecuteNonQuery();

                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        // If flagging fails, the row is picked and sent
                                                        // again next tick, this time as an UPDATE on the
                                                        // server.
                                                        cn.write_Log("IssueMasterTransction", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        Con1.Close();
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
                strSql = null;
                // Turned back on after every normal run, including when no row was pending.
                tmrIssueMasterTransction.Enabled = true;
            }
            catch (Exception exp)
            {
                cn.write_Log("IssueMasterTransction", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                // Catches any error outside the inner handlers, logs code 5, and still restarts
                // polling.
                tmrIssueMasterTransction.Enabled = true;
            }
        }//Start Function tmrIssueMasterTransction_Tick
        #endregion

        #region "IssueMasterTransction_Laundary"

        /// <summary>
        /// Loads the column list into `strIssueMasterTransction_Laundary1` and the SET clause into
        /// `strIssueMasterTransction_Laundary2` for the laundry handler below, from the first cell
        /// of the first and second result sets.
        /// </summary>
        void tmrIssueMasterTransction_Laundary_Get()
        {
            using (SqlConnection Con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand Cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (System.Data.DataSet ds = new System.Data.DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'IssueMasterTransction_Laundary'";
                            if (Con.State == System.Data.ConnectionState.Open) Con.Close();
                            Con.Open();
                            Cmd.CommandText = strSql;
                            Cmd.Connection = Con;
                            da.SelectCommand = Cmd;
                            da.Fill(ds);
                            Con.Close();
                            // If no result set comes back, the two fields keep their previous
                            // contents.
                            if (ds.Tables.Count > 0)
                            {
                                strIssueMasterTransction_Laundary1 = ds.Tables[0].Rows[0][0].ToString();
                                strIssueMasterTransction_Laundary2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        } //Start Function tmrIssueMasterTransction_Laundary_Get
        /// <summary>
        /// Moves one pending row of `IssueMasterTransction_Laundary`, keyed by `ID` and `BranchId`,
        /// to the server per tick. The row is flagged locally only after the affected count covers
        /// the rows read.
        /// </summary>
        private void tmrIssueMasterTransction_Laundary_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turned off so overlapping ticks cannot send or flag the same row twice.
                tmrIssueMasterTransction_Laundary.Enabled = false;
                int ins_upd = 0;
                string strSql = "";
                using (SqlConnection Con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand Cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds = new System.Data.DataSet())
                            {
                                // Lowest unsent `ID` for this branch first; the selected columns
                                // come from `strIssueMasterTransction_Laundary1`.
                                strSql = "SELECT TOP 1 " + strIssueMasterTransction_Laundary1 + " FROM IssueMasterTransction_Laundary WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (Con.State == System.Data.ConnectionState.Open) Con.Close();
                                Con.Open();
                                Cmd.CommandText = strSql;
                                Cmd.Connection = Con;
                                Cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = Cmd;
                                da.Fill(ds);
                                Con.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        #region "upload Data to Server" 
                                        // Opens the upload server; all merge work for this table
                                        // happens there.
                                        using (SqlConnection Con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand Cmd1 = new SqlCommand(""))
                                            {
                                                try
                                                {
                                                    Cmd1.Connection = Con1;
                                                    Cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    Con1.Open();
                                                    // Removes this branch's earlier staging rows on the
                                                    // server before the copy.
                                                    Cmd1.CommandText = "DELETE FROM Z_Temp_IssueMasterTransction_Laundary WHERE BranchId=@BranchId";
                                                    Cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlcopy = new SqlBulkCopy(Con1))
                                                    {
                                                        try
                                                        {
                                                            sqlcopy.BulkCopyTimeout = 60000;
                                                            sqlcopy.DestinationTableName = "Z_Temp_IssueMasterTransction_Laundary";
                                                            // The positional column mapping means
                                                            // `Z_Temp_IssueMasterTransction_Laundary` must have
                                                            // its columns in the order of the fetched list.
                                                            sqlcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("IssueMasterTransction_Laundary", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlcopy.Close();
                                                        }
                                                    }

                                                    Cmd1.CommandTimeout = 60;

                                                    // Updates matching server rows by `ID` and
                                                    // `BranchId` and counts them into `ins_upd`.
                                                    strSql = "UPDATE d1 SET " + strIssueMasterTransction_Laundary2 + " FROM IssueMasterTransction_Laundary d1 INNER JOIN Z_Temp_IssueMasterTransction_Laundary d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    Cmd1.CommandText = strSql;
                                                    ins_upd = ins_upd + Cmd1.ExecuteNonQuery();

                                                    strSql = " INSERT INTO IssueMasterTransction_Laundary (" + strIssueMasterTransction_Laundary1 + ")";
                                                    strSql = strSql + " SELECT " + strIssueMasterTransction_Laundary1;
                                                    // Inserts only keys still missing after the UPDATE,
                                                    // adding to the same count.
                                                    strSql = strSql + " FROM Z_Temp_IssueMasterTransction_Laundary tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM IssueMasterTransction_Laundary tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                    Cmd1.CommandText = strSql;
                                                    ins_upd = ins_upd + Cmd1.ExecuteNonQuery();

                                                    // Empties the server staging rows for this branch.
                                                    strSql = " ;DELETE FROM Z_Temp_IssueMasterTransction_Laundary WHERE BranchId=@BranchId";
                                                    Cmd1.CommandText = strSql;
                                                    Cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception exp)
                                                {
                                                    cn.write_Log("IssueMasterTransction_Laundary", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    Con1.Close();
                                                }
                                            }
                                        }
                                        #endregion

                                        // The row is marked sent only if the UPDATE plus INSERT
                                        // affected at least as many rows as were read; otherwise
                                        // it is retried next tick.
                                        if (ins_upd >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection Con1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand Cmd1 = new SqlCommand(""))
                                                {
                                                    try
                                                    {
                                                        Cmd1.Connection = Con1;
                                                        Cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        Con1.Open();
                                                        // Clears this branch's local staging rows before
                                                        // copying the sent rows in.
                                                        Cmd1.CommandText = "DELETE FROM Z_Temp_IssueMasterTransction_Laundary WHERE BranchId=@BranchId";
                                                        Cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlcopy = new SqlBulkCopy(Con1))
                                                        {
                                                            try
                                                            {
                                                                sqlcopy.BulkCopyTimeout = 60000;
                                                                sqlcopy.DestinationTableName = "Z_Temp_IssueMasterTransction_Laundary";
                                                                // The sent rows are copied into the local staging
                                                                // table so the join flags only them.
                                                                sqlcopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("IssueMasterTransction_Laundary", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlcopy.Close();
                                                            }
                                                        }

                                                        Cmd1.CommandTimeout = 60000;

                                                        // Sets `ServerUpdate1=1` on the matching local rows
                                                        // and clears the local staging rows in one batch.
                                                        strSql = "UPDATE d1 SET ServerUpdate1=1 FROM IssueMasterTransction_Laundary d1 INNER JOIN Z_Temp_IssueMasterTransction_Laundary d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                        strSql = strSql + " ;DELETE FROM Z_Temp_IssueMasterTransction_Laundary WHERE BranchId=@BranchId";
                                                        Cmd1.CommandText = strSql;
                                                        Cmd1.ExecuteNonQuery();

                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        // A failure here leaves the row unflagged, so it is
                                                        // sent once more and then updates the existing
                                                        // server row.
                                                        cn.write_Log("IssueMasterTransction_Laundary", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        Con1.Close();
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
                strSql = null;
                // Polling resumes after every normal run.
                tmrIssueMasterTransction_Laundary.Enabled = true;
            }
            catch (Exception exp)
            {
                // The last-resort handler logs code 5 and keeps the timer alive.
                cn.write_Log("IssueMasterTransction_Laundary", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrIssueMasterTransction_Laundary.Enabled = true;
            }
        }//Start Function tmrIssueMasterTransction_Laundary_Tick
        #endregion

        #region "IssueMasterTransction_Maintainance"

        /// <summary>
        /// Fetches the column list and SET clause for `IssueMasterTransction_Maintainance` into the
        /// two fields read by the maintenance tick handler.
        /// </summary>
        void tmrIssueMasterTransction_Maintainance_Get()
        {
            using (SqlConnection Con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand Cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (System.Data.DataSet ds = new System.Data.DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'IssueMasterTransction_Maintainance'";
                            if (Con.State == System.Data.ConnectionState.Open) Con.Close();
                            Con.Open();
                            Cmd.CommandText = strSql;
                            Cmd.Connection = Con;
                            da.SelectCommand = Cmd;
                            da.Fill(ds);
                            Con.Close();
                            // Takes cell [0][0] of the first and second result sets; without any
                            // result set the fields are left unchanged.
                            if (ds.Tables.Count > 0)
                            {
                                strIssueMasterTransction_Maintainance1 = ds.Tables[0].Rows[0][0].ToString();
                                strIssueMasterTransction_Maintainance2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        } //Start Function tmrIssueMasterTransction_Maintainance_Get

        /// <summary>
        /// Sends the lowest pending `ID` of `IssueMasterTransction_Maintainance` for this branch.
        /// It stages, merges and flags in the same order as the other handlers.
        /// </summary>
        private void tmrIssueMasterTransction_Maintainance_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopped for the run so the timer cannot start a second upload of the same row.
                tmrIssueMasterTransction_Maintainance.Enabled = false;
                int ins_upd = 0;
                string strSql = "";
                using (SqlConnection Con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand Cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds = new System.Data.DataSet())
                            {
                                // One unsent row per tick in `ID` order, with columns from
                                // `strIssueMasterTransction_Maintainance1`.
                                strSql = "SELECT TOP 1 " + strIssueMasterTransction_Maintainance1 + " FROM IssueMasterTransction_Maintainance WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (Con.State == System.Data.ConnectionState.Open) Con.Close();
                                Con.Open();
                                Cmd.CommandText = strSql;
                                Cmd.Connection = Con;
                                Cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = Cmd;
                                da.Fill(ds);
                                Con.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        #region "upload Data to Server" 
                                        using (SqlConnection Con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand Cmd1 = new SqlCommand(""))
                                            {
                                                try
                                                {
                                                    Cmd1.Connection = Con1;
                                                    Cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    Con1.Open();
                                                    // Clears the server staging rows for this branch
                                                    // before the new copy.
                                                    Cmd1.CommandText = "DELETE FROM Z_Temp_IssueMasterTransction_Maintainance WHERE BranchId=@BranchId";
                                                    Cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlcopy = new SqlBulkCopy(Con1))
                                                    {
                                                        try
                                                        {
                                                            sqlcopy.BulkCopyTimeout = 60000;
                                                            sqlcopy.DestinationTableName = "Z_Temp_IssueMasterTransction_Maintainance";
                                                            // Columns go in by position, so the staging table
                                                            // must follow the fetched column order.
                                                            sqlcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("IssueMasterTransction_Maintainance", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlcopy.Close();
                                                        }
                                                    }

                                                    Cmd1.CommandTimeout = 60;

                                                    // Updates existing server rows by `ID` and
                                                    // `BranchId`; the count feeds the check below.
                                                    strSql = "UPDATE d1 SET " + strIssueMasterTransction_Maintainance2 + " FROM IssueMasterTransction_Maintainance d1 INNER JOIN Z_Temp_IssueMasterTransction_Maintainance d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    Cmd1.CommandText = strSql;
                                                    ins_upd = ins_upd + Cmd1.ExecuteNonQuery();

                                                    strSql = " INSERT INTO IssueMasterTransction_Maintainance (" + strIssueMasterTransction_Maintainance1 + ")";
                                                    strSql = strSql + " SELECT " + strIssueMasterTransction_Maintainance1;
                                                    // Inserts the staged row only when its key pair is
                                                    // absent, so each row is counted by just one
                                                    // statement.
                                                    strSql = strSql + " FROM Z_Temp_IssueMasterTransction_Maintainance tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM IssueMasterTransction_Maintainance tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                    Cmd1.CommandText = strSql;
                                                    ins_upd = ins_upd + Cmd1.ExecuteNonQuery();

                                                    // Clears the server staging rows for this branch
                                                    // after the merge.
                                                    strSql = " ;DELETE FROM Z_Temp_IssueMasterTransction_Maintainance WHERE BranchId=@BranchId";
                                                    Cmd1.CommandText = strSql;
                                                    Cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception exp)
                                                {
                                                    cn.write_Log("IssueMasterTransction_Maintainance", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    Con1.Close();
                                                }
                                            }
                                        }
                                        #endregion

                                        // Only a fully counted upload leads to flagging. Example:
                                        // 1 row read and 0 affected means the row is sent again
                                        // next tick.
                                        if (ins_upd >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection Con1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand Cmd1 = new SqlCommand(""))
                                                {
                                                    try
                                                    {
                                                        Cmd1.Connection = Con1;
                                                        Cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        Con1.Open();
                                                        // Clears this branch's local staging rows before the
                                                        // copy.
                                                        Cmd1.CommandText = "DELETE FROM Z_Temp_IssueMasterTransction_Maintainance WHERE BranchId=@BranchId";
                                                        Cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlcopy = new SqlBulkCopy(Con1))
                                                        {
                                                            try
                                                            {
                                                                sqlcopy.BulkCopyTimeout = 60000;
                                                                sqlcopy.DestinationTableName = "Z_Temp_IssueMasterTransction_Maintainance";
                                                                // The same rows that went to the server are staged
                                                                // locally for the flagging join.
                                                                sqlcopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("IssueMasterTransction_Maintainance", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlcopy.Close();
                                                            }
                                                        }

                                                        Cmd1.CommandTimeout = 60000;

                                                        // Marks the uploaded row so the SELECT skips it from
                                                        // now on, then clears local staging.
                                                        strSql = "UPDATE d1 SET ServerUpdate1=1 FROM IssueMasterTransction_Maintainance d1 INNER JOIN Z_Temp_IssueMasterTransction_Maintainance d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                        strSql = strSql + " ;DELETE FROM Z_Temp_IssueMasterTransction_Maintainance WHERE BranchId=@BranchId";
                                                        Cmd1.CommandText = strSql;
                                                        Cmd1.ExecuteNonQuery();

                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        // Unflagged rows are simply re-sent and merged by
                                                        // UPDATE on a later tick.
                                                        cn.write_Log("IssueMasterTransction_Maintainance", "4", "***Error Found******" + exp.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        Con1.Close();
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
                strSql = null;
                // Timer restarts after each normal run.
                tmrIssueMasterTransction_Maintainance.Enabled = true;
            }
            catch (Exception exp)
            {
                cn.write_Log("IssueMasterTransction_Maintainance", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                // Logs code 5 for errors outside the inner blocks and restarts the timer.
                tmrIssueMasterTransction_Maintainance.Enabled = true;
            }
        }//Start Function tmrIssueMasterTransction_Maintainance_Tick
        #endregion

        #region "IssueSetting"

        /// <summary>
        /// Stores the column list and SET clause that the procedure returns for `IssueSetting` into
        /// `strIssueSetting1` and `strIssueSetting2`. It reads the first cell of the first and
        /// second result sets, as the other `_Get` methods do.
        /// </summary>
        void tmrIssueSetting_Get()
        {
            using (SqlConnection Con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand Cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (System.Data.DataSet ds = new System.Data.DataSet())
                        {
                            // No parameters are bound; the table name travels as a string literal
                            // inside the EXEC text.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'IssueSetting'";
                            if (Con.State == System.Data.ConnectionState.Open) Con.Close();
                            Con.Open();
                            Cmd.CommandText = strSql;
                            Cmd.Connection = Con;
                            da.SelectCommand = Cmd;
                            da.Fill(ds);
                            Con.Close();
                            // When no result set is returned, both fields keep their earlier
                            // values.
                            if (ds.Tables.Count > 0)
                            {
                                strIssueSetting1 = ds.Tables[0].Rows[0][0].ToString();
                                strIssueSetting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        } //Start Function tmrIssueSetting_Get

        #endregion
    }
}
