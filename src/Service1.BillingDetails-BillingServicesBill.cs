/*
 * Copies billing rows from the local database to an upload server, one row per table on each timer
 * tick, with the same pattern repeated for several billing tables. Each *_Get method runs
 * Set_XMLdata1_TypeIUD with a table name and keeps two SQL fragments from its result: a column
 * list in the ...1 field and a SET assignment list in the ...2 field. The matching tick handler
 * builds its statements from those fields, so the _Get call has to run before that table's ticks
 * can do useful work. A tick stages the oldest pending local row in a Z_Temp_ table on the upload
 * connection, updates or inserts it there, and counts the changed rows. Only when that count
 * reaches the number of rows read is the row staged locally and flagged ServerUpdate1=1, so an
 * upload that fails leaves the row pending for the next tick.
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Timers;
using System.Web.Mail;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Loads the two SQL fragments that tmrBillingDetails_Tick pastes into its statements: the
        /// procedure's first result set gives the column list kept in strBillingDetails1, and its
        /// second gives the SET list kept in strBillingDetails2. There is no try block here, so any
        /// database error goes back to the caller and the fields keep their earlier values.
        /// </summary>
        private void tmrBillingDetails_Get()
        {
            // this.cn is the class member; inside these using blocks the bare name cn means the
            // local SqlConnection, which hides that member, so this.cn is written out wherever the
            // member is meant.
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The single argument names the table whose fragments are wanted; each
                            // _Get method in this class calls the same procedure with a different
                            // billing table name.
                            string strQuery ="EXEC Set_XMLdata1_TypeIUD 'BillingDetails'";
                            if (cn.State == ConnectionState.Open)
                                cn.Close();
                            cn.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            // Fill adds one DataTable per result set the procedure returns, in
                            // order, so Tables[0] and Tables[1] below are its first and second
                            // result sets.
                            da.Fill(ds);
                            cn.Close();

                            // Only the table count is checked. The code expects at least two
                            // result sets, each with at least one row, and reads only the first
                            // cell of each. With a single result set, Tables[1] throws. With none,
                            // both fields keep whatever they held before.
                            if (ds.Tables.Count > 0)
                            {
                                // strBillingDetails1 is pasted after SELECT on the local table and
                                // inside both the INSERT column list and its SELECT on the server,
                                // so it must be a comma-separated column list valid for
                                // BillingDetails and Z_Temp_BillingDetails alike.
                                strBillingDetails1 = ds.Tables[0].Rows[0][0].ToString();
                                // strBillingDetails2 is placed right after UPDATE d1 SET in the
                                // tick, so it must be assignment text that is valid with d1 as
                                // BillingDetails and d2 as Z_Temp_BillingDetails.
                                strBillingDetails2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Pushes one pending BillingDetails row per tick. The row is read locally, merged on the
        /// upload server through Z_Temp_BillingDetails, and then flagged ServerUpdate1=1 locally
        /// only if the server reported enough changed rows. Example: if the server lacks the row
        /// read, UPDATE returns 0 and INSERT returns 1, so intCount is 1. That matches the one row
        /// read, and the row is flagged.
        /// </summary>
        private void tmrBillingDetails_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is switched off first so that no further tick starts while this one is
                // still working. Both exit paths switch it back on: the end of the try block and
                // the outer catch.
                tmrBillingDetails.Enabled = false;
                // intCount adds up the rows changed by the server UPDATE and INSERT, and later
                // decides whether the local row is flagged as uploaded.
                int intCount = 0;
                string strQuery = "";
                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY ID takes one row per tick: the pending row
                                // (ServerUpdate1=0) with the lowest ID for this branch. Later rows
                                // wait until this one is flagged. The column list is joined in as
                                // text, so tmrBillingDetails_Get must have filled it.
                                // Concatenating a null or empty string adds nothing, the statement
                                // then has no columns, the server rejects it, and the error ends
                                // up in the outer catch as step 5.
                                strQuery = "SELECT TOP 1 " + strBillingDetails1 + " FROM BillingDetails WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";

                                if (cn.State == ConnectionState.Open)
                                    cn.Close();
                                cn.Open();
                                cmd.CommandText = strQuery;
                                // The branch is bound as a parameter, while the column list is
                                // not. PageBase.BranchId limits the rows read to the current
                                // branch.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                // The connection is already open, so Fill leaves it open and it is
                                // closed on the next line. The DataTable filled here is the one
                                // bulk-copied twice below.
                                da.Fill(ds);
                                cn.Close();

                                // With no result set or no rows, nothing is pending for this
                                // branch. The tick then goes straight to re-enabling the timer,
                                // and intCount stays 0 without being used.
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // The connection string from getConnectionServerUpload is
                                        // used here, so the staging, UPDATE, INSERT and DELETE in
                                        // this block all run against the receiving server rather
                                        // than the local database the row came from.
                                        using (SqlConnection cn1 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    // The parameter is added once and stays in
                                                    // cmd1.Parameters while CommandText is replaced.
                                                    // Every later statement on cmd1 that names @BranchId
                                                    // therefore gets the same value without being added
                                                    // again.
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // This branch's staging rows are cleared first so
                                                    // that the joins below see only the row just read,
                                                    // not rows left behind by an earlier tick that
                                                    // stopped part way.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_BillingDetails WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is in seconds. No column mappings
                                                            // are set, so SqlBulkCopy matches the DataTable's
                                                            // columns to Z_Temp_BillingDetails by position. The
                                                            // order of columns in strBillingDetails1 must
                                                            // therefore line up with that table's column order.
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_BillingDetails";
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A bulk copy failure is logged as step 1 and not
                                                            // rethrown. The UPDATE and INSERT then find nothing
                                                            // staged and each add 0 to intCount, so the local
                                                            // row stays pending for a later tick.
                                                            this.cn.write_Log("BillingDetails", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }

                                                    // CommandTimeout is in seconds, so each remaining
                                                    // server statement in this block gets one minute.
                                                    cmd1.CommandTimeout = 60;
                                                    // Updates the server's existing copy of the staged
                                                    // row, matched on ID and BranchId. ExecuteNonQuery
                                                    // returns the number of rows changed: 1 when the
                                                    // server already has that one row, and 0 when it
                                                    // does not.
                                                    strQuery = "UPDATE d1 SET " + strBillingDetails2 + " FROM BillingDetails d1 INNER JOIN Z_Temp_BillingDetails d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strQuery;
                                                    intCount += cmd1.ExecuteNonQuery();

                                                    // Inserts only the staged rows that have no ID and
                                                    // BranchId match on the server. Together with the
                                                    // UPDATE above, each staged row is either updated or
                                                    // inserted. With one row staged, intCount ends at 1
                                                    // whether the row was new on the server or already
                                                    // there.
                                                    strQuery = " INSERT INTO BillingDetails (" + strBillingDetails1 + ")";
                                                    strQuery = strQuery + " SELECT " + strBillingDetails1;
                                                    strQuery = strQuery + " FROM Z_Temp_BillingDetails tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM BillingDetails tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strQuery;
                                                    intCount += cmd1.ExecuteNonQuery();

                                                    // Empties the server staging rows for this branch
                                                    // once the merge is done. Its row count is not added
                                                    // to intCount.
                                                    strQuery = " ;DELETE FROM Z_Temp_BillingDetails WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Any other server-side failure, such as the
                                                    // connection not opening or the UPDATE or INSERT
                                                    // raising an error, is logged as step 2. intCount
                                                    // keeps whatever was added before the failure, and
                                                    // the flow continues to the check below.
                                                    this.cn.write_Log("BillingDetails", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn1.Close();
                                                }
                                            }
                                        }
                                        // The row is flagged only when the server reported at
                                        // least as many changed rows as were read. Example: 1 row
                                        // read, an UPDATE of 0, then a failing INSERT leaves
                                        // intCount at 0. Since 0 >= 1 is false, nothing is flagged
                                        // and the same row is sent again on the next tick.
                                        if (intCount >= ds.Tables[0].Rows.Count)
                                        {
                                            // This block returns to the local database through
                                            // getConnection. It copies the same DataTable into the
                                            // local Z_Temp_BillingDetails table so that the UPDATE
                                            // below can find the row to flag by joining on it.
                                            using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                                {
                                                    try
                                                    {
                                                        cn1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // As on the server, this branch's local staging rows
                                                        // are cleared first so the flag is set only on the
                                                        // row just uploaded.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_BillingDetails WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cn1))
                                                        {
                                                            try
                                                            {
                                                                sqlBulk.BulkCopyTimeout = 60000;
                                                                sqlBulk.DestinationTableName = "Z_Temp_BillingDetails";
                                                                sqlBulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // If this bulk copy fails, it is logged as step 3.
                                                                // The UPDATE then matches no staged row, nothing is
                                                                // flagged, and the row is uploaded again on the next
                                                                // tick.
                                                                this.cn.write_Log("BillingDetails", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlBulk.Close();
                                                            }
                                                        }

                                                        // This local timeout is 60000 seconds, unlike the 60
                                                        // seconds used for the server statements.
                                                        cmd1.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on the local rows that match
                                                        // staged rows on ID and BranchId. The DELETE added
                                                        // to the same batch then empties this branch's
                                                        // staging rows. Once flagged, the row no longer
                                                        // meets ServerUpdate1=0, so the next tick's SELECT
                                                        // TOP 1 moves on to the next ID.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM BillingDetails d1 INNER JOIN Z_Temp_BillingDetails d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                        strQuery = strQuery + " ;DELETE FROM Z_Temp_BillingDetails WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strQuery;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A local failure is logged as step 4, and the row
                                                        // stays ServerUpdate1=0. On the next tick the server
                                                        // UPDATE matches the copy already there, so
                                                        // resending rewrites that row instead of inserting a
                                                        // second one.
                                                        this.cn.write_Log("BillingDetails", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cn1.Close();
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
                strQuery = null;
                // Switching the timer back on lets the next tick pick up the next pending row.
                tmrBillingDetails.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 covers errors outside the inner try blocks, mainly opening the local
                // connection and running the SELECT. The timer is re-enabled here too, so one
                // failed tick does not stop later ones.
                this.cn.write_Log("BillingDetails", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrBillingDetails.Enabled = true;
            }
        }
        /// <summary>
        /// Same steps as tmrBillingDetails_Get, for the BillingService table. Its two result sets
        /// fill strBillingService1 (the column list) and strBillingService2 (the SET list) used by
        /// tmrBillingService_Tick.
        /// </summary>
        private void tmrBillingService_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'BillingService'";
                            if (cn.State == ConnectionState.Open)
                                cn.Close();
                            cn.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();

                            // Reading Rows[0] of both tables assumes each result set has a row. An
                            // empty result set throws here, and with no catch in this method the
                            // exception goes to the caller.
                            if (ds.Tables.Count > 0)
                            {
                                strBillingService1 = ds.Tables[0].Rows[0][0].ToString();
                                strBillingService2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends pending BillingService rows to the upload server one per tick. It uses the same
        /// two phases, the same intCount check and the same step codes 1 to 5 as
        /// tmrBillingDetails_Tick. Only the table names and the fragment fields differ.
        /// </summary>
        private void tmrBillingService_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is off for the whole run and switched back on in both the normal and
                // the catch path below.
                tmrBillingService.Enabled = false;
                int intCount = 0;
                string strQuery = "";
                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // BillingService rows are also taken lowest ID first, one per
                                // tick. strBillingService1 decides which columns are read here,
                                // bulk-copied and later inserted on the server.
                                strQuery = "SELECT TOP 1 " + strBillingService1 + " FROM BillingService WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (cn.State == ConnectionState.Open)
                                    cn.Close();
                                cn.Open();
                                cmd.CommandText = strQuery;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                       // The staging and the merge for BillingService take place
                                       // on the upload server connection. The local flagging
                                       // happens further down on the getConnection one.
                                       using (SqlConnection cn1 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Removing this branch's old staging rows keeps the
                                                    // UPDATE and INSERT join limited to the row read on
                                                    // this tick.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_BillingService WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_BillingService";
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If the DataTable's columns do not match
                                                            // Z_Temp_BillingService by position, the bulk copy
                                                            // fails and is logged as step 1. The merge that
                                                            // follows then finds nothing staged and adds 0 to
                                                            // intCount.
                                                            this.cn.write_Log("BillingService", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60;
                                                    // strBillingService2 supplies the assignments after
                                                    // SET. The join on ID and BranchId, together with
                                                    // the WHERE on @BranchId, limits them to this
                                                    // branch's staged row.
                                                    strQuery = "UPDATE d1 SET " + strBillingService2 + " FROM BillingService d1 INNER JOIN Z_Temp_BillingService d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strQuery;
                                                    intCount += cmd1.ExecuteNonQuery();

                                                    strQuery = " INSERT INTO BillingService (" + strBillingService1 + ")";
                                                    strQuery = strQuery + " SELECT " + strBillingService1;
                                                    // NOT EXISTS skips staged rows whose ID and BranchId
                                                    // are already on the server. A row updated just
                                                    // above is therefore not inserted a second time.
                                                    strQuery = strQuery + " FROM Z_Temp_BillingService tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM BillingService tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strQuery;
                                                    intCount += cmd1.ExecuteNonQuery();

                                                    strQuery = " ;DELETE FROM Z_Temp_BillingService WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.cn.write_Log("BillingService", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn1.Close();
                                                }
                                            }
                                        }
                                        // If both the UPDATE and the INSERT affected 0 rows, for
                                        // example because the bulk copy failed and staging stayed
                                        // empty, then 0 >= 1 fails. The whole local flagging block
                                        // is skipped, and the row remains pending.
                                        if (intCount >= ds.Tables[0].Rows.Count)
                                        {
                                            // The local database gets its own copy of the staged
                                            // row so that the flag UPDATE can join on it.
                                            using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                                {
                                                    try
                                                    {
                                                        cn1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_BillingService WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cn1))
                                                        {
                                                            try
                                                            {
                                                                sqlBulk.BulkCopyTimeout = 60000;
                                                                sqlBulk.DestinationTableName = "Z_Temp_BillingService";
                                                                sqlBulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                this.cn.write_Log("BillingService", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlBulk.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;
                                                        // Flags matching local BillingService rows as
                                                        // uploaded and clears this branch's local staging
                                                        // rows in one batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM BillingService d1 INNER JOIN Z_Temp_BillingService d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                        strQuery = strQuery + " ;DELETE FROM Z_Temp_BillingService WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strQuery;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged as step 4. The row stays pending, and
                                                        // resending it later updates the existing server
                                                        // copy.
                                                        this.cn.write_Log("BillingService", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cn1.Close();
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
                strQuery = null;
                tmrBillingService.Enabled = true;
            }
            catch (Exception ex)
            {
                // Errors from the local SELECT or the first connection arrive here as step 5, and
                // the timer is still re-enabled.
                this.cn.write_Log("BillingService", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrBillingService.Enabled = true;
            }
        }
        /// <summary>
        /// Loads strBillingServiceBill1 (column list) and strBillingServiceBill2 (SET list) for the
        /// BillingServiceBill table from the procedure's first and second result sets.
        /// </summary>
        private void tmrBillingServiceBill_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'BillingServiceBill'";
                            if (cn.State == ConnectionState.Open)
                                cn.Close();
                            cn.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();

                            // As in the other _Get methods, a missing second result set or an
                            // empty one throws, and no result set at all leaves both fields
                            // unchanged.
                            if (ds.Tables.Count > 0)
                            {
                                strBillingServiceBill1 = ds.Tables[0].Rows[0][0].ToString();
                                strBillingServiceBill2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works like the other tick handlers but uses a different key: BillingServiceBill rows are
        /// ordered and matched on BSBId and BranchId rather than ID.
        /// </summary>
        private void tmrBillingServiceBill_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBillingServiceBill.Enabled = false;
                int intCount = 0;
                string strQuery = "";
                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // ORDER BY BSBId picks the pending row with the lowest BSBId. The
                                // later joins read BSBId from the staged copy, so
                                // strBillingServiceBill1 has to carry that column into
                                // Z_Temp_BillingServiceBill.
                                strQuery = "SELECT TOP 1 " + strBillingServiceBill1 + " FROM BillingServiceBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY BSBId";
                                if (cn.State == ConnectionState.Open)
                                    cn.Close();
                                cn.Open();
                                cmd.CommandText = strQuery;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                       using (SqlConnection cn1 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    // One parameter serves the staging DELETE, the
                                                    // UPDATE filter, the INSERT filter and the final
                                                    // DELETE that follow on cmd1.
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_BillingServiceBill WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_BillingServiceBill";
                                                            // The single fetched row is copied into the server
                                                            // staging table by column position, and any error is
                                                            // logged as step 1.
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.cn.write_Log("BillingServiceBill", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60;
                                                    // Matches the server copy on BSBId and BranchId. The
                                                    // rows changed, 1 if that row is there and 0 if not,
                                                    // count toward intCount.
                                                    strQuery = "UPDATE d1 SET " + strBillingServiceBill2 + " FROM BillingServiceBill d1 INNER JOIN Z_Temp_BillingServiceBill d2 ON d1.BSBId=d2.BSBId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strQuery;
                                                    intCount += cmd1.ExecuteNonQuery();

                                                    strQuery = " INSERT INTO BillingServiceBill (" + strBillingServiceBill1 + ")";
                                                    strQuery = strQuery + " SELECT " + strBillingServiceBill1;
                                                    // Inserts the staged row only when no server row
                                                    // shares its BSBId and BranchId, so across the
                                                    // UPDATE and this INSERT the one staged row adds
                                                    // exactly 1 to intCount when both succeed.
                                                    strQuery = strQuery + " FROM Z_Temp_BillingServiceBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT BSBId,BranchId FROM BillingServiceBill tbl WHERE tbl.BSBId=tb.BSBId AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strQuery;
                                                    intCount += cmd1.ExecuteNonQuery();

                                                    strQuery = " ;DELETE FROM Z_Temp_BillingServiceBill WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.cn.write_Log("BillingServiceBill", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn1.Close();
                                                }
                                            }
                                        }
                                        // Example: if the server UPDATE returned 1, the INSERT
                                        // returned 0, and 1 row was read, then 1 >= 1 holds and
                                        // the row is flagged locally.
                                        if (intCount >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                                {
                                                    try
                                                    {
                                                        cn1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_BillingServiceBill WHERE BranchId=@BranchId";
                                                        // The local staging rows for this branch are cleared
                                                        // so that the flag UPDATE joins only with the row
                                                        // copied next.
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cn1))
                                                        {
                                                            try
                                                            {
                                                                sqlBulk.BulkCopyTimeout = 60000;
                                                                sqlBulk.DestinationTableName = "Z_Temp_BillingServiceBill";
                                                                sqlBulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                this.cn.write_Log("BillingServiceBill", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlBulk.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on the local row matched by
                                                        // BSBId and BranchId and empties this branch's local
                                                        // staging rows. The next tick then reads the next
                                                        // BSBId.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM BillingServiceBill d1 INNER JOIN Z_Temp_BillingServiceBill d2 ON d1.BSBId=d2.BSBId AND d1.BranchId=d2.BranchId;";
                                                        strQuery = strQuery + " ;DELETE FROM Z_Temp_BillingServiceBill WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strQuery;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        this.cn.write_Log("BillingServiceBill", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cn1.Close();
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
                strQuery = null;
                tmrBillingServiceBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 for BillingServiceBill. Re-enabling the timer here keeps the handler
                // running after a failed tick.
                this.cn.write_Log("BillingServiceBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrBillingServiceBill.Enabled = true;
            }
        }
        /// <summary>
        /// Loads strBillingServices1 and strBillingServices2 for the BillingServices table. Note
        /// that this name differs from BillingService by a trailing s, and each has its own fields
        /// and procedure argument.
        /// </summary>
        private void tmrBillingServices_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'BillingServices'";
                            if (cn.State == ConnectionState.Open)
                                cn.Close();
                            cn.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                strBillingServices1 = ds.Tables[0].Rows[0][0].ToString();
                                strBillingServices2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uploads pending BillingServices rows one per tick, using the same staged
        /// update-or-insert on the server and the same local flagging on ID and BranchId as
        /// tmrBillingDetails_Tick.
        /// </summary>
        private void tmrBillingServices_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBillingServices.Enabled = false;
                int intCount = 0;
                string strQuery = "";
                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Reads the lowest-ID row with ServerUpdate1=0 for this branch,
                                // using the columns named in strBillingServices1.
                                strQuery = "SELECT TOP 1 " + strBillingServices1 + " FROM BillingServices WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";

                                if (cn.State == ConnectionState.Open)
                                    cn.Close();
                                cn.Open();
                                cmd.CommandText = strQuery;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Everything up to the closing finally runs on the upload
                                        // server, and each failure inside is logged as step 1 or
                                        // step 2.
                                        using (SqlConnection cn1 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // The staging table is emptied for this branch
                                                    // before the bulk copy, so the merge below works on
                                                    // this tick's row only.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_BillingServices WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_BillingServices";
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.cn.write_Log("BillingServices", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60;
                                                    // strBillingServices2 is inserted after SET.
                                                    // ExecuteNonQuery adds 1 to intCount when the server
                                                    // already holds the row and 0 when it does not.
                                                    strQuery = "UPDATE d1 SET " + strBillingServices2 + " FROM BillingServices d1 INNER JOIN Z_Temp_BillingServices d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strQuery;
                                                    intCount += cmd1.ExecuteNonQuery();

                                                    strQuery = " INSERT INTO BillingServices (" + strBillingServices1 + ")";
                                                    strQuery = strQuery + " SELECT " + strBillingServices1;
                                                    // Adds the row on the server when no row with the
                                                    // same ID and BranchId exists there, adding 1 to
                                                    // intCount in that case.
                                                    strQuery = strQuery + " FROM Z_Temp_BillingServices tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM BillingServices tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strQuery;
                                                    intCount += cmd1.ExecuteNonQuery();

                                                    strQuery = " ;DELETE FROM Z_Temp_BillingServices WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.cn.write_Log("BillingServices", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn1.Close();
                                                }
                                            }
                                        }
                                        // The check uses >= rather than ==, so a count higher than
                                        // the rows read, such as 2 from an UPDATE that matched two
                                        // server rows sharing the ID and BranchId, still leads to
                                        // flagging.
                                        if (intCount >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                                {
                                                    try
                                                    {
                                                        cn1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        // Local staging is cleared first so that only the
                                                        // row just uploaded gets flagged.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_BillingServices WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cn1))
                                                        {
                                                            try
                                                            {
                                                                sqlBulk.BulkCopyTimeout = 60000;
                                                                sqlBulk.DestinationTableName = "Z_Temp_BillingServices";
                                                                sqlBulk.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                this.cn.write_Log("BillingServices", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sqlBulk.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;
                                                        // Flags the uploaded BillingServices row locally and
                                                        // empties this branch's local staging rows in a
                                                        // single batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM BillingServices d1 INNER JOIN Z_Temp_BillingServices d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                        strQuery = strQuery + " ;DELETE FROM Z_Temp_BillingServices WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strQuery;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A local failure leaves the row pending, and it is
                                                        // sent again on the next tick.
                                                        this.cn.write_Log("BillingServices", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cn1.Close();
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
                strQuery = null;
                tmrBillingServices.Enabled = true;
            }
            catch (Exception ex)
            {
                this.cn.write_Log("BillingServices", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Re-enabled here as well, so an error anywhere in this handler does not leave its
                // timer switched off.
                tmrBillingServices.Enabled = true;
            }
        }
        /// <summary>
        /// Loads strBillingServicesBill1 and strBillingServicesBill2 for the BillingServicesBill
        /// table, following the same steps as the other _Get methods.
        /// </summary>
        private void tmrBillingServicesBill_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'BillingServicesBill'";
                            if (cn.State == ConnectionState.Open)
                                cn.Close();
                            cn.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();

                            // Only the table count is checked. The code expects two result sets
                            // with a row in each, and reads the first cell of each into the fields
                            // below.
                            if (ds.Tables.Count > 0)
                            {
                                strBillingServicesBill1 = ds.Tables[0].Rows[0][0].ToString();
                                strBillingServicesBill2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
    }
}
