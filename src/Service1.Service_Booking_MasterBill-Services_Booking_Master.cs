/*
 * Copies rows, one per timer tick, from four local tables to an upload server, and then flags each
 * copied row locally as sent. The four tables are Service_Booking_MasterBill,
 * Service_Booking_Transaction, Service_Booking_TransactionBill and Services_Booking_Master. Each
 * table has a Get method and a Tick handler. The Get method runs Set_XMLdata1_TypeIUD to fill two
 * shared string fields: a column list and an UPDATE SET list. The Tick handler builds its SQL from
 * those fields, so the Get method has to run first. The Tick handler reads the oldest row with
 * ServerUpdate1=0 for PageBase.BranchId. It bulk-copies that row into a Z_Temp staging table on
 * the server, merges it into the real table with an UPDATE plus an INSERT ... NOT EXISTS, and then
 * repeats the staging step locally to set ServerUpdate1=1. Errors go to cn.write_Log with the
 * table name and a step code from 1 to 5.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using System.Data;
using System.Data.SqlClient;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region "Update BillBooking Data To Server"

        /// <summary>
        /// Fills strService_Booking_MasterBill1 and strService_Booking_MasterBill2 from the local
        /// database. The first cell of result set 0 is used as the column list in the tick's SELECT
        /// and INSERT. The first cell of result set 1 is spliced in after UPDATE ... SET. If the
        /// reply has no result sets, both fields keep their earlier values. Exceptions from opening
        /// or filling are not caught here and go to the caller.
        /// </summary>
        private void tmrService_Booking_MasterBill_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is the procedure's only argument. All four Get
                            // methods in this file call the same procedure with a different name.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'Service_Booking_MasterBill'";
                            if (cn1.State == ConnectionState.Open) cn1.Close();
                            cn1.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = cn1;
                            da.SelectCommand = cmd;
                            // Fill adds one DataTable per result set, in the order they arrive,
                            // which is why table 0 and table 1 line up with the two fields.
                            da.Fill(ds);
                            cn1.Close();
                            // Only the table count is checked before reading table 1 and row 0
                            // directly. A reply with a single result set, or with an empty one,
                            // throws IndexOutOfRangeException to the caller.
                            if (ds.Tables.Count > 0)
                            {
                                strService_Booking_MasterBill1 = ds.Tables[0].Rows[0][0].ToString();
                                strService_Booking_MasterBill2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs one sync pass for Service_Booking_MasterBill. It reads one unsent local row, stages
        /// it on the server and merges it into the server table. If the server changes account for
        /// the row, it stages the row again locally to flag it as sent. Each stage has its own
        /// try/catch, so a failure is logged and the pass goes on to the next check.
        /// </summary>
        private void tmrService_Booking_MasterBill_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is turned off first so that no second tick starts this cycle while the
                // pass is still running. Both the normal end and the outer catch turn it back on,
                // so a failure delays the next attempt but does not stop the cycle.
                tmrService_Booking_MasterBill.Enabled = false;
                // irow adds up the rows changed by the server UPDATE and INSERT, and it alone
                // decides whether the local row gets flagged. It stays 0 if the server stage fails
                // before either statement completes.
                int irow = 0;
                string strSql = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY Booking_idBill moves at most one unsent row
                                // per tick, lowest key first. The column order from the Get method
                                // must match Z_Temp_Service_Booking_MasterBill, because the bulk
                                // copy below has no column mappings and so matches columns by
                                // position.
                                strSql = "SELECT TOP 1 " + strService_Booking_MasterBill1 + " FROM Service_Booking_MasterBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Booking_idBill";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cmd.CommandText = strSql;
                                cmd.Connection = cn1;
                                // Only the branch id goes in as a parameter. The column list is
                                // joined into the text as it is.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                // The connection is released before any upload. The fetched row
                                // stays in ds and is reused for both bulk copies below.
                                cn1.Close();
                                // If nothing is pending for this branch, the pass skips straight
                                // to turning the timer back on.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // This connection uses getConnectionServerUpload, so the
                                    // DELETE, bulk copy, UPDATE and INSERT in this block all run
                                    // against the upload server, not the local database.
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdAdmin = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                // This one parameter stays on the command and serves
                                                // every statement below that mentions @BranchId. The
                                                // UPDATE and INSERT also use it.
                                                cmdAdmin.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                //DELETE PREVIOUS DATA
                                                cmdAdmin.CommandText = "DELETE FROM Z_Temp_Service_Booking_MasterBill WHERE BranchId=@BranchId";
                                                // This branch's staging rows are cleared first so
                                                // the merge below sees only this pass's row. Without
                                                // it, rows left by an earlier pass that stopped
                                                // midway would be merged again.
                                                cmdAdmin.ExecuteNonQuery();
                                                //UPDATE IN TEMP TABLE
                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_Service_Booking_MasterBill";
                                                        // The fetched row is written into staging. If this
                                                        // fails, the error is logged with step code "1" and
                                                        // execution continues. Staging is then empty for
                                                        // this branch, so the UPDATE and INSERT each change
                                                        // 0 rows, irow stays 0 and the local row is retried
                                                        // on a later tick.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("Service_Booking_MasterBill", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        // Only the bulk copy is closed here. cn2 stays open
                                                        // for the statements that follow on cmdAdmin.
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                // This timeout applies to every statement still to
                                                // run on cmdAdmin: the UPDATE, the INSERT and the
                                                // last DELETE.
                                                cmdAdmin.CommandTimeout = 60;
                                                //************************UPDATE IN ORIGINAL TABLE *******************
                                                strSql = "UPDATE d1 SET " +
                                                         strService_Booking_MasterBill2 +
                                                         " FROM Service_Booking_MasterBill d1 INNER JOIN Z_Temp_Service_Booking_MasterBill d2 ON d1.Booking_idBill=d2.Booking_idBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                // The UPDATE joins the server table to staging on
                                                // Booking_idBill and BranchId and applies the SET
                                                // list from the Get method. A row that already
                                                // exists on the server is overwritten, and the
                                                // number of server rows changed is added to irow.
                                                cmdAdmin.CommandText = strSql;
                                                irow += cmdAdmin.ExecuteNonQuery();
                                                //************************INSERT IN ORIGIANL TABLE*******************
                                                strSql =
                                                    " INSERT INTO Service_Booking_MasterBill (" +
                                                    strService_Booking_MasterBill1 + ")";
                                                strSql = strSql + " SELECT " +
                                                         strService_Booking_MasterBill1;
                                                strSql = strSql +
                                                         " FROM Z_Temp_Service_Booking_MasterBill tb WHERE NOT EXISTS (SELECT Booking_idBill,BranchId FROM Service_Booking_MasterBill tbl WHERE tbl.Booking_idBill=tb.Booking_idBill AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                // The same column list serves as both the INSERT
                                                // target list and the SELECT list, so staging and
                                                // the real table must share those column names. NOT
                                                // EXISTS inserts the staged row only if its key and
                                                // branch are not already on the server. Together
                                                // with the UPDATE this works as an upsert. For one
                                                // fetched row that already exists, the UPDATE adds 1
                                                // and the INSERT adds 0. For a new row the UPDATE
                                                // adds 0 and the INSERT adds 1. Either way irow
                                                // reaches 1.
                                                cmdAdmin.CommandText = strSql;
                                                irow += cmdAdmin.ExecuteNonQuery();
                                                //DELETE DATA FROM TEMP TABLE
                                                strSql = " ;DELETE FROM Z_Temp_Service_Booking_MasterBill WHERE BranchId=@BranchId";
                                                cmdAdmin.CommandText = strSql;
                                                // Staging is emptied for this branch once the merge
                                                // is done, so the next pass starts from a clean
                                                // table.
                                                cmdAdmin.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any failure between opening cn2 and the last
                                                // DELETE is logged with step code "2" and not
                                                // rethrown. Counts added to irow before the failure
                                                // stay, and they decide the check below.
                                                cn.write_Log("Service_Booking_MasterBill", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // The local row is flagged only when the server changes add up
                                    // to at least the number of fetched rows. With one row:
                                    // existing gives 1+0=1 and new gives 0+1=1, so both are
                                    // flagged. If the server stage failed before any count, 0<1
                                    // and the row keeps ServerUpdate1=0 for the next tick.
                                    if (irow >= ds.Tables[0].Rows.Count)
                                    {
                                        //Make Status Update Update
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            // This block runs on the local database
                                            // (getConnection). It uses a local table with the same
                                            // staging name to select the rows to flag.
                                            using (SqlCommand cmdClient = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmdClient.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    //DELETE PREVIOUS DATA
                                                    cmdClient.CommandText = "DELETE FROM Z_Temp_Service_Booking_MasterBill WHERE BranchId=@BranchId";
                                                    // Local staging for the branch is cleared so the
                                                    // flag UPDATE joins against this pass's row and not
                                                    // against leftovers.
                                                    cmdClient.ExecuteNonQuery();
                                                    //UPDATE IN TEMP TABLE
                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_Service_Booking_MasterBill";
                                                            // The same fetched DataTable is staged locally. A
                                                            // failure is logged as step "3" and execution
                                                            // continues, which leaves this branch's staging
                                                            // empty, so the branch's row is not flagged and will
                                                            // be sent again.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("Service_Booking_MasterBill", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    // This timeout covers the two-statement batch below.
                                                    cmdClient.CommandTimeout = 60000;
                                                    //UPDATE IN ORIGINAL TABLE
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 " +
                                                             "FROM Service_Booking_MasterBill d1 INNER JOIN Z_Temp_Service_Booking_MasterBill d2 ON d1.Booking_idBill=d2.Booking_idBill AND d1.BranchId=d2.BranchId;";
                                                    //DELETE IN RTEMP TABLE
                                                    strSql += " ;DELETE FROM Z_Temp_Service_Booking_MasterBill WHERE BranchId=@BranchId";
                                                    // The batch runs two statements in order. First it
                                                    // sets ServerUpdate1=1 on every local row whose
                                                    // Booking_idBill and BranchId appear in staging,
                                                    // which drops the row out of the TOP 1 query. Then
                                                    // it clears this branch's staging.
                                                    cmdClient.CommandText = strSql;
                                                    cmdClient.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step code "4". If flagging fails, the row is sent
                                                    // again on the next pass. The server merge then
                                                    // takes the UPDATE path, because NOT EXISTS blocks a
                                                    // second insert of the same key and branch.
                                                    cn.write_Log("Service_Booking_MasterBill", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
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

                // The timer is turned back on after a normal pass, including a pass that found
                // nothing to send.
                tmrService_Booking_MasterBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // This catch handles what the inner blocks do not, mainly the local SELECT and its
                // connection. The error is logged with step code "5" and the timer is turned back
                // on so the cycle keeps running.
                cn.write_Log("Service_Booking_MasterBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrService_Booking_MasterBill.Enabled = true;
            }
        }
        #endregion

        #region "Update BillBookingTran Data To Server"

        /// <summary>
        /// Works like the MasterBill Get method, but for Service_Booking_Transaction.
        /// strService_Booking_Transaction1 receives the column list and
        /// strService_Booking_Transaction2 receives the SET list used by the tick below.
        /// </summary>
        private void tmrService_Booking_Transaction_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The same procedure as the other regions, called with this table's
                            // name.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'Service_Booking_Transaction'";
                            if (cn1.State == ConnectionState.Open) cn1.Close();
                            cn1.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = cn1;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn1.Close();
                            // Only the table count is checked. Table 1 and row 0 of each table are
                            // read directly, so a reply with fewer result sets or no rows throws
                            // to the caller.
                            if (ds.Tables.Count > 0)
                            {
                                strService_Booking_Transaction1 = ds.Tables[0].Rows[0][0].ToString();
                                strService_Booking_Transaction2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one sync pass for Service_Booking_Transaction, keyed by Transaction_Id and
        /// BranchId. It follows the same stages and uses the same step codes 1 to 5 as the
        /// MasterBill pass, with its own timer and fields.
        /// </summary>
        private void tmrService_Booking_Transaction_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is paused during the pass so that no second tick starts while this one
                // runs. Both exits turn it back on.
                tmrService_Booking_Transaction.Enabled = false;
                // irow holds the server rows changed by the UPDATE and the INSERT. It must reach
                // the fetched row count before the local flag is set.
                int irow = 0;
                string strSql = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // One unsent row per tick, lowest Transaction_Id first. The bulk
                                // copy below maps columns by position, so this column list must
                                // follow the staging table's column order.
                                strSql = "SELECT TOP 1 " + strService_Booking_Transaction1 + " FROM Service_Booking_Transaction WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Transaction_Id";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cmd.CommandText = strSql;
                                cmd.Connection = cn1;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                // The fetched row is kept in ds, so the local connection can close
                                // before the upload starts.
                                cn1.Close();
                                // If no rows are pending, the pass only turns the timer back on.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdAdmin = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                // One @BranchId parameter on cmdAdmin serves the
                                                // DELETE, the UPDATE, the INSERT and the last
                                                // DELETE, because only CommandText changes between
                                                // them.
                                                cmdAdmin.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                //DELETE PREVIOUS DATA
                                                cmdAdmin.CommandText = "DELETE FROM Z_Temp_Service_Booking_Transaction WHERE BranchId=@BranchId";
                                                // Server staging for this branch is cleared so the
                                                // merge acts only on the row copied in this pass.
                                                cmdAdmin.ExecuteNonQuery();
                                                //UPDATE IN TEMP TABLE
                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_Service_Booking_Transaction";
                                                        // If the copy fails (step "1"), staging is empty for
                                                        // the branch. Both merge statements then change 0
                                                        // rows and the local row is not flagged.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("Service_Booking_Transaction", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                // Applies to the UPDATE, INSERT and DELETE that
                                                // follow on cmdAdmin.
                                                cmdAdmin.CommandTimeout = 60;
                                                //************************UPDATE IN ORIGINAL TABLE *******************
                                                strSql = "UPDATE d1 SET " +
                                                         strService_Booking_Transaction2 +
                                                         " FROM Service_Booking_Transaction d1 INNER JOIN Z_Temp_Service_Booking_Transaction d2 ON d1.Transaction_Id=d2.Transaction_Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdAdmin.CommandText = strSql;
                                                // Overwrites a server row with the same
                                                // Transaction_Id and BranchId and adds the count of
                                                // changed rows to irow.
                                                irow += cmdAdmin.ExecuteNonQuery();
                                                //************************INSERT IN ORIGIANL TABLE*******************
                                                strSql =
                                                    " INSERT INTO Service_Booking_Transaction (" +
                                                    strService_Booking_Transaction1 + ")";
                                                strSql = strSql + " SELECT " +
                                                         strService_Booking_Transaction1;
                                                strSql = strSql +
                                                         " FROM Z_Temp_Service_Booking_Transaction tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Transaction_Id,BranchId FROM Service_Booking_Transaction tbl WHERE tbl.Transaction_Id=tb.Transaction_Id AND tbl.BranchId=tb.BranchId)";
                                                cmdAdmin.CommandText = strSql;
                                                // Adds the staged row only if no server row has its
                                                // key and branch. An existing row gives 1+0 and a
                                                // new row gives 0+1, so one fetched row yields irow
                                                // = 1.
                                                irow += cmdAdmin.ExecuteNonQuery();
                                                //DELETE DATA FROM TEMP TABLE
                                                strSql = " ;DELETE FROM Z_Temp_Service_Booking_Transaction WHERE BranchId=@BranchId";
                                                cmdAdmin.CommandText = strSql;
                                                // Empties server staging for the branch after the
                                                // merge.
                                                cmdAdmin.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step code "2". The error is logged and the pass
                                                // continues, and irow keeps whatever counts were
                                                // added before the failure.
                                                cn.write_Log("Service_Booking_Transaction", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // Flags the local row only if the server changes cover every
                                    // fetched row. Otherwise the row stays unsent and is picked up
                                    // by a later tick.
                                    if (irow >= ds.Tables[0].Rows.Count)
                                    {
                                        //Make Status Update Update
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            // Back on the local database, where a staging table of
                                            // the same name is used to pick the rows to flag.
                                            using (SqlCommand cmdClient = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmdClient.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    //DELETE PREVIOUS DATA
                                                    cmdClient.CommandText = "DELETE FROM Z_Temp_Service_Booking_Transaction WHERE BranchId=@BranchId";
                                                    // Local staging for the branch is cleared before the
                                                    // row is copied in.
                                                    cmdClient.ExecuteNonQuery();
                                                    //UPDATE IN TEMP TABLE
                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_Service_Booking_Transaction";
                                                            // Failure here is step "3". Local staging stays
                                                            // empty for the branch, so this branch's row is not
                                                            // flagged this pass.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("Service_Booking_Transaction", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmdClient.CommandTimeout = 60000;
                                                    //UPDATE IN ORIGINAL TABLE
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 " +
                                                             "FROM Service_Booking_Transaction d1 INNER JOIN Z_Temp_Service_Booking_Transaction d2 ON d1.Transaction_Id=d2.Transaction_Id AND d1.BranchId=d2.BranchId;";
                                                    //DELETE IN RTEMP TABLE
                                                    strSql += " ;DELETE FROM Z_Temp_Service_Booking_Transaction WHERE BranchId=@BranchId";
                                                    // Sets ServerUpdate1=1 on local rows whose
                                                    // Transaction_Id and BranchId appear in staging,
                                                    // then clears the branch's staging, all in one
                                                    // batch.
                                                    cmdClient.CommandText = strSql;
                                                    cmdClient.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step code "4". An unflagged row is sent again
                                                    // later, and the server's NOT EXISTS guard turns
                                                    // that resend into an UPDATE.
                                                    cn.write_Log("Service_Booking_Transaction", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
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

                // The timer is turned back on after a normal pass.
                tmrService_Booking_Transaction.Enabled = true;
            }
            catch (Exception ex)
            {
                // Handles errors from the local read and from the connection setup outside the
                // inner try blocks. They are logged as step "5" and the timer is turned back on.
                cn.write_Log("Service_Booking_Transaction", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrService_Booking_Transaction.Enabled = true;
            }

        }
        #endregion

        #region "Update BillBookingTranBill Data To Server"

        /// <summary>
        /// Loads the column list and SET list for Service_Booking_TransactionBill into
        /// strService_Booking_TransactionBill1 and strService_Booking_TransactionBill2. The tick
        /// handler below reads both fields.
        /// </summary>
        private void tmrService_Booking_TransactionBill_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'Service_Booking_TransactionBill'";
                            if (cn1.State == ConnectionState.Open) cn1.Close();
                            cn1.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = cn1;
                            da.SelectCommand = cmd;
                            // Each result set becomes one DataTable. Table 0 feeds the column list
                            // and table 1 feeds the SET list.
                            da.Fill(ds);
                            cn1.Close();
                            // Reaching table 1 needs at least two result sets, and reaching row 0
                            // needs a row in each. Failures here are not caught in this method.
                            if (ds.Tables.Count > 0)
                            {
                                strService_Booking_TransactionBill1 = ds.Tables[0].Rows[0][0].ToString();
                                strService_Booking_TransactionBill2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one sync pass for Service_Booking_TransactionBill, keyed by Transaction_IdBill and
        /// BranchId. The pass fetches one row, merges it on the server and flags it locally,
        /// logging each stage under this table's name.
        /// </summary>
        private void tmrService_Booking_TransactionBill_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is disabled while the pass runs so that no second tick starts before
                // it finishes, and it is enabled again on both exits.
                tmrService_Booking_TransactionBill.Enabled = false;
                int irow = 0;
                string strSql = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the unsent row with the lowest Transaction_IdBill for this
                                // branch. The column order must match the staging table, because
                                // the bulk copy matches by position.
                                strSql = "SELECT TOP 1 " + strService_Booking_TransactionBill1 + " FROM Service_Booking_TransactionBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Transaction_IdBill";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cmd.CommandText = strSql;
                                cmd.Connection = cn1;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn1.Close();
                                // An empty fetch skips the upload and flagging entirely.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // The server side of the pass: staging, merge and cleanup all
                                    // run on the upload connection.
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdAdmin = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cmdAdmin.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                //DELETE PREVIOUS DATA
                                                cmdAdmin.CommandText = "DELETE FROM Z_Temp_Service_Booking_TransactionBill WHERE BranchId=@BranchId";
                                                // Clearing this branch's staging before the copy
                                                // keeps the merge limited to this pass's row.
                                                cmdAdmin.ExecuteNonQuery();
                                                //UPDATE IN TEMP TABLE
                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_Service_Booking_TransactionBill";
                                                        // If the copy fails (step "1"), the merge changes
                                                        // nothing, irow stays 0 and the row is retried
                                                        // later.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("Service_Booking_TransactionBill", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                // Sets the timeout for the remaining statements on
                                                // cmdAdmin.
                                                cmdAdmin.CommandTimeout = 60;
                                                //************************UPDATE IN ORIGINAL TABLE *******************
                                                strSql = "UPDATE d1 SET " +
                                                         strService_Booking_TransactionBill2 +
                                                         " FROM Service_Booking_TransactionBill d1 INNER JOIN Z_Temp_Service_Booking_TransactionBill d2 ON d1.Transaction_IdBill=d2.Transaction_IdBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdAdmin.CommandText = strSql;
                                                // Overwrites a matching server row with the staged
                                                // values and counts the change in irow.
                                                irow += cmdAdmin.ExecuteNonQuery();
                                                //************************INSERT IN ORIGIANL TABLE*******************
                                                strSql =
                                                    " INSERT INTO Service_Booking_TransactionBill (" +
                                                    strService_Booking_TransactionBill1 + ")";
                                                strSql = strSql + " SELECT " +
                                                         strService_Booking_TransactionBill1;
                                                strSql = strSql +
                                                         " FROM Z_Temp_Service_Booking_TransactionBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Transaction_IdBill,BranchId FROM Service_Booking_TransactionBill tbl WHERE tbl.Transaction_IdBill=tb.Transaction_IdBill AND tbl.BranchId=tb.BranchId)";
                                                cmdAdmin.CommandText = strSql;
                                                // Inserts the staged row only if it is new on the
                                                // server, so the UPDATE and INSERT counts for one
                                                // fetched row sum to 1.
                                                irow += cmdAdmin.ExecuteNonQuery();
                                                //DELETE DATA FROM TEMP TABLE
                                                strSql = " ;DELETE FROM Z_Temp_Service_Booking_TransactionBill WHERE BranchId=@BranchId";
                                                cmdAdmin.CommandText = strSql;
                                                // Clears server staging for the branch.
                                                cmdAdmin.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step code "2". The pass continues with whatever
                                                // irow holds at the point of failure.
                                                cn.write_Log("Service_Booking_TransactionBill", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // Example: one fetched row that was updated gives irow = 1 ≥
                                    // 1, so the row is flagged. A failure before either count
                                    // gives 0 < 1, so the row is left for retry.
                                    if (irow >= ds.Tables[0].Rows.Count)
                                    {
                                        //Make Status Update Update
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdClient = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    // Local connection: the row is staged here to drive
                                                    // the flag update.
                                                    cn2.Open();
                                                    cmdClient.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    //DELETE PREVIOUS DATA
                                                    cmdClient.CommandText = "DELETE FROM Z_Temp_Service_Booking_TransactionBill WHERE BranchId=@BranchId";
                                                    // Clears local staging for the branch before the row
                                                    // is copied in.
                                                    cmdClient.ExecuteNonQuery();
                                                    //UPDATE IN TEMP TABLE
                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_Service_Booking_TransactionBill";
                                                            // Step "3" on failure. With local staging empty for
                                                            // the branch, this row stays unsent.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("Service_Booking_TransactionBill", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmdClient.CommandTimeout = 60000;
                                                    //UPDATE IN ORIGINAL TABLE
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 " +
                                                             "FROM Service_Booking_TransactionBill d1 INNER JOIN Z_Temp_Service_Booking_TransactionBill d2 ON d1.Transaction_IdBill=d2.Transaction_IdBill AND d1.BranchId=d2.BranchId;";
                                                    //DELETE IN RTEMP TABLE
                                                    strSql += " ;DELETE FROM Z_Temp_Service_Booking_TransactionBill WHERE BranchId=@BranchId";
                                                    // The batch sets ServerUpdate1=1 on every local row
                                                    // that matches staging on Transaction_IdBill and
                                                    // BranchId, then clears the branch's staging.
                                                    cmdClient.CommandText = strSql;
                                                    cmdClient.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step code "4". If flagging fails, the next pass
                                                    // resends the row and the server merge updates it in
                                                    // place.
                                                    cn.write_Log("Service_Booking_TransactionBill", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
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

                // The timer is turned back on after a normal pass.
                tmrService_Booking_TransactionBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // Handles errors from the local read, which are logged as step "5", and turns the
                // timer back on.
                cn.write_Log("Service_Booking_TransactionBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrService_Booking_TransactionBill.Enabled = true;
            }
        }
        #endregion

        #region "Update Booking_Master Data To Server"

        /// <summary>
        /// Fills strServices_Booking_Master1 (the column list) and strServices_Booking_Master2 (the
        /// SET list) for Services_Booking_Master. The tick below splices both into its SQL.
        /// </summary>
        private void tmrServices_Booking_Master_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'Services_Booking_Master'";
                            if (cn1.State == ConnectionState.Open) cn1.Close();
                            cn1.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = cn1;
                            da.SelectCommand = cmd;
                            // The first two result sets become tables 0 and 1, which the lines
                            // below read at row 0, column 0.
                            da.Fill(ds);
                            cn1.Close();
                            // Only the table count is tested. A reply with one result set or no
                            // rows throws while reading table 1 or row 0.
                            if (ds.Tables.Count > 0)
                            {
                                strServices_Booking_Master1 = ds.Tables[0].Rows[0][0].ToString();
                                strServices_Booking_Master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one sync pass for Services_Booking_Master, keyed by Booking_id and BranchId. It has
        /// the same fetch, server merge and local flag stages as the other three passes, with step
        /// codes 1 to 5.
        /// </summary>
        private void tmrServices_Booking_Master_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is disabled for the duration of the pass and re-enabled on both the
                // normal path and the error path.
                tmrServices_Booking_Master.Enabled = false;
                int irow = 0;
                string strSql = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // One unsent row per tick, lowest Booking_id first. The bulk copy
                                // later needs this column order to match
                                // Z_Temp_Services_Booking_Master, because it maps columns by
                                // position.
                                strSql = "SELECT TOP 1 " + strServices_Booking_Master1 + " FROM Services_Booking_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Booking_id";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cmd.CommandText = strSql;
                                cmd.Connection = cn1;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn1.Close();
                                // If no rows are pending, nothing is uploaded and only the timer
                                // is turned back on.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdAdmin = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cmdAdmin.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                //DELETE PREVIOUS DATA
                                                cmdAdmin.CommandText = "DELETE FROM Z_Temp_Services_Booking_Master WHERE BranchId=@BranchId";
                                                // Clears this branch's rows from server staging so
                                                // the merge sees only the row copied in this pass.
                                                cmdAdmin.ExecuteNonQuery();
                                                //UPDATE IN TEMP TABLE
                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_Services_Booking_Master";
                                                        // A failed copy is logged as step "1". Both merge
                                                        // statements then find no staged row for the branch
                                                        // and leave irow at 0.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("Services_Booking_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                // This timeout holds for the UPDATE, the INSERT and
                                                // the cleanup DELETE on cmdAdmin.
                                                cmdAdmin.CommandTimeout = 60;
                                                //************************UPDATE IN ORIGINAL TABLE *******************
                                                strSql = "UPDATE d1 SET " +
                                                         strServices_Booking_Master2 +
                                                         " FROM Services_Booking_Master d1 INNER JOIN Z_Temp_Services_Booking_Master d2 ON d1.Booking_id=d2.Booking_id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdAdmin.CommandText = strSql;
                                                // Applies the SET list to server rows that match on
                                                // Booking_id and BranchId and adds the number
                                                // changed to irow.
                                                irow += cmdAdmin.ExecuteNonQuery();
                                                //************************INSERT IN ORIGIANL TABLE*******************
                                                strSql =
                                                    " INSERT INTO Services_Booking_Master (" +
                                                    strServices_Booking_Master1 + ")";
                                                strSql = strSql + " SELECT " +
                                                         strServices_Booking_Master1;
                                                strSql = strSql +
                                                         " FROM Z_Temp_Services_Booking_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Booking_id,BranchId FROM Services_Booking_Master tbl WHERE tbl.Booking_id=tb.Booking_id AND tbl.BranchId=tb.BranchId)";
                                                cmdAdmin.CommandText = strSql;
                                                // Inserts only keys that are missing on the server,
                                                // so a resent row is never inserted twice. For one
                                                // fetched row, existing gives 1+0 and new gives 0+1.
                                                irow += cmdAdmin.ExecuteNonQuery();
                                                //DELETE DATA FROM TEMP TABLE
                                                strSql = " ;DELETE FROM Z_Temp_Services_Booking_Master WHERE BranchId=@BranchId";
                                                cmdAdmin.CommandText = strSql;
                                                // Empties server staging for the branch.
                                                cmdAdmin.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step code "2". Any counts already added stay in
                                                // irow for the check below.
                                                cn.write_Log("Services_Booking_Master", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // The local row is flagged only if irow reaches the fetched
                                    // row count. Otherwise ServerUpdate1 stays 0 and the row is
                                    // retried on the next tick.
                                    if (irow >= ds.Tables[0].Rows.Count)
                                    {
                                        //Make Status Update Update
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdClient = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmdClient.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    //DELETE PREVIOUS DATA
                                                    cmdClient.CommandText = "DELETE FROM Z_Temp_Services_Booking_Master WHERE BranchId=@BranchId";
                                                    // Local staging for the branch is cleared before the
                                                    // row is copied in again.
                                                    cmdClient.ExecuteNonQuery();
                                                    //UPDATE IN TEMP TABLE
                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_Services_Booking_Master";
                                                            // Step "3" on failure. Local staging stays empty for
                                                            // the branch, so this branch's row is not flagged.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("Services_Booking_Master", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmdClient.CommandTimeout = 60000;
                                                    //UPDATE IN ORIGINAL TABLE
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 " +
                                                             "FROM Services_Booking_Master d1 INNER JOIN Z_Temp_Services_Booking_Master d2 ON d1.Booking_id=d2.Booking_id AND d1.BranchId=d2.BranchId;";
                                                    //DELETE IN RTEMP TABLE
                                                    strSql += " ;DELETE FROM Z_Temp_Services_Booking_Master WHERE BranchId=@BranchId";
                                                    // In one batch, sets ServerUpdate1=1 on local rows
                                                    // whose Booking_id and BranchId appear in staging,
                                                    // then removes the branch's staged rows.
                                                    cmdClient.CommandText = strSql;
                                                    cmdClient.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step code "4". An unflagged row comes back on a
                                                    // later tick and is merged on the server as an
                                                    // update.
                                                    cn.write_Log("Services_Booking_Master", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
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

                // The timer is turned back on after a normal pass.
                tmrServices_Booking_Master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Errors outside the inner try blocks, mainly the local fetch, are logged as step
                // "5", and the timer is re-enabled so syncing continues.
                cn.write_Log("Services_Booking_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrServices_Booking_Master.Enabled = true;
            }
        }
        #endregion
    }
}
