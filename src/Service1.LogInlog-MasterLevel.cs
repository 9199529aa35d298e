/*
 * Uploads pending rows (ServerUpdate1=0) for PageBase.BranchId from local tables to an upload
 * server, one row per table per timer tick, and flags each row locally with ServerUpdate1=1 once
 * the server has taken it. Each tick handler reads the next pending row and bulk-copies it into a
 * Z_Temp_ staging table on the upload server. It then merges the row into the server table with an
 * UPDATE followed by an INSERT of rows not yet there, and repeats the bulk copy into the local
 * staging table to mark the row only when those two statements together affected at least as many
 * rows as were read. The column list and SET clause spliced into this SQL come from paired string
 * fields, which the _Get methods fill from the Set_XMLdata1_TypeIUD procedure, so a _Get has to
 * run before the tick handler that uses its fields. Every handler switches its own timer off while
 * it works, turns it back on at the end, and reports failures through cn.write_Log with the table
 * name and a step code.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;

namespace TelvaRio
{
	public partial class Service1 : ServiceBase
	{  
        #region Start of LogInlog
        /// <summary>
        /// Tick handler for LogInlog. strLogInlog1 is used both after SELECT and inside INSERT
        /// (...), so it must be a comma-separated column list; strLogInlog2 is placed after SET, so
        /// it must be an assignment list. The step codes passed to write_Log are: 1 server bulk
        /// copy, 2 server merge, 3 local bulk copy, 4 local marking, and 5 anything else, including
        /// the initial read.
        /// </summary>
        private void tmrLogInlog_Tick(object sender, EventArgs e)
        {
        
            try
            {
                // Turning the timer off first keeps a second tick from starting while this one
                // still holds connections and staging rows. Both exit paths, the normal end and
                // the outer catch, turn it back on.
                tmrLogInlog.Enabled = false;
                // Sums the rows affected by the server-side UPDATE and INSERT. It is compared with
                // the number of rows read to decide whether the local row may be marked as sent.
                int iCount = 0;
                string strSQLQuery = "";
               
                // cn1 uses the local connection string from cn.getConnection() and serves only to
                // read the pending row.
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY UserLoginId picks the pending row with the
                                // lowest key for this branch, so each tick moves at most one row.
                                // A row that fails to upload keeps ServerUpdate1=0 and is picked
                                // again on the next tick, ahead of any higher key.
                                strSQLQuery = "SELECT TOP 1 " + strLogInlog1 + " FROM LogInlog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY UserLoginId";
                                if (cn1.State == ConnectionState.Open) { cn1.Close(); }
                                cn1.Open();
                                cmd.CommandText = strSQLQuery;
                                cmd.Connection = cn1;
                                // BranchId goes in as a parameter, while the column list from
                                // strLogInlog1 is concatenated into the text.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                // The connection is closed as soon as Fill returns. From here on,
                                // only ds carries the row into the later steps.
                                cn1.Close();
                                // When this branch has nothing pending, both upload phases are
                                // skipped and control goes straight to re-enabling the timer.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region Normal Connection Upload
                                    // Phase one runs against the upload server, opened with
                                    // cn.getConnectionServerUpload(); cn2 is closed in the finally
                                    // block below whatever happens.
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdTemp = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                // The single @BranchId parameter is added once and
                                                // reused by every CommandText later assigned to
                                                // cmdTemp.
                                                cmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first means
                                                // the UPDATE and INSERT below see only the row read
                                                // on this tick, not leftovers from an earlier run
                                                // that stopped part way.
                                                cmdTemp.CommandText = "DELETE FROM Z_Temp_LogInlog WHERE BranchId=@BranchId";
                                                cmdTemp.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds, so 60000 allows
                                                        // about 16.7 hours. With no ColumnMappings set,
                                                        // WriteToServer pairs the columns of ds with
                                                        // Z_Temp_LogInlog by position.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_LogInlog";
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed copy is logged as step 1 and not
                                                        // rethrown, so the merge still runs. With this
                                                        // branch's staging rows just deleted, the UPDATE and
                                                        // INSERT then affect 0 rows, and the local row stays
                                                        // unmarked.
                                                        cn.write_Log("LogInlog", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                // CommandTimeout is in seconds: each merge statement
                                                // on the server gets 60 seconds.
                                                cmdTemp.CommandTimeout = 60;
                                                // Overwrites server rows that match a staging row on
                                                // UserLoginId and BranchId, using the assignments in
                                                // strLogInlog2. The number of rows updated is added
                                                // to iCount.
                                                strSQLQuery = "UPDATE d1 SET " + strLogInlog2 + " FROM LogInlog d1 INNER JOIN Z_Temp_LogInlog d2 ON d1.UserLoginId=d2.UserLoginId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdTemp.CommandText = strSQLQuery;
                                                iCount += cmdTemp.ExecuteNonQuery();
                                                // Inserts only staging rows whose UserLoginId and
                                                // BranchId pair is not yet in the server's LogInlog.
                                                // A row just updated above already exists, so each
                                                // staged row is counted once: a row new to the
                                                // server gives 0 + 1 = 1, and an existing one gives
                                                // 1 + 0 = 1.
                                                strSQLQuery = " INSERT INTO LogInlog (" + strLogInlog1 + ")";
                                                strSQLQuery += " SELECT " + strLogInlog1;
                                                strSQLQuery += " FROM Z_Temp_LogInlog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT UserLoginId,BranchId FROM LogInlog tbl WHERE tbl.UserLoginId=tb.UserLoginId AND tbl.BranchId=tb.BranchId)";
                                                cmdTemp.CommandText = strSQLQuery;
                                                iCount += cmdTemp.ExecuteNonQuery();
                                                // Empties this branch's server staging rows again
                                                // once the merge is done, so nothing staged on this
                                                // tick remains for the next one.
                                                strSQLQuery = " ;DELETE FROM Z_Temp_LogInlog WHERE BranchId=@BranchId";
                                                cmdTemp.CommandText = strSQLQuery;
                                                cmdTemp.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Errors from opening cn2, the first DELETE, the
                                                // UPDATE or the INSERT are logged as step 2. iCount
                                                // keeps whatever had already been added when the
                                                // exception was thrown.
                                                cn.write_Log("LogInlog", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // Marks the row only when the server accounted for every row
                                    // read. With one row read, iCount = 1 passes. iCount = 0 (copy
                                    // failed, or a step threw before counting) fails, and the row
                                    // is retried next tick.
                                    if (!(iCount < ds.Tables[0].Rows.Count))
                                    {
                                        // Phase two reopens the local database and stages the same
                                        // ds row into the local Z_Temp_LogInlog, so the marking
                                        // UPDATE can join on it just as the server merge did.
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdTemp = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's local staging rows so the
                                                    // join below pairs only with the row staged now.
                                                    cmdTemp.CommandText = "DELETE FROM Z_Temp_LogInlog WHERE BranchId=@BranchId";
                                                    cmdTemp.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_LogInlog";
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failed local copy is logged as step 3. The
                                                            // marking UPDATE then finds no staged row to join,
                                                            // the row keeps ServerUpdate1=0, and it is uploaded
                                                            // again on the next tick.
                                                            cn.write_Log("LogInlog", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // The local marking batch gets 60000 seconds,
                                                    // against 60 for each server merge statement.
                                                    cmdTemp.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on each local row paired with
                                                    // a staged row of the same UserLoginId and BranchId,
                                                    // which drops it from the next tick's SELECT. The
                                                    // same batch then empties this branch's local
                                                    // staging rows.
                                                    strSQLQuery = "UPDATE d1 SET ServerUpdate1=1 FROM LogInlog d1 INNER JOIN Z_Temp_LogInlog d2 ON d1.UserLoginId=d2.UserLoginId AND d1.BranchId=d2.BranchId;";
                                                    strSQLQuery += " ;DELETE FROM Z_Temp_LogInlog WHERE BranchId=@BranchId";
                                                    cmdTemp.CommandText = strSQLQuery;
                                                    cmdTemp.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // If marking fails, the row is sent again on a later
                                                    // tick. On the server the UPDATE-then-INSERT merge
                                                    // turns that repeat into an overwrite rather than a
                                                    // second copy.
                                                    cn.write_Log("LogInlog", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
                                                }
                                            }
                                        }
                                    }
                                    #endregion Normal Connection Upload
                                }
                            }
                        }
                    }
                }               
                strSQLQuery = null;
                // The normal path re-enables the timer only after both phases, so a slow upload
                // delays the next tick instead of overlapping it.
                tmrLogInlog.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 covers failures outside the inner try blocks, such as opening cn1 or
                // filling ds. The timer is restarted here too, so one exception does not stop
                // syncing for this table.
                cn.write_Log("LogInlog", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrLogInlog.Enabled = true;
            }
        }
        #endregion End of LogInlog


        #region Start of LogInMaster
        /// <summary>
        /// Loads the two SQL fragments for LogInMaster by running Set_XMLdata1_TypeIUD with the
        /// table name. The first cell of the first result set becomes strLogInMaster1 and the first
        /// cell of the second becomes strLogInMaster2. There is no try/catch, so a failure reaching
        /// the database or reading those cells propagates to the caller.
        /// </summary>
        private void tmrLogInMaster_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is a literal inside the EXEC text, so the command
                            // takes no parameters.
                            string strSQLQuery = "EXEC Set_XMLdata1_TypeIUD 'LogInMaster'";
                            if (cn1.State == ConnectionState.Open) { cn1.Close(); }
                            cn1.Open();
                            cmd.CommandText = strSQLQuery;
                            cmd.Connection = cn1;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn1.Close();
                            // When no result set comes back, both fields keep the values they
                            // already had.
                            if (ds.Tables.Count > 0)
                            {
                                strLogInMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strLogInMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same two-phase upload as the LogInlog handler, here for LogInMaster keyed by
        /// UserId and BranchId, with the fragments loaded by tmrLogInMaster_Get. Log entries use
        /// the source "LogInMaster" and the same step codes 1 to 5.
        /// </summary>
        private void tmrLogInMaster_Tick(object sender, EventArgs e)
        {
        
            try
            {
                // Stops the timer for the length of this run, so the two phases for LogInMaster
                // never overlap.
                tmrLogInMaster.Enabled = false;
                int iCount = 0;
                string strSQLQuery = "";
               
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Pending LogInMaster rows are taken in UserId order, one per
                                // tick. strLogInMaster1 supplies the selected columns, which are
                                // also the columns later copied and inserted.
                                strSQLQuery = "SELECT TOP 1 " + strLogInMaster1 + " FROM LogInMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY UserId";
                                if (cn1.State == ConnectionState.Open) { cn1.Close(); }
                                cn1.Open();
                                cmd.CommandText = strSQLQuery;
                                cmd.Connection = cn1;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn1.Close();
                                // An empty result for this branch leaves iCount at 0 and skips
                                // both connections.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region Normal Connection Upload
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdTemp = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Empties this branch's rows in the server staging
                                                // table Z_Temp_LogInMaster before the new row is
                                                // copied in.
                                                cmdTemp.CommandText = "DELETE FROM Z_Temp_LogInMaster WHERE BranchId=@BranchId";
                                                cmdTemp.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_LogInMaster";
                                                        // ds.Tables[0] holds the single pending row. Its
                                                        // column order has to line up with
                                                        // Z_Temp_LogInMaster, because the columns are paired
                                                        // by position.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged as step 1 without rethrowing. The merge
                                                        // that follows then finds no staged row, and iCount
                                                        // stays 0.
                                                        cn.write_Log("LogInMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                cmdTemp.CommandTimeout = 60;
                                                // Applies the SET list in strLogInMaster2 to the
                                                // server row with the same UserId and BranchId,
                                                // adding the count of updated rows to iCount.
                                                strSQLQuery = "UPDATE d1 SET " + strLogInMaster2 + " FROM LogInMaster d1 INNER JOIN Z_Temp_LogInMaster d2 ON d1.UserId=d2.UserId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdTemp.CommandText = strSQLQuery;
                                                iCount += cmdTemp.ExecuteNonQuery();
                                                // The NOT EXISTS test on UserId and BranchId keeps a
                                                // row that was just updated from being inserted a
                                                // second time.
                                                strSQLQuery = " INSERT INTO LogInMaster (" + strLogInMaster1 + ")";
                                                strSQLQuery += " SELECT " + strLogInMaster1;
                                                strSQLQuery += " FROM Z_Temp_LogInMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT UserId,BranchId FROM LogInMaster tbl WHERE tbl.UserId=tb.UserId AND tbl.BranchId=tb.BranchId)";
                                                cmdTemp.CommandText = strSQLQuery;
                                                iCount += cmdTemp.ExecuteNonQuery();
                                                // Clears this branch's server staging rows once the
                                                // merge has finished.
                                                strSQLQuery = " ;DELETE FROM Z_Temp_LogInMaster WHERE BranchId=@BranchId";
                                                cmdTemp.CommandText = strSQLQuery;
                                                cmdTemp.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("LogInMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // One row was read, so iCount = 1 (updated or inserted) lets
                                    // marking proceed; iCount = 0 leaves the LogInMaster row
                                    // pending for the next tick.
                                    if (!(iCount < ds.Tables[0].Rows.Count))
                                    {
                                        // Back on the local database, via getConnection, for the
                                        // marking phase.
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdTemp = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdTemp.CommandText = "DELETE FROM Z_Temp_LogInMaster WHERE BranchId=@BranchId";
                                                    cmdTemp.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_LogInMaster";
                                                            // Stages the same row locally, so the UPDATE below
                                                            // can find it by UserId and BranchId.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("LogInMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmdTemp.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on each local LogInMaster row
                                                    // paired with a staged row on UserId and BranchId,
                                                    // then clears the branch's local staging rows in the
                                                    // same batch.
                                                    strSQLQuery = "UPDATE d1 SET ServerUpdate1=1 FROM LogInMaster d1 INNER JOIN Z_Temp_LogInMaster d2 ON d1.UserId=d2.UserId AND d1.BranchId=d2.BranchId;";
                                                    strSQLQuery += " ;DELETE FROM Z_Temp_LogInMaster WHERE BranchId=@BranchId";
                                                    cmdTemp.CommandText = strSQLQuery;
                                                    cmdTemp.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 4: the local row stays pending and is
                                                    // uploaded again on the next tick.
                                                    cn.write_Log("LogInMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
                                                }
                                            }
                                        }
                                    }
                                    #endregion Normal Connection Upload
                                }
                            }
                        }
                    }
                }             
                strSQLQuery = null;
                // The timer restarts only after both phases have finished, or in the catch below
                // after an unexpected failure.
                tmrLogInMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("LogInMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrLogInMaster.Enabled = true;
            }
        }
        #endregion End of LogInMaster


        #region Start of MaintainanceItemConsumption
        /// <summary>
        /// Fills strMaintainanceItemConsumption1 and strMaintainanceItemConsumption2 from the first
        /// cell of the first two result sets returned by Set_XMLdata1_TypeIUD for this table.
        /// tmrMaintainanceItemConsumption_Tick concatenates both into its SQL, so this must run
        /// first. Errors are not caught here.
        /// </summary>
        private void tmrMaintainanceItemConsumption_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQLQuery = "EXEC Set_XMLdata1_TypeIUD 'MaintainanceItemConsumption'";
                            if (cn1.State == ConnectionState.Open) { cn1.Close(); }
                            cn1.Open();
                            cmd.CommandText = strSQLQuery;
                            cmd.Connection = cn1;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn1.Close();
                            // An empty DataSet leaves both fields unchanged.
                            if (ds.Tables.Count > 0)
                            {
                                strMaintainanceItemConsumption1 = ds.Tables[0].Rows[0][0].ToString();
                                strMaintainanceItemConsumption2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-phase upload for MaintainanceItemConsumption, keyed by ICId and BranchId; it follows
        /// the same steps, counts and log codes as the LogInlog handler.
        /// </summary>
        private void tmrMaintainanceItemConsumption_Tick(object sender, EventArgs e)
        {
        
            try
            {
                // The timer stays off until the end of this handler or its outer catch.
                tmrMaintainanceItemConsumption.Enabled = false;
                int iCount = 0;
                string strSQLQuery = "";
               
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the lowest pending ICId for this branch. Because only rows
                                // with ServerUpdate1=0 are read, a marked row is never sent again
                                // unless something resets the flag.
                                strSQLQuery = "SELECT TOP 1 " + strMaintainanceItemConsumption1 + " FROM MaintainanceItemConsumption WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ICId";
                                if (cn1.State == ConnectionState.Open) { cn1.Close(); }
                                cn1.Open();
                                cmd.CommandText = strSQLQuery;
                                cmd.Connection = cn1;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn1.Close();
                                // Continues only when a pending row was found.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region Normal Connection Upload
                                    // Server side: staging, then merge, on the connection from
                                    // getConnectionServerUpload.
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdTemp = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes this branch's rows from the server's
                                                // Z_Temp_MaintainanceItemConsumption so that only
                                                // the new row is merged.
                                                cmdTemp.CommandText = "DELETE FROM Z_Temp_MaintainanceItemConsumption WHERE BranchId=@BranchId";
                                                cmdTemp.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_MaintainanceItemConsumption";
                                                        // Copies the one pending row into the server staging
                                                        // table by column position, with the 60000-second
                                                        // bulk timeout set just above.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("MaintainanceItemConsumption", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                cmdTemp.CommandTimeout = 60;
                                                // Updates the server rows with matching ICId and
                                                // BranchId from the staged values, using
                                                // strMaintainanceItemConsumption2 as the SET list.
                                                strSQLQuery = "UPDATE d1 SET " + strMaintainanceItemConsumption2 + " FROM MaintainanceItemConsumption d1 INNER JOIN Z_Temp_MaintainanceItemConsumption d2 ON d1.ICId=d2.ICId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdTemp.CommandText = strSQLQuery;
                                                iCount += cmdTemp.ExecuteNonQuery();
                                                // Inserts the staged row when no server row has its
                                                // ICId and BranchId. After the UPDATE, exactly one
                                                // of these two statements counts the row.
                                                strSQLQuery = " INSERT INTO MaintainanceItemConsumption (" + strMaintainanceItemConsumption1 + ")";
                                                strSQLQuery += " SELECT " + strMaintainanceItemConsumption1;
                                                strSQLQuery += " FROM Z_Temp_MaintainanceItemConsumption tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ICId,BranchId FROM MaintainanceItemConsumption tbl WHERE tbl.ICId=tb.ICId AND tbl.BranchId=tb.BranchId)";
                                                cmdTemp.CommandText = strSQLQuery;
                                                iCount += cmdTemp.ExecuteNonQuery();
                                                strSQLQuery = " ;DELETE FROM Z_Temp_MaintainanceItemConsumption WHERE BranchId=@BranchId";
                                                cmdTemp.CommandText = strSQLQuery;
                                                // Empties the server staging slice for this branch.
                                                cmdTemp.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step 2 catches failures in the server phase. Any
                                                // count already added to iCount still takes part in
                                                // the test below.
                                                cn.write_Log("MaintainanceItemConsumption", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // Example: UPDATE 0 + INSERT 1 gives iCount = 1, which is not
                                    // below 1 row read, so the row is marked. If both return 0,
                                    // the row stays pending.
                                    if (!(iCount < ds.Tables[0].Rows.Count))
                                    {
                                        // Local phase: restage the row so it can be flagged as
                                        // sent.
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdTemp = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears the local staging rows for this branch
                                                    // before restaging.
                                                    cmdTemp.CommandText = "DELETE FROM Z_Temp_MaintainanceItemConsumption WHERE BranchId=@BranchId";
                                                    cmdTemp.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_MaintainanceItemConsumption";
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("MaintainanceItemConsumption", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmdTemp.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on each local
                                                    // MaintainanceItemConsumption row paired with a
                                                    // staged row on ICId and BranchId, then clears this
                                                    // branch's local staging rows.
                                                    strSQLQuery = "UPDATE d1 SET ServerUpdate1=1 FROM MaintainanceItemConsumption d1 INNER JOIN Z_Temp_MaintainanceItemConsumption d2 ON d1.ICId=d2.ICId AND d1.BranchId=d2.BranchId;";
                                                    strSQLQuery += " ;DELETE FROM Z_Temp_MaintainanceItemConsumption WHERE BranchId=@BranchId";
                                                    cmdTemp.CommandText = strSQLQuery;
                                                    cmdTemp.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 4: the row stays unmarked and is retried on
                                                    // the next tick.
                                                    cn.write_Log("MaintainanceItemConsumption", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
                                                }
                                            }
                                        }
                                    }
                                    #endregion Normal Connection Upload
                                }
                            }
                        }
                    }
                }              
                strSQLQuery = null;
                // Re-enables the timer on the normal path.
                tmrMaintainanceItemConsumption.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 logs anything the inner blocks did not catch, then restarts the timer.
                cn.write_Log("MaintainanceItemConsumption", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMaintainanceItemConsumption.Enabled = true;
            }
        }

        #endregion End of MaintainanceItemConsumption


        #region Start of MasterCommonCode
        /// <summary>
        /// Loads the MasterCommonCode fragments into strMasterCommonCode1 and strMasterCommonCode2,
        /// taking the first cell of the first and second result sets from Set_XMLdata1_TypeIUD.
        /// tmrMasterCommonCode_Tick needs them before its first run. Exceptions propagate to the
        /// caller.
        /// </summary>
        private void tmrMasterCommonCode_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQLQuery = "EXEC Set_XMLdata1_TypeIUD 'MasterCommonCode'";
                            if (cn1.State == ConnectionState.Open) { cn1.Close(); }
                            cn1.Open();
                            cmd.CommandText = strSQLQuery;
                            cmd.Connection = cn1;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn1.Close();
                            // When no result set returns, the previous fragments stay in place.
                            if (ds.Tables.Count > 0)
                            {
                                strMasterCommonCode1 = ds.Tables[0].Rows[0][0].ToString();
                                strMasterCommonCode2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-phase upload for MasterCommonCode, keyed by CCMId and BranchId, with the same
        /// staging, counting and marking steps as the LogInlog handler.
        /// </summary>
        private void tmrMasterCommonCode_Tick(object sender, EventArgs e)
        {
        
            try
            {
                // Prevents overlapping ticks for MasterCommonCode while this run holds its
                // connections.
                tmrMasterCommonCode.Enabled = false;
                int iCount = 0;
                string strSQLQuery = "";
               
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest pending CCMId for the branch is read first;
                                // strMasterCommonCode1 decides which columns travel to the server.
                                strSQLQuery = "SELECT TOP 1 " + strMasterCommonCode1 + " FROM MasterCommonCode WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY CCMId";
                                if (cn1.State == ConnectionState.Open) { cn1.Close(); }
                                cn1.Open();
                                cmd.CommandText = strSQLQuery;
                                cmd.Connection = cn1;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn1.Close();
                                // Both upload phases depend on finding a pending row.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region Normal Connection Upload
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdTemp = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears the branch's server staging rows for
                                                // Z_Temp_MasterCommonCode.
                                                cmdTemp.CommandText = "DELETE FROM Z_Temp_MasterCommonCode WHERE BranchId=@BranchId";
                                                cmdTemp.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_MasterCommonCode";
                                                        // Copies the pending row into server staging,
                                                        // pairing columns by position.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged as step 1. The merge below then affects no
                                                        // rows, so the row is not marked.
                                                        cn.write_Log("MasterCommonCode", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                cmdTemp.CommandTimeout = 60;
                                                // Overwrites the server row with matching CCMId and
                                                // BranchId using strMasterCommonCode2, and counts
                                                // the rows updated.
                                                strSQLQuery = "UPDATE d1 SET " + strMasterCommonCode2 + " FROM MasterCommonCode d1 INNER JOIN Z_Temp_MasterCommonCode d2 ON d1.CCMId=d2.CCMId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdTemp.CommandText = strSQLQuery;
                                                iCount += cmdTemp.ExecuteNonQuery();
                                                // Inserts staged rows whose CCMId and BranchId are
                                                // missing on the server, and counts them into
                                                // iCount.
                                                strSQLQuery = " INSERT INTO MasterCommonCode (" + strMasterCommonCode1 + ")";
                                                strSQLQuery += " SELECT " + strMasterCommonCode1;
                                                strSQLQuery += " FROM Z_Temp_MasterCommonCode tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT CCMId,BranchId FROM MasterCommonCode tbl WHERE tbl.CCMId=tb.CCMId AND tbl.BranchId=tb.BranchId)";
                                                cmdTemp.CommandText = strSQLQuery;
                                                iCount += cmdTemp.ExecuteNonQuery();
                                                strSQLQuery = " ;DELETE FROM Z_Temp_MasterCommonCode WHERE BranchId=@BranchId";
                                                cmdTemp.CommandText = strSQLQuery;
                                                // Runs the staging cleanup for this branch on the
                                                // server.
                                                cmdTemp.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step 2 covers the whole server phase apart from
                                                // the bulk copy itself.
                                                cn.write_Log("MasterCommonCode", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // The row is marked only if iCount reached the number of rows
                                    // read, which is 1 here.
                                    if (!(iCount < ds.Tables[0].Rows.Count))
                                    {
                                        // The local database again, for marking.
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdTemp = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdTemp.CommandText = "DELETE FROM Z_Temp_MasterCommonCode WHERE BranchId=@BranchId";
                                                    cmdTemp.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_MasterCommonCode";
                                                            // Restages the same row locally, ready for the join
                                                            // on CCMId and BranchId.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("MasterCommonCode", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmdTemp.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on each local
                                                    // MasterCommonCode row paired with a staged row on
                                                    // CCMId and BranchId, then clears this branch's
                                                    // local staging rows.
                                                    strSQLQuery = "UPDATE d1 SET ServerUpdate1=1 FROM MasterCommonCode d1 INNER JOIN Z_Temp_MasterCommonCode d2 ON d1.CCMId=d2.CCMId AND d1.BranchId=d2.BranchId;";
                                                    strSQLQuery += " ;DELETE FROM Z_Temp_MasterCommonCode WHERE BranchId=@BranchId";
                                                    cmdTemp.CommandText = strSQLQuery;
                                                    cmdTemp.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 4: a failure here leaves the row pending, and
                                                    // the server merge absorbs the repeat upload.
                                                    cn.write_Log("MasterCommonCode", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
                                                }
                                            }
                                        }
                                    }
                                    #endregion Normal Connection Upload
                                }
                            }
                        }
                    }
                }              
                strSQLQuery = null;
                // Turns the timer back on after a completed run.
                tmrMasterCommonCode.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5, then restart, so the next tick tries again.
                cn.write_Log("MasterCommonCode", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMasterCommonCode.Enabled = true;
            }
        }

        #endregion End of MasterCommonCode

        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'MasterLevel' and stores the first cell of the first
        /// result set in strMasterLevel1 and the first cell of the second in strMasterLevel2. The
        /// connection is closed right after Fill, and exceptions are not caught, so a failure
        /// propagates to the caller.
        /// </summary>
        private void tmrMasterLevel_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQLQuery = "EXEC Set_XMLdata1_TypeIUD 'MasterLevel'";
                            if (cn1.State == ConnectionState.Open) { cn1.Close(); }
                            cn1.Open();
                            cmd.CommandText = strSQLQuery;
                            cmd.Connection = cn1;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn1.Close();
                            // The fields are assigned only when the procedure returned at least
                            // one result set; otherwise they keep their previous values.
                            if (ds.Tables.Count > 0)
                            {
                                strMasterLevel1 = ds.Tables[0].Rows[0][0].ToString();
                                strMasterLevel2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
	}
}
