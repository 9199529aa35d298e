/*
 * Pushes rows of several tables from a local SQL Server database to an upload server and then
 * marks them as sent in the local database. A Get method runs Set_XMLdata1_TypeIUD for one table
 * name and stores two strings in fields: a column list and the assignments for an UPDATE SET
 * clause. A timer tick reads the oldest unsent row of this branch, bulk copies it into a Z_Temp_
 * staging table on the upload server, and updates or inserts it into the real table there by id
 * and BranchId. If the affected row counts cover the rows read, the tick stages the same row
 * locally and sets ServerUpdate1=1, so the next tick moves on to the following row. The string
 * fields must already hold their SQL fragments before a tick builds its queries from them.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Data;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region SQL_TableAccess
        /// <summary>
        /// Moves one TableAccess row of this branch to the upload server on each tick, then marks
        /// it as sent locally. Phase one upserts the row on the server through Z_Temp_TableAccess.
        /// Phase two runs only if that upsert reports enough affected rows. strTableAccess1 is used
        /// as a column list and strTableAccess2 as the assignments after SET, so both must hold
        /// valid SQL fragments. Errors are logged under the name TableAccess with step codes 1 to
        /// 5, and none of them escape the handler.
        /// </summary>
        private void tmrTableAccess_Tick(object sender, EventArgs e)//01
        {
            try
            {
                // The timer stays off while the pass runs, so a slow database round trip cannot
                // start a second, overlapping pass on the same row.
                tmrTableAccess.Enabled = false;
                // Total rows changed on the upload server by the UPDATE and the INSERT. It stays 0
                // if either statement throws before it adds its count.
                int sucVal = 0;
                string query = "";
                using (SqlConnection cnL = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdL = new SqlCommand())
                    {
                        using (SqlDataAdapter daL = new SqlDataAdapter())
                        {
                            using (DataSet dsRecordsL = new DataSet())
                            {
                                // TOP 1 with ORDER BY TAId takes the lowest unsent id, so rows go
                                // up one per tick in id order. The row stays first in line until
                                // phase two flips its ServerUpdate1 flag.
                                query = "SELECT TOP 1 " + strTableAccess1 + " FROM TableAccess WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TAId";
                                if (cnL.State == ConnectionState.Open) cnL.Close();
                                cnL.Open();
                                cmdL.CommandText = query;
                                // BranchId is bound as a parameter, while the column list is
                                // concatenated into the text. Only rows of the branch held in
                                // PageBase.BranchId are read.
                                cmdL.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdL.Connection = cnL;
                                daL.SelectCommand = cmdL;
                                // Fill fetches the row into memory, so the local connection can be
                                // closed before the remote work starts and the same DataTable can
                                // be reused for both bulk copies.
                                daL.Fill(dsRecordsL);
                                cnL.Close();
                                // An empty result means there is nothing left to send for this
                                // branch. The tick then skips all remote and local writes and only
                                // re-enables the timer.
                                if (dsRecordsL.Tables.Count > 0 && dsRecordsL.Tables[0].Rows.Count > 0)
                                {
                                    // Phase one works against the server reached through
                                    // getConnectionServerUpload, and its staging table
                                    // Z_Temp_TableAccess must exist there.
                                    using (SqlConnection cnE = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdE = new System.Data.SqlClient.SqlCommand("", cnE))
                                        {
                                            try
                                            {
                                                cnE.Open();
                                                // The parameter is added once. Each later statement
                                                // on cmdE only swaps CommandText, and the @BranchId
                                                // in those statements binds to this same parameter.
                                                cmdE.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's leftovers from the staging
                                                // table first. Otherwise rows from an earlier,
                                                // half-finished pass would be upserted again
                                                // together with the current row.
                                                cmdE.CommandText = "DELETE FROM Z_Temp_TableAccess WHERE BranchId=@BranchId";
                                                cmdE.ExecuteNonQuery();
                                                // SqlBulkCopy writes the DataTable into the staging
                                                // table in one batch over the already open cnE
                                                // connection.
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnE))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds, so this allows a
                                                        // very long copy before a timeout is raised.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_TableAccess";
                                                        // No column mappings are set, so columns are matched
                                                        // by position. The column order of
                                                        // Z_Temp_TableAccess must therefore match the order
                                                        // in strTableAccess1.
                                                        bulkCopy.WriteToServer(dsRecordsL.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed copy is only logged with code 1.
                                                        // Execution goes on with an empty staging table, so
                                                        // the UPDATE and INSERT below change 0 rows, sucVal
                                                        // stays 0 and phase two is skipped.
                                                        cn.write_Log("TableAccess", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        // Close the SqlBulkCopy object
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                // CommandTimeout is in seconds and applies to each
                                                // of the following statements on cmdE.
                                                cmdE.CommandTimeout = 60;
                                                // Overwrites server rows that already have the same
                                                // TAId and BranchId with the staged values.
                                                // strTableAccess2 supplies the assignments, which
                                                // can refer to d2 for the staged values.
                                                query = "UPDATE d1 SET " + strTableAccess2 + " FROM TableAccess d1 INNER JOIN Z_Temp_TableAccess d2 ON d1.TAId=d2.TAId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdE.CommandText = query;
                                                // ExecuteNonQuery returns the number of rows
                                                // changed. For one staged row that already exists on
                                                // the server, this adds 1.
                                                sucVal = sucVal + cmdE.ExecuteNonQuery();

                                                // Inserts only the staged rows that have no TAId and
                                                // BranchId match on the server. Running it after the
                                                // UPDATE keeps one row from being both updated and
                                                // inserted.
                                                query = " INSERT INTO TableAccess (" + strTableAccess1 + ")";
                                                query += " SELECT " + strTableAccess1;
                                                query += " FROM Z_Temp_TableAccess tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TAId,BranchId FROM TableAccess tbl WHERE tbl.TAId=tb.TAId AND tbl.BranchId=tb.BranchId)";
                                                cmdE.CommandText = query;
                                                // For a new row the UPDATE gave 0 and this adds 1.
                                                // Either way a single read row ends with sucVal = 1.
                                                sucVal = sucVal + cmdE.ExecuteNonQuery();

                                                // Empties this branch's staging rows on the server
                                                // once they have been merged. The leading semicolon
                                                // only ends a previous statement in the batch and
                                                // changes nothing else.
                                                query = " ;DELETE FROM Z_Temp_TableAccess WHERE BranchId=@BranchId";
                                                cmdE.CommandText = query;
                                                cmdE.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2 covers opening the upload connection and
                                                // the delete, update and insert statements. A
                                                // failure here leaves sucVal short, so the row is
                                                // not marked and the next tick tries it again.
                                                cn.write_Log("TableAccess", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                // Closing here runs even after a logged failure,
                                                // before the local marking phase opens its own
                                                // connection.
                                                cnE.Close();
                                            }
                                        }
                                    }
                                    // Marks the row only when the server reported at least one
                                    // changed row per row read. With 1 row read, sucVal 1 passes.
                                    // A sucVal of 0 from a failed copy or statement skips marking.
                                    if (sucVal >= dsRecordsL.Tables[0].Rows.Count)
                                    {
                                        // Phase two uses getConnection, the same local database as
                                        // the read. The local database also needs a
                                        // Z_Temp_TableAccess table, which identifies the row to
                                        // mark.
                                        using (SqlConnection cnE = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdE = new System.Data.SqlClient.SqlCommand("", cnE))
                                            {
                                                try
                                                {
                                                    cnE.Open();
                                                    cmdE.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears the local staging rows of this branch so
                                                    // only the row just sent drives the UPDATE below.
                                                    cmdE.CommandText = "DELETE FROM Z_Temp_TableAccess WHERE BranchId=@BranchId";
                                                    cmdE.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnE))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_TableAccess";
                                                            // Copies the same in-memory row that was sent, so
                                                            // the join below marks exactly the TAId and BranchId
                                                            // that reached the server.
                                                            bulkCopy.WriteToServer(dsRecordsL.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 3 is a failed local copy. The staging table
                                                            // then stays empty, the UPDATE marks nothing, and
                                                            // the row is sent again on the next tick.
                                                            cn.write_Log("TableAccess", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // Timeout in seconds for the mark-and-clear batch
                                                    // below.
                                                    cmdE.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the local row matched by
                                                    // TAId and BranchId. The read query skips it from
                                                    // then on and the next unsent TAId comes up.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM TableAccess d1 INNER JOIN Z_Temp_TableAccess d2 ON d1.TAId=d2.TAId AND d1.BranchId=d2.BranchId;";
                                                    // The mark and the staging cleanup go to the server
                                                    // as one batch in a single ExecuteNonQuery, both
                                                    // using the shared @BranchId parameter.
                                                    query = query + " ;DELETE FROM Z_Temp_TableAccess WHERE BranchId=@BranchId";
                                                    cmdE.CommandText = query;
                                                    cmdE.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4 covers the local connection, the delete,
                                                    // and the mark-and-clear batch. If this phase fails
                                                    // after the server upsert, the row is sent again and
                                                    // the UPDATE path applies it a second time.
                                                    cn.write_Log("TableAccess", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnE.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Both exit paths turn the timer back on, so a pass that fails is simply retried
                // on the next interval.
                query = null;
                tmrTableAccess.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 catches failures outside the inner handlers, such as the local read or
                // building the SQL. It still turns the timer back on so that syncing does not
                // stop.
                cn.write_Log("TableAccess", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTableAccess.Enabled = true;
            }
        }
        #endregion
        #region SQL_TaxationDepartment
        #region Get
        /// <summary>
        /// Loads the SQL fragments used by tmrTaxationDepartment_Tick. It runs Set_XMLdata1_TypeIUD
        /// for TaxationDepartment and keeps the first cell of the first two result sets. Errors are
        /// not caught here and reach the caller.
        /// </summary>
        private void tmrTaxationDepartment_Get()//02
        {
            using (SqlConnection cnL = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdL = new SqlCommand())
                {
                    using (SqlDataAdapter daL = new SqlDataAdapter())
                    {
                        using (DataSet dsRecordsL = new DataSet())
                        {
                            // The table name is a fixed literal and the statement has no
                            // parameters, so no BranchId is bound.
                            string query = "EXEC Set_XMLdata1_TypeIUD 'TaxationDepartment'";
                            if (cnL.State == ConnectionState.Open) cnL.Close();
                            cnL.Open();
                            cmdL.CommandText = query;
                            cmdL.Connection = cnL;
                            daL.SelectCommand = cmdL;
                            daL.Fill(dsRecordsL);
                            cnL.Close();
                            // Only the table count is checked. The code then reads row 0 of result
                            // sets 0 and 1 and expects both to hold a value.
                            if (dsRecordsL.Tables.Count > 0)
                            {
                                // Used as the column list in the tick's SELECT, INSERT column list
                                // and INSERT ... SELECT. Its order must match the staging table's
                                // column order for the positional bulk copy.
                                strTaxationDepartment1 = dsRecordsL.Tables[0].Rows[0][0].ToString();
                                // Used as the text after UPDATE d1 SET in the tick's server
                                // upsert.
                                strTaxationDepartment2 = dsRecordsL.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Does for TaxationDepartment what the TableAccess tick does, using TXID as the row id and
        /// Z_Temp_TaxationDepartment as staging. strTaxationDepartment1 and strTaxationDepartment2
        /// come from tmrTaxationDepartment_Get. Log entries use the name TaxationDepartment with
        /// codes 1 to 5.
        /// </summary>
        private void tmrTaxationDepartment_Tick(object sender, EventArgs e)//02
        {
            try
            {
                // Stops the timer so ticks do not overlap while this row is in transit.
                tmrTaxationDepartment.Enabled = false;
                // Sum of rows updated and inserted on the server. It is compared with the number
                // of rows read before marking.
                int sucVal = 0;
                string query = "";
                using (SqlConnection cnL = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdL = new SqlCommand())
                    {
                        using (SqlDataAdapter daL = new SqlDataAdapter())
                        {
                            using (DataSet dsRecordsL = new DataSet())
                            {
                                // Picks the lowest unsent TXID for this branch. Because the row is
                                // only flagged after a confirmed upsert, a failed pass retries the
                                // same TXID.
                                query = "SELECT TOP 1 " + strTaxationDepartment1 + " FROM TaxationDepartment WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TXID";
                                if (cnL.State == ConnectionState.Open) cnL.Close();
                                cnL.Open();
                                cmdL.CommandText = query;
                                cmdL.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdL.Connection = cnL;
                                daL.SelectCommand = cmdL;
                                // The result stays in dsRecordsL for the rest of the tick and
                                // feeds both bulk copies.
                                daL.Fill(dsRecordsL);
                                cnL.Close();
                                // No unsent row means no remote or local writes on this tick.
                                if (dsRecordsL.Tables.Count > 0 && dsRecordsL.Tables[0].Rows.Count > 0)
                                {
                                    // Upload server connection. Z_Temp_TaxationDepartment must
                                    // exist there with the same column order as
                                    // strTaxationDepartment1.
                                    using (SqlConnection cnE = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdE = new System.Data.SqlClient.SqlCommand("", cnE))
                                        {
                                            try
                                            {
                                                cnE.Open();
                                                // One @BranchId parameter serves the delete, update,
                                                // insert and cleanup that follow on this command.
                                                cmdE.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes stale staging rows of this branch before
                                                // the new row is copied in.
                                                cmdE.CommandText = "DELETE FROM Z_Temp_TaxationDepartment WHERE BranchId=@BranchId";
                                                cmdE.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnE))
                                                {
                                                    try
                                                    {
                                                        // Seconds, per SqlBulkCopy.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_TaxationDepartment";
                                                        // Columns are matched by position, because no
                                                        // mappings are given.
                                                        bulkCopy.WriteToServer(dsRecordsL.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A logged copy failure leaves staging empty, so
                                                        // both counts below are 0 and marking is skipped.
                                                        cn.write_Log("TaxationDepartment", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        // Close the SqlBulkCopy object
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                // A 60-second limit for each server statement that
                                                // follows.
                                                cmdE.CommandTimeout = 60;
                                                // Updates the existing server row with the same TXID
                                                // and BranchId using the assignments in
                                                // strTaxationDepartment2.
                                                query = "UPDATE d1 SET " + strTaxationDepartment2 + " FROM TaxationDepartment d1 INNER JOIN Z_Temp_TaxationDepartment d2 ON d1.TXID=d2.TXID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdE.CommandText = query;
                                                sucVal = sucVal + cmdE.ExecuteNonQuery();

                                                // Adds the staged row only if its TXID and BranchId
                                                // pair is not already on the server, which completes
                                                // the upsert begun by the UPDATE.
                                                query = " INSERT INTO TaxationDepartment (" + strTaxationDepartment1 + ")";
                                                query += " SELECT " + strTaxationDepartment1;
                                                query += " FROM Z_Temp_TaxationDepartment tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TXID,BranchId FROM TaxationDepartment tbl WHERE tbl.TXID=tb.TXID AND tbl.BranchId=tb.BranchId)";
                                                cmdE.CommandText = query;
                                                // One row read gives a sucVal of 1 from either the
                                                // UPDATE or this INSERT.
                                                sucVal = sucVal + cmdE.ExecuteNonQuery();

                                                // Clears this branch's staging rows on the server
                                                // after the merge.
                                                query = " ;DELETE FROM Z_Temp_TaxationDepartment WHERE BranchId=@BranchId";
                                                cmdE.CommandText = query;
                                                cmdE.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2. The row stays unsent and is retried on the
                                                // next tick.
                                                cn.write_Log("TaxationDepartment", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnE.Close();
                                            }
                                        }
                                    }
                                    // Example: 1 row read and the INSERT added 1, so 1 >= 1 and
                                    // the row is marked. If the UPDATE threw, sucVal is 0 and the
                                    // row is not marked.
                                    if (sucVal >= dsRecordsL.Tables[0].Rows.Count)
                                    {
                                        // Local database, where the staging table is reused to
                                        // find the row to flag.
                                        using (SqlConnection cnE = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdE = new System.Data.SqlClient.SqlCommand("", cnE))
                                            {
                                                try
                                                {
                                                    cnE.Open();
                                                    cmdE.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears local staging of this branch before the row
                                                    // is copied in.
                                                    cmdE.CommandText = "DELETE FROM Z_Temp_TaxationDepartment WHERE BranchId=@BranchId";
                                                    cmdE.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnE))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_TaxationDepartment";
                                                            // Same DataTable as was sent to the server.
                                                            bulkCopy.WriteToServer(dsRecordsL.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 3. Nothing is marked, and the row goes up
                                                            // again next time.
                                                            cn.write_Log("TaxationDepartment", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            // Close the SqlBulkCopy object
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // Seconds, for the final local batch.
                                                    cmdE.CommandTimeout = 60000;
                                                    // Flags the sent TXID locally so the next SELECT TOP
                                                    // 1 skips it.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM TaxationDepartment d1 INNER JOIN Z_Temp_TaxationDepartment d2 ON d1.TXID=d2.TXID AND d1.BranchId=d2.BranchId;";
                                                    // The staging cleanup runs in the same batch as the
                                                    // flag update.
                                                    query = query + " ;DELETE FROM Z_Temp_TaxationDepartment WHERE BranchId=@BranchId";
                                                    cmdE.CommandText = query;
                                                    cmdE.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4. The server already holds the row, and a
                                                    // resend takes the UPDATE path.
                                                    cn.write_Log("TaxationDepartment", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    // Runs after success or a logged failure.
                                                    cnE.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Re-enabled after the pass so the next row is picked up on the next interval.
                query = null;
                tmrTaxationDepartment.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 is for errors outside the nested handlers. The timer is turned back on
                // here too.
                cn.write_Log("TaxationDepartment", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTaxationDepartment.Enabled = true;
            }
        }
        #endregion
        #region SQL_TaxationDepartmentBill
        #region Get
        /// <summary>
        /// Fetches strTaxationDepartmentBill1 and strTaxationDepartmentBill2 for the bill tick
        /// through Set_XMLdata1_TypeIUD. Exceptions go to the caller.
        /// </summary>
        private void tmrTaxationDepartmentBill_Get()//02
        {
            using (SqlConnection cnL = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdL = new SqlCommand())
                {
                    using (SqlDataAdapter daL = new SqlDataAdapter())
                    {
                        using (DataSet dsRecordsL = new DataSet())
                        {
                            // The name passed to the procedure selects which table's fragments
                            // come back.
                            string query = "EXEC Set_XMLdata1_TypeIUD 'TaxationDepartmentBill'";
                            if (cnL.State == ConnectionState.Open) cnL.Close();
                            cnL.Open();
                            cmdL.CommandText = query;
                            cmdL.Connection = cnL;
                            daL.SelectCommand = cmdL;
                            daL.Fill(dsRecordsL);
                            cnL.Close();
                            // After this check, the code reads the first cell of two result sets.
                            if (dsRecordsL.Tables.Count > 0)
                            {
                                // Column list for the bill tick's SELECT and INSERT, in
                                // staging-table column order.
                                strTaxationDepartmentBill1 = dsRecordsL.Tables[0].Rows[0][0].ToString();
                                // Assignment list placed after SET in the bill tick's UPDATE.
                                strTaxationDepartmentBill2 = dsRecordsL.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Sends the lowest unsent TaxationDepartmentBill row of this branch to the upload server,
        /// keyed by TXIDBill and BranchId. It flags the row locally once the server reports it was
        /// updated or inserted. Logs use the name TaxationDepartmentBill with codes 1 to 5.
        /// </summary>
        private void tmrTaxationDepartmentBill_Tick(object sender, EventArgs e)//02
        {
            try
            {
                // No new tick can start until this pass ends and the timer is turned back on.
                tmrTaxationDepartmentBill.Enabled = false;
                // Counts server-side changes for the comparison that decides whether to flag the
                // row.
                int sucVal = 0;
                string query = "";
                using (SqlConnection cnL = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdL = new SqlCommand())
                    {
                        using (SqlDataAdapter daL = new SqlDataAdapter())
                        {
                            using (DataSet dsRecordsL = new DataSet())
                            {
                                // One row per tick, lowest TXIDBill first, among rows with
                                // ServerUpdate1=0.
                                query = "SELECT TOP 1 " + strTaxationDepartmentBill1 + " FROM TaxationDepartmentBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TXIDBill";
                                if (cnL.State == ConnectionState.Open) cnL.Close();
                                cnL.Open();
                                cmdL.CommandText = query;
                                cmdL.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdL.Connection = cnL;
                                daL.SelectCommand = cmdL;
                                // The result stays in memory for both the upload and the local
                                // marking phase.
                                daL.Fill(dsRecordsL);
                                cnL.Close();
                                // Nothing to send ends the pass without touching either staging
                                // table.
                                if (dsRecordsL.Tables.Count > 0 && dsRecordsL.Tables[0].Rows.Count > 0)
                                {
                                    // Connection to the upload server for the staging and upsert
                                    // steps.
                                    using (SqlConnection cnE = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdE = new System.Data.SqlClient.SqlCommand("", cnE))
                                        {
                                            try
                                            {
                                                cnE.Open();
                                                // Added once and bound again for each CommandText
                                                // set below.
                                                cmdE.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes this branch's old staging rows so only the
                                                // current row is merged.
                                                cmdE.CommandText = "DELETE FROM Z_Temp_TaxationDepartmentBill WHERE BranchId=@BranchId";
                                                cmdE.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnE))
                                                {
                                                    try
                                                    {
                                                        // Timeout in seconds.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_TaxationDepartmentBill";
                                                        // Positional column copy into
                                                        // Z_Temp_TaxationDepartmentBill.
                                                        bulkCopy.WriteToServer(dsRecordsL.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 1. With empty staging, sucVal ends at 0 and
                                                        // the row is kept for retry.
                                                        cn.write_Log("TaxationDepartmentBill", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        // Close the SqlBulkCopy object
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                // 60 seconds for each following server statement.
                                                cmdE.CommandTimeout = 60;
                                                // Overwrites the matching server row, joined on
                                                // TXIDBill and BranchId.
                                                query = "UPDATE d1 SET " + strTaxationDepartmentBill2 + " FROM TaxationDepartmentBill d1 INNER JOIN Z_Temp_TaxationDepartmentBill d2 ON d1.TXIDBill=d2.TXIDBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdE.CommandText = query;
                                                sucVal = sucVal + cmdE.ExecuteNonQuery();

                                                // Inserts the staged row when no server row shares
                                                // its TXIDBill and BranchId.
                                                query = " INSERT INTO TaxationDepartmentBill (" + strTaxationDepartmentBill1 + ")";
                                                query += " SELECT " + strTaxationDepartmentBill1;
                                                query += " FROM Z_Temp_TaxationDepartmentBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TXIDBill,BranchId FROM TaxationDepartmentBill tbl WHERE tbl.TXIDBill=tb.TXIDBill AND tbl.BranchId=tb.BranchId)";
                                                cmdE.CommandText = query;
                                                // Exactly one of the UPDATE and INSERT changes the
                                                // single staged row, so sucVal ends at 1 on success.
                                                sucVal = sucVal + cmdE.ExecuteNonQuery();

                                                // Server staging cleanup for this branch.
                                                query = " ;DELETE FROM Z_Temp_TaxationDepartmentBill WHERE BranchId=@BranchId";
                                                cmdE.CommandText = query;
                                                cmdE.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2. sucVal keeps whatever was counted before
                                                // the failure.
                                                cn.write_Log("TaxationDepartmentBill", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnE.Close();
                                            }
                                        }
                                    }
                                    // With 1 row read, marking needs at least 1 changed server
                                    // row.
                                    if (sucVal >= dsRecordsL.Tables[0].Rows.Count)
                                    {
                                        // Local database connection for flagging the row.
                                        using (SqlConnection cnE = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdE = new System.Data.SqlClient.SqlCommand("", cnE))
                                            {
                                                try
                                                {
                                                    cnE.Open();
                                                    cmdE.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Local staging is cleared before reuse.
                                                    cmdE.CommandText = "DELETE FROM Z_Temp_TaxationDepartmentBill WHERE BranchId=@BranchId";
                                                    cmdE.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnE))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_TaxationDepartmentBill";
                                                            // The row just sent is copied into local staging to
                                                            // drive the join.
                                                            bulkCopy.WriteToServer(dsRecordsL.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 3. An empty local staging table means nothing
                                                            // is flagged.
                                                            cn.write_Log("TaxationDepartmentBill", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            // Close the SqlBulkCopy object
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // Seconds.
                                                    cmdE.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the local row matched by
                                                    // TXIDBill and BranchId.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM TaxationDepartmentBill d1 INNER JOIN Z_Temp_TaxationDepartmentBill d2 ON d1.TXIDBill=d2.TXIDBill AND d1.BranchId=d2.BranchId;";
                                                    // Cleanup goes in the same batch.
                                                    query = query + " ;DELETE FROM Z_Temp_TaxationDepartmentBill WHERE BranchId=@BranchId";
                                                    cmdE.CommandText = query;
                                                    cmdE.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4. The row will be sent again and updated in
                                                    // place on the server.
                                                    cn.write_Log("TaxationDepartmentBill", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    // Closed whether marking succeeded or not.
                                                    cnE.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Restarts the timer for the next row.
                query = null;
                tmrTaxationDepartmentBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5. The timer restarts even after an unexpected error.
                cn.write_Log("TaxationDepartmentBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTaxationDepartmentBill.Enabled = true;
            }
        }
        #endregion
        #region SQL_TaxLogMaster
        #region Get
        /// <summary>
        /// Fills strTaxLogMaster1 and strTaxLogMaster2 from Set_XMLdata1_TypeIUD for TaxLogMaster.
        /// The tick below builds its SQL from them, so this must run first.
        /// </summary>
        private void tmrTaxLogMaster_Get()//02
        {
            using (SqlConnection cnL = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdL = new SqlCommand())
                {
                    using (SqlDataAdapter daL = new SqlDataAdapter())
                    {
                        using (DataSet dsRecordsL = new DataSet())
                        {
                            // No parameters: the table name is part of the literal text.
                            string query = "EXEC Set_XMLdata1_TypeIUD 'TaxLogMaster'";
                            if (cnL.State == ConnectionState.Open) cnL.Close();
                            cnL.Open();
                            cmdL.CommandText = query;
                            cmdL.Connection = cnL;
                            daL.SelectCommand = cmdL;
                            daL.Fill(dsRecordsL);
                            cnL.Close();
                            // Table count is the only check before row 0 of two result sets is
                            // read.
                            if (dsRecordsL.Tables.Count > 0)
                            {
                                // Column list for the TaxLogMaster SELECT and INSERT statements.
                                strTaxLogMaster1 = dsRecordsL.Tables[0].Rows[0][0].ToString();
                                // SET assignments for the TaxLogMaster server UPDATE.
                                strTaxLogMaster2 = dsRecordsL.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Transfers TaxLogMaster rows one at a time in TaxLogId order, staging them through
        /// Z_Temp_TaxLogMaster on the upload server and then locally. Logs use the name
        /// TaxLogMaster with codes 1 to 5.
        /// </summary>
        private void tmrTaxLogMaster_Tick(object sender, EventArgs e)//02
        {
            try
            {
                // The timer is off for the length of the pass.
                tmrTaxLogMaster.Enabled = false;
                // Server-side affected row total.
                int sucVal = 0;
                string query = "";
                using (SqlConnection cnL = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdL = new SqlCommand())
                    {
                        using (SqlDataAdapter daL = new SqlDataAdapter())
                        {
                            using (DataSet dsRecordsL = new DataSet())
                            {
                                // Lowest unsent TaxLogId for this branch.
                                query = "SELECT TOP 1 " + strTaxLogMaster1 + " FROM TaxLogMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TaxLogId";
                                if (cnL.State == ConnectionState.Open) cnL.Close();
                                cnL.Open();
                                cmdL.CommandText = query;
                                cmdL.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdL.Connection = cnL;
                                daL.SelectCommand = cmdL;
                                // Kept in memory for both bulk copies.
                                daL.Fill(dsRecordsL);
                                cnL.Close();
                                // Without an unsent row the tick only turns the timer back on.
                                if (dsRecordsL.Tables.Count > 0 && dsRecordsL.Tables[0].Rows.Count > 0)
                                {
                                    // Upload server connection.
                                    using (SqlConnection cnE = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdE = new System.Data.SqlClient.SqlCommand("", cnE))
                                        {
                                            try
                                            {
                                                cnE.Open();
                                                // Shared by every statement this command runs.
                                                cmdE.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears stale staging rows of this branch on the
                                                // server.
                                                cmdE.CommandText = "DELETE FROM Z_Temp_TaxLogMaster WHERE BranchId=@BranchId";
                                                cmdE.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnE))
                                                {
                                                    try
                                                    {
                                                        // Seconds.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_TaxLogMaster";
                                                        // Copied by column position into staging.
                                                        bulkCopy.WriteToServer(dsRecordsL.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 1. A failed copy leads to zero counts and no
                                                        // flagging.
                                                        cn.write_Log("TaxLogMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        // Close the SqlBulkCopy object
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                // 60 seconds per statement.
                                                cmdE.CommandTimeout = 60;
                                                // Updates the server row with the same TaxLogId and
                                                // BranchId.
                                                query = "UPDATE d1 SET " + strTaxLogMaster2 + " FROM TaxLogMaster d1 INNER JOIN Z_Temp_TaxLogMaster d2 ON d1.TaxLogId=d2.TaxLogId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdE.CommandText = query;
                                                sucVal = sucVal + cmdE.ExecuteNonQuery();

                                                // Inserts the staged row only when its TaxLogId and
                                                // BranchId pair is absent on the server.
                                                query = " INSERT INTO TaxLogMaster (" + strTaxLogMaster1 + ")";
                                                query += " SELECT " + strTaxLogMaster1;
                                                query += " FROM Z_Temp_TaxLogMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TaxLogId,BranchId FROM TaxLogMaster tbl WHERE tbl.TaxLogId=tb.TaxLogId AND tbl.BranchId=tb.BranchId)";
                                                cmdE.CommandText = query;
                                                // A successful pass on one row yields sucVal 1.
                                                sucVal = sucVal + cmdE.ExecuteNonQuery();

                                                // Clears server staging for this branch.
                                                query = " ;DELETE FROM Z_Temp_TaxLogMaster WHERE BranchId=@BranchId";
                                                cmdE.CommandText = query;
                                                cmdE.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2. The row is retried on the next tick.
                                                cn.write_Log("TaxLogMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnE.Close();
                                            }
                                        }
                                    }
                                    // Flags the row only if changed rows are at least the rows
                                    // read, for example 1 >= 1.
                                    if (sucVal >= dsRecordsL.Tables[0].Rows.Count)
                                    {
                                        // Local database, for flagging.
                                        using (SqlConnection cnE = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdE = new System.Data.SqlClient.SqlCommand("", cnE))
                                            {
                                                try
                                                {
                                                    cnE.Open();
                                                    cmdE.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears local staging.
                                                    cmdE.CommandText = "DELETE FROM Z_Temp_TaxLogMaster WHERE BranchId=@BranchId";
                                                    cmdE.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnE))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_TaxLogMaster";
                                                            // The row that was sent.
                                                            bulkCopy.WriteToServer(dsRecordsL.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 3. No flag is set.
                                                            cn.write_Log("TaxLogMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            // Close the SqlBulkCopy object
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // Seconds.
                                                    cmdE.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the sent TaxLogId locally.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM TaxLogMaster d1 INNER JOIN Z_Temp_TaxLogMaster d2 ON d1.TaxLogId=d2.TaxLogId AND d1.BranchId=d2.BranchId;";
                                                    // Cleanup goes in the same batch.
                                                    query = query + " ;DELETE FROM Z_Temp_TaxLogMaster WHERE BranchId=@BranchId";
                                                    cmdE.CommandText = query;
                                                    cmdE.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4. The row is resent and updated on the
                                                    // server.
                                                    cn.write_Log("TaxLogMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    // Closed on both outcomes.
                                                    cnE.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Turns the timer back on for the next row.
                query = null;
                tmrTaxLogMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5. The timer still restarts.
                cn.write_Log("TaxLogMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTaxLogMaster.Enabled = true;
            }
        }
        #endregion
        #region SQL_TaxLogTrans
        #region Get
        /// <summary>
        /// Fills strTaxLogTrans1 and strTaxLogTrans2 for TaxLogTrans from the two result sets of
        /// Set_XMLdata1_TypeIUD. Errors reach the caller.
        /// </summary>
        private void tmrTaxLogTrans_Get()//02
        {
            using (SqlConnection cnL = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdL = new SqlCommand())
                {
                    using (SqlDataAdapter daL = new SqlDataAdapter())
                    {
                        using (DataSet dsRecordsL = new DataSet())
                        {
                            // The table name TaxLogTrans selects which fragments the procedure
                            // returns.
                            string query = "EXEC Set_XMLdata1_TypeIUD 'TaxLogTrans'";
                            if (cnL.State == ConnectionState.Open) cnL.Close();
                            cnL.Open();
                            cmdL.CommandText = query;
                            cmdL.Connection = cnL;
                            daL.SelectCommand = cmdL;
                            daL.Fill(dsRecordsL);
                            cnL.Close();
                            // Only the table count is checked before row 0 of result sets 0 and 1
                            // is read.
                            if (dsRecordsL.Tables.Count > 0)
                            {
                                // Column list text, from the first cell of the first result set.
                                strTaxLogTrans1 = dsRecordsL.Tables[0].Rows[0][0].ToString();
                                // UPDATE SET assignment text, from the first cell of the second
                                // result set.
                                strTaxLogTrans2 = dsRecordsL.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
