/*
 * Copies purchase-order, purchase-order-transaction, purchase-return and return-item rows from the
 * local database to an upload server, one row per timer tick, and marks each copied row as sent. A
 * tick handler reads the lowest-id row of its table that has ServerUpdate1=0 for
 * PageBase.BranchId. It bulk-copies that row into a Z_Temp_ staging table on the server, then
 * merges it into the server table: it updates the row with the same id and BranchId, or inserts it
 * when none exists. The row is marked only when those two statements together report at least as
 * many affected rows as were read; the tick then stages the row in the local database and sets
 * ServerUpdate1=1 through a join, and an unconfirmed row is picked again on a later tick. The
 * column lists and SET clauses come from paired string fields, which the _Get methods fill from
 * the two result sets of Set_XMLdata1_TypeIUD; a tick builds its SQL from them, so they have to be
 * filled before it runs.
 */
using System;
using System.ServiceProcess;
using System.Data;
using System.Data.SqlClient;

namespace TelvaRio
{
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {

        //OPERATION PURCHASE ORDER

        //OPERATION PURCHASE ORDER TRANSACTION
        
        //OPERATION PURHASE RETURN

        //OPERATION PURHASE RETURN_ITEMS

        //OPERATION PURHASE RETURN_ITEMS_LOG


        #region//PURCHASE ORDER


        private void tmrPurchaseOrder_Tick(object sender, System.EventArgs e)
        {
            // Any failure not caught by an inner block lands in the outer catch, which logs stage
            // code 5 and turns the timer back on, so a failed pass does not leave this upload
            // switched off.
            try
            {
                // The timer is switched off for the whole pass so it cannot fire again and start a
                // second upload of the same row while this one is still running; both exits below
                // switch it back on.
                tmrPurchaseOrder.Enabled = false;

                // Sum of rows affected on the server by the UPDATE and the INSERT, compared with
                // the rows read to decide whether to mark the row as sent. Example: a row that
                // already exists on the server gives UPDATE 1 + INSERT 0 = 1, and a new row gives
                // 0 + 1 = 1, so both reach the one row read.
                int iRecUpdate = 0;

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                using (SqlDataAdapter adapter = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // strPurchaseOrder1 is a column list spliced into the SQL, and the same list
                    // drives the server INSERT. TOP 1 with ORDER BY PurchaseOrderId sends the
                    // unsent row with the lowest id first, one row per tick.
                    String strLocal = "SELECT TOP 1 " + strPurchaseOrder1 + " FROM PurchaseOrder WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY PurchaseOrderId";
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Open();
                    cmd.CommandText = strLocal;
                    cmd.Connection = cnn;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    adapter.SelectCommand = cmd;
                    adapter.Fill(ds);
                    cnn.Close();

                    // With no unsent row for the branch, nothing is sent and the pass goes
                    // straight to re-enabling the timer.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // cn1 goes to the database from getConnectionServerUpload, not the local
                        // one, and all server-side staging and merging runs over this single
                        // connection.
                        using (SqlConnection cn1 = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmd1 = new SqlCommand("", cn1))
                        {
                            try
                            {
                                cn1.Open();
                                // The @BranchId parameter is added once and stays on cmd1, so
                                // every later CommandText that names @BranchId reuses it without
                                // adding it again.
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Clearing the branch's staging rows first drops anything an
                                // earlier failed pass left behind, so only the row read now gets
                                // merged and counted.
                                cmd1.CommandText = "DELETE FROM Z_Temp_PurchaseOrder WHERE BranchId=@BranchId";
                                cmd1.ExecuteNonQuery();

                                using (SqlBulkCopy bcp = new SqlBulkCopy(cn1))
                                {
                                    try
                                    {
                                        // BulkCopyTimeout and CommandTimeout are both measured in
                                        // seconds.
                                        bcp.BulkCopyTimeout = 60000;
                                        bcp.DestinationTableName = "Z_Temp_PurchaseOrder";
                                        // Without column mappings, SqlBulkCopy matches DataTable
                                        // columns to staging-table columns by position, so the
                                        // staging table's column order has to line up with
                                        // strPurchaseOrder1.
                                        bcp.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A bulk-copy failure is logged with code 1 and swallowed.
                                        // The merge below then finds no staged row for the branch,
                                        // both statements affect 0 rows, and the row stays unsent
                                        // for the next tick.
                                        cn.write_Log("PurchaseOrder", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        bcp.Close();
                                    }
                                }
                                //TO UPDATE RECORD
                                cmd1.CommandTimeout = 60;
                                // strPurchaseOrder2 is spliced in as the SET list. The UPDATE has
                                // to run before the INSERT: if the INSERT ran first, its new row
                                // would also match here and one row would be counted twice.
                                String strQry = "UPDATE d1 SET " + strPurchaseOrder2 + " FROM PurchaseOrder d1 INNER JOIN Z_Temp_PurchaseOrder d2 ON d1.PurchaseOrderId=d2.PurchaseOrderId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmd1.CommandText = strQry;
                                // ExecuteNonQuery returns the number of rows affected, so a staged
                                // row that already exists on the server adds 1 here.
                                iRecUpdate = iRecUpdate + cmd1.ExecuteNonQuery();
                                //TO INSERT RECORD
                                strQry = " INSERT INTO PurchaseOrder (" + strPurchaseOrder1 + ")";
                                strQry = strQry + " SELECT " + strPurchaseOrder1;
                                strQry = strQry + " FROM Z_Temp_PurchaseOrder tb ";
                                // NOT EXISTS on the PurchaseOrderId and BranchId pair inserts only
                                // staged rows that have no server counterpart, so a row the UPDATE
                                // already matched is not inserted a second time.
                                strQry = strQry + "WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT PurchaseOrderId,BranchId FROM PurchaseOrder tbl WHERE tbl.PurchaseOrderId=tb.PurchaseOrderId AND tbl.BranchId=tb.BranchId)";
                                cmd1.CommandText = strQry;
                                iRecUpdate = iRecUpdate + cmd1.ExecuteNonQuery();

                                // Empties the server staging rows for the branch so they do not
                                // carry over into the next pass; the leading semicolon only adds
                                // an empty statement.
                                strQry = " ;DELETE FROM Z_Temp_PurchaseOrder WHERE BranchId=@BranchId";
                                cmd1.CommandText = strQry;
                                cmd1.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // A failure at any step logs code 2 and keeps the count reached so
                                // far. For example, a timeout on the INSERT after an UPDATE that
                                // affected 0 rows leaves iRecUpdate at 0, so the row is not
                                // flagged.
                                cn.write_Log("PurchaseOrder", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                cn1.Close();
                            }
                        }
                        #region//UPDATE SERVER UPLOAD COLUMN FLAG

                        // Gate for marking the row as sent. With one row read, a count of 1 or
                        // more means the server statements touched it; a count of 0 leaves
                        // ServerUpdate1 at 0, and the same row is retried on the next tick.
                        if (iRecUpdate >= ds.Tables[0].Rows.Count)
                        {
                            // The flag is set in the local database, which has its own
                            // Z_Temp_PurchaseOrder table. That table is loaded from the same
                            // DataTable so the UPDATE can join on the key columns.
                            using (SqlConnection cnLocal = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmdLocal = new SqlCommand("", cnLocal))
                            {
                                try
                                {
                                    cnLocal.Open();
                                    cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    // This repeats the server-side cleanup so that stale local
                                    // staging rows for the branch are not flagged along with the
                                    // current row.
                                    cmdLocal.CommandText = "DELETE FROM Z_Temp_PurchaseOrder WHERE BranchId=@BranchId";
                                    cmdLocal.ExecuteNonQuery();

                                    using (SqlBulkCopy bcp = new SqlBulkCopy(cnLocal))
                                    {
                                        try
                                        {
                                            bcp.BulkCopyTimeout = 60000;
                                            bcp.DestinationTableName = "Z_Temp_PurchaseOrder";
                                            // This is the DataTable that was sent to the server,
                                            // so exactly the uploaded row is staged locally.
                                            bcp.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            // If the local staging load fails, the UPDATE below
                                            // joins no rows and the flag stays 0. The row is then
                                            // uploaded again on the next tick, where the server
                                            // UPDATE branch takes it instead of the INSERT.
                                            cn.write_Log("PurchaseOrder", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            bcp.Close();
                                        }
                                    }
                                    //TO UPDATE RECORD

                                    cmdLocal.CommandTimeout = 60000;
                                    // Sets ServerUpdate1=1 on local rows that match staged rows by
                                    // id and BranchId, then clears the branch's staging rows in
                                    // the same batch. The branch restriction for the UPDATE comes
                                    // from the join on BranchId.
                                    String strQryLocal = "UPDATE d1 SET ServerUpdate1=1 FROM PurchaseOrder d1 INNER JOIN Z_Temp_PurchaseOrder d2 ON d1.PurchaseOrderId=d2.PurchaseOrderId AND d1.BranchId=d2.BranchId;";
                                    strQryLocal = strQryLocal + " ;DELETE FROM Z_Temp_PurchaseOrder WHERE BranchId=@BranchId";
                                    cmdLocal.CommandText = strQryLocal;
                                    cmdLocal.ExecuteNonQuery();

                                }
                                catch (Exception ex)
                                {
                                    // Failures here log code 4. The server already holds the row,
                                    // so a retry on a later tick merges it again through the
                                    // UPDATE and counts 1.
                                    cn.write_Log("PurchaseOrder", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    cnLocal.Close();
                                }
                            }
                        }
                        #endregion
                    }
                }
                // Normal exit: the timer resumes whether or not a row was found or sent.
                tmrPurchaseOrder.Enabled = true;
            }
            catch (Exception ex)
            {
                // Reached when the local read or another unguarded step fails, for instance when
                // strPurchaseOrder1 does not form a valid column list; no row is sent on such a
                // pass.
                cn.write_Log("PurchaseOrder", "5", "***Error Found******" + ex.ToString() + "******Error Found***");

                tmrPurchaseOrder.Enabled = true;
            }
        }

        #endregion


        //PURCHASE ORDER TRANSACTION
        #region//PURCHASE ORDER TRANSACTION

        private void tmrPurchaseOrderTrans_Get()
        {
            // Loads the column list and SET clause for PurchaseOrderTrans. Set_XMLdata1_TypeIUD is
            // called with the table name, and the first cell of its first and second result sets
            // goes to strPurchaseOrderTrans1 and strPurchaseOrderTrans2, the two strings from
            // which tmrPurchaseOrderTrans_Tick builds all its SQL.
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
            using (SqlDataAdapter adapter = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                String strQry = "EXEC Set_XMLdata1_TypeIUD 'PurchaseOrderTrans'";
                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                cnn.Open();
                cmd.CommandText = strQry;
                cmd.Connection = cnn;
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
                cnn.Close();
                // The guard only checks that some result set came back. If the procedure returns a
                // single result set, or an empty first one, the indexing below throws, and since
                // nothing here catches it the exception goes to the caller.
                if (ds.Tables.Count > 0)
                {
                    // Column list, used for both the local SELECT and the server INSERT.
                    strPurchaseOrderTrans1 = ds.Tables[0].Rows[0][0].ToString();
                    // Assignment list placed after SET in the server UPDATE.
                    strPurchaseOrderTrans2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }

        /// <summary>
        /// Single-row upload of PurchaseOrderTrans, keyed by PurchaseOrderTransId and BranchId. It
        /// uses strPurchaseOrderTrans1 and strPurchaseOrderTrans2 for its SQL and
        /// Z_Temp_PurchaseOrderTrans as the staging table on both databases, following the same
        /// stages and log codes 1 to 5 as the purchase-order tick.
        /// </summary>
        private void tmrPurchaseOrderTrans_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Off until this pass ends, so overlapping ticks cannot send the same row twice.
                tmrPurchaseOrderTrans.Enabled = false;

                int iRecUpdate = 0;

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                using (SqlDataAdapter adapter = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // Oldest unsent transaction row for this branch by PurchaseOrderTransId; an
                    // empty strPurchaseOrderTrans1 makes this SQL invalid and sends control to the
                    // outer catch.
                    String strLocal = "SELECT TOP 1 " + strPurchaseOrderTrans1 + " FROM PurchaseOrderTrans WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY PurchaseOrderTransId";
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Open();
                    cmd.CommandText = strLocal;
                    cmd.Connection = cnn;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    adapter.SelectCommand = cmd;
                    adapter.Fill(ds);
                    cnn.Close();

                    // Only a non-empty result proceeds to the server.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        using (SqlConnection cn1 = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmd1 = new SqlCommand("", cn1))
                        {
                            try
                            {
                                cn1.Open();
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Removes leftover staged rows for the branch before loading the
                                // new one.
                                cmd1.CommandText = "DELETE FROM Z_Temp_PurchaseOrderTrans WHERE BranchId=@BranchId";
                                cmd1.ExecuteNonQuery();

                                using (SqlBulkCopy bcp = new SqlBulkCopy(cn1))
                                {
                                    try
                                    {
                                        bcp.BulkCopyTimeout = 60000;
                                        bcp.DestinationTableName = "Z_Temp_PurchaseOrderTrans";
                                        // Column order of the DataTable must match
                                        // Z_Temp_PurchaseOrderTrans by position, because no
                                        // mappings are set.
                                        bcp.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Swallowed: the staging table is then empty for the
                                        // branch and the merge counts 0.
                                        cn.write_Log("PurchaseOrderTrans", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        bcp.Close();
                                    }
                                }
                                //TO UPDATE RECORD
                                cmd1.CommandTimeout = 60;
                                // UPDATE first, then INSERT of unmatched rows, so each staged row
                                // adds 1 to the count through only one of the two statements.
                                String strQry = "UPDATE d1 SET " + strPurchaseOrderTrans2 + " FROM PurchaseOrderTrans d1 INNER JOIN Z_Temp_PurchaseOrderTrans d2 ON d1.PurchaseOrderTransId=d2.PurchaseOrderTransId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmd1.CommandText = strQry;
                                iRecUpdate = iRecUpdate + cmd1.ExecuteNonQuery();
                                //TO INSERT RECORD

                                strQry = " INSERT INTO PurchaseOrderTrans (" + strPurchaseOrderTrans1 + ")";
                                strQry = strQry + " SELECT " + strPurchaseOrderTrans1;
                                strQry = strQry + " FROM Z_Temp_PurchaseOrderTrans tb ";
                                // The key for the existence check is the PurchaseOrderTransId and
                                // BranchId pair, the same pair the UPDATE joins on.
                                strQry = strQry + "WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT PurchaseOrderTransId,BranchId FROM PurchaseOrderTrans tbl WHERE tbl.PurchaseOrderTransId=tb.PurchaseOrderTransId AND tbl.BranchId=tb.BranchId)";
                                cmd1.CommandText = strQry;
                                iRecUpdate = iRecUpdate + cmd1.ExecuteNonQuery();

                                // Server staging cleanup for this branch after the merge.
                                strQry = " ;DELETE FROM Z_Temp_PurchaseOrderTrans WHERE BranchId=@BranchId";
                                cmd1.CommandText = strQry;
                                cmd1.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // Logs code 2; whatever was counted before the failure still
                                // decides the flag below.
                                cn.write_Log("PurchaseOrderTrans", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                cn1.Close();
                            }
                        }
                        #region//UPDATE SERVER UPLOAD COLUMN FLAG

                        // A count of at least one per row read lets the local row be flagged;
                        // otherwise it stays at ServerUpdate1=0 and is read again next tick.
                        if (iRecUpdate >= ds.Tables[0].Rows.Count)
                        {
                            using (SqlConnection cnLocal = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmdLocal = new SqlCommand("", cnLocal))
                            {
                                try
                                {
                                    cnLocal.Open();
                                    cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmdLocal.CommandText = "DELETE FROM Z_Temp_PurchaseOrderTrans WHERE BranchId=@BranchId";
                                    // Local staging cleanup, so only the row just uploaded takes
                                    // part in the flag join.
                                    cmdLocal.ExecuteNonQuery();

                                    using (SqlBulkCopy bcp = new SqlBulkCopy(cnLocal))
                                    {
                                        try
                                        {
                                            bcp.BulkCopyTimeout = 60000;
                                            bcp.DestinationTableName = "Z_Temp_PurchaseOrderTrans";
                                            bcp.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            // On failure nothing is staged locally, the join marks
                                            // nothing, and the row is resent later.
                                            cn.write_Log("PurchaseOrderTrans", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            bcp.Close();
                                        }
                                    }
                                    //TO UPDATE RECORD
                                    cmdLocal.CommandTimeout = 60000;
                                    // Marks the uploaded row as sent by joining on
                                    // PurchaseOrderTransId and BranchId, then clears the local
                                    // staging rows for the branch.
                                    String strQryLocal = "UPDATE d1 SET ServerUpdate1=1 FROM PurchaseOrderTrans d1 INNER JOIN Z_Temp_PurchaseOrderTrans d2 ON d1.PurchaseOrderTransId=d2.PurchaseOrderTransId AND d1.BranchId=d2.BranchId;";
                                    strQryLocal = strQryLocal + " ;DELETE FROM Z_Temp_PurchaseOrderTrans WHERE BranchId=@BranchId";
                                    cmdLocal.CommandText = strQryLocal;
                                    cmdLocal.ExecuteNonQuery();

                                }
                                catch (Exception ex)
                                {
                                    // Local flagging failed after a successful upload; the next
                                    // upload of this row goes through the server UPDATE.
                                    cn.write_Log("PurchaseOrderTrans", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    cnLocal.Close();
                                }
                            }
                        }
                        #endregion
                    }
                }
                // The timer is re-enabled on the normal path.
                tmrPurchaseOrderTrans.Enabled = true;
            }
            catch (Exception ex)
            {
                // Outer failure, code 5; the timer is still turned back on below.
                cn.write_Log("PurchaseOrderTrans", "5", "***Error Found******" + ex.ToString() + "******Error Found***");

                tmrPurchaseOrderTrans.Enabled = true;
            }
        }

        #endregion


        //PURCHASE RETURN
        #region//PURCHASE RETURN

        private void tmrPurchaseReturn_Get()
        {
            // Reads the PurchaseReturn column list and SET clause from Set_XMLdata1_TypeIUD into
            // strPurchaseReturn1 and strPurchaseReturn2, which tmrPurchaseReturn_Tick needs before
            // it can build its queries.
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
            using (SqlDataAdapter adapter = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                String strQry = "EXEC Set_XMLdata1_TypeIUD 'PurchaseReturn'";
                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                cnn.Open();
                cmd.CommandText = strQry;
                cmd.Connection = cnn;
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
                cnn.Close();
                // A non-empty DataSet is the only check made; a missing second result set or an
                // empty first table throws from the indexing below, and the exception is not
                // caught in this method.
                if (ds.Tables.Count > 0)
                {
                    strPurchaseReturn1 = ds.Tables[0].Rows[0][0].ToString();
                    strPurchaseReturn2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        /// <summary>
        /// Uploads one unsent PurchaseReturn row per tick, keyed by PurchaseReturnID and BranchId,
        /// through Z_Temp_PurchaseReturn on the server and then locally, with the same count gate
        /// and log codes as the other ticks.
        /// </summary>
        private void tmrPurchaseReturn_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Disabling here keeps a slow pass from overlapping the next tick.
                tmrPurchaseReturn.Enabled = false;

                int iRecUpdate = 0;

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                using (SqlDataAdapter adapter = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // Lowest PurchaseReturnID first; only one row is moved per pass, so a backlog
                    // of N rows takes N ticks.
                    String strLocal = "SELECT TOP 1 " + strPurchaseReturn1 + " FROM PurchaseReturn WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY PurchaseReturnID";
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Open();
                    cmd.CommandText = strLocal;
                    cmd.Connection = cnn;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    adapter.SelectCommand = cmd;
                    adapter.Fill(ds);
                    cnn.Close();

                    // No unsent return for the branch means no server work this tick.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        using (SqlConnection cn1 = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmd1 = new SqlCommand("", cn1))
                        {
                            try
                            {
                                cn1.Open();
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Starts the server staging area empty for this branch.
                                cmd1.CommandText = "DELETE FROM Z_Temp_PurchaseReturn WHERE BranchId=@BranchId";
                                cmd1.ExecuteNonQuery();

                                using (SqlBulkCopy bcp = new SqlBulkCopy(cn1))
                                {
                                    try
                                    {
                                        bcp.BulkCopyTimeout = 60000;
                                        bcp.DestinationTableName = "Z_Temp_PurchaseReturn";
                                        // Without mappings, columns are matched to
                                        // Z_Temp_PurchaseReturn by position.
                                        bcp.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        // The error is only logged; the count then stays 0 and the
                                        // row is not flagged.
                                        cn.write_Log("PurchaseReturn", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        bcp.Close();
                                    }
                                }
                                //TO UPDATE RECORD
                                cmd1.CommandTimeout = 60;
                                // Existing return rows are refreshed with strPurchaseReturn2; a
                                // match adds 1 to iRecUpdate.
                                String strQry = "UPDATE d1 SET " + strPurchaseReturn2 + " FROM PurchaseReturn d1 INNER JOIN Z_Temp_PurchaseReturn d2 ON d1.PurchaseReturnID=d2.PurchaseReturnID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmd1.CommandText = strQry;
                                iRecUpdate = iRecUpdate + cmd1.ExecuteNonQuery();
                                //TO INSERT RECORD
                                strQry = " INSERT INTO PurchaseReturn (" + strPurchaseReturn1 + ")";
                                strQry = strQry + " SELECT " + strPurchaseReturn1;
                                strQry = strQry + " FROM Z_Temp_PurchaseReturn tb ";
                                // New returns are inserted only where PurchaseReturnID and
                                // BranchId are not on the server yet, adding 1 for a new row.
                                strQry = strQry + "WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT PurchaseReturnID,BranchId FROM PurchaseReturn tbl WHERE tbl.PurchaseReturnID=tb.PurchaseReturnID AND tbl.BranchId=tb.BranchId)";
                                cmd1.CommandText = strQry;
                                iRecUpdate = iRecUpdate + cmd1.ExecuteNonQuery();

                                // Clears the server staging rows for this branch once the merge is
                                // done.
                                strQry = " ;DELETE FROM Z_Temp_PurchaseReturn WHERE BranchId=@BranchId";
                                cmd1.CommandText = strQry;
                                cmd1.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // Logs code 2 and leaves the count as it was at the failing step.
                                cn.write_Log("PurchaseReturn", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                cn1.Close();
                            }
                        }
                        #region//UPDATE SERVER UPLOAD COLUMN FLAG

                        // Example: one row read and iRecUpdate of 1 means it is flagged;
                        // iRecUpdate of 0 means it is retried.
                        if (iRecUpdate >= ds.Tables[0].Rows.Count)
                        {
                            using (SqlConnection cnLocal = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmdLocal = new SqlCommand("", cnLocal))
                            {
                                try
                                {
                                    cnLocal.Open();
                                    cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    // Clears local staging before loading the uploaded row.
                                    cmdLocal.CommandText = "DELETE FROM Z_Temp_PurchaseReturn WHERE BranchId=@BranchId";
                                    cmdLocal.ExecuteNonQuery();

                                    using (SqlBulkCopy bcp = new SqlBulkCopy(cnLocal))
                                    {
                                        try
                                        {
                                            bcp.BulkCopyTimeout = 60000;
                                            bcp.DestinationTableName = "Z_Temp_PurchaseReturn";
                                            bcp.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed local load means the join flags nothing and
                                            // the row is uploaded again on a later tick.
                                            cn.write_Log("PurchaseReturn", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            bcp.Close();
                                        }
                                    }
                                    //TO UPDATE RECORD
                                    cmdLocal.CommandTimeout = 60000;
                                    // Flags matched returns by PurchaseReturnID and BranchId and
                                    // then clears the branch's local staging rows.
                                    String strQryLocal = "UPDATE d1 SET ServerUpdate1=1 FROM PurchaseReturn d1 INNER JOIN Z_Temp_PurchaseReturn d2 ON d1.PurchaseReturnID=d2.PurchaseReturnID AND d1.BranchId=d2.BranchId;";
                                    strQryLocal = strQryLocal + " ;DELETE FROM Z_Temp_PurchaseReturn WHERE BranchId=@BranchId";
                                    cmdLocal.CommandText = strQryLocal;
                                    cmdLocal.ExecuteNonQuery();

                                }
                                catch (Exception ex)
                                {
                                    // Code 4: the server has the row but the local flag was not
                                    // set.
                                    cn.write_Log("PurchaseReturn", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    cnLocal.Close();
                                }
                            }
                        }
                        #endregion
                    }
                }
                // Normal path: the timer is enabled again for the next row.
                tmrPurchaseReturn.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 covers errors outside the inner try blocks, such as a failed local read.
                cn.write_Log("PurchaseReturn", "5", "***Error Found******" + ex.ToString() + "******Error Found***");

                tmrPurchaseReturn.Enabled = true;
            }
        }

        #endregion

        //PURCHASE RETURN_ITEMS
        #region//PURCHASE RETURN_ITEMS

        private void tmrPurchaseReturn_Items_Get()
        {
            // Reads the PurchaseReturn_Items column list and SET clause from the two result sets
            // of Set_XMLdata1_TypeIUD into strPurchaseReturn_Items1 and strPurchaseReturn_Items2,
            // the strings used by tmrPurchaseReturn_Items_Tick.
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
            using (SqlDataAdapter adapter = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                String strQry = "EXEC Set_XMLdata1_TypeIUD 'PurchaseReturn_Items'";
                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                cnn.Open();
                cmd.CommandText = strQry;
                cmd.Connection = cnn;
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
                cnn.Close();
                // The guard checks only the table count; too few result sets or rows make the
                // indexing below throw to the caller.
                if (ds.Tables.Count > 0)
                {
                    strPurchaseReturn_Items1 = ds.Tables[0].Rows[0][0].ToString();
                    strPurchaseReturn_Items2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        /// <summary>
        /// Single-row upload of PurchaseReturn_Items keyed by TransID and BranchId, staged through
        /// Z_Temp_PurchaseReturn_Items on both databases, with log tag PurchaseReturn_Items.
        /// </summary>
        private void tmrPurchaseReturn_Items_Tick(object sender, System.EventArgs e)
        {
            try
            {
                tmrPurchaseReturn_Items.Enabled = false;

                int iRecUpdate = 0;

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                using (SqlDataAdapter adapter = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // Item rows are taken in TransID order, one per tick.
                    String strLocal = "SELECT TOP 1 " + strPurchaseReturn_Items1 + " FROM PurchaseReturn_Items WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TransID";
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Open();
                    cmd.CommandText = strLocal;
                    cmd.Connection = cnn;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    adapter.SelectCommand = cmd;
                    adapter.Fill(ds);
                    cnn.Close();

                    // Server work happens only when an unsent item row was found.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        using (SqlConnection cn1 = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmd1 = new SqlCommand("", cn1))
                        {
                            try
                            {
                                cn1.Open();
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Removes any staged item rows left for this branch.
                                cmd1.CommandText = "DELETE FROM Z_Temp_PurchaseReturn_Items WHERE BranchId=@BranchId";
                                cmd1.ExecuteNonQuery();

                                using (SqlBulkCopy bcp = new SqlBulkCopy(cn1))
                                {
                                    try
                                    {
                                        bcp.BulkCopyTimeout = 60000;
                                        bcp.DestinationTableName = "Z_Temp_PurchaseReturn_Items";
                                        // Positional column matching applies here as well.
                                        bcp.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A logged failure here leaves nothing to merge, so the
                                        // count stays 0.
                                        cn.write_Log("PurchaseReturn_Items", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        bcp.Close();
                                    }
                                }
                                //TO UPDATE RECORD
                                cmd1.CommandTimeout = 60;
                                // Joins on TransID and BranchId; an item already on the server is
                                // refreshed and counted once.
                                String strQry = "UPDATE d1 SET " + strPurchaseReturn_Items2 + " FROM PurchaseReturn_Items d1 INNER JOIN Z_Temp_PurchaseReturn_Items d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmd1.CommandText = strQry;
                                iRecUpdate = iRecUpdate + cmd1.ExecuteNonQuery();
                                //TO INSERT RECORD
                                strQry = " INSERT INTO PurchaseReturn_Items (" + strPurchaseReturn_Items1 + ")";
                                strQry = strQry + " SELECT " + strPurchaseReturn_Items1;
                                strQry = strQry + " FROM Z_Temp_PurchaseReturn_Items tb ";
                                // Inserts the item only if the TransID and BranchId pair is
                                // absent, so the UPDATE and INSERT never both count the same
                                // staged row.
                                strQry = strQry + "WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransID,BranchId FROM PurchaseReturn_Items tbl WHERE tbl.TransID=tb.TransID AND tbl.BranchId=tb.BranchId)";
                                cmd1.CommandText = strQry;
                                iRecUpdate = iRecUpdate + cmd1.ExecuteNonQuery();

                                strQry = " ;DELETE FROM Z_Temp_PurchaseReturn_Items WHERE BranchId=@BranchId";
                                cmd1.CommandText = strQry;
                                // The branch's server staging rows are cleared after the merge.
                                cmd1.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // Logs code 2 and keeps the partial count.
                                cn.write_Log("PurchaseReturn_Items", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                cn1.Close();
                            }
                        }
                        #region//UPDATE SERVER UPLOAD COLUMN FLAG

                        // The local flag is set only if the server reported at least as many
                        // affected rows as item rows read.
                        if (iRecUpdate >= ds.Tables[0].Rows.Count)
                        {
                            using (SqlConnection cnLocal = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmdLocal = new SqlCommand("", cnLocal))
                            {
                                try
                                {
                                    cnLocal.Open();
                                    cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmdLocal.CommandText = "DELETE FROM Z_Temp_PurchaseReturn_Items WHERE BranchId=@BranchId";
                                    // Local staging is cleared first so only the uploaded item is
                                    // flagged.
                                    cmdLocal.ExecuteNonQuery();

                                    using (SqlBulkCopy bcp = new SqlBulkCopy(cnLocal))
                                    {
                                        try
                                        {
                                            bcp.BulkCopyTimeout = 60000;
                                            bcp.DestinationTableName = "Z_Temp_PurchaseReturn_Items";
                                            bcp.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            // If this fails, no item is flagged and the same
                                            // TransID is sent again.
                                            cn.write_Log("PurchaseReturn_Items", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            bcp.Close();
                                        }
                                    }
                                    //TO UPDATE RECORD
                                    cmdLocal.CommandTimeout = 60000;
                                    // Marks the item as sent by TransID and BranchId, then empties
                                    // the local staging rows for the branch.
                                    String strQryLocal = "UPDATE d1 SET ServerUpdate1=1 FROM PurchaseReturn_Items d1 INNER JOIN Z_Temp_PurchaseReturn_Items d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId;";
                                    strQryLocal = strQryLocal + " ;DELETE FROM Z_Temp_PurchaseReturn_Items WHERE BranchId=@BranchId";
                                    cmdLocal.CommandText = strQryLocal;
                                    cmdLocal.ExecuteNonQuery();

                                }
                                catch (Exception ex)
                                {
                                    // Code 4; a repeat upload of this item will take the UPDATE
                                    // path on the server.
                                    cn.write_Log("PurchaseReturn_Items", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    cnLocal.Close();
                                }
                            }
                        }
                        #endregion
                    }
                }
                // The timer resumes after a normal pass.
                tmrPurchaseReturn_Items.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5; the timer is restored below, so item uploads continue on the next tick.
                cn.write_Log("PurchaseReturn_Items", "5", "***Error Found******" + ex.ToString() + "******Error Found***");

                tmrPurchaseReturn_Items.Enabled = true;
            }
        }

        #endregion

        //PURCHASE RETURN_ITEMS_LOG
        #region//PURCHASE RETURN_ITEMS_LOG

        private void tmrPurchaseReturn_ItemsLog_Get()
        {
            // Fills strPurchaseReturn_ItemsLog1 and strPurchaseReturn_ItemsLog2 from the first
            // cell of the first and second result sets that Set_XMLdata1_TypeIUD returns for
            // 'PurchaseReturn_ItemsLog', in the same way as the other _Get methods.
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
            using (SqlDataAdapter adapter = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                String strQry = "EXEC Set_XMLdata1_TypeIUD 'PurchaseReturn_ItemsLog'";
                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                cnn.Open();
                cmd.CommandText = strQry;
                cmd.Connection = cnn;
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
                cnn.Close();
                // Only an empty DataSet is skipped; a single result set or an empty table still
                // throws from the indexing, and the exception reaches the caller.
                if (ds.Tables.Count > 0)
                {
                    // Column list for PurchaseReturn_ItemsLog.
                    strPurchaseReturn_ItemsLog1 = ds.Tables[0].Rows[0][0].ToString();
                    // SET clause for PurchaseReturn_ItemsLog.
                    strPurchaseReturn_ItemsLog2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        #endregion
    }
}
