/*
 * Copies pending rows (ServerUpdate1=0) of the current branch from the local database to an upload
 * server, one row per timer tick, for Tbl_Voucher_MasterLog, tblBooking, tblClient and
 * tblClientRenew. Each tick handler bulk-copies the lowest-keyed pending row into a Z_Temp staging
 * table on the server. It then updates the matching server row, or inserts it if absent. When the
 * affected-row count reaches the number of rows read, it stages the row locally and flags it
 * ServerUpdate1=1. The _Get methods load the column list and SET clause strings that each handler
 * builds its SQL from, so they must run before the matching tick.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Timers;
using System.Security.Cryptography;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Runs one sync pass for Tbl_Voucher_MasterLog, keyed by VoucheridLog and BranchId. Phase
        /// one merges the pending row into the server. Phase two flags it locally, but only if
        /// phase one reported enough affected rows. Errors in each stage are logged with their own
        /// code, "1" to "5", and none escape the handler.
        /// </summary>
        private void tmrTbl_Voucher_MasterLog_Tick(Object sender, EventArgs e)
        {
            try
            {
                // Sum of the rows the server UPDATE and INSERT affected. It stays 0 if the merge
                // fails before either runs, which keeps the row unflagged so it is retried.
                int intTransFun = 0;
                // Turning the timer off for the whole pass keeps a new tick from starting this
                // handler while a row is in flight. Both the normal path and the outer catch turn
                // it back on.
                tmrTbl_Voucher_MasterLog.Enabled = false;
                string strQry = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (System.Data.DataSet ds = new System.Data.DataSet())
                {
                    // TOP 1 with ORDER BY VoucheridLog takes the lowest pending key, so rows go up
                    // in key order, one per tick. The column order in strTbl_Voucher_MasterLog1
                    // has to match the staging table, because the bulk copy below maps columns by
                    // position.
                    strQry = "SELECT TOP 1 " + strTbl_Voucher_MasterLog1 + " FROM Tbl_Voucher_MasterLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY VoucheridLog";
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Open();
                    cmd.CommandText = strQry;
                    // Only rows of this service's branch are read; the same BranchId value scopes
                    // every staging delete below.
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.Connection = conn;
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                    // The DataSet keeps the fetched row after the connection closes. Both phases
                    // below send this same table instead of reading it again.
                    conn.Close();
                    // With no pending row nothing is sent, and the pass only re-enables the timer.
                    if (ds.Tables.Count > 0)
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // Phase one runs on the upload server connection. The local connection
                            // string is used again only for flagging in phase two.
                            using (SqlConnection connU = new SqlConnection(cn.getConnectionServerUpload()))
                            using (SqlCommand cmdU = new SqlCommand("", connU))
                            {
                                try
                                {
                                    connU.Open();
                                    // The parameter stays on cmdU while CommandText changes, so
                                    // every statement below can use @BranchId without adding it
                                    // again.
                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    // Clearing this branch's staging rows first leaves only the
                                    // row fetched in this tick to be merged. Rows staged for other
                                    // branches are left alone.
                                    cmdU.CommandText = "DELETE FROM Z_Temp_Tbl_Voucher_MasterLog WHERE BranchId=@BranchId";
                                    cmdU.ExecuteNonQuery();
                                    using (SqlBulkCopy bulkInsert = new SqlBulkCopy(connU))
                                    {
                                        try
                                        {
                                            // BulkCopyTimeout and CommandTimeout are in seconds,
                                            // so this allows the copy up to 60000 seconds.
                                            bulkInsert.BulkCopyTimeout = 60000;
                                            bulkInsert.DestinationTableName = "Z_Temp_Tbl_Voucher_MasterLog";
                                            // No column mappings are set, so SqlBulkCopy matches
                                            // source and destination columns by ordinal position.
                                            bulkInsert.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception x)
                                        {
                                            // A failed bulk copy is logged and the merge still
                                            // runs. It then works against an empty staging set,
                                            // affects 0 rows, and so leaves the row unflagged.
                                            cn.write_Log("Tbl_Voucher_MasterLog", "1", "***Error Found******" + x.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            bulkInsert.Close();
                                        }
                                    }

                                    // The server merge statements get 60 seconds each.
                                    cmdU.CommandTimeout = 60;
                                    // Updates the server row that already has the same
                                    // VoucheridLog and BranchId, using the SET clause held in
                                    // strTbl_Voucher_MasterLog2. A row not yet on the server
                                    // affects 0 rows here.
                                    strQry = "UPDATE d1 SET " + strTbl_Voucher_MasterLog2 + " FROM Tbl_Voucher_MasterLog d1 INNER JOIN Z_Temp_Tbl_Voucher_MasterLog d2 ON d1.VoucheridLog=d2.VoucheridLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                    cmdU.CommandText = strQry;
                                    intTransFun += cmdU.ExecuteNonQuery();

                                    // Inserts only staged rows whose key pair is absent from the
                                    // server table, so a row is either updated above or inserted
                                    // here, never both. Example: a new row gives UPDATE 0 plus
                                    // INSERT 1, and an already sent row gives 1 plus 0. Each sums
                                    // to 1.
                                    strQry = " INSERT INTO Tbl_Voucher_MasterLog (" + strTbl_Voucher_MasterLog1 + ")";
                                    strQry += " SELECT " + strTbl_Voucher_MasterLog1;
                                    strQry += " FROM Z_Temp_Tbl_Voucher_MasterLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT VoucheridLog,BranchId FROM Tbl_Voucher_MasterLog tbl WHERE tbl.VoucheridLog=tb.VoucheridLog AND tbl.BranchId=tb.BranchId)";
                                    cmdU.CommandText = strQry;
                                    intTransFun += cmdU.ExecuteNonQuery();
                                    // Empties this branch's staging rows once merged, so they are
                                    // not picked up by the next pass's joins.
                                    strQry = " ;DELETE FROM Z_Temp_Tbl_Voucher_MasterLog WHERE BranchId=@BranchId";
                                    cmdU.CommandText = strQry;
                                    cmdU.ExecuteNonQuery();
                                }
                                catch (Exception x)
                                {
                                    // Any failure in phase one, including failing to open the
                                    // server connection, is logged under "2". intTransFun then
                                    // keeps only the counts reached before the failure.
                                    cn.write_Log("Tbl_Voucher_MasterLog", "2", "***Error Found******" + x.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    connU.Close();
                                }
                            }
                            // Flags the row only when the server accounted for every row read.
                            // Example: 1 row read, UPDATE 0 and INSERT 1 give 1 >= 1, and the row
                            // is flagged. If the server was unreachable, the count is 0 < 1 and
                            // the row stays at ServerUpdate1=0 for the next tick. Re-sending does
                            // not add a second row, because the merge updates an existing key.
                            if (intTransFun >= ds.Tables[0].Rows.Count)
                            {
                                // Phase two works on the local database. The same row is staged in
                                // the local Z_Temp table so the UPDATE can find it by key through
                                // a join.
                                using (SqlConnection connU = new SqlConnection(cn.getConnection()))
                                using (SqlCommand cmdU = new SqlCommand("", connU))
                                {
                                    try
                                    {
                                        connU.Open();
                                        cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        // Clears this branch's local staging rows so that only the
                                        // current row gets flagged.
                                        cmdU.CommandText = "DELETE FROM Z_Temp_Tbl_Voucher_MasterLog WHERE BranchId=@BranchId";
                                        cmdU.ExecuteNonQuery();
                                        using (SqlBulkCopy bulkInsert = new SqlBulkCopy(connU))
                                        {
                                            try
                                            {
                                                bulkInsert.BulkCopyTimeout = 60000;
                                                bulkInsert.DestinationTableName = "Z_Temp_Tbl_Voucher_MasterLog";
                                                // The same DataTable sent to the server is copied
                                                // here, again matched by column position.
                                                bulkInsert.WriteToServer(ds.Tables[0]);
                                            }
                                            catch (Exception x)
                                            {
                                                // If this copy fails, the join below matches nothing
                                                // and the row stays unflagged, to be merged again on
                                                // the next tick.
                                                cn.write_Log("Tbl_Voucher_MasterLog", "3", "***Error Found******" + x.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                bulkInsert.Close();
                                            }
                                        }
                                        // The local flag step is allowed 60000 seconds.
                                        cmdU.CommandTimeout = 60000;
                                        // The join on VoucheridLog and BranchId sets
                                        // ServerUpdate1=1 on the staged row, which drops it from
                                        // the next tick's SELECT. The staging delete runs in the
                                        // same batch.
                                        strQry = "UPDATE d1 SET ServerUpdate1=1 FROM Tbl_Voucher_MasterLog d1 INNER JOIN Z_Temp_Tbl_Voucher_MasterLog d2 ON d1.VoucheridLog=d2.VoucheridLog AND d1.BranchId=d2.BranchId;";
                                        strQry += " ;DELETE FROM Z_Temp_Tbl_Voucher_MasterLog WHERE BranchId=@BranchId";
                                        cmdU.CommandText = strQry;
                                        cmdU.ExecuteNonQuery();
                                    }
                                    catch (Exception x)
                                    {
                                        // A failure here leaves the row unflagged even though the
                                        // server already holds it. The next tick sends it again,
                                        // and the server UPDATE overwrites it with the same
                                        // values.
                                        cn.write_Log("Tbl_Voucher_MasterLog", "4", "***Error Found******" + x.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        connU.Close();
                                    }
                                }
                            }
                        }
                }
                // Reached only on the normal path. The catch below also re-enables the timer, so
                // one failed pass does not stop syncing.
                strQry = null;
                tmrTbl_Voucher_MasterLog.Enabled = true;
            }
            catch (Exception x)
            {
                // Catches failures outside the inner handlers, such as opening the local
                // connection or running the SELECT, and logs them under "5".
                cn.write_Log("Tbl_Voucher_MasterLog", "5", "***Error Found******" + x.ToString() + "******Error Found***");
                tmrTbl_Voucher_MasterLog.Enabled = true;
            }
        }

        #region "tmrtblBooking"

        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for tblBooking and keeps the first cell of each of the first
        /// two result sets. strtblBooking1 is the column list used in the tick's SELECT and INSERT.
        /// strtblBooking2 is the SET clause of its UPDATE.
        /// </summary>
        private void tmrtblBooking_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (System.Data.DataSet ds = new System.Data.DataSet())
            {
                // The table name is passed as a literal inside the EXEC text, so the command has
                // no parameters.
                string strSQL = "EXEC Set_XMLdata1_TypeIUD 'tblBooking'";
                if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                conn.Open();
                cmd.CommandText = strSQL;
                cmd.Connection = conn;
                da.SelectCommand = cmd;
                da.Fill(ds);
                conn.Close();
                // Only the table count is checked. With no result set, both fields keep their
                // earlier values. The reads below expect at least two result sets, each with a
                // row.
                if (ds.Tables.Count > 0)
                {
                    strtblBooking1 = ds.Tables[0].Rows[0][0].ToString();
                    strtblBooking2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }

        /// <summary>
        /// Same two-phase pass as the voucher log handler, for tblBooking keyed by Id and BranchId.
        /// Logs use the name "tblBooking" with the same stage codes.
        /// </summary>
        private void tmrtblBooking_Tick(Object sender, EventArgs e)
        {
            try
            {
                int intTransFun = 0;
                // The timer stays off until this pass ends, so bookings are never sent by two
                // overlapping runs of this handler.
                tmrtblBooking.Enabled = false;
                string strQry = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (System.Data.DataSet ds = new System.Data.DataSet())
                {
                    // Takes the lowest pending Id. The columns from strtblBooking1 must be in the
                    // staging table's column order for the positional bulk copy.
                    strQry = "SELECT TOP 1 " + strtblBooking1 + " FROM tblBooking WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Open();
                    cmd.CommandText = strQry;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.Connection = conn;
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                    // The fetched booking stays in ds for both phases.
                    conn.Close();
                    if (ds.Tables.Count > 0)
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            using (SqlConnection connU = new SqlConnection(cn.getConnectionServerUpload()))
                            using (SqlCommand cmdU = new SqlCommand("", connU))
                            {
                                try
                                {
                                    connU.Open();
                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    // Resets this branch's server staging rows so that only this
                                    // tick's booking is merged.
                                    cmdU.CommandText = "DELETE FROM Z_Temp_tblBooking WHERE BranchId=@BranchId";
                                    cmdU.ExecuteNonQuery();
                                    using (SqlBulkCopy bulkInsert = new SqlBulkCopy(connU))
                                    {
                                        try
                                        {
                                            bulkInsert.BulkCopyTimeout = 60000;
                                            bulkInsert.DestinationTableName = "Z_Temp_tblBooking";
                                            // Columns are matched by ordinal because no mappings
                                            // are set.
                                            bulkInsert.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception x)
                                        {
                                            // A logged bulk-copy failure leaves staging empty, so
                                            // the UPDATE and INSERT below both count 0 and the
                                            // booking is not flagged.
                                            cn.write_Log("tblBooking", "1", "***Error Found******" + x.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            bulkInsert.Close();
                                        }
                                    }

                                    cmdU.CommandTimeout = 60;
                                    // Overwrites the server booking that matches on Id and
                                    // BranchId, using strtblBooking2 as the SET clause.
                                    strQry = "UPDATE d1 SET " + strtblBooking2 + " FROM tblBooking d1 INNER JOIN Z_Temp_tblBooking d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                    cmdU.CommandText = strQry;
                                    intTransFun += cmdU.ExecuteNonQuery();

                                    // Adds the booking only if its Id and BranchId pair is missing
                                    // on the server, so the two counts together give 1 for the one
                                    // row read.
                                    strQry = " INSERT INTO tblBooking (" + strtblBooking1 + ")";
                                    strQry += " SELECT " + strtblBooking1;
                                    strQry += " FROM Z_Temp_tblBooking tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM tblBooking tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                    cmdU.CommandText = strQry;
                                    intTransFun += cmdU.ExecuteNonQuery();
                                    strQry = " ;DELETE FROM Z_Temp_tblBooking WHERE BranchId=@BranchId";
                                    cmdU.CommandText = strQry;
                                    cmdU.ExecuteNonQuery();
                                }
                                catch (Exception x)
                                {
                                    // Phase-one failures are logged under "2". The count reached
                                    // so far decides the check below.
                                    cn.write_Log("tblBooking", "2", "***Error Found******" + x.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    connU.Close();
                                }
                            }
                            // TOP 1 makes Rows.Count at most 1, so one affected server row is
                            // enough to flag the booking.
                            if (intTransFun >= ds.Tables[0].Rows.Count)
                            {
                                // Phase two stages the booking in the local Z_Temp_tblBooking so
                                // the flag UPDATE can join on it.
                                using (SqlConnection connU = new SqlConnection(cn.getConnection()))
                                using (SqlCommand cmdU = new SqlCommand("", connU))
                                {
                                    try
                                    {
                                        connU.Open();
                                        cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmdU.CommandText = "DELETE FROM Z_Temp_tblBooking WHERE BranchId=@BranchId";
                                        cmdU.ExecuteNonQuery();
                                        using (SqlBulkCopy bulkInsert = new SqlBulkCopy(connU))
                                        {
                                            try
                                            {
                                                bulkInsert.BulkCopyTimeout = 60000;
                                                bulkInsert.DestinationTableName = "Z_Temp_tblBooking";
                                                bulkInsert.WriteToServer(ds.Tables[0]);
                                            }
                                            catch (Exception x)
                                            {
                                                // If this copy fails, the join finds nothing and the
                                                // booking stays pending.
                                                cn.write_Log("tblBooking", "3", "***Error Found******" + x.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                bulkInsert.Close();
                                            }
                                        }
                                        cmdU.CommandTimeout = 60000;
                                        // Matches the staged booking by Id and BranchId and sets
                                        // ServerUpdate1=1. The staging delete follows in the same
                                        // batch.
                                        strQry = "UPDATE d1 SET ServerUpdate1=1 FROM tblBooking d1 INNER JOIN Z_Temp_tblBooking d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                        strQry += " ;DELETE FROM Z_Temp_tblBooking WHERE BranchId=@BranchId";
                                        cmdU.CommandText = strQry;
                                        cmdU.ExecuteNonQuery();
                                    }
                                    catch (Exception x)
                                    {
                                        // The booking stays at ServerUpdate1=0 and is sent again
                                        // next tick. The server merge absorbs the repeat as an
                                        // update.
                                        cn.write_Log("tblBooking", "4", "***Error Found******" + x.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        connU.Close();
                                    }
                                }
                            }
                        }
                }
                strQry = null;
                // Restarts polling for the next pending booking.
                tmrtblBooking.Enabled = true;
            }
            catch (Exception x)
            {
                // Outer failures, such as the local SELECT, are logged under "5", and polling
                // continues.
                cn.write_Log("tblBooking", "5", "***Error Found******" + x.ToString() + "******Error Found***");
                tmrtblBooking.Enabled = true;
            }
        }

        #endregion

        #region "tmrtblClient"

        /// <summary>
        /// Loads strtblClient1, the column list, and strtblClient2, the UPDATE SET clause, from the
        /// first cell of the first two result sets of Set_XMLdata1_TypeIUD for tblClient.
        /// </summary>
        private void tmrtblClient_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (System.Data.DataSet ds = new System.Data.DataSet())
            {
                string strSQL = "EXEC Set_XMLdata1_TypeIUD 'tblClient'";
                if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                conn.Open();
                cmd.CommandText = strSQL;
                cmd.Connection = conn;
                da.SelectCommand = cmd;
                da.Fill(ds);
                conn.Close();
                // With no result set, both fields keep their earlier values. Tables[1] is read, so
                // two result sets are expected.
                if (ds.Tables.Count > 0)
                {
                    strtblClient1 = ds.Tables[0].Rows[0][0].ToString();
                    strtblClient2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }

        /// <summary>
        /// Two-phase sync of one tblClient row per tick, keyed by Id and BranchId, with log stage
        /// codes "1" to "5" as in the other handlers.
        /// </summary>
        private void tmrtblClient_Tick(Object sender, EventArgs e)
        {
            try
            {
                int intTransFun = 0;
                tmrtblClient.Enabled = false;
                string strQry = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (System.Data.DataSet ds = new System.Data.DataSet())
                {
                    // The lowest pending client Id for this branch goes first. strtblClient1 must
                    // match the staging table's column order.
                    strQry = "SELECT TOP 1 " + strtblClient1 + " FROM tblClient WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Open();
                    cmd.CommandText = strQry;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.Connection = conn;
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                    conn.Close();
                    if (ds.Tables.Count > 0)
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            using (SqlConnection connU = new SqlConnection(cn.getConnectionServerUpload()))
                            using (SqlCommand cmdU = new SqlCommand("", connU))
                            {
                                try
                                {
                                    connU.Open();
                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    // Only this branch's server staging rows are cleared, so each
                                    // pass merges just its own client.
                                    cmdU.CommandText = "DELETE FROM Z_Temp_tblClient WHERE BranchId=@BranchId";
                                    cmdU.ExecuteNonQuery();
                                    using (SqlBulkCopy bulkInsert = new SqlBulkCopy(connU))
                                    {
                                        try
                                        {
                                            bulkInsert.BulkCopyTimeout = 60000;
                                            bulkInsert.DestinationTableName = "Z_Temp_tblClient";
                                            // The positional bulk copy puts the client into
                                            // Z_Temp_tblClient on the server.
                                            bulkInsert.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception x)
                                        {
                                            cn.write_Log("tblClient", "1", "***Error Found******" + x.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            bulkInsert.Close();
                                        }
                                    }

                                    cmdU.CommandTimeout = 60;
                                    // Updates an existing server client with the same Id and
                                    // BranchId, using the SET clause in strtblClient2.
                                    strQry = "UPDATE d1 SET " + strtblClient2 + " FROM tblClient d1 INNER JOIN Z_Temp_tblClient d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                    cmdU.CommandText = strQry;
                                    intTransFun += cmdU.ExecuteNonQuery();

                                    // Inserts the client only when its key pair is absent, so a
                                    // row is counted once, either here or in the UPDATE.
                                    strQry = " INSERT INTO tblClient (" + strtblClient1 + ")";
                                    strQry += " SELECT " + strtblClient1;
                                    strQry += " FROM Z_Temp_tblClient tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM tblClient tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                    cmdU.CommandText = strQry;
                                    intTransFun += cmdU.ExecuteNonQuery();
                                    strQry = " ;DELETE FROM Z_Temp_tblClient WHERE BranchId=@BranchId";
                                    cmdU.CommandText = strQry;
                                    cmdU.ExecuteNonQuery();
                                }
                                catch (Exception x)
                                {
                                    cn.write_Log("tblClient", "2", "***Error Found******" + x.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    connU.Close();
                                }
                            }
                            // Example: one client read, UPDATE 1 and INSERT 0 give 1 >= 1, so the
                            // client is flagged. A failed merge leaves 0, and it is retried.
                            if (intTransFun >= ds.Tables[0].Rows.Count)
                            {
                                using (SqlConnection connU = new SqlConnection(cn.getConnection()))
                                using (SqlCommand cmdU = new SqlCommand("", connU))
                                {
                                    try
                                    {
                                        connU.Open();
                                        cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        // Local staging is cleared for this branch before the
                                        // copy, so the flag hits only the current client.
                                        cmdU.CommandText = "DELETE FROM Z_Temp_tblClient WHERE BranchId=@BranchId";
                                        cmdU.ExecuteNonQuery();
                                        using (SqlBulkCopy bulkInsert = new SqlBulkCopy(connU))
                                        {
                                            try
                                            {
                                                bulkInsert.BulkCopyTimeout = 60000;
                                                bulkInsert.DestinationTableName = "Z_Temp_tblClient";
                                                bulkInsert.WriteToServer(ds.Tables[0]);
                                            }
                                            catch (Exception x)
                                            {
                                                cn.write_Log("tblClient", "3", "***Error Found******" + x.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                bulkInsert.Close();
                                            }
                                        }
                                        cmdU.CommandTimeout = 60000;
                                        // Flags the staged client as sent so the next SELECT skips
                                        // it, then clears local staging.
                                        strQry = "UPDATE d1 SET ServerUpdate1=1 FROM tblClient d1 INNER JOIN Z_Temp_tblClient d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                        strQry += " ;DELETE FROM Z_Temp_tblClient WHERE BranchId=@BranchId";
                                        cmdU.CommandText = strQry;
                                        cmdU.ExecuteNonQuery();
                                    }
                                    catch (Exception x)
                                    {
                                        cn.write_Log("tblClient", "4", "***Error Found******" + x.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        connU.Close();
                                    }
                                }
                            }
                        }
                }
                strQry = null;
                // Re-enabling here lets the next pending client be picked up.
                tmrtblClient.Enabled = true;
            }
            catch (Exception x)
            {
                // Logged under "5". The timer restarts so a single failure does not stop client
                // syncing.
                cn.write_Log("tblClient", "5", "***Error Found******" + x.ToString() + "******Error Found***");
                tmrtblClient.Enabled = true;
            }
        }

        #endregion

        #region "tmrtblClientRenew"

        /// <summary>
        /// Fills strtblClientRenew1 and strtblClientRenew2 from Set_XMLdata1_TypeIUD for
        /// tblClientRenew. The tick builds its SELECT, INSERT and UPDATE from these two strings.
        /// </summary>
        private void tmrtblClientRenew_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (System.Data.DataSet ds = new System.Data.DataSet())
            {
                string strSQL = "EXEC Set_XMLdata1_TypeIUD 'tblClientRenew'";
                if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                conn.Open();
                cmd.CommandText = strSQL;
                cmd.Connection = conn;
                da.SelectCommand = cmd;
                da.Fill(ds);
                conn.Close();
                // If the procedure returns no tables, the fields are left unchanged.
                if (ds.Tables.Count > 0)
                {
                    strtblClientRenew1 = ds.Tables[0].Rows[0][0].ToString();
                    strtblClientRenew2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }

        /// <summary>
        /// Two-phase sync of one tblClientRenew row per tick, keyed by Id and BranchId. Logs carry
        /// the table name and stage codes "1" to "5".
        /// </summary>
        private void tmrtblClientRenew_Tick(Object sender, EventArgs e)
        {
            try
            {
                int intTransFun = 0;
                tmrtblClientRenew.Enabled = false;
                string strQry = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (System.Data.DataSet ds = new System.Data.DataSet())
                {
                    // The lowest pending Id is taken first, with columns in the order the staging
                    // table expects.
                    strQry = "SELECT TOP 1 " + strtblClientRenew1 + " FROM tblClientRenew WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                    if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                    conn.Open();
                    cmd.CommandText = strQry;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    cmd.Connection = conn;
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                    conn.Close();
                    if (ds.Tables.Count > 0)
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            using (SqlConnection connU = new SqlConnection(cn.getConnectionServerUpload()))
                            using (SqlCommand cmdU = new SqlCommand("", connU))
                            {
                                try
                                {
                                    connU.Open();
                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    // Clears this branch's server staging rows before the single
                                    // row is copied in.
                                    cmdU.CommandText = "DELETE FROM Z_Temp_tblClientRenew WHERE BranchId=@BranchId";
                                    cmdU.ExecuteNonQuery();
                                    using (SqlBulkCopy bulkInsert = new SqlBulkCopy(connU))
                                    {
                                        try
                                        {
                                            bulkInsert.BulkCopyTimeout = 60000;
                                            bulkInsert.DestinationTableName = "Z_Temp_tblClientRenew";
                                            bulkInsert.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception x)
                                        {
                                            // After a failed copy, the merge counts 0 and the
                                            // renewal row stays pending.
                                            cn.write_Log("tblClientRenew", "1", "***Error Found******" + x.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            bulkInsert.Close();
                                        }
                                    }

                                    cmdU.CommandTimeout = 60;
                                    // Updates the matching server renewal row using the SET clause
                                    // from strtblClientRenew2.
                                    strQry = "UPDATE d1 SET " + strtblClientRenew2 + " FROM tblClientRenew d1 INNER JOIN Z_Temp_tblClientRenew d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                    cmdU.CommandText = strQry;
                                    intTransFun += cmdU.ExecuteNonQuery();

                                    // Inserts the renewal only if no server row has the same Id
                                    // and BranchId.
                                    strQry = " INSERT INTO tblClientRenew (" + strtblClientRenew1 + ")";
                                    strQry += " SELECT " + strtblClientRenew1;
                                    strQry += " FROM Z_Temp_tblClientRenew tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM tblClientRenew tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                    cmdU.CommandText = strQry;
                                    intTransFun += cmdU.ExecuteNonQuery();
                                    strQry = " ;DELETE FROM Z_Temp_tblClientRenew WHERE BranchId=@BranchId";
                                    cmdU.CommandText = strQry;
                                    cmdU.ExecuteNonQuery();
                                }
                                catch (Exception x)
                                {
                                    cn.write_Log("tblClientRenew", "2", "***Error Found******" + x.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    connU.Close();
                                }
                            }
                            // The local flag runs only if the server UPDATE and INSERT together
                            // affected at least the one row read.
                            if (intTransFun >= ds.Tables[0].Rows.Count)
                            {
                                using (SqlConnection connU = new SqlConnection(cn.getConnection()))
                                using (SqlCommand cmdU = new SqlCommand("", connU))
                                {
                                    try
                                    {
                                        connU.Open();
                                        cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        // Stages the renewal locally so the flag UPDATE can join
                                        // on its key.
                                        cmdU.CommandText = "DELETE FROM Z_Temp_tblClientRenew WHERE BranchId=@BranchId";
                                        cmdU.ExecuteNonQuery();
                                        using (SqlBulkCopy bulkInsert = new SqlBulkCopy(connU))
                                        {
                                            try
                                            {
                                                bulkInsert.BulkCopyTimeout = 60000;
                                                bulkInsert.DestinationTableName = "Z_Temp_tblClientRenew";
                                                bulkInsert.WriteToServer(ds.Tables[0]);
                                            }
                                            catch (Exception x)
                                            {
                                                cn.write_Log("tblClientRenew", "3", "***Error Found******" + x.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                bulkInsert.Close();
                                            }
                                        }
                                        cmdU.CommandTimeout = 60000;
                                        // Sets ServerUpdate1=1 on the staged renewal and clears
                                        // local staging in one batch.
                                        strQry = "UPDATE d1 SET ServerUpdate1=1 FROM tblClientRenew d1 INNER JOIN Z_Temp_tblClientRenew d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                        strQry += " ;DELETE FROM Z_Temp_tblClientRenew WHERE BranchId=@BranchId";
                                        cmdU.CommandText = strQry;
                                        cmdU.ExecuteNonQuery();
                                    }
                                    catch (Exception x)
                                    {
                                        // On failure the renewal remains pending and is merged
                                        // again on the next tick without creating a duplicate.
                                        cn.write_Log("tblClientRenew", "4", "***Error Found******" + x.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        connU.Close();
                                    }
                                }
                            }
                        }
                }
                strQry = null;
                // Restarts the timer after a completed pass.
                tmrtblClientRenew.Enabled = true;
            }
            catch (Exception x)
            {
                // Outer failures are logged under "5", and the timer is restarted.
                cn.write_Log("tblClientRenew", "5", "***Error Found******" + x.ToString() + "******Error Found***");
                tmrtblClientRenew.Enabled = true;
            }
        }

        #endregion

        #region "tmrTBLFieldSetting"

        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for TBLFieldSetting and stores the first cell of the first two
        /// result sets in strTBLFieldSetting1 and strTBLFieldSetting2, the same way as the other
        /// _Get methods.
        /// </summary>
        private void tmrTBLFieldSetting_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (System.Data.DataSet ds = new System.Data.DataSet())
            {
                string strSQL = "EXEC Set_XMLdata1_TypeIUD 'TBLFieldSetting'";
                if (conn.State == System.Data.ConnectionState.Open) conn.Close();
                conn.Open();
                cmd.CommandText = strSQL;
                cmd.Connection = conn;
                da.SelectCommand = cmd;
                da.Fill(ds);
                conn.Close();
                // With no result set, both strings keep their prior values. Otherwise two result
                // sets, each with a row, are expected.
                if (ds.Tables.Count > 0)
                {
                    strTBLFieldSetting1 = ds.Tables[0].Rows[0][0].ToString();
                    strTBLFieldSetting2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        #endregion

    }
}
