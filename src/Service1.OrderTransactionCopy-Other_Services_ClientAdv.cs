/*
 * Uploads rows marked ServerUpdate1=0 for the current branch, one per timer tick, from the
 * database behind cn.getConnection() to the one behind cn.getConnectionServerUpload(). Each tick
 * handler reads the oldest pending row and bulk-copies it into a Z_Temp_ staging table on the
 * destination. It then applies the row there with an UPDATE for existing keys followed by an
 * INSERT for missing ones. When those two statements together touched at least as many rows as
 * were read, the row is staged again on the source and flagged ServerUpdate1=1 through a join, so
 * later ticks skip it. The column lists and SET clauses are spliced in from string fields that the
 * _Get methods fill from the two result sets of Set_XMLdata1_TypeIUD. Failures are logged with the
 * table name and a stage code from 1 to 5, and the timer is switched back on afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Timers;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Uploads at most one pending OrderTransactionCopy row per tick and flags it as sent only
        /// if the destination accepted it. Worked case: the SELECT returns one row with OTId 7. On
        /// the destination the UPDATE matches nothing (0) and the INSERT adds it (1), so
        /// intRecordsAffected is 1, which is not less than Rows.Count 1, and the source row gets
        /// ServerUpdate1=1. If a destination statement throws before either count is added, the
        /// total stays 0 and the row is sent again on a later tick.
        /// </summary>
        private void tmrOrderTransactionCopy_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping the timer while the upload runs keeps the next tick from starting a
                // second, overlapping pass over the same pending row; it is switched back on at
                // the end and in the outer catch.
                tmrOrderTransactionCopy.Enabled = false;
                // Sums the row counts from the destination UPDATE and INSERT; the total later
                // decides whether the source row may be flagged as uploaded.
                int intRecordsAffected = 0;

                string strSQL = "";
                // Every data object here is disposed by the using blocks, and the DataSet stays
                // alive after the connection closes so the fetched row can feed both bulk copies
                // below.
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // TOP 1 with ORDER BY OTId picks the lowest-numbered unsent row of this
                    // branch, so Rows.Count below is 0 or 1 and rows go up in OTId order.
                    // strOrderTransactionCopy1 is spliced in as the column list, and its order
                    // decides how the bulk copy lines the columns up with the staging table.
                    strSQL = "SELECT TOP 1 " + strOrderTransactionCopy1 + " FROM OrderTransactionCopy WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OTId";
                    if (con.State == ConnectionState.Open) con.Close();
                    con.Open();
                    // Only the branch value is parameterised; the column list is concatenated into
                    // the text.
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.CommandText = strSQL; cmd.Connection = con; da.SelectCommand = cmd; da.Fill(ds);
                    // Closed right after Fill so no source connection stays open during the slower
                    // destination work.
                    con.Close();
                    // An empty first table means nothing is pending; the tick then only re-enables
                    // the timer.
                    if (ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // Destination side. Exceptions here, apart from those of the bulk copy
                        // itself, are caught and logged under code 2. They never reach the
                        // flagging step as exceptions and show up only as a low
                        // intRecordsAffected.
                        using (SqlConnection conServer = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmdServer = new SqlCommand("", conServer))
                        {
                            try
                            {
                                conServer.Open();
                                // Added once, this parameter serves every command text assigned to
                                // cmdServer below.
                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Clears staging rows left for this branch by an earlier pass that
                                // failed before its final delete, so the join below sees only the
                                // row just read.
                                cmdServer.CommandText = "DELETE FROM Z_Temp_OrderTransactionCopy WHERE BranchId=@BranchId";
                                cmdServer.ExecuteNonQuery();
                                // Without column mappings, SqlBulkCopy matches the DataTable
                                // columns to Z_Temp_OrderTransactionCopy by ordinal position.
                                using (SqlBulkCopy bulk = new SqlBulkCopy(conServer))
                                {
                                    try
                                    {
                                        // BulkCopyTimeout is in seconds. A bulk copy failure is
                                        // logged under code 1 and not rethrown, so the statements
                                        // below still run; if nothing was staged they affect 0
                                        // rows and the source row is left unflagged.
                                        bulk.BulkCopyTimeout = 60000;
                                        bulk.DestinationTableName = "Z_Temp_OrderTransactionCopy";
                                        bulk.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception err)
                                    { cn.write_Log("OrderTransactionCopy", "1", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                    finally
                                    { bulk.Close(); }
                                }
                                // CommandTimeout is also in seconds and covers the UPDATE, INSERT
                                // and DELETE that follow on this command.
                                cmdServer.CommandTimeout = 60;
                                // The UPDATE runs before the INSERT so each staged row is handled
                                // by exactly one of them. A key already on the destination is
                                // overwritten with the SET list from strOrderTransactionCopy2, and
                                // only keys still missing are inserted next. Rows are matched on
                                // the pair OTId and BranchId.
                                strSQL = @"UPDATE d1 SET " + strOrderTransactionCopy2 + " FROM OrderTransactionCopy d1 INNER JOIN Z_Temp_OrderTransactionCopy d2 ON d1.OTId=d2.OTId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmdServer.CommandText = strSQL;
                                intRecordsAffected = intRecordsAffected + cmdServer.ExecuteNonQuery();

                                // NOT EXISTS on the same key pair keeps the INSERT from
                                // duplicating a row the UPDATE just refreshed; for such a row it
                                // adds 0 to the count.
                                strSQL = " INSERT INTO OrderTransactionCopy (" + strOrderTransactionCopy1 + ")";
                                strSQL = strSQL + " SELECT " + strOrderTransactionCopy1;
                                strSQL = strSQL + @" FROM Z_Temp_OrderTransactionCopy tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OTId,BranchId FROM OrderTransactionCopy tbl WHERE tbl.OTId=tb.OTId AND tbl.BranchId=tb.BranchId)";
                                cmdServer.CommandText = strSQL;
                                intRecordsAffected = intRecordsAffected + cmdServer.ExecuteNonQuery();

                                // Empties this branch's staging rows on the destination once they
                                // have been applied.
                                strSQL = " ;DELETE FROM Z_Temp_OrderTransactionCopy WHERE BranchId=@BranchId";
                                cmdServer.CommandText = strSQL;
                                cmdServer.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            { cn.write_Log("OrderTransactionCopy", "2", "***Error Found******" + err.ToString() + "******Error Found***"); }
                            finally
                            { conServer.Close(); }
                        }
                        // With TOP 1 this means at least one row was touched on the destination. A
                        // row already present gives 1 from the UPDATE and 0 from the INSERT, and a
                        // new row gives 0 and 1; either way 1 >= 1. A failure before either
                        // statement leaves 0 < 1, so nothing is flagged.
                        if ((intRecordsAffected >= ds.Tables[0].Rows.Count))
                        {
                            // Flagging goes back to the cn.getConnection() database the row was
                            // read from, reusing the names conServer and cmdServer. The row is
                            // staged there too because the flag update below is written as a join
                            // against the staging table rather than with an id parameter.
                            using (SqlConnection conServer = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmdServer = new SqlCommand("", conServer))
                            {
                                try
                                {
                                    conServer.Open();
                                    cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmdServer.CommandText = "DELETE FROM Z_Temp_OrderTransactionCopy WHERE BranchId=@BranchId";
                                    cmdServer.ExecuteNonQuery();

                                    using (SqlBulkCopy bulk = new SqlBulkCopy(conServer))
                                    {
                                        try
                                        {
                                            bulk.BulkCopyTimeout = 60000;
                                            bulk.DestinationTableName = "Z_Temp_OrderTransactionCopy";
                                            // Staged copy of the uploaded row on the source side.
                                            // A failure here is logged under code 3; if nothing
                                            // was staged the join below flags nothing, so the row
                                            // stays pending and is uploaded again, which the
                                            // UPDATE/NOT EXISTS pair handles without duplicates.
                                            bulk.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception err)
                                        { cn.write_Log("OrderTransactionCopy", "3", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                        finally
                                        { bulk.Close(); }
                                    }
                                    // Unlike the 60 seconds used for the destination statements,
                                    // this batch is given 60000 seconds.
                                    cmdServer.CommandTimeout = 60000;

                                    // Both statements go in one batch: the join flags source rows
                                    // whose OTId and BranchId pair is in staging, then this
                                    // branch's staging rows are removed. The join matches on the
                                    // key pair only; @BranchId is used just by the delete.
                                    strSQL = @"UPDATE d1 SET ServerUpdate1=1 FROM OrderTransactionCopy d1 INNER JOIN Z_Temp_OrderTransactionCopy d2 ON d1.OTId=d2.OTId AND d1.BranchId=d2.BranchId;";
                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_OrderTransactionCopy WHERE BranchId=@BranchId";
                                    cmdServer.CommandText = strSQL;
                                    cmdServer.ExecuteNonQuery();
                                }
                                catch (Exception err)
                                { cn.write_Log("OrderTransactionCopy", "4", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                finally
                                { conServer.Close(); }
                            }
                        }
                    }
                }
                // Reached on success and after any failure the inner handlers catch, so the timer
                // keeps running. The outer catch re-enables it for errors outside them, such as a
                // failing source read, logged as code 5.
                strSQL = null; tmrOrderTransactionCopy.Enabled = true;
            }
            catch (Exception err)
            { cn.write_Log("OrderTransactionCopy", "5", "***Error Found******" + err.ToString() + "******Error Found***"); tmrOrderTransactionCopy.Enabled = true; }
        }

        /// <summary>
        /// Loads the SQL fragments for the OrderTransactionLog tick. The first cell of the first
        /// result set from Set_XMLdata1_TypeIUD becomes strOrderTransactionLog1, the column list
        /// for SELECT and INSERT. The first cell of the second becomes strOrderTransactionLog2, the
        /// assignments after SET in the UPDATE. There is no try/catch here, so an exception goes to
        /// the caller.
        /// </summary>
        private void tmrOrderTransactionLog_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                // The table name is a fixed literal, so no parameter is used.
                string strSQL = "EXEC Set_XMLdata1_TypeIUD 'OrderTransactionLog'";
                if (con.State == ConnectionState.Open) con.Close();
                con.Open();
                cmd.CommandText = strSQL; cmd.Connection = con; da.SelectCommand = cmd; da.Fill(ds);
                con.Close();
                // Tables[0] and Tables[1] are taken as the procedure's two result sets, in the
                // order it returns them.
                if (ds.Tables != null && ds.Tables.Count > 0)
                {
                    strOrderTransactionLog1 = ds.Tables[0].Rows[0][0].ToString();
                    strOrderTransactionLog2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }

        /// <summary>
        /// Runs the same upload-then-flag cycle as the OrderTransactionCopy tick against
        /// OrderTransactionLog, keyed by OTIdLog and BranchId, with log entries under the name
        /// OrderTransactionLog. Its fragments come from strOrderTransactionLog1 and
        /// strOrderTransactionLog2 as filled by tmrOrderTransactionLog_Get.
        /// </summary>
        private void tmrOrderTransactionLog_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled first so a long run is not overlapped by the next tick.
                tmrOrderTransactionLog.Enabled = false;
                int intRecordsAffected = 0;

                string strSQL = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // Oldest unsent log row of this branch by OTIdLog, so Rows.Count is 0 or 1.
                    strSQL = "SELECT TOP 1 " + strOrderTransactionLog1 + " FROM OrderTransactionLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OTIdLog";
                    if (con.State == ConnectionState.Open) con.Close();
                    con.Open();
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.CommandText = strSQL; cmd.Connection = con; da.SelectCommand = cmd; da.Fill(ds);
                    con.Close();
                    if (ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // Any exception in this upload ends here with code 2 and leaves
                        // intRecordsAffected at whatever the completed statements returned.
                        using (SqlConnection conServer = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmdServer = new SqlCommand("", conServer))
                        {
                            try
                            {
                                conServer.Open();
                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdServer.CommandText = "DELETE FROM Z_Temp_OrderTransactionLog WHERE BranchId=@BranchId";
                                // Removes stale staging rows of this branch before the new one is
                                // bulk-copied in.
                                cmdServer.ExecuteNonQuery();
                                using (SqlBulkCopy bulk = new SqlBulkCopy(conServer))
                                {
                                    try
                                    {
                                        bulk.BulkCopyTimeout = 60000;
                                        bulk.DestinationTableName = "Z_Temp_OrderTransactionLog";
                                        // Because columns map by position, strOrderTransactionLog1
                                        // and Z_Temp_OrderTransactionLog have to list columns in
                                        // the same order.
                                        bulk.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception err)
                                    { cn.write_Log("OrderTransactionLog", "1", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                    finally
                                    { bulk.Close(); }
                                }
                                cmdServer.CommandTimeout = 60;

                                // Refreshes an existing destination row from staging. It returns 1
                                // when the OTIdLog and BranchId pair already exists there and 0
                                // otherwise.
                                strSQL = @"UPDATE d1 SET " + strOrderTransactionLog2 + " FROM OrderTransactionLog d1 INNER JOIN Z_Temp_OrderTransactionLog d2 ON d1.OTIdLog=d2.OTIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmdServer.CommandText = strSQL;
                                intRecordsAffected = intRecordsAffected + cmdServer.ExecuteNonQuery();

                                strSQL = " INSERT INTO OrderTransactionLog (" + strOrderTransactionLog1 + ")";
                                strSQL = strSQL + " SELECT " + strOrderTransactionLog1;
                                // Inserts the staged row only when its key pair is absent, so
                                // exactly one of the UPDATE and the INSERT counts it.
                                strSQL = strSQL + @" FROM Z_Temp_OrderTransactionLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OTIdLog,BranchId FROM OrderTransactionLog tbl WHERE tbl.OTIdLog=tb.OTIdLog AND tbl.BranchId=tb.BranchId)";
                                cmdServer.CommandText = strSQL;
                                intRecordsAffected = intRecordsAffected + cmdServer.ExecuteNonQuery();

                                strSQL = " ;DELETE FROM Z_Temp_OrderTransactionLog WHERE BranchId=@BranchId";
                                cmdServer.CommandText = strSQL;
                                cmdServer.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            { cn.write_Log("OrderTransactionLog", "2", "***Error Found******" + err.ToString() + "******Error Found***"); }
                            finally
                            { conServer.Close(); }
                        }
                        // Only the summed destination count gates flagging; the row contents are
                        // not compared.
                        if ((intRecordsAffected >= ds.Tables[0].Rows.Count))
                        {
                            // Flags on the source database by staging the same DataTable there and
                            // joining on OTIdLog and BranchId.
                            using (SqlConnection conServer = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmdServer = new SqlCommand("", conServer))
                            {
                                try
                                {
                                    conServer.Open();
                                    cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmdServer.CommandText = "DELETE FROM Z_Temp_OrderTransactionLog WHERE BranchId=@BranchId";
                                    cmdServer.ExecuteNonQuery();

                                    using (SqlBulkCopy bulk = new SqlBulkCopy(conServer))
                                    {
                                        try
                                        {
                                            bulk.BulkCopyTimeout = 60000;
                                            bulk.DestinationTableName = "Z_Temp_OrderTransactionLog";
                                            bulk.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception err)
                                        { cn.write_Log("OrderTransactionLog", "3", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                        finally
                                        { bulk.Close(); }
                                    }
                                    cmdServer.CommandTimeout = 60000;

                                    // ServerUpdate1=1 drops the row from the TOP 1 selection of
                                    // later ticks, so the next pending OTIdLog goes up next time.
                                    strSQL = @"UPDATE d1 SET ServerUpdate1=1 FROM OrderTransactionLog d1 INNER JOIN Z_Temp_OrderTransactionLog d2 ON d1.OTIdLog=d2.OTIdLog AND d1.BranchId=d2.BranchId;";
                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_OrderTransactionLog WHERE BranchId=@BranchId";
                                    cmdServer.CommandText = strSQL;
                                    cmdServer.ExecuteNonQuery();
                                }
                                catch (Exception err)
                                { cn.write_Log("OrderTransactionLog", "4", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                finally
                                { conServer.Close(); }
                            }
                        }
                    }
                }
                // Normal exit restores the timer; code 5 below covers failures outside the inner
                // try blocks.
                strSQL = null; tmrOrderTransactionLog.Enabled = true;
            }
            catch (Exception err)
            { cn.write_Log("OrderTransactionLog", "5", "***Error Found******" + err.ToString() + "******Error Found***"); tmrOrderTransactionLog.Enabled = true; }
        }

        /// <summary>
        /// Fills strOrderTransactionReturn1 and strOrderTransactionReturn2 for the
        /// OrderTransactionReturn tick from the two result sets of Set_XMLdata1_TypeIUD. They keep
        /// the same roles as in the log variant: column list first, SET assignments second.
        /// </summary>
        private void tmrOrderTransactionReturn_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                string strSQL = "EXEC Set_XMLdata1_TypeIUD 'OrderTransactionReturn'";
                if (con.State == ConnectionState.Open) con.Close();
                con.Open();
                cmd.CommandText = strSQL; cmd.Connection = con; da.SelectCommand = cmd; da.Fill(ds);
                con.Close();
                if (ds.Tables != null && ds.Tables.Count > 0)
                {
                    strOrderTransactionReturn1 = ds.Tables[0].Rows[0][0].ToString();
                    strOrderTransactionReturn2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }

        /// <summary>
        /// Runs the cycle for OrderTransactionReturn, keyed by OTRId and BranchId. Example: a
        /// pending row with OTRId 12 that already exists on the destination is overwritten by the
        /// UPDATE (count 1) and skipped by the INSERT (count 0). It is then flagged on the source,
        /// since 1 &gt;= 1.
        /// </summary>
        private void tmrOrderTransactionReturn_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrOrderTransactionReturn.Enabled = false;
                int intRecordsAffected = 0;

                string strSQL = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // Lowest pending OTRId first, one row per tick, so a backlog of n rows needs
                    // at least n ticks to clear.
                    strSQL = "SELECT TOP 1 " + strOrderTransactionReturn1 + " FROM OrderTransactionReturn WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OTRId";
                    if (con.State == ConnectionState.Open) con.Close();
                    con.Open();
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.CommandText = strSQL; cmd.Connection = con; da.SelectCommand = cmd; da.Fill(ds);
                    con.Close();
                    // An empty result skips both the destination and the flagging blocks.
                    if (ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        using (SqlConnection conServer = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmdServer = new SqlCommand("", conServer))
                        {
                            try
                            {
                                conServer.Open();
                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Clearing by branch leaves other branches' rows in
                                // Z_Temp_OrderTransactionReturn untouched.
                                cmdServer.CommandText = "DELETE FROM Z_Temp_OrderTransactionReturn WHERE BranchId=@BranchId";
                                cmdServer.ExecuteNonQuery();
                                using (SqlBulkCopy bulk = new SqlBulkCopy(conServer))
                                {
                                    try
                                    {
                                        bulk.BulkCopyTimeout = 60000;
                                        bulk.DestinationTableName = "Z_Temp_OrderTransactionReturn";
                                        // A failure here is logged as code 1 and not rethrown; if
                                        // no row was staged, the statements below add nothing to
                                        // the count.
                                        bulk.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception err)
                                    { cn.write_Log("OrderTransactionReturn", "1", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                    finally
                                    { bulk.Close(); }
                                }
                                cmdServer.CommandTimeout = 60;
                                // The SET assignments come verbatim from
                                // strOrderTransactionReturn2 and copy values into d1 from d2, the
                                // staging alias.
                                strSQL = @"UPDATE d1 SET " + strOrderTransactionReturn2 + " FROM OrderTransactionReturn d1 INNER JOIN Z_Temp_OrderTransactionReturn d2 ON d1.OTRId=d2.OTRId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmdServer.CommandText = strSQL;
                                intRecordsAffected = intRecordsAffected + cmdServer.ExecuteNonQuery();

                                strSQL = " INSERT INTO OrderTransactionReturn (" + strOrderTransactionReturn1 + ")";
                                strSQL = strSQL + " SELECT " + strOrderTransactionReturn1;
                                strSQL = strSQL + @" FROM Z_Temp_OrderTransactionReturn tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OTRId,BranchId FROM OrderTransactionReturn tbl WHERE tbl.OTRId=tb.OTRId AND tbl.BranchId=tb.BranchId)";
                                cmdServer.CommandText = strSQL;
                                intRecordsAffected = intRecordsAffected + cmdServer.ExecuteNonQuery();

                                strSQL = " ;DELETE FROM Z_Temp_OrderTransactionReturn WHERE BranchId=@BranchId";
                                cmdServer.CommandText = strSQL;
                                cmdServer.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            { cn.write_Log("OrderTransactionReturn", "2", "***Error Found******" + err.ToString() + "******Error Found***"); }
                            finally
                            { conServer.Close(); }
                        }
                        // If the destination could not be opened, the count is 0 and this block is
                        // skipped, leaving ServerUpdate1 at 0 for a retry.
                        if ((intRecordsAffected >= ds.Tables[0].Rows.Count))
                        {
                            // Source-side flagging; errors are logged as code 3 for the bulk copy
                            // and code 4 for the open, delete or flag batch.
                            using (SqlConnection conServer = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmdServer = new SqlCommand("", conServer))
                            {
                                try
                                {
                                    conServer.Open();
                                    cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmdServer.CommandText = "DELETE FROM Z_Temp_OrderTransactionReturn WHERE BranchId=@BranchId";
                                    cmdServer.ExecuteNonQuery();

                                    using (SqlBulkCopy bulk = new SqlBulkCopy(conServer))
                                    {
                                        try
                                        {
                                            bulk.BulkCopyTimeout = 60000;
                                            bulk.DestinationTableName = "Z_Temp_OrderTransactionReturn";
                                            bulk.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception err)
                                        { cn.write_Log("OrderTransactionReturn", "3", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                        finally
                                        { bulk.Close(); }
                                    }
                                    cmdServer.CommandTimeout = 60000;

                                    // Flags through the staged OTRId and BranchId pair and clears
                                    // this branch's staging rows in one round trip.
                                    strSQL = @"UPDATE d1 SET ServerUpdate1=1 FROM OrderTransactionReturn d1 INNER JOIN Z_Temp_OrderTransactionReturn d2 ON d1.OTRId=d2.OTRId AND d1.BranchId=d2.BranchId;";
                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_OrderTransactionReturn WHERE BranchId=@BranchId";
                                    cmdServer.CommandText = strSQL;
                                    cmdServer.ExecuteNonQuery();
                                }
                                catch (Exception err)
                                { cn.write_Log("OrderTransactionReturn", "4", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                finally
                                { conServer.Close(); }
                            }
                        }
                    }
                }
                // The timer is switched on again here after success or a contained failure.
                strSQL = null; tmrOrderTransactionReturn.Enabled = true;
            }
            catch (Exception err)
            { cn.write_Log("OrderTransactionReturn", "5", "***Error Found******" + err.ToString() + "******Error Found***"); tmrOrderTransactionReturn.Enabled = true; }
        }

        /// <summary>
        /// Fills strOther_Services_Client1, the column list, and strOther_Services_Client2, the SET
        /// assignments, from the first cell of the two result sets returned for
        /// 'Other_Services_Client'. The tick below splices them into its SELECT, INSERT and UPDATE
        /// text.
        /// </summary>
        private void tmrOther_Services_Client_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                string strSQL = "EXEC Set_XMLdata1_TypeIUD 'Other_Services_Client'";
                if (con.State == ConnectionState.Open) con.Close();
                con.Open();
                cmd.CommandText = strSQL; cmd.Connection = con; da.SelectCommand = cmd; da.Fill(ds);
                con.Close();
                if (ds.Tables != null && ds.Tables.Count > 0)
                {
                    strOther_Services_Client1 = ds.Tables[0].Rows[0][0].ToString();
                    strOther_Services_Client2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }

        /// <summary>
        /// Runs the cycle for Other_Services_Client, keyed by OSC_id and BranchId and logged under
        /// that table name with stage codes 1 to 5.
        /// </summary>
        private void tmrOther_Services_Client_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrOther_Services_Client.Enabled = false;
                int intRecordsAffected = 0;

                string strSQL = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // Selects the unsent row with the lowest OSC_id for the current branch.
                    strSQL = "SELECT TOP 1 " + strOther_Services_Client1 + " FROM Other_Services_Client WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OSC_id";
                    if (con.State == ConnectionState.Open) con.Close();
                    con.Open();
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.CommandText = strSQL; cmd.Connection = con; da.SelectCommand = cmd; da.Fill(ds);
                    con.Close();
                    if (ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        using (SqlConnection conServer = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmdServer = new SqlCommand("", conServer))
                        {
                            try
                            {
                                conServer.Open();
                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Stale staging rows for this branch are dropped before the bulk
                                // copy so the join sees only this tick's row.
                                cmdServer.CommandText = "DELETE FROM Z_Temp_Other_Services_Client WHERE BranchId=@BranchId";
                                cmdServer.ExecuteNonQuery();
                                using (SqlBulkCopy bulk = new SqlBulkCopy(conServer))
                                {
                                    try
                                    {
                                        bulk.BulkCopyTimeout = 60000;
                                        bulk.DestinationTableName = "Z_Temp_Other_Services_Client";
                                        bulk.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception err)
                                    { cn.write_Log("Other_Services_Client", "1", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                    finally
                                    { bulk.Close(); }
                                }
                                cmdServer.CommandTimeout = 60;
                                // Overwrites a destination row that already has this OSC_id and
                                // BranchId; its affected count is the first part of
                                // intRecordsAffected.
                                strSQL = @"UPDATE d1 SET " + strOther_Services_Client2 + " FROM Other_Services_Client d1 INNER JOIN Z_Temp_Other_Services_Client d2 ON d1.OSC_id=d2.OSC_id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmdServer.CommandText = strSQL;
                                intRecordsAffected = intRecordsAffected + cmdServer.ExecuteNonQuery();

                                strSQL = " INSERT INTO Other_Services_Client (" + strOther_Services_Client1 + ")";
                                strSQL = strSQL + " SELECT " + strOther_Services_Client1;
                                // NOT EXISTS on OSC_id and BranchId makes the INSERT skip rows the
                                // UPDATE already handled, so uploading the same row twice does not
                                // duplicate it.
                                strSQL = strSQL + @" FROM Z_Temp_Other_Services_Client tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OSC_id,BranchId FROM Other_Services_Client tbl WHERE tbl.OSC_id=tb.OSC_id AND tbl.BranchId=tb.BranchId)";
                                cmdServer.CommandText = strSQL;
                                intRecordsAffected = intRecordsAffected + cmdServer.ExecuteNonQuery();

                                strSQL = " ;DELETE FROM Z_Temp_Other_Services_Client WHERE BranchId=@BranchId";
                                cmdServer.CommandText = strSQL;
                                cmdServer.ExecuteNonQuery();
                            }
                            catch (Exception err)
                            { cn.write_Log("Other_Services_Client", "2", "***Error Found******" + err.ToString() + "******Error Found***"); }
                            finally
                            { conServer.Close(); }
                        }
                        // Example: a destination UPDATE of 0 and INSERT of 1 give 1, which meets
                        // Rows.Count 1, so the source row is flagged. A count of 0 from a failed
                        // batch leaves it pending.
                        if ((intRecordsAffected >= ds.Tables[0].Rows.Count))
                        {
                            using (SqlConnection conServer = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmdServer = new SqlCommand("", conServer))
                            {
                                try
                                {
                                    conServer.Open();
                                    cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmdServer.CommandText = "DELETE FROM Z_Temp_Other_Services_Client WHERE BranchId=@BranchId";
                                    cmdServer.ExecuteNonQuery();

                                    using (SqlBulkCopy bulk = new SqlBulkCopy(conServer))
                                    {
                                        try
                                        {
                                            bulk.BulkCopyTimeout = 60000;
                                            bulk.DestinationTableName = "Z_Temp_Other_Services_Client";
                                            bulk.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception err)
                                        { cn.write_Log("Other_Services_Client", "3", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                        finally
                                        { bulk.Close(); }
                                    }
                                    cmdServer.CommandTimeout = 60000;

                                    // Flags the matched source row so it drops out of the
                                    // ServerUpdate1=0 selection, then empties this branch's
                                    // staging rows.
                                    strSQL = @"UPDATE d1 SET ServerUpdate1=1 FROM Other_Services_Client d1 INNER JOIN Z_Temp_Other_Services_Client d2 ON d1.OSC_id=d2.OSC_id AND d1.BranchId=d2.BranchId;";
                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_Other_Services_Client WHERE BranchId=@BranchId";
                                    cmdServer.CommandText = strSQL;
                                    cmdServer.ExecuteNonQuery();
                                }
                                catch (Exception err)
                                { cn.write_Log("Other_Services_Client", "4", "***Error Found******" + err.ToString() + "******Error Found***"); }
                                finally
                                { conServer.Close(); }
                            }
                        }
                    }
                }
                // Restores the timer after the pass.
                strSQL = null; tmrOther_Services_Client.Enabled = true;
            }
            catch (Exception err)
            { cn.write_Log("Other_Services_Client", "5", "***Error Found******" + err.ToString() + "******Error Found***"); tmrOther_Services_Client.Enabled = true; }
        }

        /// <summary>
        /// Fills strOther_Services_ClientAdv1 and strOther_Services_ClientAdv2 from the two result
        /// sets returned for 'Other_Services_ClientAdv', column list first and SET list second,
        /// like the other _Get methods.
        /// </summary>
        private void tmrOther_Services_ClientAdv_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                string strSQL = "EXEC Set_XMLdata1_TypeIUD 'Other_Services_ClientAdv'";
                if (con.State == ConnectionState.Open) con.Close();
                con.Open();
                cmd.CommandText = strSQL; cmd.Connection = con; da.SelectCommand = cmd; da.Fill(ds);
                con.Close();
                // Each field takes the first column of the first row of its result set, converted
                // with ToString.
                if (ds.Tables != null && ds.Tables.Count > 0)
                {
                    strOther_Services_ClientAdv1 = ds.Tables[0].Rows[0][0].ToString();
                    strOther_Services_ClientAdv2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
    }
}
