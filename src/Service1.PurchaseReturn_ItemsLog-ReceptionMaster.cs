/*
 * Copies pending rows, one at a time, from tables reached through getConnection into same-named
 * tables reached through getConnectionServerUpload, then flags each copied row as sent at its
 * source. Each _Get method runs Set_XMLdata1_TypeIUD for one table and stores two strings in class
 * fields: the first is used as a column list in SELECT and INSERT, and the second as the SET
 * clause of an UPDATE. A table's fields must therefore be filled before its Tick handler runs.
 * Each Tick handler reads the lowest-keyed row of this branch with ServerUpdate1=0 and bulk-copies
 * it into a Z_Temp_ staging table on the upload side. There it updates or inserts the row and
 * counts the rows affected, and only when that count reaches the number of rows read does it stage
 * the row again at the source and set ServerUpdate1=1. Each handler disables its timer while it
 * works and re-enables it on both the normal and the error path.
 */
namespace TelvaRio
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using System.Timers;
    using System.ServiceProcess;

    public partial class Service1 : ServiceBase
    {
        #region ReceptionMaster

        /// <summary>
        /// Runs the column procedure for ReceptionMaster and keeps the first cell of its first two
        /// result sets in strReceptionMaster1 and strReceptionMaster2. There is no catch here, so a
        /// connection or SQL failure propagates to whoever calls this method.
        /// </summary>
        private void tmrReceptionMaster_Get()
        {
            // Get Column Name
            using (SqlConnection conInner = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdInner = new SqlCommand())
                {
                    using (SqlDataAdapter sdaInner = new SqlDataAdapter())
                    {
                        using (DataSet dsInner = new DataSet())
                        {
                            // The table name is passed as a literal, so each _Get method in this
                            // class differs only in this argument and in the pair of fields it
                            // fills.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'ReceptionMaster'";
                            if (conInner.State == ConnectionState.Open) conInner.Close();
                            // Opening explicitly makes Fill reuse this connection and leave it
                            // open, which is why it is closed by hand right after the fill.
                            conInner.Open();
                            cmdInner.CommandText = strSql;
                            cmdInner.Connection = conInner;
                            sdaInner.SelectCommand = cmdInner;
                            // Fill adds one DataTable per result set in the order the procedure
                            // returns them, so Tables[0] holds the first set and Tables[1] the
                            // second.
                            sdaInner.Fill(dsInner);
                            conInner.Close();

                            // The check only rules out a call that returned no result sets at all.
                            // The two reads below still need at least two sets, each with a row:
                            // one set, or an empty set, raises an exception out of this method.
                            if (dsInner.Tables.Count > 0)
                            {
                                // Only the first column of the first row is used; any other rows
                                // or columns in either set are ignored.
                                strReceptionMaster1 = dsInner.Tables[0].Rows[0][0].ToString();
                                strReceptionMaster2 = dsInner.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        #endregion
        
        #region PurchaseTransaction

        /// <summary>
        /// Fills strPurchaseTransaction1 and strPurchaseTransaction2 in the same way as the
        /// ReceptionMaster version. tmrPurchaseTransaction_Tick uses the first as its SELECT and
        /// INSERT column list and the second as its UPDATE SET clause, so this method has to run
        /// before that timer's first tick.
        /// </summary>
        private void tmrPurchaseTransaction_Get()
        {
            // Get Column Name
            using (SqlConnection conInner = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdInner = new SqlCommand())
                {
                    using (SqlDataAdapter sdaInner = new SqlDataAdapter())
                    {
                        using (DataSet dsInner = new DataSet())
                        {
                            // Only the literal table name differs from the other _Get methods; the
                            // result-set layout and the two-set precondition are the same.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'PurchaseTransaction'";
                            if (conInner.State == ConnectionState.Open) conInner.Close();
                            conInner.Open();
                            cmdInner.CommandText = strSql;
                            cmdInner.Connection = conInner;
                            sdaInner.SelectCommand = cmdInner;
                            sdaInner.Fill(dsInner);
                            conInner.Close();

                            if (dsInner.Tables.Count > 0)
                            {
                                // This string is spliced verbatim into SQL text by the tick
                                // handler. It must therefore be a comma-separated column list that
                                // exists in PurchaseTransaction and in Z_Temp_PurchaseTransaction
                                // on both connections.
                                strPurchaseTransaction1 = dsInner.Tables[0].Rows[0][0].ToString();
                                // This string goes right after UPDATE d1 SET in the upload step,
                                // so its assignments can refer to the aliases d1 (target) and d2
                                // (staged row).
                                strPurchaseTransaction2 = dsInner.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Syncs at most one pending PurchaseTransaction row per tick, in two phases. First it
        /// stages the row on the upload side and merges it there, counting rows affected. Only when
        /// that count covers the rows read does it stage the row again through getConnection and
        /// flag it with ServerUpdate1=1. A row that fails in either phase keeps ServerUpdate1=0 and
        /// is picked up again on a later tick.
        /// </summary>
        private void tmrPurchaseTransaction_Tick(object sender, EventArgs e)
        {
            try
            {
                // Switching the timer off stops the schedule while this run works, so a slow
                // database cannot make runs overlap on the same staging tables. Both exit paths
                // switch it back on.
                tmrPurchaseTransaction.Enabled = false;
                // Sums the rows affected by the upload-side UPDATE and INSERT; it is the only
                // signal the second phase uses to decide whether the row arrived.
                int UpdRows = 0;
                String Sql = "";               

                using (SqlConnection conInner = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdInner = new SqlCommand())
                    {
                        using (SqlDataAdapter sdaInner = new SqlDataAdapter())
                        {
                            using (DataSet dsInner = new DataSet())
                            {
                                // TOP 1 with ORDER BY PTId picks the lowest pending PTId for this
                                // branch. For example, with pending ids 5 and 7, this tick sends 5
                                // and flags it, and the next tick sends 7. If the column list
                                // field is still null, the text becomes SELECT TOP 1  FROM, the
                                // fill throws, and the outer catch logs step 5.
                                Sql = "SELECT TOP 1 " + strPurchaseTransaction1 + " FROM PurchaseTransaction WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY PTId";
                                if (conInner.State == ConnectionState.Open) conInner.Close();
                                conInner.Open();
                                cmdInner.CommandText = Sql;
                                // BranchId is bound as a parameter, while the column list above is
                                // concatenated into the text because column names cannot be
                                // parameters.
                                cmdInner.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdInner.Connection = conInner;
                                sdaInner.SelectCommand = cmdInner;
                                sdaInner.Fill(dsInner);
                                // A DataSet is disconnected, so the fetched row stays usable after
                                // this connection closes and is reused by both phases below.
                                conInner.Close();

                                // When nothing is pending, both phases are skipped and the handler
                                // simply re-enables the timer.
                                if (dsInner.Tables.Count > 0 && dsInner.Tables[0].Rows.Count > 0)
                                {
                                    #region From Branch to Head

                                    // The upload phase runs on its own connection from
                                    // getConnectionServerUpload. Everything in it, including the
                                    // count in UpdRows, refers to that database.
                                    using (SqlConnection conInner2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdInner2 = new SqlCommand("", conInner2))
                                        {
                                            try
                                            {
                                                conInner2.Open();
                                                // The parameter is added once and stays on the
                                                // command, so every later CommandText on cmdInner2
                                                // that mentions @BranchId (delete, update, insert,
                                                // delete) binds the same value.
                                                cmdInner2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's staging rows first. A
                                                // previous tick that failed before its final delete
                                                // could leave rows behind that would otherwise join
                                                // into the UPDATE and INSERT below.
                                                cmdInner2.CommandText = "DELETE FROM Z_Temp_PurchaseTransaction WHERE BranchId=@BranchId";
                                                cmdInner2.ExecuteNonQuery();

                                                // No ColumnMappings are set, so SqlBulkCopy maps the
                                                // DataTable columns to the staging table by ordinal
                                                // position. The SELECT column order must line up
                                                // with the column order of
                                                // Z_Temp_PurchaseTransaction.
                                                using (SqlBulkCopy sqlBC = new SqlBulkCopy(conInner2))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds, so 60000 allows
                                                        // about 16.7 hours.
                                                        sqlBC.BulkCopyTimeout = 60000;
                                                        sqlBC.DestinationTableName = "Z_Temp_PurchaseTransaction";
                                                        sqlBC.WriteToServer(dsInner.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                      // The bulk-copy error is logged as step 1 and
                                                      // swallowed, so the UPDATE and INSERT still run
                                                      // against an empty staging set. Both affect 0 rows,
                                                      // UpdRows stays 0, and the row is not flagged.
                                                      cn.write_Log("PurchaseTransaction", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }

                                                    finally
                                                    {
                                                        sqlBC.Close();
                                                    }
                                                }

                                                // This 60-second limit applies to the UPDATE, INSERT
                                                // and DELETE that follow. The earlier DELETE ran
                                                // with the command's default of 30 seconds.
                                                cmdInner2.CommandTimeout = 60;
                                                // Overwrites an existing target row with the same
                                                // PTId and BranchId, using the SET clause from
                                                // strPurchaseTransaction2. If the row is new on this
                                                // side, nothing matches and the count is 0.
                                                Sql = "UPDATE d1 SET " + strPurchaseTransaction2 + " FROM PurchaseTransaction d1 INNER JOIN Z_Temp_PurchaseTransaction d2 ON d1.PTId=d2.PTId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdInner2.CommandText = Sql;
                                                // ExecuteNonQuery returns the number of rows
                                                // affected, which is added to UpdRows.
                                                UpdRows = UpdRows + cmdInner2.ExecuteNonQuery();

                                                // The insert runs after the update, and the NOT
                                                // EXISTS test skips keys that are already present.
                                                // Each staged row is therefore counted once: a row
                                                // already on the server gives UPDATE 1 + INSERT 0,
                                                // and a new one gives UPDATE 0 + INSERT 1. In the
                                                // reverse order, a new row would be inserted and
                                                // then updated, counting 2.
                                                Sql = " INSERT INTO PurchaseTransaction (" + strPurchaseTransaction1+ ")";
                                                Sql = Sql + " SELECT " + strPurchaseTransaction1;
                                                Sql = Sql + " FROM Z_Temp_PurchaseTransaction tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT PTId,BranchId FROM PurchaseTransaction tbl WHERE tbl.PTId=tb.PTId AND tbl.BranchId=tb.BranchId)";
                                                cmdInner2.CommandText = Sql;
                                                UpdRows = UpdRows + cmdInner2.ExecuteNonQuery();

                                                // Removes this branch's staging rows once the merge
                                                // is done; the result count is not used.
                                                Sql = " ;DELETE FROM Z_Temp_PurchaseTransaction WHERE BranchId=@BranchId";
                                                cmdInner2.CommandText = Sql;
                                                cmdInner2.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any failure after the open (delete, update, insert
                                                // or final delete) is logged as step 2. UpdRows
                                                // keeps whatever was added before the failure. For
                                                // example, UPDATE 1 followed by a failing INSERT
                                                // still leaves 1, and the row is flagged below.
                                                cn.write_Log("PurchaseTransaction", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                // Closing here runs even after a failure, before the
                                                // second phase opens its own connection.
                                                conInner2.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    #region From Head to Branch

                                    // Rows.Count is at most 1 because of TOP 1, so this needs at
                                    // least one affected row upstream. If the upload connection
                                    // failed to open, UpdRows is 0 < 1, the flag step is skipped,
                                    // and the same row is retried next tick.
                                    if (UpdRows >= dsInner.Tables[0].Rows.Count)
                                    {
                                        // The flag step goes back through getConnection, the same
                                        // source the row was read from, so ServerUpdate1 is set
                                        // where the next SELECT looks for it.
                                        using (SqlConnection conInner3 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdInner3 = new SqlCommand("", conInner3))
                                            {
                                                try
                                                {
                                                    conInner3.Open();
                                                    // The parameter is bound once for both the initial
                                                    // clear and the delete batched after the UPDATE.
                                                    cmdInner3.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's staging rows first so that
                                                    // leftovers from an earlier failed run are not
                                                    // flagged along with the current row.
                                                    cmdInner3.CommandText = "DELETE FROM Z_Temp_PurchaseTransaction WHERE BranchId=@BranchId";
                                                    cmdInner3.ExecuteNonQuery();

                                                    // The fetched row is staged on this side too, so
                                                    // that the UPDATE can find the source row by joining
                                                    // on PTId and BranchId.
                                                    using (SqlBulkCopy sqlBC = new SqlBulkCopy(conInner3))
                                                    {
                                                        try
                                                        {
                                                            sqlBC.BulkCopyTimeout = 60000;
                                                            sqlBC.DestinationTableName = "Z_Temp_PurchaseTransaction";
                                                            // The same DataTable is written again; it was not
                                                            // changed by the upload phase.
                                                            sqlBC.WriteToServer(dsInner.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If this copy fails, the staging table stays empty,
                                                            // the UPDATE below flags nothing, and the row is
                                                            // sent again next tick. The upload-side UPDATE then
                                                            // matches the row already there instead of inserting
                                                            // a duplicate.
                                                            cn.write_Log("PurchaseTransaction", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }

                                                        finally
                                                        {
                                                            sqlBC.Close();
                                                        }
                                                    }

                                                    // 60000 seconds here, against 60 seconds for the
                                                    // upload-side statements.
                                                    cmdInner3.CommandTimeout = 60000;
                                                    // Flags the staged row as sent, so the next SELECT
                                                    // TOP 1 moves on to the next pending PTId.
                                                    Sql = "UPDATE d1 SET ServerUpdate1=1 FROM PurchaseTransaction d1 INNER JOIN Z_Temp_PurchaseTransaction d2 ON d1.PTId=d2.PTId AND d1.BranchId=d2.BranchId;";
                                                    // The staging cleanup is batched into the same
                                                    // command text, so it runs on the same round trip as
                                                    // the flag update.
                                                    Sql = Sql + " ;DELETE FROM Z_Temp_PurchaseTransaction WHERE BranchId=@BranchId";
                                                    cmdInner3.CommandText = Sql;
                                                    // The affected count is not checked; a flag update
                                                    // that matches nothing leaves the row pending
                                                    // without any log entry.
                                                    cmdInner3.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Errors in the flag phase are logged as step 4. The
                                                    // row stays pending, and the upload phase repeats
                                                    // for it on a later tick.
                                                    cn.write_Log("PurchaseTransaction", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conInner3.Close();
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }

                Sql = null;
                // The timer is re-enabled only after both phases finish, so the next tick starts
                // with this run's connections already closed.
                tmrPurchaseTransaction.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches anything not handled by the inner blocks, mainly the initial read: a bad
                // column list, a failed open, or a failed fill. It logs step 5 and keeps the timer
                // running, so the handler retries on its next interval.
                cn.write_Log("PurchaseTransaction", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrPurchaseTransaction.Enabled = true;
            }
        }

        #endregion

        #region PurchaseReturnLog

        /// <summary>
        /// Fills strPurchaseReturnLog1 and strPurchaseReturnLog2 from the column procedure, with
        /// the same two-result-set precondition as the other _Get methods.
        /// tmrPurchaseReturnLog_Tick needs both fields set before its first tick.
        /// </summary>
        private void tmrPurchaseReturnLog_Get()
        {
            // Get Column Name
            using (SqlConnection conInner = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdInner = new SqlCommand())
                {
                    using (SqlDataAdapter sdaInner = new SqlDataAdapter())
                    {
                        using (DataSet dsInner = new DataSet())
                        {
                            // The literal here selects the column pair for PurchaseReturnLog.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'PurchaseReturnLog'";
                            if (conInner.State == ConnectionState.Open) conInner.Close();
                            conInner.Open();
                            cmdInner.CommandText = strSql;
                            cmdInner.Connection = conInner;
                            sdaInner.SelectCommand = cmdInner;
                            sdaInner.Fill(dsInner);
                            conInner.Close();

                            if (dsInner.Tables.Count > 0)
                            {
                                // This becomes the column list for both SELECT and INSERT, so it
                                // must exist in PurchaseReturnLog and in Z_Temp_PurchaseReturnLog,
                                // in the same column order as the staging table.
                                strPurchaseReturnLog1 = dsInner.Tables[0].Rows[0][0].ToString();
                                // This becomes the SET clause of the upload-side UPDATE, where d1
                                // is the target row and d2 the staged one.
                                strPurchaseReturnLog2 = dsInner.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves one pending PurchaseReturnLog row per tick using the same two-phase sequence as
        /// tmrPurchaseTransaction_Tick, keyed on PurchaseReturnLogID plus BranchId. Step codes 1 to
        /// 5 in the log entries mark which block failed.
        /// </summary>
        private void tmrPurchaseReturnLog_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled while the run works; re-enabled on both exit paths below.
                tmrPurchaseReturnLog.Enabled = false;
                int UpdRows = 0;
                String Sql = "";               

                using (SqlConnection conInner = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdInner = new SqlCommand())
                    {
                        using (SqlDataAdapter sdaInner = new SqlDataAdapter())
                        {
                            using (DataSet dsInner = new DataSet())
                            {
                                // Picks the lowest pending PurchaseReturnLogID for this branch.
                                // Rows therefore leave in ascending id order, one per tick, and a
                                // row that keeps failing holds back the rows after it.
                                Sql = "SELECT TOP 1 " + strPurchaseReturnLog1 + " FROM PurchaseReturnLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY PurchaseReturnLogID";
                                if (conInner.State == ConnectionState.Open) conInner.Close();
                                conInner.Open();
                                cmdInner.CommandText = Sql;
                                cmdInner.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdInner.Connection = conInner;
                                sdaInner.SelectCommand = cmdInner;
                                sdaInner.Fill(dsInner);
                                conInner.Close();

                                // Both phases run only when a pending row was read.
                                if (dsInner.Tables.Count > 0 && dsInner.Tables[0].Rows.Count > 0)
                                {
                                    #region From Branch to Head

                                    // The upload phase uses the connection from
                                    // getConnectionServerUpload.
                                    using (SqlConnection conInner2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdInner2 = new SqlCommand("", conInner2))
                                        {
                                            try
                                            {
                                                conInner2.Open();
                                                cmdInner2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears stale staging rows of this branch before
                                                // the new row is copied in.
                                                cmdInner2.CommandText = "DELETE FROM Z_Temp_PurchaseReturnLog WHERE BranchId=@BranchId";
                                                cmdInner2.ExecuteNonQuery();

                                                using (SqlBulkCopy sqlBC = new SqlBulkCopy(conInner2))
                                                {
                                                    try
                                                    {
                                                        sqlBC.BulkCopyTimeout = 60000;
                                                        sqlBC.DestinationTableName = "Z_Temp_PurchaseReturnLog";
                                                        // The columns are mapped by ordinal, as there are no
                                                        // ColumnMappings.
                                                        sqlBC.WriteToServer(dsInner.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                      // A swallowed copy error leaves the staging set
                                                      // empty, so the merge counts 0 and the row is not
                                                      // flagged.
                                                      cn.write_Log("PurchaseReturnLog", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }

                                                    finally
                                                    {
                                                        sqlBC.Close();
                                                    }
                                                }

                                                // 60 seconds for the merge statements that follow.
                                                cmdInner2.CommandTimeout = 60;
                                                // Overwrites a matching target row found by
                                                // PurchaseReturnLogID and BranchId.
                                                Sql = "UPDATE d1 SET " + strPurchaseReturnLog2 + " FROM PurchaseReturnLog d1 INNER JOIN Z_Temp_PurchaseReturnLog d2 ON d1.PurchaseReturnLogID=d2.PurchaseReturnLogID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdInner2.CommandText = Sql;
                                                UpdRows = UpdRows + cmdInner2.ExecuteNonQuery();

                                                // The insert comes after the update and skips
                                                // existing keys, so one staged row adds exactly 1 to
                                                // UpdRows whether it was new or already present.
                                                Sql = " INSERT INTO PurchaseReturnLog (" + strPurchaseReturnLog1+ ")";
                                                Sql = Sql + " SELECT " + strPurchaseReturnLog1;
                                                Sql = Sql + " FROM Z_Temp_PurchaseReturnLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT PurchaseReturnLogID,BranchId FROM PurchaseReturnLog tbl WHERE tbl.PurchaseReturnLogID=tb.PurchaseReturnLogID AND tbl.BranchId=tb.BranchId)";
                                                cmdInner2.CommandText = Sql;
                                                UpdRows = UpdRows + cmdInner2.ExecuteNonQuery();

                                                // Clears this branch's staging rows after the merge.
                                                Sql = " ;DELETE FROM Z_Temp_PurchaseReturnLog WHERE BranchId=@BranchId";
                                                cmdInner2.CommandText = Sql;
                                                cmdInner2.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Failures after the open are logged as step 2, and
                                                // UpdRows keeps any count taken before the failure.
                                                cn.write_Log("PurchaseReturnLog", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conInner2.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    #region From Head to Branch

                                    // With one row read, flagging needs UpdRows of at least 1; a
                                    // run where nothing was merged leaves the row pending.
                                    if (UpdRows >= dsInner.Tables[0].Rows.Count)
                                    {
                                        // The flag phase goes through getConnection, where the row
                                        // was read.
                                        using (SqlConnection conInner3 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdInner3 = new SqlCommand("", conInner3))
                                            {
                                                try
                                                {
                                                    conInner3.Open();
                                                    cmdInner3.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Removes stale staging rows of this branch before
                                                    // restaging.
                                                    cmdInner3.CommandText = "DELETE FROM Z_Temp_PurchaseReturnLog WHERE BranchId=@BranchId";
                                                    cmdInner3.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBC = new SqlBulkCopy(conInner3))
                                                    {
                                                        try
                                                        {
                                                            sqlBC.BulkCopyTimeout = 60000;
                                                            sqlBC.DestinationTableName = "Z_Temp_PurchaseReturnLog";
                                                            // Restages the same row so that the flag UPDATE can
                                                            // join on its key.
                                                            sqlBC.WriteToServer(dsInner.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failure here leaves nothing staged, so nothing
                                                            // is flagged and the row is resent next tick.
                                                            cn.write_Log("PurchaseReturnLog", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }

                                                        finally
                                                        {
                                                            sqlBC.Close();
                                                        }
                                                    }

                                                    // 60000 seconds for the flag batch.
                                                    cmdInner3.CommandTimeout = 60000;
                                                    // Marks the staged row as sent, so it drops out of
                                                    // the ServerUpdate1=0 filter.
                                                    Sql = "UPDATE d1 SET ServerUpdate1=1 FROM PurchaseReturnLog d1 INNER JOIN Z_Temp_PurchaseReturnLog d2 ON d1.PurchaseReturnLogID=d2.PurchaseReturnLogID AND d1.BranchId=d2.BranchId;";
                                                    // The staging cleanup is batched into the same
                                                    // command.
                                                    Sql = Sql + " ;DELETE FROM Z_Temp_PurchaseReturnLog WHERE BranchId=@BranchId";
                                                    cmdInner3.CommandText = Sql;
                                                    cmdInner3.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged as step 4; the row stays pending.
                                                    cn.write_Log("PurchaseReturnLog", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conInner3.Close();
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }

                Sql = null;
                // Re-enables the timer after a normal run.
                tmrPurchaseReturnLog.Enabled = true;
            }
            catch (Exception ex)
            {
                // Covers failures in the initial read (for example an unset column list) and
                // re-enables the timer, so retries continue.
                cn.write_Log("PurchaseReturnLog", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrPurchaseReturnLog.Enabled = true;
            }
        }

        #endregion
    
        #region QueryText

        /// <summary>
        /// Fills strQueryText1 and strQueryText2 for the QueryText sync. This method also relies on
        /// the procedure returning two non-empty result sets, and it must run before
        /// tmrQueryText_Tick.
        /// </summary>
        private void tmrQueryText_Get()
        {
            // Get Column Name
            using (SqlConnection conInner = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdInner = new SqlCommand())
                {
                    using (SqlDataAdapter sdaInner = new SqlDataAdapter())
                    {
                        using (DataSet dsInner = new DataSet())
                        {
                            // The literal here selects the column pair for QueryText.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'QueryText'";
                            if (conInner.State == ConnectionState.Open) conInner.Close();
                            conInner.Open();
                            cmdInner.CommandText = strSql;
                            cmdInner.Connection = conInner;
                            sdaInner.SelectCommand = cmdInner;
                            sdaInner.Fill(dsInner);
                            conInner.Close();

                            if (dsInner.Tables.Count > 0)
                            {
                                // This is the SELECT and INSERT column list for QueryText; its
                                // order must match the column order of Z_Temp_QueryText, because
                                // the bulk copy maps by ordinal.
                                strQueryText1 = dsInner.Tables[0].Rows[0][0].ToString();
                                // This is the SET clause of the upload-side UPDATE on QueryText.
                                strQueryText2 = dsInner.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends one pending QueryText row per tick, keyed on QueryID plus BranchId. It first
        /// merges the row on the upload side, then flags it with ServerUpdate1 only if the merge
        /// affected at least as many rows as were read.
        /// </summary>
        private void tmrQueryText_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops the schedule while the run works, so runs do not overlap.
                tmrQueryText.Enabled = false;
                int UpdRows = 0;
                String Sql = "";               

                using (SqlConnection conInner = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdInner = new SqlCommand())
                    {
                        using (SqlDataAdapter sdaInner = new SqlDataAdapter())
                        {
                            using (DataSet dsInner = new DataSet())
                            {
                                // Takes the lowest pending QueryID for this branch.
                                Sql = "SELECT TOP 1 " + strQueryText1 + " FROM QueryText WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY QueryID";
                                if (conInner.State == ConnectionState.Open) conInner.Close();
                                conInner.Open();
                                cmdInner.CommandText = Sql;
                                cmdInner.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdInner.Connection = conInner;
                                sdaInner.SelectCommand = cmdInner;
                                sdaInner.Fill(dsInner);
                                conInner.Close();

                                // An empty result skips both phases.
                                if (dsInner.Tables.Count > 0 && dsInner.Tables[0].Rows.Count > 0)
                                {
                                    #region From Branch to Head

                                    using (SqlConnection conInner2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdInner2 = new SqlCommand("", conInner2))
                                        {
                                            try
                                            {
                                                conInner2.Open();
                                                cmdInner2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's leftover staging rows on the
                                                // upload side.
                                                cmdInner2.CommandText = "DELETE FROM Z_Temp_QueryText WHERE BranchId=@BranchId";
                                                cmdInner2.ExecuteNonQuery();

                                                using (SqlBulkCopy sqlBC = new SqlBulkCopy(conInner2))
                                                {
                                                    try
                                                    {
                                                        sqlBC.BulkCopyTimeout = 60000;
                                                        sqlBC.DestinationTableName = "Z_Temp_QueryText";
                                                        // The single fetched row is copied by column
                                                        // ordinal.
                                                        sqlBC.WriteToServer(dsInner.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                      // A swallowed copy failure gives an empty staging
                                                      // set and a zero count, so the row is not flagged.
                                                      cn.write_Log("QueryText", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }

                                                    finally
                                                    {
                                                        sqlBC.Close();
                                                    }
                                                }

                                                // 60 seconds for the merge statements.
                                                cmdInner2.CommandTimeout = 60;
                                                // Updates the target row that matches on QueryID and
                                                // BranchId.
                                                Sql = "UPDATE d1 SET " + strQueryText2 + " FROM QueryText d1 INNER JOIN Z_Temp_QueryText d2 ON d1.QueryID=d2.QueryID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdInner2.CommandText = Sql;
                                                // Adds the updated-row count, which is 1 if the row
                                                // already existed and 0 if not.
                                                UpdRows = UpdRows + cmdInner2.ExecuteNonQuery();

                                                Sql = " INSERT INTO QueryText (" + strQueryText1+ ")";
                                                Sql = Sql + " SELECT " + strQueryText1;
                                                // Inserts only when the key is absent, adding 1 for
                                                // a new row and 0 after a successful update.
                                                Sql = Sql + " FROM Z_Temp_QueryText tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT QueryID,BranchId FROM QueryText tbl WHERE tbl.QueryID=tb.QueryID AND tbl.BranchId=tb.BranchId)";
                                                cmdInner2.CommandText = Sql;
                                                UpdRows = UpdRows + cmdInner2.ExecuteNonQuery();

                                                // Clears this branch's staging rows after the merge.
                                                Sql = " ;DELETE FROM Z_Temp_QueryText WHERE BranchId=@BranchId";
                                                cmdInner2.CommandText = Sql;
                                                cmdInner2.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Logged as step 2; UpdRows keeps the counts
                                                // gathered so far.
                                                cn.write_Log("QueryText", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conInner2.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    #region From Head to Branch

                                    // Flags the row only when the merge touched at least one row
                                    // per row read.
                                    if (UpdRows >= dsInner.Tables[0].Rows.Count)
                                    {
                                        // Flagging uses getConnection, the source of the row.
                                        using (SqlConnection conInner3 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdInner3 = new SqlCommand("", conInner3))
                                            {
                                                try
                                                {
                                                    conInner3.Open();
                                                    cmdInner3.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears stale staging rows on the source side.
                                                    cmdInner3.CommandText = "DELETE FROM Z_Temp_QueryText WHERE BranchId=@BranchId";
                                                    cmdInner3.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBC = new SqlBulkCopy(conInner3))
                                                    {
                                                        try
                                                        {
                                                            sqlBC.BulkCopyTimeout = 60000;
                                                            sqlBC.DestinationTableName = "Z_Temp_QueryText";
                                                            // Restages the row so that the flag update can match
                                                            // it by key.
                                                            sqlBC.WriteToServer(dsInner.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Logged as step 3; with nothing staged, nothing is
                                                            // flagged.
                                                            cn.write_Log("QueryText", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }

                                                        finally
                                                        {
                                                            sqlBC.Close();
                                                        }
                                                    }

                                                    cmdInner3.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the staged row, so the
                                                    // next tick reads the next QueryID.
                                                    Sql = "UPDATE d1 SET ServerUpdate1=1 FROM QueryText d1 INNER JOIN Z_Temp_QueryText d2 ON d1.QueryID=d2.QueryID AND d1.BranchId=d2.BranchId;";
                                                    Sql = Sql + " ;DELETE FROM Z_Temp_QueryText WHERE BranchId=@BranchId";
                                                    cmdInner3.CommandText = Sql;
                                                    // Runs the flag update and the staging delete as one
                                                    // batch.
                                                    cmdInner3.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged as step 4; the row stays pending and is
                                                    // resent later.
                                                    cn.write_Log("QueryText", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conInner3.Close();
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }

                Sql = null;
                // Re-enables the timer after a normal run.
                tmrQueryText.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logged as step 5; the timer is re-enabled so the sync keeps retrying.
                cn.write_Log("QueryText", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrQueryText.Enabled = true;
            }
        }

        #endregion
    
        #region PurchaseReturn_ItemsLog

        /// <summary>
        /// Sends one pending PurchaseReturn_ItemsLog row per tick, keyed on TransLogID plus
        /// BranchId, using the same upload-then-flag sequence as the other handlers. It reads
        /// strPurchaseReturn_ItemsLog1 and strPurchaseReturn_ItemsLog2, which must already hold the
        /// column list and the SET clause when the first tick fires.
        /// </summary>
        private void tmrPurchaseReturn_ItemsLog_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off for the duration of the run.
                tmrPurchaseReturn_ItemsLog.Enabled = false;
                int UpdRows = 0;
                String Sql = "";               
                
                using (SqlConnection conInner = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdInner = new SqlCommand())
                    {
                        using (SqlDataAdapter sdaInner = new SqlDataAdapter())
                        {
                            using (DataSet dsInner = new DataSet())
                            {
                                // Takes the lowest pending TransLogID for this branch. If
                                // strPurchaseReturn_ItemsLog1 is null or not a valid column list,
                                // this statement fails and the outer catch logs step 5.
                                Sql = "SELECT TOP 1 " + strPurchaseReturn_ItemsLog1 + " FROM PurchaseReturn_ItemsLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TransLogID";
                                if (conInner.State == ConnectionState.Open) conInner.Close();
                                conInner.Open();
                                cmdInner.CommandText = Sql;
                                cmdInner.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdInner.Connection = conInner;
                                sdaInner.SelectCommand = cmdInner;
                                sdaInner.Fill(dsInner);
                                conInner.Close();

                                // Nothing is pending, so there is no work to do.
                                if (dsInner.Tables.Count > 0 && dsInner.Tables[0].Rows.Count > 0)
                                {
                                    #region From Branch to Head

                                    // The upload phase uses getConnectionServerUpload.
                                    using (SqlConnection conInner2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdInner2 = new SqlCommand("", conInner2))
                                        {
                                            try
                                            {
                                                conInner2.Open();
                                                // Bound once for every statement run on cmdInner2.
                                                cmdInner2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's staging rows before the copy.
                                                cmdInner2.CommandText = "DELETE FROM Z_Temp_PurchaseReturn_ItemsLog WHERE BranchId=@BranchId";
                                                cmdInner2.ExecuteNonQuery();

                                                using (SqlBulkCopy sqlBC = new SqlBulkCopy(conInner2))
                                                {
                                                    try
                                                    {
                                                        sqlBC.BulkCopyTimeout = 60000;
                                                        sqlBC.DestinationTableName = "Z_Temp_PurchaseReturn_ItemsLog";
                                                        // Copies by ordinal into
                                                        // Z_Temp_PurchaseReturn_ItemsLog, so the order of
                                                        // the SELECT list must match that table.
                                                        sqlBC.WriteToServer(dsInner.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                      // A swallowed error leaves nothing staged, so the
                                                      // count stays 0.
                                                      cn.write_Log("PurchaseReturn_ItemsLog", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }

                                                    finally
                                                    {
                                                        sqlBC.Close();
                                                    }
                                                }

                                                // 60-second limit for the merge.
                                                cmdInner2.CommandTimeout = 60;
                                                // Overwrites an existing target row with the same
                                                // TransLogID and BranchId.
                                                Sql = "UPDATE d1 SET " + strPurchaseReturn_ItemsLog2 + " FROM PurchaseReturn_ItemsLog d1 INNER JOIN Z_Temp_PurchaseReturn_ItemsLog d2 ON d1.TransLogID=d2.TransLogID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdInner2.CommandText = Sql;
                                                UpdRows = UpdRows + cmdInner2.ExecuteNonQuery();

                                                // The insert follows the update and skips present
                                                // keys, so one staged row adds 1 in either case.
                                                Sql = " INSERT INTO PurchaseReturn_ItemsLog (" + strPurchaseReturn_ItemsLog1+ ")";
                                                Sql = Sql + " SELECT " + strPurchaseReturn_ItemsLog1;
                                                Sql = Sql + " FROM Z_Temp_PurchaseReturn_ItemsLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransLogID,BranchId FROM PurchaseReturn_ItemsLog tbl WHERE tbl.TransLogID=tb.TransLogID AND tbl.BranchId=tb.BranchId)";
                                                cmdInner2.CommandText = Sql;
                                                UpdRows = UpdRows + cmdInner2.ExecuteNonQuery();

                                                // Clears this branch's staging rows on the upload
                                                // side.
                                                Sql = " ;DELETE FROM Z_Temp_PurchaseReturn_ItemsLog WHERE BranchId=@BranchId";
                                                cmdInner2.CommandText = Sql;
                                                cmdInner2.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Logged as step 2; UpdRows keeps counts taken
                                                // before the failure.
                                                cn.write_Log("PurchaseReturn_ItemsLog", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conInner2.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    #region From Head to Branch

                                    // With the single row read, this is satisfied once UPDATE plus
                                    // INSERT affected at least one row.
                                    if (UpdRows >= dsInner.Tables[0].Rows.Count)
                                    {
                                        // The flag phase uses getConnection, where the row was
                                        // read.
                                        using (SqlConnection conInner3 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdInner3 = new SqlCommand("", conInner3))
                                            {
                                                try
                                                {
                                                    conInner3.Open();
                                                    cmdInner3.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears stale staging rows before restaging.
                                                    cmdInner3.CommandText = "DELETE FROM Z_Temp_PurchaseReturn_ItemsLog WHERE BranchId=@BranchId";
                                                    cmdInner3.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBC = new SqlBulkCopy(conInner3))
                                                    {
                                                        try
                                                        {
                                                            sqlBC.BulkCopyTimeout = 60000;
                                                            sqlBC.DestinationTableName = "Z_Temp_PurchaseReturn_ItemsLog";
                                                            // Restages the row for the key join in the flag
                                                            // update.
                                                            sqlBC.WriteToServer(dsInner.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // With nothing staged, nothing is flagged, and the
                                                            // row is resent next tick.
                                                            cn.write_Log("PurchaseReturn_ItemsLog", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }

                                                        finally
                                                        {
                                                            sqlBC.Close();
                                                        }
                                                    }

                                                    // 60000 seconds for the flag batch.
                                                    cmdInner3.CommandTimeout = 60000;
                                                    // Flags the staged row as sent, so the next tick
                                                    // moves on to the next TransLogID.
                                                    Sql = "UPDATE d1 SET ServerUpdate1=1 FROM PurchaseReturn_ItemsLog d1 INNER JOIN Z_Temp_PurchaseReturn_ItemsLog d2 ON d1.TransLogID=d2.TransLogID AND d1.BranchId=d2.BranchId;";
                                                    Sql = Sql + " ;DELETE FROM Z_Temp_PurchaseReturn_ItemsLog WHERE BranchId=@BranchId";
                                                    cmdInner3.CommandText = Sql;
                                                    // Runs the flag update and the staging delete
                                                    // together.
                                                    cmdInner3.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged as step 4; the row stays pending.
                                                    cn.write_Log("PurchaseReturn_ItemsLog", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conInner3.Close();
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }

                Sql = null;
                // Re-enables the timer after a normal run.
                tmrPurchaseReturn_ItemsLog.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logged as step 5; re-enabling the timer here keeps the sync running after read
                // failures.
                cn.write_Log("PurchaseReturn_ItemsLog", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrPurchaseReturn_ItemsLog.Enabled = true;
            }
        }

        #endregion
    }
}
