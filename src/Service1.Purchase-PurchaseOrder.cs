/*
 * Copies unsent purchase rows from the database reached through cn.getConnection() to the one
 * reached through cn.getConnectionServerUpload(), one row per timer tick, for four tables:
 * Purchase, Purchase_DetailsItem, Purchase_DetailsItem_LOG and Purchase_LOG. Each _Get method runs
 * the stored procedure Set_XMLdata1_TypeIUD for one table name and stores two SQL fragments in
 * fields: a column list and an UPDATE SET clause. The matching _Tick handler splices those
 * fragments into its SQL as text, so it depends on those fields having been filled first. A tick
 * picks the lowest-keyed row of the branch with ServerUpdate1=0 and stages it in a Z_Temp_ table
 * on the upload side, where it is upserted. Only when the affected-row count covers the row does
 * the tick stage the same row on the source side and set ServerUpdate1=1 there; otherwise the row
 * is picked again on a later tick.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Windows.Forms;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Sends at most one Purchase row per call, in three steps whose order matters: read on the
        /// source side, upsert on the upload side, then flag on the source side. Example: the row
        /// with the lowest unsent PurchaseID is not yet on the upload side, so the UPDATE affects 0
        /// rows and the INSERT affects 1, giving j=1, which is at least the 1 fetched row, so the
        /// row gets ServerUpdate1=1. If it already exists there, the UPDATE gives 1 and the INSERT
        /// 0, with the same result.
        /// </summary>
        private void tmrPurchase_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off first stops it from starting this handler again while a
                // pass is still running; both the normal end of the try block and the outer catch
                // turn it back on.
                tmrPurchase.Enabled = false;
                // j adds up the rows reported by the upload-side UPDATE and INSERT; it stays at 0
                // if the upload step fails before them, which leaves the row unflagged.
                int j = 0;
                string strSqlQry = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {

                                // TOP 1 with ORDER BY PurchaseID picks the lowest-keyed unsent row
                                // of this branch, so rows go out in key order, one per tick.
                                // strPurchase1 is spliced in as the column list, and the same list
                                // is reused by the upload-side INSERT, so the fetched columns line
                                // up with that INSERT.
                                strSqlQry = "SELECT TOP 1 " + strPurchase1 + " FROM Purchase WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY PurchaseID";
                                if (conn.State == ConnectionState.Open) conn.Close();
                                conn.Open();
                                cmd.CommandText = strSqlQry;
                                // BranchId is passed as a parameter, so only rows of this branch
                                // are read.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = conn;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                // The fetched row now exists only in ds; it is copied to the
                                // upload side and later copied again to the source side for
                                // flagging.
                                conn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // With no unsent row nothing is written anywhere and the
                                    // handler goes straight to re-enabling the timer.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Opens a separate connection to the upload target; the
                                        // source connection above is already closed at this point.
                                        using (SqlConnection conn_Server = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd_Server = new SqlCommand("", conn_Server))
                                            {
                                                try
                                                {
                                                    conn_Server.Open();
                                                    // The @BranchId parameter is added once and is
                                                    // reused by every command text set on cmd_Server
                                                    // below.
                                                    cmd_Server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clearing this branch's staging rows first means
                                                    // the joins below see only the row just fetched;
                                                    // rows left behind by a pass that stopped partway
                                                    // would otherwise be upserted again.
                                                    cmd_Server.CommandText = "DELETE FROM Z_Temp_Purchase WHERE BranchId=@BranchId";
                                                    cmd_Server.ExecuteNonQuery();
                                                    using (SqlBulkCopy objSyncSPBCForeFill = new SqlBulkCopy(conn_Server))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is given in seconds.
                                                            objSyncSPBCForeFill.BulkCopyTimeout = 60000;
                                                            objSyncSPBCForeFill.DestinationTableName = "Z_Temp_Purchase";
                                                            // No ColumnMappings are set, so SqlBulkCopy matches
                                                            // columns by position; the staging table's column
                                                            // order has to match the order of strPurchase1.
                                                            objSyncSPBCForeFill.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A bulk-copy failure is logged with stage code 1
                                                            // and not rethrown. The UPDATE and INSERT then find
                                                            // no staged row, j ends at 0, and the row stays
                                                            // unflagged for the next tick.
                                                            cn.write_Log("Purchase", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objSyncSPBCForeFill.Close();
                                                        }
                                                    }

                                                    // CommandTimeout is in seconds and applies to the
                                                    // UPDATE, INSERT and DELETE that follow on this
                                                    // command.
                                                    cmd_Server.CommandTimeout = 60;

                                                    // strPurchase2 supplies the SET clause. The join on
                                                    // PurchaseID and BranchId overwrites a row that
                                                    // already exists on the upload side, and the
                                                    // affected count goes into j.
                                                    strSqlQry = "UPDATE d1 SET " + strPurchase2 + " FROM Purchase d1 INNER JOIN Z_Temp_Purchase d2 ON d1.PurchaseID=d2.PurchaseID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    j = j + cmd_Server.ExecuteNonQuery();

                                                    // The NOT EXISTS test on the same key pair inserts
                                                    // only staged rows that the UPDATE could not match,
                                                    // so each staged row is counted once, by one of the
                                                    // two statements.
                                                    strSqlQry = " INSERT INTO Purchase (" + strPurchase1 + ")";
                                                    strSqlQry = strSqlQry + " SELECT " + strPurchase1;
                                                    strSqlQry = strSqlQry + " FROM Z_Temp_Purchase tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT PurchaseID,BranchId FROM Purchase tbl WHERE tbl.PurchaseID=tb.PurchaseID AND tbl.BranchId=tb.BranchId)";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    j = j + cmd_Server.ExecuteNonQuery();

                                                    // Empties the upload-side staging rows of this
                                                    // branch after the upsert; this count is not added
                                                    // to j.
                                                    strSqlQry = " ;DELETE FROM Z_Temp_Purchase WHERE BranchId=@BranchId";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    cmd_Server.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage code 2 covers a failure to open the
                                                    // connection, clear the staging table, upsert or
                                                    // clean up. j keeps whatever counts were added
                                                    // before the failure.
                                                    cn.write_Log("Purchase", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn_Server.Close();
                                                }
                                            }
                                        }
                                        // ds holds one row here, so the test needs at least one
                                        // affected row. Example: j=1 leads to flagging; j=0 skips
                                        // it, the row keeps ServerUpdate1=0 and is selected again
                                        // on the next tick.
                                        if (j >= ds.Tables[0].Rows.Count)
                                        {
                                            // Flagging also goes through a staging table, this
                                            // time on the source side, so the UPDATE can join on
                                            // the full key of the row that was sent.
                                            using (SqlConnection conn_local = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd_local = new SqlCommand("", conn_local))
                                                {
                                                    try
                                                    {
                                                        conn_local.Open();
                                                        cmd_local.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears this branch's source-side staging rows so
                                                        // the flagging join matches only the row copied in
                                                        // next.
                                                        cmd_local.CommandText = "DELETE FROM Z_Temp_Purchase WHERE BranchId=@BranchId";
                                                        cmd_local.ExecuteNonQuery();
                                                        using (SqlBulkCopy objSyncSPBCForeFill = new SqlBulkCopy(conn_local))
                                                        {
                                                            try
                                                            {
                                                                objSyncSPBCForeFill.BulkCopyTimeout = 60000;
                                                                objSyncSPBCForeFill.DestinationTableName = "Z_Temp_Purchase";
                                                                // This is the same single row that was sent to the
                                                                // upload side, copied by position again.
                                                                objSyncSPBCForeFill.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // If this copy fails, the flagging UPDATE joins
                                                                // against an empty staging table and changes
                                                                // nothing. The row is then sent and upserted again
                                                                // on a later tick.
                                                                cn.write_Log("Purchase", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                objSyncSPBCForeFill.Close();
                                                            }
                                                        }
                                                        // 60000 here is the command timeout in seconds for
                                                        // the flagging batch below.
                                                        cmd_local.CommandTimeout = 60000;
                                                        // Setting ServerUpdate1=1 drops the row from the TOP
                                                        // 1 query, so the next tick moves on to the next
                                                        // key. The staging clear runs in the same batch.
                                                        strSqlQry = "UPDATE d1 SET ServerUpdate1=1 FROM Purchase d1 INNER JOIN Z_Temp_Purchase d2 ON d1.PurchaseID=d2.PurchaseID AND d1.BranchId=d2.BranchId;";
                                                        strSqlQry = strSqlQry + " ;DELETE FROM Z_Temp_Purchase WHERE BranchId=@BranchId";
                                                        cmd_local.CommandText = strSqlQry;
                                                        cmd_local.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage code 4 means the upload may have succeeded
                                                        // while the flag was not set, so the row will be
                                                        // upserted again later.
                                                        cn.write_Log("Purchase", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        conn_local.Close();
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
                strSqlQry = null;
                // Re-enables the timer after a normal pass, whether or not a row was sent.
                tmrPurchase.Enabled = true;

            }
            catch (Exception ex)
            {
                // Stage code 5 catches anything not handled by the inner catches, such as a
                // failure to read the source row. The timer is re-enabled here as well so later
                // ticks keep running.
                cn.write_Log("Purchase", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrPurchase.Enabled = true;
            }
        }
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'Purchase_DetailsItem' and keeps the first cell of its
        /// first two result sets. tmrPurchase_DetailsItem_Tick uses strPurchase_DetailsItem1 as the
        /// column list for its SELECT and INSERT, and strPurchase_DetailsItem2 as the SET clause of
        /// its upload-side UPDATE.
        /// </summary>
        private void tmrPurchase_DetailsItem_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is a literal inside the EXEC text, and the command
                            // has no parameters.
                            string strSqlQry = "EXEC Set_XMLdata1_TypeIUD 'Purchase_DetailsItem'";
                            if (conn.State == ConnectionState.Open) conn.Close();
                            conn.Open();
                            cmd.CommandText = strSqlQry;
                            cmd.Connection = conn;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            conn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Both values are kept as plain text and later concatenated into
                                // SQL unchanged, so they must be valid T-SQL fragments for
                                // Purchase_DetailsItem.
                                strPurchase_DetailsItem1 = ds.Tables[0].Rows[0][0].ToString();
                                strPurchase_DetailsItem2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends at most one Purchase_DetailsItem row per call, in the same order as the Purchase
        /// handler: read, upsert on the upload side, then flag on the source side. Its key is
        /// PurchaseTransID together with BranchId, and it writes its log lines under
        /// "Purchase_DetailsItem" with stage codes 1 to 5.
        /// </summary>
        private void tmrPurchase_DetailsItem_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off for the whole pass and is switched back on at the end of the
                // try block or in the outer catch.
                tmrPurchase_DetailsItem.Enabled = false;
                // j collects the UPDATE and INSERT counts reported by the upload side and decides
                // whether the row gets flagged.
                int j = 0;
                string strSqlQry = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the unsent detail row with the lowest PurchaseTransID for
                                // this branch, using strPurchase_DetailsItem1 as the column list.
                                strSqlQry = "SELECT TOP 1 " + strPurchase_DetailsItem1 + " FROM Purchase_DetailsItem WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY PurchaseTransID";
                                if (conn.State == ConnectionState.Open) conn.Close();
                                conn.Open();
                                cmd.CommandText = strSqlQry;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = conn;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                // The source connection is closed before the upload connection is
                                // opened, so the two connections are never open at the same time.
                                conn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection conn_Server = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd_Server = new SqlCommand("", conn_Server))
                                            {
                                                try
                                                {
                                                    conn_Server.Open();
                                                    cmd_Server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Removes this branch's leftover rows from the
                                                    // upload-side staging table so that only the fetched
                                                    // row takes part in the upsert.
                                                    cmd_Server.CommandText = "DELETE FROM Z_Temp_Purchase_DetailsItem WHERE BranchId=@BranchId";
                                                    cmd_Server.ExecuteNonQuery();
                                                    using (SqlBulkCopy objSyncSPBCForeFill = new SqlBulkCopy(conn_Server))
                                                    {
                                                        try
                                                        {
                                                            objSyncSPBCForeFill.BulkCopyTimeout = 60000;
                                                            objSyncSPBCForeFill.DestinationTableName = "Z_Temp_Purchase_DetailsItem";
                                                            // Columns are matched by position because no
                                                            // mappings are set, so Z_Temp_Purchase_DetailsItem
                                                            // must have its columns in the order of
                                                            // strPurchase_DetailsItem1.
                                                            objSyncSPBCForeFill.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A copy failure is logged and the pass goes on;
                                                            // with nothing staged, j stays at 0 and no flag is
                                                            // set.
                                                            cn.write_Log("Purchase_DetailsItem", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objSyncSPBCForeFill.Close();
                                                        }
                                                    }

                                                    cmd_Server.CommandTimeout = 60;

                                                    // Overwrites an existing upload-side detail row that
                                                    // matches on PurchaseTransID and BranchId, using the
                                                    // SET clause from strPurchase_DetailsItem2.
                                                    strSqlQry = "UPDATE d1 SET " + strPurchase_DetailsItem2 + " FROM Purchase_DetailsItem d1 INNER JOIN Z_Temp_Purchase_DetailsItem d2 ON d1.PurchaseTransID=d2.PurchaseTransID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    j = j + cmd_Server.ExecuteNonQuery();

                                                    // Inserts the staged row only if no row with the
                                                    // same PurchaseTransID and BranchId exists, so a row
                                                    // updated above is not inserted twice.
                                                    strSqlQry = " INSERT INTO Purchase_DetailsItem (" + strPurchase_DetailsItem1 + ")";
                                                    strSqlQry = strSqlQry + " SELECT " + strPurchase_DetailsItem1;
                                                    strSqlQry = strSqlQry + " FROM Z_Temp_Purchase_DetailsItem tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT PurchaseTransID,BranchId FROM Purchase_DetailsItem tbl WHERE tbl.PurchaseTransID=tb.PurchaseTransID AND tbl.BranchId=tb.BranchId)";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    j = j + cmd_Server.ExecuteNonQuery();

                                                    // Cleans up the upload-side staging rows of this
                                                    // branch once the upsert is done.
                                                    strSqlQry = " ;DELETE FROM Z_Temp_Purchase_DetailsItem WHERE BranchId=@BranchId";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    cmd_Server.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("Purchase_DetailsItem", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn_Server.Close();
                                                }
                                            }
                                        }
                                        // Example: an existing row gives 1 + 0 and a new row gives
                                        // 0 + 1, so j=1 matches the single fetched row; j=0 after
                                        // a failure leaves the row for a later tick.
                                        if (j >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection conn_local = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd_local = new SqlCommand("", conn_local))
                                                {
                                                    try
                                                    {
                                                        conn_local.Open();
                                                        cmd_local.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Starts the flagging step with an empty source-side
                                                        // staging set for this branch.
                                                        cmd_local.CommandText = "DELETE FROM Z_Temp_Purchase_DetailsItem WHERE BranchId=@BranchId";
                                                        cmd_local.ExecuteNonQuery();
                                                        using (SqlBulkCopy objSyncSPBCForeFill = new SqlBulkCopy(conn_local))
                                                        {
                                                            try
                                                            {
                                                                objSyncSPBCForeFill.BulkCopyTimeout = 60000;
                                                                objSyncSPBCForeFill.DestinationTableName = "Z_Temp_Purchase_DetailsItem";
                                                                // Stages the sent row locally so the flagging UPDATE
                                                                // can match it on PurchaseTransID and BranchId.
                                                                objSyncSPBCForeFill.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // A failed local copy means no flag is set, and the
                                                                // row will be upserted again on a later tick.
                                                                cn.write_Log("Purchase_DetailsItem", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                objSyncSPBCForeFill.Close();
                                                            }
                                                        }
                                                        cmd_local.CommandTimeout = 60000;
                                                        // Marks the staged detail row as sent and then
                                                        // empties the staging rows in the same batch.
                                                        strSqlQry = "UPDATE d1 SET ServerUpdate1=1 FROM Purchase_DetailsItem d1 INNER JOIN Z_Temp_Purchase_DetailsItem d2 ON d1.PurchaseTransID=d2.PurchaseTransID AND d1.BranchId=d2.BranchId;";
                                                        strSqlQry = strSqlQry + " ;DELETE FROM Z_Temp_Purchase_DetailsItem WHERE BranchId=@BranchId";
                                                        cmd_local.CommandText = strSqlQry;
                                                        cmd_local.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage code 4 covers failures while flagging, after
                                                        // the upload side may already hold the row.
                                                        cn.write_Log("Purchase_DetailsItem", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        conn_local.Close();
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
                strSqlQry = null;
                // Re-enables the detail timer after a normal pass.
                tmrPurchase_DetailsItem.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs anything the inner catches did not handle and re-enables the timer so the
                // sync keeps going.
                cn.write_Log("Purchase_DetailsItem", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrPurchase_DetailsItem.Enabled = true;
            }
        }
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'Purchase_DetailsItem_LOG' and keeps the first cell of its
        /// first two result sets. strPurchase_DetailsItem_LOG1 is the column list and
        /// strPurchase_DetailsItem_LOG2 is the UPDATE SET clause used by
        /// tmrPurchase_DetailsItem_LOG_Tick.
        /// </summary>
        private void tmrPurchase_DetailsItem_LOG_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSqlQry = "EXEC Set_XMLdata1_TypeIUD 'Purchase_DetailsItem_LOG'";
                            if (conn.State == ConnectionState.Open) conn.Close();
                            conn.Open();
                            cmd.CommandText = strSqlQry;
                            cmd.Connection = conn;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            conn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Each value is taken as text from row 0, column 0 of its result
                                // set and later spliced into SQL unchanged.
                                strPurchase_DetailsItem_LOG1 = ds.Tables[0].Rows[0][0].ToString();
                                strPurchase_DetailsItem_LOG2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends at most one Purchase_DetailsItem_LOG row per call, keyed on TransID and BranchId,
        /// using the same read, upsert and flag sequence as the Purchase handler. It logs under
        /// "Purchase_DetailsItem_LOG" with stage codes 1 to 5.
        /// </summary>
        private void tmrPurchase_DetailsItem_LOG_Tick(object sender, EventArgs e)
        {
            try
            {
                // Keeps the timer from starting this handler again until the pass ends.
                tmrPurchase_DetailsItem_LOG.Enabled = false;
                // j only reaches the row count when the upload-side UPDATE or INSERT reports the
                // row.
                int j = 0;
                string strSqlQry = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the unsent log row with the lowest TransID for this
                                // branch, with strPurchase_DetailsItem_LOG1 as the column list.
                                strSqlQry = "SELECT TOP 1 " + strPurchase_DetailsItem_LOG1 + " FROM Purchase_DetailsItem_LOG WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TransID";
                                if (conn.State == ConnectionState.Open) conn.Close();
                                conn.Open();
                                cmd.CommandText = strSqlQry;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = conn;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                conn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection conn_Server = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd_Server = new SqlCommand("", conn_Server))
                                            {
                                                try
                                                {
                                                    conn_Server.Open();
                                                    cmd_Server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears stale upload-side staging rows of this
                                                    // branch before the new row is copied in.
                                                    cmd_Server.CommandText = "DELETE FROM Z_Temp_Purchase_DetailsItem_LOG WHERE BranchId=@BranchId";
                                                    cmd_Server.ExecuteNonQuery();
                                                    using (SqlBulkCopy objSyncSPBCForeFill = new SqlBulkCopy(conn_Server))
                                                    {
                                                        try
                                                        {
                                                            objSyncSPBCForeFill.BulkCopyTimeout = 60000;
                                                            objSyncSPBCForeFill.DestinationTableName = "Z_Temp_Purchase_DetailsItem_LOG";
                                                            // The copy is by column position, so
                                                            // Z_Temp_Purchase_DetailsItem_LOG must follow the
                                                            // column order of strPurchase_DetailsItem_LOG1.
                                                            objSyncSPBCForeFill.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A copy failure is logged and the pass goes on; the
                                                            // following statements then match nothing and j
                                                            // stays 0.
                                                            cn.write_Log("Purchase_DetailsItem_LOG", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objSyncSPBCForeFill.Close();
                                                        }
                                                    }

                                                    cmd_Server.CommandTimeout = 60;

                                                    // Updates a matching upload-side row on TransID and
                                                    // BranchId with the SET clause from
                                                    // strPurchase_DetailsItem_LOG2, and adds the
                                                    // affected count to j.
                                                    strSqlQry = "UPDATE d1 SET " + strPurchase_DetailsItem_LOG2 + " FROM Purchase_DetailsItem_LOG d1 INNER JOIN Z_Temp_Purchase_DetailsItem_LOG d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    j = j + cmd_Server.ExecuteNonQuery();

                                                    // The NOT EXISTS test on TransID and BranchId
                                                    // inserts only staged rows that the UPDATE did not
                                                    // touch.
                                                    strSqlQry = " INSERT INTO Purchase_DetailsItem_LOG (" + strPurchase_DetailsItem_LOG1 + ")";
                                                    strSqlQry = strSqlQry + " SELECT " + strPurchase_DetailsItem_LOG1;
                                                    strSqlQry = strSqlQry + " FROM Z_Temp_Purchase_DetailsItem_LOG tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransID,BranchId FROM Purchase_DetailsItem_LOG tbl WHERE tbl.TransID=tb.TransID AND tbl.BranchId=tb.BranchId)";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    j = j + cmd_Server.ExecuteNonQuery();

                                                    // Empties the upload-side staging rows of this
                                                    // branch after the upsert.
                                                    strSqlQry = " ;DELETE FROM Z_Temp_Purchase_DetailsItem_LOG WHERE BranchId=@BranchId";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    cmd_Server.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("Purchase_DetailsItem_LOG", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn_Server.Close();
                                                }
                                            }
                                        }
                                        // With one fetched row, any j of 1 or more leads to
                                        // flagging; j=0 leaves ServerUpdate1 at 0 so the row is
                                        // tried again.
                                        if (j >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection conn_local = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd_local = new SqlCommand("", conn_local))
                                                {
                                                    try
                                                    {
                                                        conn_local.Open();
                                                        cmd_local.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears the source-side staging rows of this branch
                                                        // so the flagging join sees only the sent row.
                                                        cmd_local.CommandText = "DELETE FROM Z_Temp_Purchase_DetailsItem_LOG WHERE BranchId=@BranchId";
                                                        cmd_local.ExecuteNonQuery();
                                                        using (SqlBulkCopy objSyncSPBCForeFill = new SqlBulkCopy(conn_local))
                                                        {
                                                            try
                                                            {
                                                                objSyncSPBCForeFill.BulkCopyTimeout = 60000;
                                                                objSyncSPBCForeFill.DestinationTableName = "Z_Temp_Purchase_DetailsItem_LOG";
                                                                // Copies the same row into the source-side staging
                                                                // table, matching columns by position.
                                                                objSyncSPBCForeFill.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // If this copy fails, nothing gets flagged and the
                                                                // row is sent again on a later tick.
                                                                cn.write_Log("Purchase_DetailsItem_LOG", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                objSyncSPBCForeFill.Close();
                                                            }
                                                        }
                                                        cmd_local.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on the row matched by TransID
                                                        // and BranchId, then clears staging in the same
                                                        // batch.
                                                        strSqlQry = "UPDATE d1 SET ServerUpdate1=1 FROM Purchase_DetailsItem_LOG d1 INNER JOIN Z_Temp_Purchase_DetailsItem_LOG d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId;";
                                                        strSqlQry = strSqlQry + " ;DELETE FROM Z_Temp_Purchase_DetailsItem_LOG WHERE BranchId=@BranchId";
                                                        cmd_local.CommandText = strSqlQry;
                                                        cmd_local.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage code 4 marks a failure in the flagging step.
                                                        cn.write_Log("Purchase_DetailsItem_LOG", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        conn_local.Close();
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
                strSqlQry = null;
                // Re-enables the timer after a normal pass.
                tmrPurchase_DetailsItem_LOG.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs any error the inner catches did not handle and re-enables the timer.
                cn.write_Log("Purchase_DetailsItem_LOG", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrPurchase_DetailsItem_LOG.Enabled = true;
            }
        }
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'Purchase_LOG' and keeps the first cell of its first two
        /// result sets. strPurchase_LOG1 is used as the column list and strPurchase_LOG2 as the
        /// UPDATE SET clause by tmrPurchase_LOG_Tick.
        /// </summary>
        private void tmrPurchase_LOG_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSqlQry = "EXEC Set_XMLdata1_TypeIUD 'Purchase_LOG'";
                            if (conn.State == ConnectionState.Open) conn.Close();
                            conn.Open();
                            cmd.CommandText = strSqlQry;
                            cmd.Connection = conn;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            conn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Both fragments are read from row 0, column 0 and are later
                                // concatenated into SQL unchanged.
                                strPurchase_LOG1 = ds.Tables[0].Rows[0][0].ToString();
                                strPurchase_LOG2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends at most one Purchase_LOG row per call, keyed on TransID and BranchId, with the
        /// same read, upsert and flag steps as the Purchase handler. It logs under "Purchase_LOG"
        /// with stage codes 1 to 5.
        /// </summary>
        private void tmrPurchase_LOG_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops the timer during the pass; it is switched back on at the end of the try
                // block or in the outer catch.
                tmrPurchase_LOG.Enabled = false;
                // j holds the UPDATE plus INSERT counts from the upload side and decides whether
                // the flagging step runs.
                int j = 0;
                string strSqlQry = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the unsent Purchase_LOG row with the lowest TransID for
                                // this branch, with strPurchase_LOG1 as the column list.
                                strSqlQry = "SELECT TOP 1 " + strPurchase_LOG1 + " FROM Purchase_LOG WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TransID";
                                if (conn.State == ConnectionState.Open) conn.Close();
                                conn.Open();
                                cmd.CommandText = strSqlQry;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = conn;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                conn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection conn_Server = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd_Server = new SqlCommand("", conn_Server))
                                            {
                                                try
                                                {
                                                    conn_Server.Open();
                                                    cmd_Server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's upload-side staging rows so
                                                    // only the fetched row is upserted.
                                                    cmd_Server.CommandText = "DELETE FROM Z_Temp_Purchase_LOG WHERE BranchId=@BranchId";
                                                    cmd_Server.ExecuteNonQuery();
                                                    using (SqlBulkCopy objSyncSPBCForeFill = new SqlBulkCopy(conn_Server))
                                                    {
                                                        try
                                                        {
                                                            objSyncSPBCForeFill.BulkCopyTimeout = 60000;
                                                            objSyncSPBCForeFill.DestinationTableName = "Z_Temp_Purchase_LOG";
                                                            // The copy is by column position, so
                                                            // Z_Temp_Purchase_LOG must follow the column order
                                                            // of strPurchase_LOG1.
                                                            objSyncSPBCForeFill.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Logged and not rethrown; with nothing staged, j
                                                            // ends at 0 and the row is not flagged.
                                                            cn.write_Log("Purchase_LOG", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objSyncSPBCForeFill.Close();
                                                        }
                                                    }

                                                    cmd_Server.CommandTimeout = 60;

                                                    // Overwrites a matching upload-side row on TransID
                                                    // and BranchId with the SET clause from
                                                    // strPurchase_LOG2.
                                                    strSqlQry = "UPDATE d1 SET " + strPurchase_LOG2 + " FROM Purchase_LOG d1 INNER JOIN Z_Temp_Purchase_LOG d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    j = j + cmd_Server.ExecuteNonQuery();

                                                    // Inserts the staged row only if no row with the
                                                    // same TransID and BranchId exists, so each row is
                                                    // counted once.
                                                    strSqlQry = " INSERT INTO Purchase_LOG (" + strPurchase_LOG1 + ")";
                                                    strSqlQry = strSqlQry + " SELECT " + strPurchase_LOG1;
                                                    strSqlQry = strSqlQry + " FROM Z_Temp_Purchase_LOG tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransID,BranchId FROM Purchase_LOG tbl WHERE tbl.TransID=tb.TransID AND tbl.BranchId=tb.BranchId)";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    j = j + cmd_Server.ExecuteNonQuery();

                                                    // Empties the upload-side staging rows of this
                                                    // branch after the upsert.
                                                    strSqlQry = " ;DELETE FROM Z_Temp_Purchase_LOG WHERE BranchId=@BranchId";
                                                    cmd_Server.CommandText = strSqlQry;
                                                    cmd_Server.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("Purchase_LOG", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn_Server.Close();
                                                }
                                            }
                                        }
                                        // Example: a new row gives j = 0 + 1 = 1, which is at
                                        // least 1, so it is flagged; a failure before the upsert
                                        // gives 0, and the row is tried again.
                                        if (j >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection conn_local = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd_local = new SqlCommand("", conn_local))
                                                {
                                                    try
                                                    {
                                                        conn_local.Open();
                                                        cmd_local.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears the source-side staging rows of this branch
                                                        // before the sent row is copied in for flagging.
                                                        cmd_local.CommandText = "DELETE FROM Z_Temp_Purchase_LOG WHERE BranchId=@BranchId";
                                                        cmd_local.ExecuteNonQuery();
                                                        using (SqlBulkCopy objSyncSPBCForeFill = new SqlBulkCopy(conn_local))
                                                        {
                                                            try
                                                            {
                                                                objSyncSPBCForeFill.BulkCopyTimeout = 60000;
                                                                objSyncSPBCForeFill.DestinationTableName = "Z_Temp_Purchase_LOG";
                                                                // Stages the sent row locally so the flag can be set
                                                                // by joining on TransID and BranchId.
                                                                objSyncSPBCForeFill.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // If this copy fails, nothing gets flagged and the
                                                                // row is upserted again on a later tick.
                                                                cn.write_Log("Purchase_LOG", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                objSyncSPBCForeFill.Close();
                                                            }
                                                        }
                                                        cmd_local.CommandTimeout = 60000;
                                                        // Marks the staged Purchase_LOG row as sent and then
                                                        // clears staging, both in one batch.
                                                        strSqlQry = "UPDATE d1 SET ServerUpdate1=1 FROM Purchase_LOG d1 INNER JOIN Z_Temp_Purchase_LOG d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId;";
                                                        strSqlQry = strSqlQry + " ;DELETE FROM Z_Temp_Purchase_LOG WHERE BranchId=@BranchId";
                                                        cmd_local.CommandText = strSqlQry;
                                                        cmd_local.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage code 4 marks a failure in the flagging step.
                                                        cn.write_Log("Purchase_LOG", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        conn_local.Close();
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
                strSqlQry = null;
                // Re-enables the timer after a normal pass.
                tmrPurchase_LOG.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs any error the inner catches did not handle and re-enables the timer so
                // later ticks still run.
                cn.write_Log("Purchase_LOG", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrPurchase_LOG.Enabled = true;
            }
        }
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'PurchaseOrder' and stores the first cell of its first
        /// result set in strPurchaseOrder1 and of its second in strPurchaseOrder2, using the same
        /// two-result-set layout as the other _Get methods.
        /// </summary>
        private void tmrPurchaseOrder_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSqlQry = "EXEC Set_XMLdata1_TypeIUD 'PurchaseOrder'";
                            if (conn.State == ConnectionState.Open) conn.Close();
                            conn.Open();
                            cmd.CommandText = strSqlQry;
                            cmd.Connection = conn;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            conn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Both values are kept as plain text taken from row 0, column 0 of
                                // each result set.
                                strPurchaseOrder1 = ds.Tables[0].Rows[0][0].ToString();
                                strPurchaseOrder2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

    }
}
