/*
 * Pushes locally changed rows of several tables to an upload server one row per timer tick, and
 * loads the column lists that shape that copy. Each _Get method runs Set_XMLdata1_TypeIUD for one
 * table name and stores two strings in fields: a column list and an UPDATE SET list. Each _Tick
 * handler reads the first unsent row (ServerUpdate1=0) of the current branch from the local
 * database, bulk copies it into a Z_Temp staging table on the upload server, and upserts it there
 * by id and BranchId. If that upsert touched at least as many rows as were read, the row is staged
 * locally as well and flagged ServerUpdate1=1; otherwise it stays unsent and is picked up again on
 * a later tick. The SQL is built by concatenating the list fields, so they must already hold
 * values when a tick runs.
 */
using System;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Data;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using System.Net.Mail;

namespace TelvaRio
{
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {
        #region Other_Services_ClientAdv
        /// <summary>
        /// Sends at most one pending Other_Services_ClientAdv row per call, in two phases: an
        /// upsert on the upload server, then a local flag update that runs only when the upsert
        /// counted enough affected rows. Errors are logged with a stage code from 1 to 5 and never
        /// leave the method, so a failed row keeps ServerUpdate1=0 and is retried on the next tick.
        /// </summary>
        private void tmrOther_Services_ClientAdv_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is switched off for the whole run so no new tick starts this work
                // while it is still going; both the normal end and the outer catch switch it back
                // on.
                tmrOther_Services_ClientAdv.Enabled = false;
                // Sum of the rows changed by the server UPDATE and the server INSERT, compared
                // below with the number of rows read to decide whether the local row may be marked
                // as sent.
                int iOnRecord = 0;
                string strQuery = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // TOP 1 with ORDER BY OSC_id picks the lowest pending id of this branch, so
                    // rows go up oldest id first, one per tick; the column list comes from
                    // strOther_Services_ClientAdv1 and is reused for the INSERT below.
                    strQuery = "SELECT TOP 1 " + strOther_Services_ClientAdv1 + " FROM Other_Services_ClientAdv WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OSC_id";
                    if (cn1.State == ConnectionState.Open)
                        cn1.Close();

                    cn1.Open();
                    cmd.CommandText = strQuery;
                    cmd.Connection = cn1;
                    // BranchId is a parameter, while the column list is pasted into the text, so
                    // only the branch value is passed as data.
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    da.SelectCommand = cmd;
                    // Fill leaves ds with one table that may have zero rows; the check below skips
                    // all work in that case and the method just re-enables the timer.
                    da.Fill(ds);
                    cn1.Close();

                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // Phase one runs on the upload server connection, not the local one used
                        // for reading.
                        using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmd1 = new SqlCommand("", cn2))
                        {
                            try
                            {
                                cn2.Open();
                                // The @BranchId parameter is added once and stays on cmd1 while
                                // its CommandText is replaced, so every statement run through cmd1
                                // below can use it.
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Clears this branch's leftover staging rows first, so the joins
                                // below see only the row read on this tick.
                                cmd1.CommandText = "DELETE FROM Z_Temp_Other_Services_ClientAdv WHERE BranchId=@BranchId";
                                cmd1.ExecuteNonQuery();

                                // The DataTable columns are mapped to
                                // Z_Temp_Other_Services_ClientAdv by ordinal position, since no
                                // column mappings are set, so the staging table has to match the
                                // order of strOther_Services_ClientAdv1.
                                using (SqlBulkCopy sqlbulk = new SqlBulkCopy(cn2))
                                {
                                    try
                                    {
                                        // BulkCopyTimeout is in seconds, so 60000 allows about
                                        // 16.7 hours.
                                        sqlbulk.BulkCopyTimeout = 60000;
                                        sqlbulk.DestinationTableName = "Z_Temp_Other_Services_ClientAdv";
                                        sqlbulk.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed bulk copy is only logged; the upsert still runs
                                        // against an empty staging table, both counts come out 0,
                                        // and the row is not marked as sent.
                                        cn.write_Log("Other_Services_ClientAdv", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        sqlbulk.Close();
                                    }
                                }
                                // CommandTimeout is in seconds, so the upsert statements may each
                                // run for up to one minute.
                                cmd1.CommandTimeout = 60;

                                // Updates rows that already exist on the server, matched on OSC_id
                                // and BranchId, using the SET list held in
                                // strOther_Services_ClientAdv2; the returned count goes into
                                // iOnRecord.
                                strQuery = "UPDATE d1 SET " + strOther_Services_ClientAdv2 + " FROM Other_Services_ClientAdv d1 INNER JOIN Z_Temp_Other_Services_ClientAdv d2 ON d1.OSC_id=d2.OSC_id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmd1.CommandText = strQuery;
                                iOnRecord = iOnRecord + cmd1.ExecuteNonQuery();

                                // Inserts staged rows whose OSC_id and BranchId pair is not yet on
                                // the server, so after the UPDATE above each staged row is either
                                // updated or inserted, never both.
                                strQuery = " INSERT INTO Other_Services_ClientAdv (" + strOther_Services_ClientAdv1 + ")";
                                strQuery += " SELECT " + strOther_Services_ClientAdv1;
                                strQuery += " FROM Z_Temp_Other_Services_ClientAdv tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OSC_id,BranchId FROM Other_Services_ClientAdv tbl WHERE tbl.OSC_id=tb.OSC_id AND tbl.BranchId=tb.BranchId)";
                                cmd1.CommandText = strQuery;
                                iOnRecord = iOnRecord + cmd1.ExecuteNonQuery();

                                // Removes this branch's staging rows after the upsert; the leading
                                // semicolon only ends an empty statement.
                                strQuery = " ;DELETE FROM Z_Temp_Other_Services_ClientAdv WHERE BranchId=@BranchId";
                                cmd1.CommandText = strQuery;
                                cmd1.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                cn.write_Log("Other_Services_ClientAdv", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                cn2.Close();
                            }
                        }
                        // Worked case: one row is read; if it already existed the UPDATE counts 1
                        // and the INSERT 0, and if it was new the UPDATE counts 0 and the INSERT
                        // 1, so 1 >= 1 and it is marked; after a failed bulk copy or upsert the
                        // sum is 0 and the row stays pending.
                        if (iOnRecord >= ds.Tables[0].Rows.Count)
                        {
                            // Phase two uses the local connection and its own
                            // Z_Temp_Other_Services_ClientAdv table to find which local rows to
                            // flag.
                            using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmd1 = new SqlCommand("", cn2))
                            {
                                try
                                {
                                    cn2.Open();
                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    // Clears this branch's local staging rows so the flag update
                                    // below joins only against the row just sent.
                                    cmd1.CommandText = "DELETE FROM Z_Temp_Other_Services_ClientAdv WHERE BranchId=@BranchId";
                                    cmd1.ExecuteNonQuery();

                                    using (SqlBulkCopy sqlbulk = new SqlBulkCopy(cn2))
                                    {
                                        try
                                        {
                                            sqlbulk.BulkCopyTimeout = 60000;
                                            sqlbulk.DestinationTableName = "Z_Temp_Other_Services_ClientAdv";
                                            // The same DataTable read at the start is written
                                            // here, so the local flag applies to exactly the rows
                                            // that were sent.
                                            sqlbulk.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("Other_Services_ClientAdv", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            sqlbulk.Close();
                                        }
                                    }
                                    // Here the timeout is 60000 seconds, unlike the 60 seconds
                                    // used for the server upsert.
                                    cmd1.CommandTimeout = 60000;

                                    // Sets ServerUpdate1=1 on the local rows matching the staged
                                    // ids, so the SELECT on the next tick moves on to the next
                                    // pending row, then clears this branch's staging rows in the
                                    // same batch.
                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM Other_Services_ClientAdv d1 INNER JOIN Z_Temp_Other_Services_ClientAdv d2 ON d1.OSC_id=d2.OSC_id AND d1.BranchId=d2.BranchId;";
                                    strQuery += " ;DELETE FROM Z_Temp_Other_Services_ClientAdv WHERE BranchId=@BranchId";
                                    cmd1.CommandText = strQuery;
                                    cmd1.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    cn.write_Log("Other_Services_ClientAdv", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    cn2.Close();
                                }
                            }
                        }
                    }
                }
                // Reached after both phases, or right away when no pending row was found; the
                // timer is turned back on either way.
                strQuery = null;
                tmrOther_Services_ClientAdv.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any error outside the inner catches, such as a failed local read, is logged with
                // stage 5 and the timer is restarted, so polling goes on.
                cn.write_Log("Other_Services_ClientAdv", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOther_Services_ClientAdv.Enabled = true;
            }
        }
        #endregion
        #region Other_Services_ClientBill
        /// <summary>
        /// Loads the two SQL fragments used by the ClientBill tick: the first result set's first
        /// cell becomes the column list and the second result set's first cell becomes the UPDATE
        /// SET list.
        /// </summary>
        private void tmrOther_Services_ClientBill_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                // The table name is passed as a literal inside the EXEC text, and no parameters
                // are added to cmd.
                string strQuery = "EXEC Set_XMLdata1_TypeIUD 'Other_Services_ClientBill'";
                if (cn1.State == ConnectionState.Open)
                    cn1.Close();

                cn1.Open();
                cmd.CommandText = strQuery;
                cmd.Connection = cn1;
                da.SelectCommand = cmd;
                da.Fill(ds);
                cn1.Close();

                // Only the count of tables is checked; if the procedure returns fewer than two
                // result sets or an empty first row set, the indexing below throws, and this
                // method has no catch to stop it reaching its caller.
                if (ds.Tables.Count > 0)
                {
                    // Used as the SELECT list, the INSERT column list and the INSERT ... SELECT
                    // list in tmrOther_Services_ClientBill_Tick.
                    strOther_Services_ClientBill1 = ds.Tables[0].Rows[0][0].ToString();
                    // Pasted after UPDATE d1 SET in the server upsert, so it has to be a valid
                    // assignment list that refers to d1 and d2.
                    strOther_Services_ClientBill2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        /// <summary>
        /// Same two-phase send as the ClientAdv tick, for Other_Services_ClientBill keyed on
        /// OSC_idBill and BranchId, with its own timer and stage codes 1 to 5 in the log.
        /// </summary>
        private void tmrOther_Services_ClientBill_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled while running so ticks do not overlap; re-enabled at the end and in the
                // outer catch.
                tmrOther_Services_ClientBill.Enabled = false;
                int iOnRecord = 0;
                string strQuery = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // Picks the lowest pending OSC_idBill of this branch, so bills go up one per
                    // tick in id order.
                    strQuery = "SELECT TOP 1 " + strOther_Services_ClientBill1 + " FROM Other_Services_ClientBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OSC_idBill";
                    if (cn1.State == ConnectionState.Open)
                        cn1.Close();

                    cn1.Open();
                    cmd.CommandText = strQuery;
                    cmd.Connection = cn1;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                    cn1.Close();

                    // With no pending row, nothing is sent and the method just re-enables the
                    // timer.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // Upsert phase on the upload server; failures here are logged as stage 2
                        // and leave iOnRecord below the row count.
                        using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmd1 = new SqlCommand("", cn2))
                        {
                            try
                            {
                                cn2.Open();
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Empties this branch's server staging rows so the join matches
                                // only the freshly read bill row.
                                cmd1.CommandText = "DELETE FROM Z_Temp_Other_Services_ClientBill WHERE BranchId=@BranchId";
                                cmd1.ExecuteNonQuery();

                                using (SqlBulkCopy sqlbulk = new SqlBulkCopy(cn2))
                                {
                                    try
                                    {
                                        sqlbulk.BulkCopyTimeout = 60000;
                                        sqlbulk.DestinationTableName = "Z_Temp_Other_Services_ClientBill";
                                        // Columns are mapped by position, so
                                        // Z_Temp_Other_Services_ClientBill must follow the order
                                        // of strOther_Services_ClientBill1.
                                        sqlbulk.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        cn.write_Log("Other_Services_ClientBill", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        sqlbulk.Close();
                                    }
                                }
                                cmd1.CommandTimeout = 60;

                                // Updates the existing server bill row through the SET list from
                                // strOther_Services_ClientBill2; a match adds 1 to iOnRecord.
                                strQuery = "UPDATE d1 SET " + strOther_Services_ClientBill2 + " FROM Other_Services_ClientBill d1 INNER JOIN Z_Temp_Other_Services_ClientBill d2 ON d1.OSC_idBill=d2.OSC_idBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmd1.CommandText = strQuery;
                                iOnRecord = iOnRecord + cmd1.ExecuteNonQuery();

                                // Inserts the bill only when no row with the same OSC_idBill and
                                // BranchId exists, so a row counted by the UPDATE adds 0 here.
                                strQuery = " INSERT INTO Other_Services_ClientBill (" + strOther_Services_ClientBill1 + ")";
                                strQuery += " SELECT " + strOther_Services_ClientBill1;
                                // The column list is used both for the target and for the SELECT
                                // from staging, so both tables must have columns with those names.
                                strQuery += " FROM Z_Temp_Other_Services_ClientBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OSC_idBill,BranchId FROM Other_Services_ClientBill tbl WHERE tbl.OSC_idBill=tb.OSC_idBill AND tbl.BranchId=tb.BranchId)";
                                cmd1.CommandText = strQuery;
                                iOnRecord = iOnRecord + cmd1.ExecuteNonQuery();

                                // Cleans up this branch's server staging rows after a successful
                                // upsert.
                                strQuery = " ;DELETE FROM Z_Temp_Other_Services_ClientBill WHERE BranchId=@BranchId";
                                cmd1.CommandText = strQuery;
                                cmd1.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                cn.write_Log("Other_Services_ClientBill", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                cn2.Close();
                            }
                        }
                        // Example: one row read, UPDATE 0 plus INSERT 1 gives 1, so it is flagged;
                        // if the server call threw before counting, iOnRecord stays 0 and the bill
                        // is retried next tick.
                        if (iOnRecord >= ds.Tables[0].Rows.Count)
                        {
                            // Flag phase on the local database: stage the same row, flag matching
                            // local rows, then clear the stage.
                            using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmd1 = new SqlCommand("", cn2))
                            {
                                try
                                {
                                    cn2.Open();
                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmd1.CommandText = "DELETE FROM Z_Temp_Other_Services_ClientBill WHERE BranchId=@BranchId";
                                    cmd1.ExecuteNonQuery();

                                    using (SqlBulkCopy sqlbulk = new SqlBulkCopy(cn2))
                                    {
                                        try
                                        {
                                            sqlbulk.BulkCopyTimeout = 60000;
                                            sqlbulk.DestinationTableName = "Z_Temp_Other_Services_ClientBill";
                                            sqlbulk.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("Other_Services_ClientBill", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            sqlbulk.Close();
                                        }
                                    }
                                    cmd1.CommandTimeout = 60000;

                                    // Marks the sent bill ServerUpdate1=1 by joining on OSC_idBill
                                    // and BranchId, and deletes this branch's local staging rows
                                    // in the same batch.
                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM Other_Services_ClientBill d1 INNER JOIN Z_Temp_Other_Services_ClientBill d2 ON d1.OSC_idBill=d2.OSC_idBill AND d1.BranchId=d2.BranchId;";
                                    strQuery += " ;DELETE FROM Z_Temp_Other_Services_ClientBill WHERE BranchId=@BranchId";
                                    cmd1.CommandText = strQuery;
                                    cmd1.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    cn.write_Log("Other_Services_ClientBill", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    cn2.Close();
                                }
                            }
                        }
                    }
                }
                strQuery = null;
                // Restarts polling once both phases have run or been skipped.
                tmrOther_Services_ClientBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // Errors not caught by the inner blocks are logged as stage 5, and the timer is
                // restarted so later ticks still run.
                cn.write_Log("Other_Services_ClientBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOther_Services_ClientBill.Enabled = true;
            }
        }
        #endregion
        #region Other_Services_Master
        /// <summary>
        /// Fills strOther_Services_Master1 and strOther_Services_Master2 from the procedure's two
        /// result sets, in the same way as the ClientBill loader above.
        /// </summary>
        private void tmrOther_Services_Master_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                // The stored procedure is called with the table name Other_Services_Master as its
                // only argument.
                string strQuery = "EXEC Set_XMLdata1_TypeIUD 'Other_Services_Master'";
                if (cn1.State == ConnectionState.Open)
                    cn1.Close();

                cn1.Open();
                cmd.CommandText = strQuery;
                cmd.Connection = cn1;
                da.SelectCommand = cmd;
                da.Fill(ds);
                cn1.Close();

                if (ds.Tables.Count > 0)
                {
                    // Becomes the column list for the SELECT, the INSERT target and the INSERT
                    // source in the Master tick.
                    strOther_Services_Master1 = ds.Tables[0].Rows[0][0].ToString();
                    strOther_Services_Master2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        /// <summary>
        /// Two-phase send of one Other_Services_Master row per tick, keyed on OSM_id and BranchId,
        /// with the same upload, count check and local flag steps as the ticks above.
        /// </summary>
        private void tmrOther_Services_Master_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrOther_Services_Master.Enabled = false;
                int iOnRecord = 0;
                string strQuery = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // Reads the pending Master row with the lowest OSM_id for this branch.
                    strQuery = "SELECT TOP 1 " + strOther_Services_Master1 + " FROM Other_Services_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OSM_id";
                    if (cn1.State == ConnectionState.Open)
                        cn1.Close();

                    cn1.Open();
                    cmd.CommandText = strQuery;
                    cmd.Connection = cn1;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                    cn1.Close();

                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // Server upsert phase; an error anywhere in it is logged as stage 2 and
                        // the flag step is skipped by the count check.
                        using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmd1 = new SqlCommand("", cn2))
                        {
                            try
                            {
                                cn2.Open();
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Removes leftover staging rows for this branch so only this
                                // tick's row is joined below.
                                cmd1.CommandText = "DELETE FROM Z_Temp_Other_Services_Master WHERE BranchId=@BranchId";
                                cmd1.ExecuteNonQuery();

                                using (SqlBulkCopy sqlbulk = new SqlBulkCopy(cn2))
                                {
                                    try
                                    {
                                        sqlbulk.BulkCopyTimeout = 60000;
                                        sqlbulk.DestinationTableName = "Z_Temp_Other_Services_Master";
                                        sqlbulk.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        cn.write_Log("Other_Services_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        sqlbulk.Close();
                                    }
                                }
                                cmd1.CommandTimeout = 60;

                                // Updates the server row with matching OSM_id and BranchId using
                                // strOther_Services_Master2, adding its count to iOnRecord.
                                strQuery = "UPDATE d1 SET " + strOther_Services_Master2 + " FROM Other_Services_Master d1 INNER JOIN Z_Temp_Other_Services_Master d2 ON d1.OSM_id=d2.OSM_id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmd1.CommandText = strQuery;
                                iOnRecord = iOnRecord + cmd1.ExecuteNonQuery();

                                // Inserts the Master row only when its OSM_id and BranchId pair is
                                // missing on the server, adding that count to iOnRecord.
                                strQuery = " INSERT INTO Other_Services_Master (" + strOther_Services_Master1 + ")";
                                strQuery += " SELECT " + strOther_Services_Master1;
                                strQuery += " FROM Z_Temp_Other_Services_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OSM_id,BranchId FROM Other_Services_Master tbl WHERE tbl.OSM_id=tb.OSM_id AND tbl.BranchId=tb.BranchId)";
                                cmd1.CommandText = strQuery;
                                iOnRecord = iOnRecord + cmd1.ExecuteNonQuery();

                                strQuery = " ;DELETE FROM Z_Temp_Other_Services_Master WHERE BranchId=@BranchId";
                                cmd1.CommandText = strQuery;
                                cmd1.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                cn.write_Log("Other_Services_Master", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                cn2.Close();
                            }
                        }
                        // One row read needs a combined count of at least 1; a count of 0 leaves
                        // ServerUpdate1=0 so the row is resent later.
                        if (iOnRecord >= ds.Tables[0].Rows.Count)
                        {
                            // Local phase: stage the sent row again on the local database and flag
                            // matching Master rows there.
                            using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmd1 = new SqlCommand("", cn2))
                            {
                                try
                                {
                                    cn2.Open();
                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmd1.CommandText = "DELETE FROM Z_Temp_Other_Services_Master WHERE BranchId=@BranchId";
                                    cmd1.ExecuteNonQuery();

                                    using (SqlBulkCopy sqlbulk = new SqlBulkCopy(cn2))
                                    {
                                        try
                                        {
                                            sqlbulk.BulkCopyTimeout = 60000;
                                            sqlbulk.DestinationTableName = "Z_Temp_Other_Services_Master";
                                            sqlbulk.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("Other_Services_Master", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            sqlbulk.Close();
                                        }
                                    }
                                    cmd1.CommandTimeout = 60000;

                                    // Flags the sent Master row locally so the next SELECT skips
                                    // it, then clears this branch's local staging rows.
                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM Other_Services_Master d1 INNER JOIN Z_Temp_Other_Services_Master d2 ON d1.OSM_id=d2.OSM_id AND d1.BranchId=d2.BranchId;";
                                    strQuery += " ;DELETE FROM Z_Temp_Other_Services_Master WHERE BranchId=@BranchId";
                                    cmd1.CommandText = strQuery;
                                    cmd1.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    cn.write_Log("Other_Services_Master", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    cn2.Close();
                                }
                            }
                        }
                    }
                }
                strQuery = null;
                tmrOther_Services_Master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 logs failures of the outer flow, such as the local read, and re-enables
                // the timer.
                cn.write_Log("Other_Services_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOther_Services_Master.Enabled = true;
            }
        }
        #endregion
        #region OutletMaster
        /// <summary>
        /// Fills strOutletMaster1 and strOutletMaster2 from the procedure's first and second result
        /// sets; an empty or missing result set throws out of this method.
        /// </summary>
        private void tmrOutletMaster_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                // Requests the SQL fragments for the OutletMaster table.
                string strQuery = "EXEC Set_XMLdata1_TypeIUD 'OutletMaster'";
                if (cn1.State == ConnectionState.Open)
                    cn1.Close();

                cn1.Open();
                cmd.CommandText = strQuery;
                cmd.Connection = cn1;
                da.SelectCommand = cmd;
                da.Fill(ds);
                cn1.Close();

                if (ds.Tables.Count > 0)
                {
                    // Column list used to read, stage and insert OutletMaster rows; the
                    // OutletMaster tick builds its SELECT from it directly.
                    strOutletMaster1 = ds.Tables[0].Rows[0][0].ToString();
                    strOutletMaster2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        /// <summary>
        /// Sends one pending OutletMaster row per tick, keyed on OMId and BranchId, through the
        /// same server upsert and local flag steps as the other ticks.
        /// </summary>
        private void tmrOutletMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrOutletMaster.Enabled = false;
                int iOnRecord = 0;
                string strQuery = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter da = new SqlDataAdapter())
                using (DataSet ds = new DataSet())
                {
                    // The pending OutletMaster row with the lowest OMId for this branch is taken
                    // first.
                    strQuery = "SELECT TOP 1 " + strOutletMaster1 + " FROM OutletMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OMId";
                    if (cn1.State == ConnectionState.Open)
                        cn1.Close();

                    cn1.Open();
                    cmd.CommandText = strQuery;
                    cmd.Connection = cn1;
                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                    cn1.Close();

                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // Upload server phase for the outlet row; errors are logged as stage 2.
                        using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand cmd1 = new SqlCommand("", cn2))
                        {
                            try
                            {
                                cn2.Open();
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd1.CommandText = "DELETE FROM Z_Temp_OutletMaster WHERE BranchId=@BranchId";
                                cmd1.ExecuteNonQuery();

                                using (SqlBulkCopy sqlbulk = new SqlBulkCopy(cn2))
                                {
                                    try
                                    {
                                        sqlbulk.BulkCopyTimeout = 60000;
                                        sqlbulk.DestinationTableName = "Z_Temp_OutletMaster";
                                        // Positional bulk copy into Z_Temp_OutletMaster; a failure
                                        // is logged as stage 1 and the upsert then finds no rows.
                                        sqlbulk.WriteToServer(ds.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        cn.write_Log("OutletMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        sqlbulk.Close();
                                    }
                                }
                                cmd1.CommandTimeout = 60;

                                // Updates the existing outlet row on the server with
                                // strOutletMaster2 where OMId and BranchId match.
                                strQuery = "UPDATE d1 SET " + strOutletMaster2 + " FROM OutletMaster d1 INNER JOIN Z_Temp_OutletMaster d2 ON d1.OMId=d2.OMId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                cmd1.CommandText = strQuery;
                                iOnRecord = iOnRecord + cmd1.ExecuteNonQuery();

                                strQuery = " INSERT INTO OutletMaster (" + strOutletMaster1 + ")";
                                strQuery += " SELECT " + strOutletMaster1;
                                // The NOT EXISTS check on OMId and BranchId keeps an outlet that
                                // was just updated from being inserted again.
                                strQuery += " FROM Z_Temp_OutletMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OMId,BranchId FROM OutletMaster tbl WHERE tbl.OMId=tb.OMId AND tbl.BranchId=tb.BranchId)";
                                cmd1.CommandText = strQuery;
                                iOnRecord = iOnRecord + cmd1.ExecuteNonQuery();

                                strQuery = " ;DELETE FROM Z_Temp_OutletMaster WHERE BranchId=@BranchId";
                                cmd1.CommandText = strQuery;
                                cmd1.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                cn.write_Log("OutletMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                cn2.Close();
                            }
                        }
                        // Flags locally only when the update and insert counts together reach the
                        // number of rows read, one for TOP 1.
                        if (iOnRecord >= ds.Tables[0].Rows.Count)
                        {
                            // Local phase: restage the sent outlet row and flag it in the local
                            // OutletMaster table.
                            using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                            using (SqlCommand cmd1 = new SqlCommand("", cn2))
                            {
                                try
                                {
                                    cn2.Open();
                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                    cmd1.CommandText = "DELETE FROM Z_Temp_OutletMaster WHERE BranchId=@BranchId";
                                    cmd1.ExecuteNonQuery();

                                    using (SqlBulkCopy sqlbulk = new SqlBulkCopy(cn2))
                                    {
                                        try
                                        {
                                            sqlbulk.BulkCopyTimeout = 60000;
                                            sqlbulk.DestinationTableName = "Z_Temp_OutletMaster";
                                            sqlbulk.WriteToServer(ds.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("OutletMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            sqlbulk.Close();
                                        }
                                    }
                                    cmd1.CommandTimeout = 60000;

                                    // Marks the outlet row ServerUpdate1=1 by OMId and BranchId,
                                    // then deletes this branch's local staging rows.
                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM OutletMaster d1 INNER JOIN Z_Temp_OutletMaster d2 ON d1.OMId=d2.OMId AND d1.BranchId=d2.BranchId;";
                                    strQuery += " ;DELETE FROM Z_Temp_OutletMaster WHERE BranchId=@BranchId";
                                    cmd1.CommandText = strQuery;
                                    cmd1.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    cn.write_Log("OutletMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    cn2.Close();
                                }
                            }
                        }
                    }
                }
                strQuery = null;
                tmrOutletMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Outer failures are logged as stage 5 and the timer is turned back on so polling
                // continues.
                cn.write_Log("OutletMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOutletMaster.Enabled = true;
            }
        }
        #endregion
        #region OutletMasterBill
        /// <summary>
        /// Loads the OutletMasterBill column list and SET list into fields in the same way as the
        /// other loaders; nothing here catches errors.
        /// </summary>
        private void tmrOutletMasterBill_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            using (SqlDataAdapter da = new SqlDataAdapter())
            using (DataSet ds = new DataSet())
            {
                // Asks the stored procedure for the fragments of the OutletMasterBill table.
                string strQuery = "EXEC Set_XMLdata1_TypeIUD 'OutletMasterBill'";
                if (cn1.State == ConnectionState.Open)
                    cn1.Close();

                cn1.Open();
                cmd.CommandText = strQuery;
                cmd.Connection = cn1;
                da.SelectCommand = cmd;
                da.Fill(ds);
                cn1.Close();

                if (ds.Tables.Count > 0)
                {
                    // The first cell of the first result set is taken as the OutletMasterBill
                    // column list.
                    strOutletMasterBill1 = ds.Tables[0].Rows[0][0].ToString();
                    // The first cell of the second result set is taken as the OutletMasterBill
                    // UPDATE SET list; if only one result set comes back, this line throws.
                    strOutletMasterBill2 = ds.Tables[1].Rows[0][0].ToString();
                }
            }
        }
        #endregion
    }
}
