/*
 * Copies pending rows of Banquet_Bill_Transaction, Banquet_Bill_TransactionLog, Banquet_BillLog
 * and Banquet_Booking from the database behind cn.getConnection() to the one behind
 * cn.getConnectionServerUpload(), moving at most one row per table on each timer tick. Each of the
 * four tick handlers turns its timer off and reads the lowest-keyed row for PageBase.BranchId
 * whose ServerUpdate1 is 0. It bulk-copies that row into a Z_Temp_ staging table on the upload
 * side, then updates the matching upload row or inserts it when absent. If that affected at least
 * one row, it stages the row again on the source side and sets ServerUpdate1 to 1 there. The three
 * _Get methods fill the string pairs spliced into the SQL: a column list for SELECT and INSERT and
 * a SET clause for UPDATE, read from the Set_XMLdata1_TypeIUD procedure. Errors go to cn.write_Log
 * with the table name and a stage code from "1" to "5", and the timer is turned back on in both
 * the normal and the error path.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO.Ports;
using System.Configuration.Install;
using System.Timers;
using System.ServiceProcess;
using System.Security.Cryptography;

namespace TelvaRio
{
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Sends at most one Banquet_Bill_Transaction row per call, matched on TROrderId and
        /// BranchId. The row keeps ServerUpdate1=0, and so is picked again on the next tick, unless
        /// the upload-side merge reports an affected row and the source-side flagging then
        /// succeeds. Any problem is logged rather than thrown, so a failing row is simply retried
        /// on later ticks.
        /// </summary>
        private void tmrBanquet_Bill_Transaction_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is switched off first so a slow run cannot overlap the next tick of
                // the same timer. The bulk copy and command timeouts below allow long waits. Both
                // exit paths of this method switch the timer back on.
                tmrBanquet_Bill_Transaction.Enabled = false;
                // cnt adds up the rows affected by the upload-side UPDATE and INSERT. It alone
                // decides whether the source row is flagged as sent.
                int cnt = 0;
                string sql = "";
                //
                using (SqlConnection sendCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY TROrderId (ascending) takes the lowest
                                // pending key, so rows leave one per tick in key order. The column
                                // list in strBanquet_Bill_Transaction1 must line up with the
                                // columns of both Z_Temp_Banquet_Bill_Transaction tables, because
                                // SqlBulkCopy without column mappings matches columns by position.
                                sql = "SELECT TOP 1 " + strBanquet_Bill_Transaction1 + " FROM Banquet_Bill_Transaction WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TROrderId";
                                // SqlConnection.Open throws on a connection that is already open,
                                // so any open state is closed first. A newly built connection
                                // starts closed, so this line only guards that case.
                                if (sendCon.State == System.Data.ConnectionState.Open) sendCon.Close();
                                sendCon.Open();
                                com.CommandText = sql;
                                // Only BranchId travels as a parameter. The table and column names
                                // are part of the command text.
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                com.Connection = sendCon;
                                da.SelectCommand = com;
                                // Fill loads the selected row into ds. The data stays in memory
                                // after the connection closes on the next line, and both bulk
                                // copies below reuse this same table.
                                da.Fill(ds);
                                sendCon.Close();
                                //
                                if (ds.Tables.Count > 0)
                                {
                                    // No pending row for this branch means nothing is opened on
                                    // the upload side, cnt stays 0, and the handler just re-arms
                                    // its timer.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Phase one writes the row to the upload database, in
                                        // three steps: staging, merge, cleanup.
                                        using (SqlConnection con = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand com1 = new SqlCommand("", con))
                                            {
                                                try
                                                {
                                                    con.Open();
                                                    // This one @BranchId parameter stays attached to
                                                    // com1 and serves every command text assigned to
                                                    // com1 in this block.
                                                    com1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    //
                                                    com1.CommandText = "DELETE FROM Z_Temp_Banquet_Bill_Transaction WHERE BranchId=@BranchId";//branch:For
                                                    // Clearing this branch's staged rows before the copy
                                                    // keeps rows left by an earlier interrupted run from
                                                    // being merged again with the new one.
                                                    com1.ExecuteNonQuery();
                                                    //
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(con))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is counted in seconds.
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_Banquet_Bill_Transaction";
                                                            // If this copy fails, stage "1" is logged and
                                                            // execution goes on to the merge. With nothing
                                                            // staged for the branch, both merge statements
                                                            // affect 0 rows, cnt stays 0, phase two is skipped,
                                                            // and the row is sent again on a later tick.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                            cn.write_Log("Banquet_Bill_Transaction", "1", line);
                                                        }
                                                    }
                                                    //
                                                    com1.CommandTimeout = 60;

                                                    //INSERT.
                                                    sql = "UPDATE d1 SET " + strBanquet_Bill_Transaction2 + " FROM Banquet_Bill_Transaction d1 INNER JOIN Z_Temp_Banquet_Bill_Transaction d2 ON d1.TROrderId=d2.TROrderId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    // The UPDATE overwrites an upload row already
                                                    // holding this TROrderId and BranchId, using the SET
                                                    // clause in strBanquet_Bill_Transaction2, under a
                                                    // 60-second command timeout. It runs before the
                                                    // INSERT so that a row the INSERT adds is not
                                                    // matched and counted a second time by this update.
                                                    com1.CommandText = sql;
                                                    // For a key the upload side already has, this adds 1
                                                    // to cnt. For a new key it adds 0.
                                                    cnt += com1.ExecuteNonQuery();

                                                    // The INSERT column list and the SELECT list are the
                                                    // same string, so staged values land in the same
                                                    // columns of the target.
                                                    sql = " INSERT INTO Banquet_Bill_Transaction (" + strBanquet_Bill_Transaction1 + ")";
                                                    sql += " SELECT " + strBanquet_Bill_Transaction1;
                                                    sql += " FROM Z_Temp_Banquet_Bill_Transaction tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TROrderId,BranchId FROM Banquet_Bill_Transaction tbl WHERE tbl.TROrderId=tb.TROrderId AND tbl.BranchId=tb.BranchId)";
                                                    com1.CommandText = sql;
                                                    // NOT EXISTS makes the INSERT skip keys the UPDATE
                                                    // just handled, so for one staged row exactly one of
                                                    // the two statements acts. A new key gives cnt 0+1=1
                                                    // and an existing key gives 1+0=1. Sending the same
                                                    // row again therefore overwrites it instead of
                                                    // duplicating it.
                                                    cnt += com1.ExecuteNonQuery();

                                                    sql = " ;DELETE FROM Z_Temp_Banquet_Bill_Transaction WHERE BranchId=@BranchId";//branch:For
                                                    com1.CommandText = sql;
                                                    // Staging is emptied once the merge is done. If an
                                                    // earlier statement threw, this step is skipped, and
                                                    // the DELETE at the start of the next run removes
                                                    // the leftovers.
                                                    com1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                    // Stage "2" covers opening the upload connection,
                                                    // the first clear, the merge and the cleanup. cnt
                                                    // keeps whatever was added before the failure, so a
                                                    // failure after the UPDATE or INSERT ran can still
                                                    // let phase two go ahead.
                                                    cn.write_Log("Banquet_Bill_Transaction", "2", line);
                                                }
                                                finally
                                                {
                                                    // Closing in finally releases the upload connection
                                                    // even after a logged error, before the success
                                                    // check below.
                                                    con.Close();
                                                }
                                            }
                                        }
                                        //
                                        if (cnt >= ds.Tables[0].Rows.Count) //For Success
                                        {

                                            // Phase two runs only when cnt reached the number of
                                            // fetched rows. With TOP 1 that number is 1, so an
                                            // upload row must have been updated or inserted. This
                                            // connection goes back to the source database, which
                                            // has its own Z_Temp_Banquet_Bill_Transaction table
                                            // used here to drive the flagging.
                                            using (SqlConnection con = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand com1 = new SqlCommand("", con))
                                                {
                                                    try
                                                    {
                                                        con.Open();
                                                        com1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        //
                                                        com1.CommandText = "DELETE FROM Z_Temp_Banquet_Bill_Transaction WHERE BranchId=@BranchId";//branch:For
                                                        // The source-side staging rows for this branch are
                                                        // cleared so that only the row just sent can be
                                                        // joined and flagged.
                                                        com1.ExecuteNonQuery();
                                                        //
                                                        using (SqlBulkCopy objbulk = new SqlBulkCopy(con))
                                                        {
                                                            try
                                                            {
                                                                objbulk.BulkCopyTimeout = 60000;
                                                                objbulk.DestinationTableName = "Z_Temp_Banquet_Bill_Transaction";
                                                                // The same in-memory row is copied into the source
                                                                // staging table. If this fails, stage "3" is logged
                                                                // and the UPDATE below finds nothing to join, so the
                                                                // row keeps ServerUpdate1=0 and is re-sent later.
                                                                // The update-or-insert merge absorbs that repeat.
                                                                objbulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                                cn.write_Log("Banquet_Bill_Transaction", "3", line);
                                                            }
                                                        }
                                                        //
                                                        com1.CommandTimeout = 60000;
                                                        //UPDATE
                                                        sql = "UPDATE d1 SET " + "ServerUpdate1=1" + " FROM Banquet_Bill_Transaction d1 INNER JOIN Z_Temp_Banquet_Bill_Transaction d2 ON d1.TROrderId=d2.TROrderId AND d1.BranchId=d2.BranchId;";
                                                        // The flagging UPDATE is limited by its join on
                                                        // TROrderId and BranchId instead of a WHERE clause,
                                                        // so only source rows matching a staged row get
                                                        // ServerUpdate1=1 and stop being selected. The
                                                        // cleanup DELETE is appended to the same batch, so
                                                        // one ExecuteNonQuery runs both, under a timeout of
                                                        // 60000 seconds.
                                                        sql = sql + " ;DELETE FROM Z_Temp_Banquet_Bill_Transaction WHERE BranchId=@BranchId";//For:branch
                                                        com1.CommandText = sql;
                                                        com1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                        // Stage "4" records a failure while flagging. The
                                                        // upload side already holds the row, so a repeat
                                                        // send only overwrites it.
                                                        cn.write_Log("Banquet_Bill_Transaction", "4", line);
                                                    }
                                                    finally
                                                    {
                                                        // The source connection is closed here whether or
                                                        // not flagging succeeded.
                                                        con.Close();
                                                    }
                                                }
                                            }
                                            //
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                sql = null;
                //
                tmrBanquet_Bill_Transaction.Enabled = true;
            }
            catch (Exception ex)
            {
                string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                // Stage "5" catches anything the inner handlers let through, such as a failure of
                // the source SELECT or of opening the source connection. The timer is re-armed so
                // the same row is tried again on the next tick.
                cn.write_Log("Banquet_Bill_Transaction", "5", line);
                tmrBanquet_Bill_Transaction.Enabled = true;
            }
        }




        /// <summary>
        /// Loads the two SQL fragments the Banquet_Bill_TransactionLog tick splices into its
        /// statements, by running Set_XMLdata1_TypeIUD for that table name. It has no try/catch, so
        /// a failing procedure call reaches the caller. It also fails on a result with one table or
        /// with an empty first table, because Tables[1] and Rows[0] are indexed directly.
        /// </summary>
        private void tmrBanquet_Bill_TransactionLog_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            //For :> strBanquet_Bill_TransactionLog
                            string sql1 = "EXEC Set_XMLdata1_TypeIUD 'Banquet_Bill_TransactionLog'";
                            // The same already-open guard as in the tick handlers.
                            if (con.State == System.Data.ConnectionState.Open) con.Close();
                            con.Open();
                            com.CommandText = sql1;
                            com.Connection = con;
                            da.SelectCommand = com;
                            // Fill runs the EXEC and collects every result set it returns as a
                            // separate table in ds.
                            da.Fill(ds);
                            con.Close();
                            //
                            if (ds.Tables.Count > 0)
                            {
                                // Only the first cell of the first result set is kept, as the
                                // column list for SELECT and INSERT. Other rows and columns are
                                // ignored.
                                strBanquet_Bill_TransactionLog1 = ds.Tables[0].Rows[0][0].ToString();
                                // The check above only proves one table exists, so the procedure
                                // must return a second result set. Its first cell becomes the SET
                                // clause of the merge UPDATE.
                                strBanquet_Bill_TransactionLog2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Runs the same two phases as the Banquet_Bill_Transaction tick for
        /// Banquet_Bill_TransactionLog, matching rows on TROrderIdLog and BranchId. It logs stage
        /// codes "1" to "5" under that table name. Its SQL depends on the fields set by
        /// tmrBanquet_Bill_TransactionLog_Get.
        /// </summary>
        private void tmrBanquet_Bill_TransactionLog_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off while this run works, and is switched back on at the end or
                // in the outer catch.
                tmrBanquet_Bill_TransactionLog.Enabled = false;
                int cnt = 0;
                string sql = "";
                //
                using (SqlConnection sendCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // If tmrBanquet_Bill_TransactionLog_Get has not filled
                                // strBanquet_Bill_TransactionLog1, this text is not valid SQL. The
                                // resulting exception ends up in the stage "5" log.
                                sql = "SELECT TOP 1 " + strBanquet_Bill_TransactionLog1 + " FROM Banquet_Bill_TransactionLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TROrderIdLog";
                                if (sendCon.State == System.Data.ConnectionState.Open) sendCon.Close();
                                sendCon.Open();
                                com.CommandText = sql;
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                com.Connection = sendCon;
                                da.SelectCommand = com;
                                da.Fill(ds);
                                sendCon.Close();
                                //
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection con = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand com1 = new SqlCommand("", con))
                                            {
                                                try
                                                {
                                                    con.Open();
                                                    com1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    //
                                                    com1.CommandText = "DELETE FROM Z_Temp_Banquet_Bill_TransactionLog WHERE BranchId=@BranchId";//branch:For
                                                    // Stale staged log rows for this branch are removed
                                                    // before the new row is staged.
                                                    com1.ExecuteNonQuery();
                                                    //
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(con))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_Banquet_Bill_TransactionLog";
                                                            // A failed copy is logged as stage "1" and leaves
                                                            // nothing to merge, so cnt stays 0 and the row waits
                                                            // for the next tick.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                            cn.write_Log("Banquet_Bill_TransactionLog", "1", line);
                                                        }
                                                    }
                                                    //
                                                    com1.CommandTimeout = 60;

                                                    //INSERT.
                                                    sql = "UPDATE d1 SET " + strBanquet_Bill_TransactionLog2 + " FROM Banquet_Bill_TransactionLog d1 INNER JOIN Z_Temp_Banquet_Bill_TransactionLog d2 ON d1.TROrderIdLog=d2.TROrderIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    com1.CommandText = sql;
                                                    // The existing upload row with the same TROrderIdLog
                                                    // and BranchId is overwritten from
                                                    // strBanquet_Bill_TransactionLog2, and the affected
                                                    // count is added to cnt.
                                                    cnt += com1.ExecuteNonQuery();

                                                    sql = " INSERT INTO Banquet_Bill_TransactionLog (" + strBanquet_Bill_TransactionLog1 + ")";
                                                    sql += " SELECT " + strBanquet_Bill_TransactionLog1;
                                                    sql += " FROM Z_Temp_Banquet_Bill_TransactionLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TROrderIdLog,BranchId FROM Banquet_Bill_TransactionLog tbl WHERE tbl.TROrderIdLog=tb.TROrderIdLog AND tbl.BranchId=tb.BranchId)";
                                                    com1.CommandText = sql;
                                                    // This INSERT adds the row only when no upload row
                                                    // has its TROrderIdLog and BranchId, so at most one
                                                    // of the UPDATE and the INSERT adds to cnt for the
                                                    // single staged row.
                                                    cnt += com1.ExecuteNonQuery();

                                                    sql = " ;DELETE FROM Z_Temp_Banquet_Bill_TransactionLog WHERE BranchId=@BranchId";//branch:For
                                                    com1.CommandText = sql;
                                                    // This DELETE is reached only if every statement
                                                    // before it succeeded.
                                                    com1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                    cn.write_Log("Banquet_Bill_TransactionLog", "2", line);
                                                }
                                                finally
                                                {
                                                    con.Close();
                                                }
                                            }
                                        }
                                        //
                                        if (cnt >= ds.Tables[0].Rows.Count) //For Success
                                        {

                                            // Example: if the UPDATE hit 0 rows and the INSERT hit
                                            // 1, then cnt is 1, which equals the one fetched row,
                                            // so the log row is flagged in the source database.
                                            using (SqlConnection con = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand com1 = new SqlCommand("", con))
                                                {
                                                    try
                                                    {
                                                        con.Open();
                                                        com1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        //
                                                        com1.CommandText = "DELETE FROM Z_Temp_Banquet_Bill_TransactionLog WHERE BranchId=@BranchId";//branch:For
                                                        com1.ExecuteNonQuery();
                                                        //
                                                        using (SqlBulkCopy objbulk = new SqlBulkCopy(con))
                                                        {
                                                            try
                                                            {
                                                                objbulk.BulkCopyTimeout = 60000;
                                                                objbulk.DestinationTableName = "Z_Temp_Banquet_Bill_TransactionLog";
                                                                // A failure here logs stage "3" and leaves the
                                                                // source row unflagged, so it is uploaded again
                                                                // later.
                                                                objbulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                                cn.write_Log("Banquet_Bill_TransactionLog", "3", line);
                                                            }
                                                        }
                                                        //
                                                        com1.CommandTimeout = 60000;
                                                        //UPDATE
                                                        sql = "UPDATE d1 SET " + "ServerUpdate1=1" + " FROM Banquet_Bill_TransactionLog d1 INNER JOIN Z_Temp_Banquet_Bill_TransactionLog d2 ON d1.TROrderIdLog=d2.TROrderIdLog AND d1.BranchId=d2.BranchId;";
                                                        // Setting ServerUpdate1=1 on the joined source row
                                                        // takes it out of the pending SELECT. The staging
                                                        // cleanup runs in the same batch.
                                                        sql = sql + " ;DELETE FROM Z_Temp_Banquet_Bill_TransactionLog WHERE BranchId=@BranchId";//For:branch
                                                        com1.CommandText = sql;
                                                        com1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                        cn.write_Log("Banquet_Bill_TransactionLog", "4", line);
                                                    }
                                                    finally
                                                    {
                                                        con.Close();
                                                    }
                                                }
                                            }
                                            //
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                sql = null;
                //
                tmrBanquet_Bill_TransactionLog.Enabled = true;
            }
            catch (Exception ex)
            {
                string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                // The timer is re-armed after logging so an error does not stop this table's
                // uploads for good.
                cn.write_Log("Banquet_Bill_TransactionLog", "5", line);
                tmrBanquet_Bill_TransactionLog.Enabled = true;
            }
        }




        /// <summary>
        /// Fills strBanquet_BillLog1, the column list, and strBanquet_BillLog2, the SET clause,
        /// from the two result sets that Set_XMLdata1_TypeIUD returns for 'Banquet_BillLog'. There
        /// is no error handling here, so index or SQL failures reach the caller.
        /// </summary>
        private void tmrBanquet_BillLog_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            //For :> strBanquet_BillLog
                            string sql1 = "EXEC Set_XMLdata1_TypeIUD 'Banquet_BillLog'";
                            if (con.State == System.Data.ConnectionState.Open) con.Close();
                            con.Open();
                            com.CommandText = sql1;
                            com.Connection = con;
                            da.SelectCommand = com;
                            da.Fill(ds);
                            // The connection is closed as soon as Fill returns, because the
                            // DataSet keeps the results without it.
                            con.Close();
                            //
                            if (ds.Tables.Count > 0)
                            {
                                // The first cell of result set one is used as the column list in
                                // the SELECT and INSERT of tmrBanquet_BillLog_Tick.
                                strBanquet_BillLog1 = ds.Tables[0].Rows[0][0].ToString();
                                // The first cell of result set two is used as the SET clause in
                                // the merge UPDATE of tmrBanquet_BillLog_Tick.
                                strBanquet_BillLog2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Runs the same upload-and-flag cycle for Banquet_BillLog, matching rows on MROrderIdLog
        /// and BranchId. Failures are logged under "Banquet_BillLog" with stage codes "1" to "5".
        /// </summary>
        private void tmrBanquet_BillLog_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBanquet_BillLog.Enabled = false;
                int cnt = 0;
                string sql = "";
                //
                using (SqlConnection sendCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Pending bill-log rows are taken one at a time in ascending
                                // MROrderIdLog order. A row that keeps failing stays first in
                                // line, because ServerUpdate1 remains 0.
                                sql = "SELECT TOP 1 " + strBanquet_BillLog1 + " FROM Banquet_BillLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY MROrderIdLog";
                                if (sendCon.State == System.Data.ConnectionState.Open) sendCon.Close();
                                sendCon.Open();
                                com.CommandText = sql;
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                com.Connection = sendCon;
                                da.SelectCommand = com;
                                da.Fill(ds);
                                sendCon.Close();
                                //
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection con = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand com1 = new SqlCommand("", con))
                                            {
                                                try
                                                {
                                                    con.Open();
                                                    com1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    //
                                                    com1.CommandText = "DELETE FROM Z_Temp_Banquet_BillLog WHERE BranchId=@BranchId";//branch:For
                                                    // Clearing first means the merge below sees only the
                                                    // row staged in this run.
                                                    com1.ExecuteNonQuery();
                                                    //
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(con))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_Banquet_BillLog";
                                                            // On a copy failure, stage "1" is logged and the
                                                            // merge statements still run against an empty
                                                            // staging set.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                            cn.write_Log("Banquet_BillLog", "1", line);
                                                        }
                                                    }
                                                    //
                                                    com1.CommandTimeout = 60;

                                                    //INSERT.
                                                    sql = "UPDATE d1 SET " + strBanquet_BillLog2 + " FROM Banquet_BillLog d1 INNER JOIN Z_Temp_Banquet_BillLog d2 ON d1.MROrderIdLog=d2.MROrderIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    com1.CommandText = sql;
                                                    // The UPDATE runs first, so a row inserted next is
                                                    // not also counted by it. An existing MROrderIdLog
                                                    // for this branch adds 1 to cnt here.
                                                    cnt += com1.ExecuteNonQuery();

                                                    sql = " INSERT INTO Banquet_BillLog (" + strBanquet_BillLog1 + ")";
                                                    sql += " SELECT " + strBanquet_BillLog1;
                                                    sql += " FROM Z_Temp_Banquet_BillLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MROrderIdLog,BranchId FROM Banquet_BillLog tbl WHERE tbl.MROrderIdLog=tb.MROrderIdLog AND tbl.BranchId=tb.BranchId)";
                                                    com1.CommandText = sql;
                                                    // A new MROrderIdLog adds 1 here instead, so a
                                                    // successful merge of the single row brings cnt to 1
                                                    // either way.
                                                    cnt += com1.ExecuteNonQuery();

                                                    sql = " ;DELETE FROM Z_Temp_Banquet_BillLog WHERE BranchId=@BranchId";//branch:For
                                                    com1.CommandText = sql;
                                                    // Staging on the upload side is left empty for this
                                                    // branch after a clean merge.
                                                    com1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                    // A logged stage "2" error with cnt still 0 means
                                                    // phase two is skipped and the row is retried.
                                                    cn.write_Log("Banquet_BillLog", "2", line);
                                                }
                                                finally
                                                {
                                                    con.Close();
                                                }
                                            }
                                        }
                                        //
                                        if (cnt >= ds.Tables[0].Rows.Count) //For Success
                                        {

                                            // Flagging happens only once the upload side reports
                                            // the row merged. Until then the row keeps
                                            // ServerUpdate1=0.
                                            using (SqlConnection con = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand com1 = new SqlCommand("", con))
                                                {
                                                    try
                                                    {
                                                        con.Open();
                                                        com1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        //
                                                        com1.CommandText = "DELETE FROM Z_Temp_Banquet_BillLog WHERE BranchId=@BranchId";//branch:For
                                                        com1.ExecuteNonQuery();
                                                        //
                                                        using (SqlBulkCopy objbulk = new SqlBulkCopy(con))
                                                        {
                                                            try
                                                            {
                                                                objbulk.BulkCopyTimeout = 60000;
                                                                objbulk.DestinationTableName = "Z_Temp_Banquet_BillLog";
                                                                // The fetched row is staged in the source database
                                                                // too, so the flagging UPDATE can join on
                                                                // MROrderIdLog and BranchId.
                                                                objbulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                                cn.write_Log("Banquet_BillLog", "3", line);
                                                            }
                                                        }
                                                        //
                                                        com1.CommandTimeout = 60000;
                                                        //UPDATE
                                                        sql = "UPDATE d1 SET " + "ServerUpdate1=1" + " FROM Banquet_BillLog d1 INNER JOIN Z_Temp_Banquet_BillLog d2 ON d1.MROrderIdLog=d2.MROrderIdLog AND d1.BranchId=d2.BranchId;";
                                                        // Flagging and staging cleanup share one batch. A
                                                        // failure in it is logged as stage "4" and the row
                                                        // is sent again later.
                                                        sql = sql + " ;DELETE FROM Z_Temp_Banquet_BillLog WHERE BranchId=@BranchId";//For:branch
                                                        com1.CommandText = sql;
                                                        com1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                        cn.write_Log("Banquet_BillLog", "4", line);
                                                    }
                                                    finally
                                                    {
                                                        con.Close();
                                                    }
                                                }
                                            }
                                            //
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                sql = null;
                //
                tmrBanquet_BillLog.Enabled = true;
            }
            catch (Exception ex)
            {
                string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                // Anything not handled inside, such as the source SELECT failing, is logged as
                // stage "5" before the timer is re-armed.
                cn.write_Log("Banquet_BillLog", "5", line);
                tmrBanquet_BillLog.Enabled = true;
            }
        }




        /// <summary>
        /// Reads the Banquet_Booking column list into strBanquet_Booking1 and the SET clause into
        /// strBanquet_Booking2, from the procedure's first and second result sets. Errors,
        /// including a missing second result set, reach the caller.
        /// </summary>
        private void tmrBanquet_Booking_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand com = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            //For :> strBanquet_Booking
                            string sql1 = "EXEC Set_XMLdata1_TypeIUD 'Banquet_Booking'";
                            if (con.State == System.Data.ConnectionState.Open) con.Close();
                            con.Open();
                            com.CommandText = sql1;
                            com.Connection = con;
                            da.SelectCommand = com;
                            da.Fill(ds);
                            // The results stay in ds after the connection is closed.
                            con.Close();
                            //
                            if (ds.Tables.Count > 0)
                            {
                                strBanquet_Booking1 = ds.Tables[0].Rows[0][0].ToString();
                                // Tables[1] must exist, because only Tables.Count > 0 is checked
                                // above.
                                strBanquet_Booking2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Uploads one pending Banquet_Booking row per tick, matched on BanquetId and BranchId. It
        /// follows the same steps and stage codes as the other three handlers, under the name
        /// "Banquet_Booking".
        /// </summary>
        private void tmrBanquet_Booking_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBanquet_Booking.Enabled = false;
                int cnt = 0;
                string sql = "";
                //
                using (SqlConnection sendCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand com = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest pending BanquetId for this branch is chosen. If
                                // strBanquet_Booking1 is empty or unset, this SELECT fails and is
                                // logged as stage "5".
                                sql = "SELECT TOP 1 " + strBanquet_Booking1 + " FROM Banquet_Booking WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY BanquetId";
                                if (sendCon.State == System.Data.ConnectionState.Open) sendCon.Close();
                                sendCon.Open();
                                com.CommandText = sql;
                                com.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                com.Connection = sendCon;
                                da.SelectCommand = com;
                                da.Fill(ds);
                                sendCon.Close();
                                //
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection con = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand com1 = new SqlCommand("", con))
                                            {
                                                try
                                                {
                                                    con.Open();
                                                    com1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    //
                                                    com1.CommandText = "DELETE FROM Z_Temp_Banquet_Booking WHERE BranchId=@BranchId";//branch:For
                                                    // Earlier leftovers in Z_Temp_Banquet_Booking for
                                                    // this branch are removed so they are not merged
                                                    // again.
                                                    com1.ExecuteNonQuery();
                                                    //
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(con))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_Banquet_Booking";
                                                            // The booking row is staged on the upload side. A
                                                            // failure is logged as stage "1", and the merge then
                                                            // affects no rows.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                            cn.write_Log("Banquet_Booking", "1", line);
                                                        }
                                                    }
                                                    //
                                                    com1.CommandTimeout = 60;

                                                    //INSERT.
                                                    sql = "UPDATE d1 SET " + strBanquet_Booking2 + " FROM Banquet_Booking d1 INNER JOIN Z_Temp_Banquet_Booking d2 ON d1.BanquetId=d2.BanquetId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    com1.CommandText = sql;
                                                    // An upload booking with the same BanquetId and
                                                    // BranchId is overwritten from strBanquet_Booking2,
                                                    // which counts 1 in cnt.
                                                    cnt += com1.ExecuteNonQuery();

                                                    sql = " INSERT INTO Banquet_Booking (" + strBanquet_Booking1 + ")";
                                                    sql += " SELECT " + strBanquet_Booking1;
                                                    sql += " FROM Z_Temp_Banquet_Booking tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT BanquetId,BranchId FROM Banquet_Booking tbl WHERE tbl.BanquetId=tb.BanquetId AND tbl.BranchId=tb.BranchId)";
                                                    com1.CommandText = sql;
                                                    // A booking whose BanquetId is not yet on the upload
                                                    // side for this branch is inserted, which counts 1
                                                    // instead. The two outcomes exclude each other.
                                                    cnt += com1.ExecuteNonQuery();

                                                    sql = " ;DELETE FROM Z_Temp_Banquet_Booking WHERE BranchId=@BranchId";//branch:For
                                                    com1.CommandText = sql;
                                                    com1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                    cn.write_Log("Banquet_Booking", "2", line);
                                                }
                                                finally
                                                {
                                                    con.Close();
                                                }
                                            }
                                        }
                                        //
                                        if (cnt >= ds.Tables[0].Rows.Count) //For Success
                                        {

                                            // With cnt at 1 or more, which covers the one fetched
                                            // row, the source booking is marked as sent through
                                            // its own staging table.
                                            using (SqlConnection con = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand com1 = new SqlCommand("", con))
                                                {
                                                    try
                                                    {
                                                        con.Open();
                                                        com1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        //
                                                        com1.CommandText = "DELETE FROM Z_Temp_Banquet_Booking WHERE BranchId=@BranchId";//branch:For
                                                        com1.ExecuteNonQuery();
                                                        //
                                                        using (SqlBulkCopy objbulk = new SqlBulkCopy(con))
                                                        {
                                                            try
                                                            {
                                                                objbulk.BulkCopyTimeout = 60000;
                                                                objbulk.DestinationTableName = "Z_Temp_Banquet_Booking";
                                                                // A failed source-side copy, logged as stage "3",
                                                                // leaves the booking unflagged, and it is uploaded
                                                                // again on a later tick.
                                                                objbulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                                cn.write_Log("Banquet_Booking", "3", line);
                                                            }
                                                        }
                                                        //
                                                        com1.CommandTimeout = 60000;
                                                        //UPDATE
                                                        sql = "UPDATE d1 SET " + "ServerUpdate1=1" + " FROM Banquet_Booking d1 INNER JOIN Z_Temp_Banquet_Booking d2 ON d1.BanquetId=d2.BanquetId AND d1.BranchId=d2.BranchId;";
                                                        // Only the source booking whose BanquetId and
                                                        // BranchId match the staged row gets
                                                        // ServerUpdate1=1. The staging rows are deleted in
                                                        // the same batch.
                                                        sql = sql + " ;DELETE FROM Z_Temp_Banquet_Booking WHERE BranchId=@BranchId";//For:branch
                                                        com1.CommandText = sql;
                                                        com1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                                                        cn.write_Log("Banquet_Booking", "4", line);
                                                    }
                                                    finally
                                                    {
                                                        con.Close();
                                                    }
                                                }
                                            }
                                            //
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                sql = null;
                //
                tmrBanquet_Booking.Enabled = true;
            }
            catch (Exception ex)
            {
                string line = "***Error Found******" + ex.ToString() + "******Error Found***";
                // Stage "5" logs any failure outside the inner handlers, and the booking timer is
                // re-armed so the next tick retries.
                cn.write_Log("Banquet_Booking", "5", line);
                tmrBanquet_Booking.Enabled = true;
            }
        }

    }
}
