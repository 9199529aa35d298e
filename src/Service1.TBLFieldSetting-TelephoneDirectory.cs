/*
 * Copies unsent rows of four local tables (TBLFieldSetting, TblKotTransfer, tblMenuItemSetting and
 * tblOffersSend) to a server database, one row per timer tick, and loads the SQL fragments those
 * copies are built from. Each _Get method runs Set_XMLdata1_TypeIUD for one table and stores two
 * strings in fields of the partial class. The matching tick pastes those strings into its SELECT,
 * UPDATE and INSERT text, so the loader has to run before that table's first tick. A tick reads
 * the lowest-keyed local row with ServerUpdate1=0 for PageBase.BranchId and bulk copies it into a
 * Z_Temp_ staging table on the server. It merges that row with an UPDATE followed by an INSERT,
 * and only when the merge touched a row does it restage the row locally and set ServerUpdate1=1.
 * The TelephoneDirectory loader fills its two strings in the same way.
 */
using System;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Data;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region "TBLFieldSetting"
                /// <summary>
                /// Each tick sends at most one unsent row for this branch to the server, taking the
                /// lowest FieldID first. The row is merged into the server copy and then flagged
                /// locally as ServerUpdate1=1. The column lists strTBLFieldSetting1 and
                /// strTBLFieldSetting2 must already be loaded, because the SQL is built from them.
                /// </summary>
                private void tmrTBLFieldSetting_Tick(object sender, EventArgs e)
                {

                    // The inner try blocks log and swallow their own errors, so this outer try
                    // mainly catches failures of the local fetch. These include an unreachable
                    // local database, or a SELECT that is not valid because strTBLFieldSetting1 is
                    // still null or empty.
                    try
                    {
                        // The timer is stopped while the tick runs, so a slow pass cannot overlap
                        // the next one. Every path out of the outer try turns it back on.
                        tmrTBLFieldSetting.Enabled = false;

                        // This is the only signal passed from the server step to the local flag
                        // step. The server block swallows its exceptions, so this sum of rows
                        // reported by the server UPDATE and INSERT alone decides whether the row
                        // is marked as sent.
                        int iRowcount = 0;
                        // Holds each SQL text in turn. The same variable is rebuilt for the
                        // SELECT, the server UPDATE, the server INSERT, the cleanup DELETE and the
                        // local flag batch.
                        string strQry = "";

                        // The local database is read through cn.getConnection(), while the server
                        // is reached later through a separate connection string. The row therefore
                        // travels between two databases, and the tick can fail on either side
                        // independently.
                        using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                using (SqlDataAdapter da = new SqlDataAdapter())
                                {
                                    using (DataSet ds = new DataSet())
                                    {
                                        // TOP 1 with ORDER BY on the key keeps each tick to a
                                        // single row, sent in key order. A row that keeps failing
                                        // therefore holds up the rows after it.
                                        strQry = "SELECT TOP 1 " +
                                    strTBLFieldSetting1 +
                                    " FROM TBLFieldSetting WHERE ServerUpdate1=0" +
                                    " AND BranchId=@BranchId" +
                                    " ORDER BY FieldID";
                                        if (cnn.State == ConnectionState.Open) cnn.Close();
                                        cnn.Open();
                                        cmd.CommandText = strQry;
                                        // Only rows of the branch given by PageBase.BranchId are
                                        // read. The same value scopes every staging delete and
                                        // merge below, so several branches can upload into one
                                        // server table without touching each other's rows.
                                        cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmd.Connection = cnn;
                                        da.SelectCommand = cmd;
                                        // Fill puts the result into ds.Tables[0], with one
                                        // DataColumn per entry of strTBLFieldSetting1 and in that
                                        // order. This one DataTable is what both the server bulk
                                        // copy and the local restage send.
                                        da.Fill(ds);
                                        // The local connection is closed right after the read, so
                                        // it is not held open while the slower server upload runs.
                                        cnn.Close();
                                        // When there is no unsent row, the whole upload is skipped
                                        // and control falls through to re-enabling the timer, so
                                        // an idle tick costs one SELECT.
                                        if (ds.Tables.Count > 0)
                                        {
                                            if (ds.Tables[0].Rows.Count > 0)
                                            {
                                                // cn.getConnectionServerUpload() reaches the
                                                // database that receives the row. Both
                                                // Z_Temp_TBLFieldSetting and TBLFieldSetting are
                                                // addressed on this connection, and the staging
                                                // table has to accept the fetched DataTable's
                                                // columns in their order.
                                                using (SqlConnection cnns = new SqlConnection(cn.getConnectionServerUpload()))
                                                {
                                                    // One command object carries every server statement.
                                                    // Its @BranchId parameter is added once and is
                                                    // referred to by the first DELETE, the UPDATE, the
                                                    // INSERT and the final DELETE.
                                                    using (SqlCommand cmds = new SqlCommand("", cnns))
                                                    {
                                                        try
                                                        {
                                                            // If the server cannot be reached, Open throws into
                                                            // the catch below. In that case nothing is staged or
                                                            // merged, iRowcount stays 0 and the flag step is
                                                            // skipped.
                                                            cnns.Open();
                                                            cmds.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                            // Staging rows for this branch are cleared first, so
                                                            // leftovers from an earlier failed tick are not
                                                            // merged a second time. Only this branch's rows are
                                                            // removed, so other branches can share the staging
                                                            // table.
                                                            cmds.CommandText = "DELETE FROM Z_Temp_TBLFieldSetting WHERE BranchId=@BranchId";
                                                            // This first DELETE runs under the command's default
                                                            // timeout of 30 seconds, because CommandTimeout is
                                                            // only raised to 60 further down.
                                                            cmds.ExecuteNonQuery();
                                                            // SqlBulkCopy maps columns by ordinal by default, so
                                                            // the column order from strTBLFieldSetting1 has to
                                                            // match the staging table's layout.
                                                            using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnns))
                                                            {
                                                                try
                                                                {
                                                                    // BulkCopyTimeout is counted in seconds, so 60000
                                                                    // lets the copy of this single row run for up to
                                                                    // 1000 minutes before it gives up.
                                                                    sqlBulk.BulkCopyTimeout = 60000;
                                                                    sqlBulk.DestinationTableName = "Z_Temp_TBLFieldSetting";
                                                                    // A failed bulk copy is only logged. The merge then
                                                                    // finds an empty staging set, both counts stay 0,
                                                                    // and the row is not marked as sent.
                                                                    sqlBulk.WriteToServer(ds.Tables[0]);
                                                                }
                                                                catch (System.Exception ex)
                                                                {
                                                                    // The second argument of these log calls names the
                                                                    // stage that failed: 1 is the server bulk copy, 2
                                                                    // the server merge, 3 the local restage, 4 the local
                                                                    // flag batch and 5 anything else in the tick.
                                                                    cn.write_Log("TBLFieldSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                                }
                                                            }
                                                            // From here on, each server statement may take 60
                                                            // seconds. A timeout raises an exception that lands
                                                            // in the catch logged with stage 2.
                                                            cmds.CommandTimeout = 60;
                                                            // The UPDATE runs before the INSERT. If the order
                                                            // were swapped, a row just inserted would also be
                                                            // matched by the UPDATE, and both counts would be
                                                            // added to iRowcount.
                                                            strQry = "UPDATE d1 SET " +
                                    strTBLFieldSetting2 +
                                                         " FROM TBLFieldSetting d1 INNER JOIN Z_Temp_TBLFieldSetting d2 ON d1.FieldID=d2.FieldID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                            cmds.CommandText = strQry;
                                                            // Worked case: if FieldID 7 for this branch already
                                                            // exists on the server, the UPDATE adds 1 and the
                                                            // INSERT below finds the row present and adds 0, for
                                                            // a total of 1. If FieldID 7 is new, the UPDATE adds
                                                            // 0 and the INSERT adds 1, again for a total of 1.
                                                            iRowcount = iRowcount + cmds.ExecuteNonQuery();
                                                            // This inserts only the staged rows whose FieldID
                                                            // and BranchId pair is not yet on the server.
                                                            // Together with the UPDATE above it acts as an
                                                            // upsert, so each staged row adds exactly 1 to
                                                            // iRowcount.
                                                            strQry = " INSERT INTO TBLFieldSetting (" + strTBLFieldSetting1 + ")"
                                                                   + " SELECT " + strTBLFieldSetting1;
                                                            // The select list inside NOT EXISTS is ignored, so
                                                            // only the FieldID and BranchId match decides
                                                            // whether a staged row is inserted. The INSERT
                                                            // column list and its SELECT list are both
                                                            // strTBLFieldSetting1, so each staged column is
                                                            // copied into the column of the same name.
                                                            strQry = strQry + " FROM Z_Temp_TBLFieldSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT FieldID,BranchId FROM TBLFieldSetting tbl WHERE tbl.FieldID=tb.FieldID AND tbl.BranchId=tb.BranchId)";
                                                            cmds.CommandText = strQry;
                                                            // At this point iRowcount is 1 for a row that
                                                            // reached the server by either path. It is 0 when
                                                            // staging was empty because the bulk copy failed.
                                                            iRowcount = iRowcount + cmds.ExecuteNonQuery();
                                                            // Staging is cleared again after the merge, so this
                                                            // branch leaves no rows behind in the server's
                                                            // staging table.
                                                            strQry = " ;DELETE FROM Z_Temp_TBLFieldSetting WHERE BranchId=@BranchId";
                                                            // If only this cleanup fails, the catch logs stage 2
                                                            // after iRowcount was already raised, so the flag
                                                            // step still runs. The leftover staging row is
                                                            // removed by the DELETE that opens the next tick for
                                                            // this branch.
                                                            cmds.CommandText = strQry;
                                                            cmds.ExecuteNonQuery();
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            // Errors from any server statement are logged and
                                                            // swallowed here rather than rethrown. The outer
                                                            // catch never sees them, and the decision below
                                                            // rests on iRowcount alone.
                                                            cn.write_Log("TBLFieldSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            // Closes the server connection on every path out of
                                                            // the merge, before the flag step opens its own
                                                            // local connection.
                                                            cnns.Close();
                                                        }
                                                    }
                                                }
                                                // The threshold is the row count fetched, which is
                                                // at most 1 because of TOP 1, so one updated or
                                                // inserted row on the server is enough. If the
                                                // server block logged an error before any statement
                                                // ran, iRowcount stays 0 and the row keeps
                                                // ServerUpdate1=0, so the next tick retries the same
                                                // row.
                                                if (iRowcount >= ds.Tables[0].Rows.Count)
                                                {
                                                    // The flag step uses a new local connection, because
                                                    // the one used for the fetch was closed before the
                                                    // upload.
                                                    using (SqlConnection cnn1 = new SqlConnection(cn.getConnection()))
                                                    {
                                                        using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                                        {
                                                            try
                                                            {
                                                                cnn1.Open();
                                                                // @BranchId is added once here and is used both by
                                                                // the DELETE below and by the DELETE that ends the
                                                                // flag batch.
                                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                                // This is the local database's own
                                                                // Z_Temp_TBLFieldSetting, separate from the server
                                                                // table of the same name. It is cleared so that the
                                                                // flag join sees only the row that was just sent.
                                                                cmd1.CommandText = "DELETE FROM Z_Temp_TBLFieldSetting WHERE BranchId=@BranchId";
                                                                cmd1.ExecuteNonQuery();
                                                                // The same fetched row is staged again in the local
                                                                // Z_Temp table, so the flag update below can join on
                                                                // the key. Only that row is marked, even if new
                                                                // unsent rows have appeared locally since the fetch.
                                                                using (SqlBulkCopy sqlBulk1 = new SqlBulkCopy(cnn1))
                                                                {
                                                                    try
                                                                    {
                                                                        sqlBulk1.BulkCopyTimeout = 60000;
                                                                        sqlBulk1.DestinationTableName = "Z_Temp_TBLFieldSetting";
                                                                        // If this copy fails, it is logged as stage 3, the
                                                                        // local staging table stays empty, and the flag
                                                                        // UPDATE below matches nothing. The row keeps
                                                                        // ServerUpdate1=0 and is sent again on the next
                                                                        // tick, where the server UPDATE rewrites the
                                                                        // existing copy instead of inserting a second one.
                                                                        sqlBulk1.WriteToServer(ds.Tables[0]);
                                                                    }
                                                                    catch (System.Exception ex)
                                                                    {
                                                                        cn.write_Log("TBLFieldSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                                    }
                                                                }
                                                                // This timeout is in seconds, as with the
                                                                // server-side command, so 60000 allows about 16.7
                                                                // hours, while the server merge gets 60 seconds.
                                                                cmd1.CommandTimeout = 60000;
                                                                // The flag update and the staging cleanup run as one
                                                                // batch, and both are scoped through the shared
                                                                // @BranchId parameter added above.
                                                                strQry = "UPDATE d1 SET ServerUpdate1=1 FROM " +
                                                             "TBLFieldSetting d1 INNER JOIN Z_Temp_TBLFieldSetting d2 ON d1.FieldID=d2.FieldID AND d1.BranchId=d2.BranchId;";
                                                                // The leading semicolon only separates the two
                                                                // statements, so the flag update and the cleanup
                                                                // travel in one ExecuteNonQuery call.
                                                                strQry = strQry + " ;DELETE FROM Z_Temp_TBLFieldSetting WHERE BranchId=@BranchId";
                                                                cmd1.CommandText = strQry;
                                                                cmd1.ExecuteNonQuery();
                                                            }
                                                            catch (System.Exception ex)
                                                            {
                                                                // Stage 4. The server already holds the row at this
                                                                // point, so a row left with ServerUpdate1=0 is
                                                                // merged again on the next tick as an UPDATE of the
                                                                // server copy.
                                                                cn.write_Log("TBLFieldSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                // Closes the local connection whether or not
                                                                // flagging succeeded.
                                                                cnn1.Close();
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
                        strQry = null;
                        // Reached only when no exception escaped. Polling resumes, and the next
                        // tick picks the next lowest unsent FieldID, or the same one again if it
                        // was not flagged.
                        tmrTBLFieldSetting.Enabled = true;
                    }
                    catch (System.Exception ex)
                    {
                        // Stage 5 marks failures outside the server and flag blocks, mainly the
                        // local fetch. One such case is a null strTBLFieldSetting1: it
                        // concatenates as an empty string, which leaves a SELECT with no column
                        // list that the database rejects.
                        cn.write_Log("TBLFieldSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                        // Re-enabling the timer here keeps polling alive, so a failing local fetch
                        // is retried and logged on every tick.
                        tmrTBLFieldSetting.Enabled = true;
                    }


                }
        #endregion

        #region "tblKotTransfer"
                /// <summary>
                /// This loads the SQL fragments for TblKotTransfer from Set_XMLdata1_TypeIUD. The
                /// first result set is the column list used in SELECT and INSERT, and the second is
                /// the SET list used in the UPDATE.
                /// </summary>
                private void tmrTblKotTransfer_Get()
                {
                    // The fragments are read from the local database, the same one the tick later
                    // reads unsent rows from.
                    using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter())
                            {
                                using (DataSet ds = new DataSet())
                                {
                                    // The table name is passed as a literal argument. Each loader
                                    // in this file differs only in this argument and in the two
                                    // fields it fills.
                                    string strTblKotTransferQry = "EXEC Set_XMLdata1_TypeIUD 'TblKotTransfer'";
                                    if (cnn.State == ConnectionState.Open) cnn.Close();
                                    cnn.Open();
                                    cmd.CommandText = strTblKotTransferQry;
                                    cmd.Connection = cnn;
                                    da.SelectCommand = cmd;
                                    // Fill loads each result set of the procedure into its own
                                    // DataTable in the order returned, so Tables[0] and Tables[1]
                                    // are the first and second result sets.
                                    da.Fill(ds);
                                    cnn.Close();
                                    if (ds.Tables.Count > 0)
                                    {
                                        // The first row of both result sets is read. If the
                                        // procedure returns fewer than two tables or an empty
                                        // table, this throws, and there is no catch in this
                                        // method.
                                        strTblKotTransfer1 = ds.Tables[0].Rows[0][0].ToString();
                                        // In the tick, this string is pasted between "UPDATE d1
                                        // SET " and " FROM", so it has to be a valid assignment
                                        // list in which d1 is the server row and d2 the staged
                                        // one. A DBNull cell becomes an empty string through
                                        // ToString, and the server merge then fails and is logged
                                        // as stage 2.
                                        strTblKotTransfer2 = ds.Tables[1].Rows[0][0].ToString();
                                    }
                                }
                            }
                        }
                    }


                }
                /// <summary>
                /// Each tick sends the unsent TblKotTransfer row with the lowest TID for this
                /// branch. It upserts that row on the server and then flags it locally. This
                /// depends on tmrTblKotTransfer_Get having filled the column lists.
                /// </summary>
                private void tmrTblKotTransfer_Tick(object sender, EventArgs e)
                {

                    // As in the other ticks, the outer try covers the local fetch. Errors inside
                    // the server and flag blocks are caught there and never reach it.
                    try
                    {
                        // The timer is stopped while the tick runs, so passes cannot overlap. Both
                        // the normal path and the catch turn it back on.
                        tmrTblKotTransfer.Enabled = false;

                        // Counts the server rows touched by the merge for the fetched TID. A value
                        // below the number of rows fetched leaves that TID unflagged.
                        int iRowcount = 0;
                        string strQry = "";

                        using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                using (SqlDataAdapter da = new SqlDataAdapter())
                                {
                                    using (DataSet ds = new DataSet())
                                    {
                                        // strTblKotTransfer1 must already be filled by
                                        // tmrTblKotTransfer_Get. If it is still null, the SELECT
                                        // has no columns and fails, and the outer catch logs stage
                                        // 5.
                                        strQry = "SELECT TOP 1 " +
                                    strTblKotTransfer1 +
                                    " FROM TblKotTransfer WHERE ServerUpdate1=0" +
                                    " AND BranchId=@BranchId" +
                                    " ORDER BY TID";
                                        if (cnn.State == ConnectionState.Open) cnn.Close();
                                        cnn.Open();
                                        cmd.CommandText = strQry;
                                        // The same PageBase.BranchId value filters this read and
                                        // scopes each staging delete and merge, so this branch
                                        // only ever touches its own rows.
                                        cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmd.Connection = cnn;
                                        da.SelectCommand = cmd;
                                        // The fetched DataTable keeps the column order of
                                        // strTblKotTransfer1, and both bulk copies map columns by
                                        // that order.
                                        da.Fill(ds);
                                        // The local connection is released before the server
                                        // upload, which may take much longer.
                                        cnn.Close();
                                        if (ds.Tables.Count > 0)
                                        {
                                            // When there is no unsent TblKotTransfer row, the tick
                                            // ends here and the timer is turned back on.
                                            if (ds.Tables[0].Rows.Count > 0)
                                            {
                                                // This separate server connection addresses both
                                                // Z_Temp_TblKotTransfer and TblKotTransfer on the
                                                // receiving database.
                                                using (SqlConnection cnns = new SqlConnection(cn.getConnectionServerUpload()))
                                                {
                                                    using (SqlCommand cmds = new SqlCommand("", cnns))
                                                    {
                                                        try
                                                        {
                                                            cnns.Open();
                                                            // Added once. Every server statement in this block
                                                            // refers to @BranchId through this one command.
                                                            cmds.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                            // Staging rows for this branch are cleared first, so
                                                            // leftovers from a failed tick are not merged again.
                                                            cmds.CommandText = "DELETE FROM Z_Temp_TblKotTransfer WHERE BranchId=@BranchId";
                                                            // Runs under the default 30-second command timeout,
                                                            // because the 60-second setting applies only to the
                                                            // statements after it.
                                                            cmds.ExecuteNonQuery();
                                                            using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnns))
                                                            {
                                                                try
                                                                {
                                                                    // In seconds, like CommandTimeout, so this allows
                                                                    // 1000 minutes for a one-row copy.
                                                                    sqlBulk.BulkCopyTimeout = 60000;
                                                                    sqlBulk.DestinationTableName = "Z_Temp_TblKotTransfer";
                                                                    // A failure here is logged as stage 1 and swallowed.
                                                                    // The merge still runs against an empty staging set
                                                                    // and adds 0 to iRowcount.
                                                                    sqlBulk.WriteToServer(ds.Tables[0]);
                                                                }
                                                                catch (System.Exception ex)
                                                                {
                                                                    cn.write_Log("TblKotTransfer", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                                }
                                                            }
                                                            // Sixty seconds each for the UPDATE, the INSERT and
                                                            // the cleanup DELETE.
                                                            cmds.CommandTimeout = 60;
                                                            // The UPDATE runs before the INSERT, so a TID newly
                                                            // inserted is not counted twice in iRowcount.
                                                            strQry = "UPDATE d1 SET " +
                                    strTblKotTransfer2 +
                                                         " FROM TblKotTransfer d1 INNER JOIN Z_Temp_TblKotTransfer d2 ON d1.TID=d2.TID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                            cmds.CommandText = strQry;
                                                            // For a TID that already exists on the server, this
                                                            // adds 1 and the INSERT adds 0. For a new TID, this
                                                            // adds 0 and the INSERT adds 1.
                                                            iRowcount = iRowcount + cmds.ExecuteNonQuery();
                                                            // This inserts only the staged rows whose TID and
                                                            // BranchId pair is not yet on the server, which
                                                            // completes the upsert.
                                                            strQry = " INSERT INTO TblKotTransfer (" + strTblKotTransfer1 + ")"
                                                                   + " SELECT " + strTblKotTransfer1;
                                                            // The INSERT column list and its SELECT list are
                                                            // both strTblKotTransfer1, so every column fetched
                                                            // locally is copied into the new server row.
                                                            strQry = strQry + " FROM Z_Temp_TblKotTransfer tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TID,BranchId FROM TblKotTransfer tbl WHERE tbl.TID=tb.TID AND tbl.BranchId=tb.BranchId)";
                                                            cmds.CommandText = strQry;
                                                            // After this, iRowcount is 1 when the single staged
                                                            // row reached the server.
                                                            iRowcount = iRowcount + cmds.ExecuteNonQuery();
                                                            strQry = " ;DELETE FROM Z_Temp_TblKotTransfer WHERE BranchId=@BranchId";
                                                            cmds.CommandText = strQry;
                                                            // A failure here is logged as stage 2 but leaves
                                                            // iRowcount unchanged, so the row is still flagged.
                                                            // Leftover staging rows are cleared by the next
                                                            // tick's first DELETE.
                                                            cmds.ExecuteNonQuery();
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            // Logged and swallowed, so the flag decision below
                                                            // depends only on iRowcount.
                                                            cn.write_Log("TblKotTransfer", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            // Closes the server connection on every path out of
                                                            // the merge.
                                                            cnns.Close();
                                                        }
                                                    }
                                                }
                                                // The threshold is the row count fetched, which is
                                                // at most 1 because of TOP 1, so one updated or
                                                // inserted row on the server is enough. If the
                                                // server block logged an error before any statement
                                                // ran, iRowcount stays 0 and the row keeps
                                                // ServerUpdate1=0, so the next tick retries the same
                                                // row.
                                                if (iRowcount >= ds.Tables[0].Rows.Count)
                                                {
                                                    // A new local connection is used for flagging,
                                                    // separate from the one that did the fetch.
                                                    using (SqlConnection cnn1 = new SqlConnection(cn.getConnection()))
                                                    {
                                                        using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                                        {
                                                            try
                                                            {
                                                                cnn1.Open();
                                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                                // Clears this branch's rows from the local copy of
                                                                // Z_Temp_TblKotTransfer, so the flag join sees only
                                                                // the row just sent.
                                                                cmd1.CommandText = "DELETE FROM Z_Temp_TblKotTransfer WHERE BranchId=@BranchId";
                                                                cmd1.ExecuteNonQuery();
                                                                // The fetched row is restaged locally so that only
                                                                // the TID that was sent gets ServerUpdate1=1.
                                                                using (SqlBulkCopy sqlBulk1 = new SqlBulkCopy(cnn1))
                                                                {
                                                                    try
                                                                    {
                                                                        sqlBulk1.BulkCopyTimeout = 60000;
                                                                        sqlBulk1.DestinationTableName = "Z_Temp_TblKotTransfer";
                                                                        // If this fails (stage 3), the flag UPDATE joins an
                                                                        // empty table and nothing is marked. The next tick
                                                                        // sends the same TID again, and on the server it
                                                                        // matches the existing row and is updated, not
                                                                        // inserted twice.
                                                                        sqlBulk1.WriteToServer(ds.Tables[0]);
                                                                    }
                                                                    catch (System.Exception ex)
                                                                    {
                                                                        cn.write_Log("TblKotTransfer", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                                    }
                                                                }
                                                                // Allows 60000 seconds for the local flag batch,
                                                                // compared with 60 seconds per statement for the
                                                                // server merge.
                                                                cmd1.CommandTimeout = 60000;
                                                                strQry = "UPDATE d1 SET ServerUpdate1=1 FROM " +
                                                             "TblKotTransfer d1 INNER JOIN Z_Temp_TblKotTransfer d2 ON d1.TID=d2.TID AND d1.BranchId=d2.BranchId;";
                                                                // The flag update and the cleanup go to the local
                                                                // database as one batch.
                                                                strQry = strQry + " ;DELETE FROM Z_Temp_TblKotTransfer WHERE BranchId=@BranchId";
                                                                cmd1.CommandText = strQry;
                                                                cmd1.ExecuteNonQuery();
                                                            }
                                                            catch (System.Exception ex)
                                                            {
                                                                // Stage 4. The row is already on the server, so if
                                                                // flagging failed, the next tick resends it and it
                                                                // takes the server UPDATE path.
                                                                cn.write_Log("TblKotTransfer", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                cnn1.Close();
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
                        strQry = null;
                        // Polling resumes, and the next tick takes the next lowest unsent TID, or
                        // this one again if it was not flagged.
                        tmrTblKotTransfer.Enabled = true;
                    }
                    catch (System.Exception ex)
                    {
                        // Stage 5 covers whatever escaped the inner blocks, such as a failing
                        // local SELECT.
                        cn.write_Log("TblKotTransfer", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                        tmrTblKotTransfer.Enabled = true;
                    }


                }
        #endregion

        #region "tblMenuItemSetting"
                /// <summary>
                /// This loads the column list and the SET list for tblMenuItemSetting from the
                /// first two result sets of the procedure.
                /// </summary>
                private void tmrtblMenuItemSetting_Get()
                {
                    // Reads from the local database, the same one tmrtblMenuItemSetting_Tick reads
                    // its rows from.
                    using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter())
                            {
                                using (DataSet ds = new DataSet())
                                {
                                    // Only the argument 'tblMenuItemSetting' differs from the
                                    // other loaders, and the result fills strtblMenuItemSetting1
                                    // and strtblMenuItemSetting2.
                                    string strTblKotTransferQry = "EXEC Set_XMLdata1_TypeIUD 'tblMenuItemSetting'";
                                    if (cnn.State == ConnectionState.Open) cnn.Close();
                                    cnn.Open();
                                    cmd.CommandText = strTblKotTransferQry;
                                    cmd.Connection = cnn;
                                    da.SelectCommand = cmd;
                                    // Each result set becomes one DataTable, in the order the
                                    // procedure returns them.
                                    da.Fill(ds);
                                    cnn.Close();
                                    // This guard only covers zero result sets. With a single
                                    // result set or an empty first table, the index reads below
                                    // throw, and since there is no catch here the exception goes
                                    // to the caller.
                                    if (ds.Tables.Count > 0)
                                    {
                                        // Column list. The tick uses it as the SELECT list, as the
                                        // INSERT column list and as the INSERT's own SELECT list,
                                        // so all three stay in the same order.
                                        strtblMenuItemSetting1 = ds.Tables[0].Rows[0][0].ToString();
                                        // SET list. It is pasted after "UPDATE d1 SET ", so it
                                        // assigns d1's columns from the staged row d2.
                                        strtblMenuItemSetting2 = ds.Tables[1].Rows[0][0].ToString();
                                    }
                                }
                            }
                        }
                    }


                }
                /// <summary>
                /// Each tick sends the unsent tblMenuItemSetting row with the lowest MIS_Id for
                /// this branch, upserts it on the server and then flags it locally. This depends on
                /// tmrtblMenuItemSetting_Get having run first.
                /// </summary>
                private void tmrtblMenuItemSetting_Tick(object sender, EventArgs e)
                {

                    // The outer try covers the local read, while the server and flag blocks have
                    // their own catches.
                    try
                    {
                        // The timer is stopped while the tick runs, so passes cannot overlap. Both
                        // the normal path and the catch turn it back on.
                        tmrtblMenuItemSetting.Enabled = false;

                        // Holds the rows the server UPDATE and INSERT report for the fetched
                        // MIS_Id. A value of 1 means the row arrived.
                        int iRowcount = 0;
                        string strQry = "";

                        using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                using (SqlDataAdapter da = new SqlDataAdapter())
                                {
                                    using (DataSet ds = new DataSet())
                                    {
                                        // Rows go out one per tick in MIS_Id order, so N unsent
                                        // rows for this branch need at least N ticks to clear.
                                        strQry = "SELECT TOP 1 " +
                                    strtblMenuItemSetting1 +
                                    " FROM tblMenuItemSetting WHERE ServerUpdate1=0" +
                                    " AND BranchId=@BranchId" +
                                    " ORDER BY MIS_Id";
                                        if (cnn.State == ConnectionState.Open) cnn.Close();
                                        cnn.Open();
                                        cmd.CommandText = strQry;
                                        // Only this branch's unsent rows are read, and the same
                                        // value scopes the staging tables below.
                                        cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmd.Connection = cnn;
                                        da.SelectCommand = cmd;
                                        // ds.Tables[0] holds at most one row, with its columns in
                                        // strtblMenuItemSetting1 order.
                                        da.Fill(ds);
                                        // Closed before the upload, so the local connection is not
                                        // held during the server work.
                                        cnn.Close();
                                        if (ds.Tables.Count > 0)
                                        {
                                            // If the result is empty, the tick does nothing
                                            // further and re-enables the timer.
                                            if (ds.Tables[0].Rows.Count > 0)
                                            {
                                                // Server connection for both the staging table
                                                // Z_Temp_tblMenuItemSetting and the target
                                                // tblMenuItemSetting.
                                                using (SqlConnection cnns = new SqlConnection(cn.getConnectionServerUpload()))
                                                {
                                                    using (SqlCommand cmds = new SqlCommand("", cnns))
                                                    {
                                                        try
                                                        {
                                                            cnns.Open();
                                                            // One @BranchId parameter serves every server
                                                            // statement built on this command.
                                                            cmds.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                            // Staging rows for this branch are cleared first, so
                                                            // leftovers from a failed tick are not merged again.
                                                            cmds.CommandText = "DELETE FROM Z_Temp_tblMenuItemSetting WHERE BranchId=@BranchId";
                                                            // Runs under the default 30-second timeout.
                                                            cmds.ExecuteNonQuery();
                                                            using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnns))
                                                            {
                                                                try
                                                                {
                                                                    // BulkCopyTimeout is in seconds.
                                                                    sqlBulk.BulkCopyTimeout = 60000;
                                                                    sqlBulk.DestinationTableName = "Z_Temp_tblMenuItemSetting";
                                                                    // A failure is logged as stage 1. The merge then
                                                                    // finds nothing staged, iRowcount stays 0, and the
                                                                    // row is not flagged.
                                                                    sqlBulk.WriteToServer(ds.Tables[0]);
                                                                }
                                                                catch (System.Exception ex)
                                                                {
                                                                    cn.write_Log("tblMenuItemSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                                }
                                                            }
                                                            // Applies to the UPDATE, the INSERT and the last
                                                            // DELETE.
                                                            cmds.CommandTimeout = 60;
                                                            // The UPDATE runs before the INSERT, so an MIS_Id
                                                            // newly inserted is not counted twice in iRowcount.
                                                            strQry = "UPDATE d1 SET " +
                                    strtblMenuItemSetting2 +
                                                         " FROM tblMenuItemSetting d1 INNER JOIN Z_Temp_tblMenuItemSetting d2 ON d1.MIS_Id=d2.MIS_Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                            cmds.CommandText = strQry;
                                                            // If the MIS_Id already exists on the server, this
                                                            // adds 1 and the INSERT adds 0. If the MIS_Id is
                                                            // new, this adds 0 and the INSERT adds 1.
                                                            iRowcount = iRowcount + cmds.ExecuteNonQuery();
                                                            // This inserts only the staged rows whose MIS_Id and
                                                            // BranchId pair is not yet on the server, which
                                                            // completes the upsert.
                                                            strQry = " INSERT INTO tblMenuItemSetting (" + strtblMenuItemSetting1 + ")"
                                                                   + " SELECT " + strtblMenuItemSetting1;
                                                            // NOT EXISTS skips every staged row whose MIS_Id and
                                                            // BranchId already match a server row.
                                                            strQry = strQry + " FROM Z_Temp_tblMenuItemSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MIS_Id,BranchId FROM tblMenuItemSetting tbl WHERE tbl.MIS_Id=tb.MIS_Id AND tbl.BranchId=tb.BranchId)";
                                                            cmds.CommandText = strQry;
                                                            // iRowcount now reflects the whole upsert.
                                                            iRowcount = iRowcount + cmds.ExecuteNonQuery();
                                                            strQry = " ;DELETE FROM Z_Temp_tblMenuItemSetting WHERE BranchId=@BranchId";
                                                            cmds.CommandText = strQry;
                                                            // If only this cleanup fails, iRowcount is already 1
                                                            // and the row is still flagged. The next tick's
                                                            // first DELETE clears the leftover.
                                                            cmds.ExecuteNonQuery();
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            // Stage 2. Server merge errors are swallowed here,
                                                            // so the outer catch never sees them.
                                                            cn.write_Log("tblMenuItemSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            // Closes the server connection however the merge
                                                            // ended.
                                                            cnns.Close();
                                                        }
                                                    }
                                                }
                                                // The threshold is the row count fetched, which is
                                                // at most 1 because of TOP 1, so one updated or
                                                // inserted row on the server is enough. If the
                                                // server block logged an error before any statement
                                                // ran, iRowcount stays 0 and the row keeps
                                                // ServerUpdate1=0, so the next tick retries the same
                                                // row.
                                                if (iRowcount >= ds.Tables[0].Rows.Count)
                                                {
                                                    // A second local connection, separate from the one
                                                    // used for the fetch.
                                                    using (SqlConnection cnn1 = new SqlConnection(cn.getConnection()))
                                                    {
                                                        using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                                        {
                                                            try
                                                            {
                                                                cnn1.Open();
                                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                                // Clears this branch's rows from the local staging
                                                                // table before the row is restaged.
                                                                cmd1.CommandText = "DELETE FROM Z_Temp_tblMenuItemSetting WHERE BranchId=@BranchId";
                                                                cmd1.ExecuteNonQuery();
                                                                // The fetched row is restaged locally so that only
                                                                // the MIS_Id that was sent gets ServerUpdate1=1.
                                                                using (SqlBulkCopy sqlBulk1 = new SqlBulkCopy(cnn1))
                                                                {
                                                                    try
                                                                    {
                                                                        sqlBulk1.BulkCopyTimeout = 60000;
                                                                        sqlBulk1.DestinationTableName = "Z_Temp_tblMenuItemSetting";
                                                                        // On failure this logs stage 3. The flag join then
                                                                        // matches nothing, and the row is resent on the next
                                                                        // tick as an update of the server copy.
                                                                        sqlBulk1.WriteToServer(ds.Tables[0]);
                                                                    }
                                                                    catch (System.Exception ex)
                                                                    {
                                                                        cn.write_Log("tblMenuItemSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                                    }
                                                                }
                                                                // Timeout in seconds for the local flag batch.
                                                                cmd1.CommandTimeout = 60000;
                                                                strQry = "UPDATE d1 SET ServerUpdate1=1 FROM " +
                                                             "tblMenuItemSetting d1 INNER JOIN Z_Temp_tblMenuItemSetting d2 ON d1.MIS_Id=d2.MIS_Id AND d1.BranchId=d2.BranchId;";
                                                                // The flag update and the cleanup are sent as one
                                                                // batch.
                                                                strQry = strQry + " ;DELETE FROM Z_Temp_tblMenuItemSetting WHERE BranchId=@BranchId";
                                                                cmd1.CommandText = strQry;
                                                                cmd1.ExecuteNonQuery();
                                                            }
                                                            catch (System.Exception ex)
                                                            {
                                                                // Stage 4. The server already has the row, so a
                                                                // missed flag only causes a resend.
                                                                cn.write_Log("tblMenuItemSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                cnn1.Close();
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
                        strQry = null;
                        // Normal exit, so polling resumes with the next lowest unsent MIS_Id.
                        tmrtblMenuItemSetting.Enabled = true;
                    }
                    catch (System.Exception ex)
                    {
                        // Stage 5 is for errors outside the inner blocks, such as the local fetch.
                        cn.write_Log("tblMenuItemSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                        tmrtblMenuItemSetting.Enabled = true;
                    }


                }
        #endregion

        #region "tblOffersSend"
                /// <summary>
                /// This loads the column list and the SET list for tblOffersSend from the first two
                /// result sets of the procedure.
                /// </summary>
                private void tmrtblOffersSend_Get()
                {
                    // Uses the local connection, as the other loaders do.
                    using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter())
                            {
                                using (DataSet ds = new DataSet()) {
                                    // The argument 'tblOffersSend' selects which table's fragments
                                    // the procedure returns.
                                    string strTblKotTransferQry = "EXEC Set_XMLdata1_TypeIUD 'tblOffersSend'";
                                    if (cnn.State == ConnectionState.Open) cnn.Close();
                                    cnn.Open();
                                    cmd.CommandText = strTblKotTransferQry;
                                    cmd.Connection = cnn;
                                    da.SelectCommand = cmd;
                                    // The result sets land in ds.Tables in the order returned.
                                    da.Fill(ds);
                                    cnn.Close();
                                    // This only guards the case of no result sets. The reads below
                                    // index Tables[1] and Rows[0] directly and throw to the caller
                                    // if either is absent.
                                    if (ds.Tables.Count > 0)
                                    {
                                        // Column list for the SELECT and for both sides of the
                                        // INSERT in tmrtblOffersSend_Tick.
                                        strtblOffersSend1 = ds.Tables[0].Rows[0][0].ToString();
                                        // SET list for the server UPDATE, written against the
                                        // aliases d1 and d2.
                                        strtblOffersSend2 = ds.Tables[1].Rows[0][0].ToString();
                                    }
                                }
                            }
                        }
                    }


                }
                /// <summary>
                /// Each tick sends the unsent tblOffersSend row with the lowest Id for this branch,
                /// upserts it on the server and then flags it locally. This depends on
                /// tmrtblOffersSend_Get having run first.
                /// </summary>
                private void tmrtblOffersSend_Tick(object sender, EventArgs e)
                {

                    // Outer try for the local read and for anything else the inner blocks do not
                    // catch.
                    try
                    {
                        // The timer is stopped while the tick runs, so passes cannot overlap. Both
                        // the normal path and the catch turn it back on.
                        tmrtblOffersSend.Enabled = false;

                        // Sum of the server rows touched for the fetched Id.
                        int iRowcount = 0;
                        string strQry = "";

                        using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                using (SqlDataAdapter da = new SqlDataAdapter())
                                {
                                    using (DataSet ds = new DataSet())
                                    {
                                        // Lowest Id first, one row per tick, so three unsent rows
                                        // for this branch take at least three ticks.
                                        strQry = "SELECT TOP 1 " +
                                    strtblOffersSend1 +
                                    " FROM tblOffersSend WHERE ServerUpdate1=0" +
                                    " AND BranchId=@BranchId" +
                                    " ORDER BY Id";
                                        if (cnn.State == ConnectionState.Open) cnn.Close();
                                        cnn.Open();
                                        cmd.CommandText = strQry;
                                        // Branch filter for the read; the same value scopes the
                                        // staging tables.
                                        cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmd.Connection = cnn;
                                        da.SelectCommand = cmd;
                                        // ds.Tables[0] gets at most one row.
                                        da.Fill(ds);
                                        // The local connection is released before the upload.
                                        cnn.Close();
                                        if (ds.Tables.Count > 0)
                                        {
                                            // If there is nothing to send, the tick skips straight
                                            // to re-enabling the timer.
                                            if (ds.Tables[0].Rows.Count > 0)
                                            {
                                                // Server connection for Z_Temp_tblOffersSend and
                                                // tblOffersSend.
                                                using (SqlConnection cnns = new SqlConnection(cn.getConnectionServerUpload()))
                                                {
                                                    using (SqlCommand cmds = new SqlCommand("", cnns))
                                                    {
                                                        try
                                                        {
                                                            cnns.Open();
                                                            // A shared @BranchId parameter for all server
                                                            // statements on this command.
                                                            cmds.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                            // Staging rows for this branch are cleared first, so
                                                            // leftovers from a failed tick are not merged again.
                                                            cmds.CommandText = "DELETE FROM Z_Temp_tblOffersSend WHERE BranchId=@BranchId";
                                                            // Clears leftovers under the default 30-second
                                                            // timeout.
                                                            cmds.ExecuteNonQuery();
                                                            using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnns))
                                                            {
                                                                try
                                                                {
                                                                    sqlBulk.BulkCopyTimeout = 60000;
                                                                    sqlBulk.DestinationTableName = "Z_Temp_tblOffersSend";
                                                                    // On failure this logs stage 1. Nothing is staged
                                                                    // and iRowcount stays 0.
                                                                    sqlBulk.WriteToServer(ds.Tables[0]);
                                                                }
                                                                catch (System.Exception ex)
                                                                {
                                                                    cn.write_Log("tblOffersSend", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                                }
                                                            }
                                                            // Sixty seconds for each later server statement.
                                                            cmds.CommandTimeout = 60;
                                                            // The UPDATE runs before the INSERT, so an Id newly
                                                            // inserted is not counted twice in iRowcount.
                                                            strQry = "UPDATE d1 SET " +
                                    strtblOffersSend2 +
                                                         " FROM tblOffersSend d1 INNER JOIN Z_Temp_tblOffersSend d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                            cmds.CommandText = strQry;
                                                            // For an existing Id, the UPDATE adds 1 and the
                                                            // INSERT adds 0. For a new Id, it is the reverse.
                                                            iRowcount = iRowcount + cmds.ExecuteNonQuery();
                                                            // This inserts only the staged rows whose Id and
                                                            // BranchId pair is not yet on the server, which
                                                            // completes the upsert.
                                                            strQry = " INSERT INTO tblOffersSend (" + strtblOffersSend1 + ")"
                                                                   + " SELECT " + strtblOffersSend1;
                                                            // Only staged rows with no matching Id and BranchId
                                                            // on the server are inserted.
                                                            strQry = strQry + " FROM Z_Temp_tblOffersSend tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM tblOffersSend tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                                            cmds.CommandText = strQry;
                                                            // iRowcount is 1 when the row reached the server by
                                                            // either path.
                                                            iRowcount = iRowcount + cmds.ExecuteNonQuery();
                                                            strQry = " ;DELETE FROM Z_Temp_tblOffersSend WHERE BranchId=@BranchId";
                                                            cmds.CommandText = strQry;
                                                            // If this cleanup alone fails, iRowcount still stays
                                                            // at 1, so the row is flagged.
                                                            cmds.ExecuteNonQuery();
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            // Stage 2. Errors stop here and do not reach the
                                                            // outer catch.
                                                            cn.write_Log("tblOffersSend", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            // The server connection is closed on every path.
                                                            cnns.Close();
                                                        }
                                                    }
                                                }
                                                // The threshold is the row count fetched, which is
                                                // at most 1 because of TOP 1, so one updated or
                                                // inserted row on the server is enough. If the
                                                // server block logged an error before any statement
                                                // ran, iRowcount stays 0 and the row keeps
                                                // ServerUpdate1=0, so the next tick retries the same
                                                // row.
                                                if (iRowcount >= ds.Tables[0].Rows.Count)
                                                {
                                                    // A new local connection for flagging.
                                                    using (SqlConnection cnn1 = new SqlConnection(cn.getConnection()))
                                                    {
                                                        using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                                        {
                                                            try
                                                            {
                                                                cnn1.Open();
                                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                                // Clears this branch's rows from the local staging
                                                                // table.
                                                                cmd1.CommandText = "DELETE FROM Z_Temp_tblOffersSend WHERE BranchId=@BranchId";
                                                                cmd1.ExecuteNonQuery();
                                                                // The fetched row is restaged locally so that only
                                                                // the Id that was sent gets ServerUpdate1=1.
                                                                using (SqlBulkCopy sqlBulk1 = new SqlBulkCopy(cnn1))
                                                                {
                                                                    try
                                                                    {
                                                                        sqlBulk1.BulkCopyTimeout = 60000;
                                                                        sqlBulk1.DestinationTableName = "Z_Temp_tblOffersSend";
                                                                        // On failure this logs stage 3. Nothing is flagged,
                                                                        // and the Id is resent on the next tick.
                                                                        sqlBulk1.WriteToServer(ds.Tables[0]);
                                                                    }
                                                                    catch (System.Exception ex)
                                                                    {
                                                                        cn.write_Log("tblOffersSend", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                                    }
                                                                }
                                                                // Timeout in seconds for the local batch.
                                                                cmd1.CommandTimeout = 60000;
                                                                strQry = "UPDATE d1 SET ServerUpdate1=1 FROM " +
                                                             "tblOffersSend d1 INNER JOIN Z_Temp_tblOffersSend d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                                                // The flag update and the cleanup run in one batch.
                                                                strQry = strQry + " ;DELETE FROM Z_Temp_tblOffersSend WHERE BranchId=@BranchId";
                                                                cmd1.CommandText = strQry;
                                                                cmd1.ExecuteNonQuery();
                                                            }
                                                            catch (System.Exception ex)
                                                            {
                                                                // Stage 4. A missed flag only leads to a resend,
                                                                // which updates the server copy.
                                                                cn.write_Log("tblOffersSend", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                cnn1.Close();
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
                        strQry = null;
                        // Normal exit, so polling resumes with the next lowest unsent Id.
                        tmrtblOffersSend.Enabled = true;
                    }
                    catch (System.Exception ex)
                    {
                        // Stage 5 for errors outside the inner blocks.
                        cn.write_Log("tblOffersSend", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                        tmrtblOffersSend.Enabled = true;
                    }


                }
        #endregion

        

        #region "TelephoneDirectory"
        /// <summary>
        /// This loads the column list and the SET list for TelephoneDirectory from the first two
        /// result sets of the procedure. No upload tick for this table appears here.
        /// </summary>
        private void tmrTelephoneDirectory_Get()
        {
            // Reads the fragments from the local database, like the other loaders.
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The argument 'TelephoneDirectory' picks which table's fragments are
                            // returned.
                            string strTelephoneDirectoryQry = "EXEC Set_XMLdata1_TypeIUD 'TelephoneDirectory'";
                            if (cnn.State == ConnectionState.Open) cnn.Close();
                            cnn.Open();
                            cmd.CommandText = strTelephoneDirectoryQry;
                            cmd.Connection = cnn;
                            da.SelectCommand = cmd;
                            // The result sets go into ds.Tables in the order returned.
                            da.Fill(ds);
                            cnn.Close();
                            // This only guards against no result sets. A missing second table or
                            // an empty first one throws to the caller, because the method has no
                            // catch.
                            if (ds.Tables.Count > 0)
                            {
                                // First cell of the first result set, the column list. A DBNull
                                // there becomes an empty string.
                                strTelephoneDirectory1 = ds.Tables[0].Rows[0][0].ToString();
                                // First cell of the second result set, the SET list in the same
                                // form the other loaders read.
                                strTelephoneDirectory2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }


        }
        #endregion

    }
}
