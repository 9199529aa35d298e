/*
 * Uploads pending rows from four local tables (DeliveryOrderMaster,
 * Department_Varification_Report, DepartmentIndentGenerate, DepartmentIndentGenerateTrans) to a
 * second database, at most one row per timer tick, and marks a row as sent only after the remote
 * merge has touched it. Three _Get methods each run a stored procedure and keep two strings in
 * class fields: a column list and the body of an UPDATE SET clause. The matching Tick handler
 * builds all its SQL from those fields, so they must be loaded before that handler runs. A tick
 * reads the lowest-keyed row with ServerUpdate1=0 for PageBase.BranchId, bulk-copies it into a
 * Z_Temp_ staging table over the upload connection, updates or inserts it into the remote table,
 * and clears the staging rows. When the affected-row count reaches the number of rows read, the
 * same row is staged on the local connection and joined back to set ServerUpdate1=1, with each
 * failing step logged under its own code.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Runs one upload cycle for DeliveryOrderMaster in up to three stages: a local read, a
        /// remote merge, and a local flag update that runs only if the merge counted enough rows.
        /// Each stage has its own try/catch, so a failure in the merge still lets the method finish
        /// and re-enable the timer. The column list comes from strDeliveryOrderMaster1 and the SET
        /// clause from strDeliveryOrderMaster2.
        /// </summary>
        private void tmrDeliveryOrderMaster_Tick(object sender, System.EventArgs e)
        {
            // The outer try catches anything the inner blocks do not, mainly failures while
            // opening the local connection or filling the DataSet, and logs them under code "5".
            try
            {
                // The timer is switched off for the whole cycle so that a slow upload cannot
                // overlap with the next tick on the same row; both exits of this method switch it
                // back on.
                tmrDeliveryOrderMaster.Enabled = false;
                // Counts the remote rows changed by the UPDATE plus the INSERT; it decides later
                // whether the local row may be flagged as uploaded.
                int i = 0;
                string strQuery = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet DS = new DataSet())
                            {
                                // TOP 1 with ORDER BY DeliveryID picks the pending row with the
                                // smallest key, so pending rows go up one per tick in key order;
                                // the column list is spliced in as text while BranchId goes in as
                                // a parameter.
                                strQuery = "SELECT TOP 1 " + strDeliveryOrderMaster1 + " FROM DeliveryOrderMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY DeliveryID";

                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.CommandText = strQuery;
                                cmd.Connection = con;
                                // Limits the read to this branch; the same branch value filters
                                // every staging and merge statement below, so rows of other
                                // branches are never touched here.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                // Fill produces at most one row because of TOP 1; that row count
                                // is the target the merge count i is compared against later.
                                da.Fill(DS);
                                // The local connection is closed before the remote work starts, so
                                // only one connection is open during the upload.
                                con.Close();

                                // No table or no pending row means there is nothing to send;
                                // control falls through to re-enable the timer and the next tick
                                // polls again.
                                if (DS.Tables.Count > 0)
                                {
                                    if (DS.Tables[0].Rows.Count > 0)
                                    {
                                        // From here on the statements run on the upload database
                                        // given by cn.getConnectionServerUpload, not on the local
                                        // one the row was read from.
                                        using (SqlConnection conn = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", conn))
                                            {
                                                try
                                                {
                                                    conn.Open();
                                                    // The parameter is added once and stays on cmd1
                                                    // while CommandText is replaced several times, so
                                                    // every statement below can reference @BranchId
                                                    // without re-adding it.
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears leftover staging rows of this branch first,
                                                    // so a row left behind by an earlier failed cycle is
                                                    // not merged a second time together with the new
                                                    // one.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_DeliveryOrderMaster WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is measured in seconds.
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_DeliveryOrderMaster";
                                                            // With no ColumnMappings set, SqlBulkCopy matches
                                                            // columns by position, so the order of columns in
                                                            // strDeliveryOrderMaster1 has to line up with the
                                                            // column order of Z_Temp_DeliveryOrderMaster.
                                                            bulkCopy.WriteToServer(DS.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failed bulk copy is only logged; the UPDATE and
                                                            // INSERT below still run, but since staging was just
                                                            // emptied for this branch they find nothing to
                                                            // merge, i stays 0 and the row is not flagged.
                                                            cn.write_Log(@"DeliveryOrderMaster", "1", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // Applies a 60-second limit to the UPDATE, INSERT
                                                    // and DELETE that follow on this command; the first
                                                    // DELETE ran with the command's default limit.
                                                    cmd1.CommandTimeout = 60;
                                                    // Overwrites rows that already exist remotely with
                                                    // the staged values, matching on both DeliveryID and
                                                    // BranchId; strDeliveryOrderMaster2 supplies the
                                                    // column assignments between d1 and d2.
                                                    strQuery = "UPDATE d1 SET " + strDeliveryOrderMaster2 + " FROM DeliveryOrderMaster d1 INNER JOIN Z_Temp_DeliveryOrderMaster d2 ON d1.DeliveryID=d2.DeliveryID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strQuery;
                                                    // ExecuteNonQuery returns the number of rows
                                                    // changed, which is 1 when the staged row already
                                                    // existed remotely and 0 when it is new.
                                                    i = i + cmd1.ExecuteNonQuery();

                                                    // The UPDATE must run before this INSERT: in this
                                                    // order each staged row is counted exactly once,
                                                    // either as updated or as inserted, because the NOT
                                                    // EXISTS test skips any key that is already present.
                                                    strQuery = " INSERT INTO DeliveryOrderMaster (" + strDeliveryOrderMaster1 + ")";
                                                    strQuery = strQuery + " SELECT " + strDeliveryOrderMaster1;
                                                    strQuery = strQuery + " FROM Z_Temp_DeliveryOrderMaster tb WHERE NOT EXISTS (SELECT DeliveryID,BranchId FROM DeliveryOrderMaster tbl WHERE tbl.DeliveryID=tb.DeliveryID AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    // Example: a new delivery gives UPDATE 0 and INSERT
                                                    // 1, so i = 1; an existing one gives UPDATE 1 and
                                                    // INSERT 0, so i = 1 as well.
                                                    i = i + cmd1.ExecuteNonQuery();

                                                    // Empties the remote staging rows of this branch
                                                    // after the merge so the next cycle starts from a
                                                    // clean table.
                                                    strQuery = " ;DELETE FROM Z_Temp_DeliveryOrderMaster WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Any failure while opening, merging or clearing
                                                    // lands here with code "2"; i keeps whatever was
                                                    // counted before the failure, and the next check
                                                    // uses that value.
                                                    cn.write_Log(@"DeliveryOrderMaster", "2", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn.Close();
                                                }
                                            }
                                        }

                                        // Flags the row only when the merge changed at least as
                                        // many remote rows as were read. With one row read, i = 1
                                        // passes, while i = 0 (bulk copy or merge failed) skips
                                        // flagging, so the row keeps ServerUpdate1=0 and is picked
                                        // again next tick.
                                        if (!(i < DS.Tables[0].Rows.Count))
                                        {
                                            // The flagging stage goes back to the local database
                                            // through cn.getConnection, using a local staging
                                            // table of the same name to carry the key of the row
                                            // that was uploaded.
                                            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", conn))
                                                {
                                                    try
                                                    {
                                                        conn.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Removes stale local staging rows of this branch so
                                                        // that the join below only matches the row just
                                                        // sent.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_DeliveryOrderMaster WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (System.Data.SqlClient.SqlBulkCopy bulkCopy = new System.Data.SqlClient.SqlBulkCopy(conn))
                                                        {
                                                            try
                                                            {
                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_DeliveryOrderMaster";
                                                                // The same DataTable that was sent remotely is
                                                                // copied again, so the rows flagged locally are
                                                                // exactly the ones the remote merge counted.
                                                                bulkCopy.WriteToServer(DS.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Code "3" marks a failed local bulk copy; the join
                                                                // below then finds no staged row and nothing is
                                                                // flagged, so the upload is repeated on a later
                                                                // tick.
                                                                cn.write_Log(@"DeliveryOrderMaster", "3", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }

                                                        // The flag statements get a 60000-second command
                                                        // limit, unlike the 60 seconds used for the remote
                                                        // merge.
                                                        cmd1.CommandTimeout = 60000;
                                                        // The join on DeliveryID and BranchId sets
                                                        // ServerUpdate1=1 for the staged row, which removes
                                                        // it from the next tick's TOP 1 query; the appended
                                                        // DELETE then clears the local staging in the same
                                                        // batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM DeliveryOrderMaster d1 INNER JOIN Z_Temp_DeliveryOrderMaster d2 ON d1.DeliveryID=d2.DeliveryID AND d1.BranchId=d2.BranchId;";
                                                        strQuery = strQuery + " ;DELETE FROM Z_Temp_DeliveryOrderMaster WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strQuery;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code "4" covers failures in the local flagging
                                                        // stage; the row stays unflagged and will be
                                                        // uploaded again on the next tick.
                                                        cn.write_Log(@"DeliveryOrderMaster", "4", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        conn.Close();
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
                // Clears the local query text once the cycle is done.
                strQuery = null;
                // Re-enabling here, after all stages, is what schedules the next cycle; the outer
                // catch does the same on failure so the timer is not left off.
                tmrDeliveryOrderMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs under code "5" and still re-enables the timer, so one failed cycle does not
                // stop later uploads.
                cn.write_Log(@"DeliveryOrderMaster", "5", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                tmrDeliveryOrderMaster.Enabled = true;
            }
        }

        /// <summary>
        /// Loads the two SQL fragments that the Department_Varification_Report tick builds its
        /// queries from: strDepartment_Varification_Report1 is used as the SELECT and INSERT column
        /// list, and strDepartment_Varification_Report2 as the UPDATE SET clause.
        /// </summary>
        private void tmrDepartment_Varification_Report_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet DS = new DataSet())
                        {
                            // The stored procedure is called with the table name as its only
                            // argument and is expected to return two result sets, each with the
                            // wanted string in its first cell.
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'Department_Varification_Report'";

                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(DS);
                            // The connection is closed as soon as the fragments are read; they are
                            // kept in class fields for use by later ticks.
                            con.Close();

                            // Only the first cell of the first and second tables is used; table 0
                            // gives the column list and table 1 gives the SET clause.
                            if (DS.Tables.Count > 0)
                            {
                                strDepartment_Varification_Report1 = DS.Tables[0].Rows[0][0].ToString();
                                strDepartment_Varification_Report2 = DS.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same three-stage upload as the DeliveryOrderMaster handler, but for
        /// Department_Varification_Report keyed on StockID and BranchId, with its SQL built from
        /// the strings loaded by tmrDepartment_Varification_Report_Get.
        /// </summary>
        private void tmrDepartment_Varification_Report_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Switched off so the timer cannot start a second cycle while this one is still
                // uploading.
                tmrDepartment_Varification_Report.Enabled = false;
                int i = 0;
                string strQuery = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet DS = new DataSet())
                            {
                                // Selects the pending row with the lowest StockID for this branch;
                                // the column list must be the one loaded by the _Get method or the
                                // bulk copy and INSERT will not line up.
                                strQuery = "SELECT TOP 1 " + strDepartment_Varification_Report1 + " FROM Department_Varification_Report WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY StockID";

                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.CommandText = strQuery;
                                cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(DS);
                                // The DataSet stays in memory after the connection closes and
                                // serves as the source of both bulk copies below.
                                con.Close();

                                if (DS.Tables.Count > 0)
                                {
                                    // With no pending row the handler does nothing further apart
                                    // from re-enabling the timer.
                                    if (DS.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection conn = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", conn))
                                            {
                                                try
                                                {
                                                    conn.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clearing the remote staging rows of this branch
                                                    // first keeps an earlier failed cycle's rows out of
                                                    // this merge.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Department_Varification_Report WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Department_Varification_Report";
                                                            // Columns are matched by position, so the column
                                                            // order returned by the stored procedure must follow
                                                            // the order of
                                                            // Z_Temp_Department_Varification_Report.
                                                            bulkCopy.WriteToServer(DS.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // After a logged bulk copy failure the staging table
                                                            // holds no rows of this branch, so the merge below
                                                            // counts 0 and flagging is skipped.
                                                            cn.write_Log(@"Department_Varification_Report", "1", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60;
                                                    // Existing remote rows with the same StockID and
                                                    // BranchId receive the staged values through the
                                                    // loaded SET clause.
                                                    strQuery = "UPDATE d1 SET " + strDepartment_Varification_Report2 + " FROM Department_Varification_Report d1 INNER JOIN Z_Temp_Department_Varification_Report d2 ON d1.StockID=d2.StockID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strQuery;
                                                    // Adds 1 to i when the row already existed remotely,
                                                    // 0 when it did not.
                                                    i = i + cmd1.ExecuteNonQuery();

                                                    strQuery = " INSERT INTO Department_Varification_Report (" + strDepartment_Varification_Report1 + ")";
                                                    strQuery = strQuery + " SELECT " + strDepartment_Varification_Report1;
                                                    // Only staged rows whose StockID and BranchId pair
                                                    // is missing remotely are inserted, so a row already
                                                    // handled by the UPDATE is not inserted again.
                                                    strQuery = strQuery + " FROM Z_Temp_Department_Varification_Report tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT StockID,BranchId FROM Department_Varification_Report tbl WHERE tbl.StockID=tb.StockID AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strQuery;
                                                    // After both statements i is 1 for one staged row
                                                    // whether it was updated or inserted; a failure in
                                                    // between leaves i at what had been counted so far.
                                                    i = i + cmd1.ExecuteNonQuery();

                                                    strQuery = " ;DELETE FROM Z_Temp_Department_Varification_Report WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    // Clears the remote staging rows of this branch once
                                                    // the merge is complete.
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Remote connection or merge failures are logged as
                                                    // code "2" and the handler moves on to the count
                                                    // check.
                                                    cn.write_Log(@"Department_Varification_Report", "2", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn.Close();
                                                }
                                            }
                                        }

                                        // With TOP 1, the row count is 1 or 0 here, so flagging
                                        // needs i of at least 1; a count of 0 leaves the row
                                        // pending for the next tick.
                                        if (!(i < DS.Tables[0].Rows.Count))
                                        {
                                            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", conn))
                                                {
                                                    try
                                                    {
                                                        conn.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Local staging is cleared for this branch before
                                                        // the uploaded row is copied in, so the join matches
                                                        // only that row.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_Department_Varification_Report WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (System.Data.SqlClient.SqlBulkCopy bulkCopy = new System.Data.SqlClient.SqlBulkCopy(conn))
                                                        {
                                                            try
                                                            {
                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_Department_Varification_Report";
                                                                // The same row set that went to the remote side is
                                                                // staged locally to carry the keys for flagging.
                                                                bulkCopy.WriteToServer(DS.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // A local bulk copy failure is logged as code "3"
                                                                // and leaves nothing for the flag join to match.
                                                                cn.write_Log(@"Department_Varification_Report", "3", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;
                                                        // Marks the uploaded row as sent by joining on
                                                        // StockID and BranchId; the following DELETE runs in
                                                        // the same batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM Department_Varification_Report d1 INNER JOIN Z_Temp_Department_Varification_Report d2 ON d1.StockID=d2.StockID AND d1.BranchId=d2.BranchId;";
                                                        strQuery = strQuery + " ;DELETE FROM Z_Temp_Department_Varification_Report WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strQuery;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code "4" records a failure in local flagging; the
                                                        // row will be uploaded again later.
                                                        cn.write_Log(@"Department_Varification_Report", "4", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        conn.Close();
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
                // The timer is turned back on only after every stage has run, so the next tick
                // starts a fresh cycle.
                tmrDepartment_Varification_Report.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any failure not caught by an inner block, such as the local read, is logged as
                // code "5" and the timer is restarted.
                cn.write_Log(@"Department_Varification_Report", "5", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                tmrDepartment_Varification_Report.Enabled = true;
            }
        }

        /// <summary>
        /// Loads the column list and SET clause for DepartmentIndentGenerate into
        /// strDepartmentIndentGenerate1 and strDepartmentIndentGenerate2, which
        /// tmrDepartmentIndentGenerate_Tick splices into its SELECT, INSERT and UPDATE text.
        /// </summary>
        private void tmrDepartmentIndentGenerate_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet DS = new DataSet())
                        {
                            // Calls the same procedure as the other loaders, with this table's
                            // name as the argument.
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'DepartmentIndentGenerate'";

                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(DS);
                            con.Close();

                            // The first two result sets supply the two fragments, each taken from
                            // row 0, column 0.
                            if (DS.Tables.Count > 0)
                            {
                                strDepartmentIndentGenerate1 = DS.Tables[0].Rows[0][0].ToString();
                                strDepartmentIndentGenerate2 = DS.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads pending DepartmentIndentGenerate rows keyed on IndentID and BranchId, one row
        /// per tick, through the same read, remote merge and local flag stages as the other
        /// handlers in this class.
        /// </summary>
        private void tmrDepartmentIndentGenerate_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Disabling the timer keeps cycles from overlapping while the remote work is in
                // progress.
                tmrDepartmentIndentGenerate.Enabled = false;
                int i = 0;
                string strQuery = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet DS = new DataSet())
                            {
                                // Pending means ServerUpdate1=0; the smallest IndentID is taken
                                // first, so rows go up in key order.
                                strQuery = "SELECT TOP 1 " + strDepartmentIndentGenerate1 + " FROM DepartmentIndentGenerate WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY IndentID";

                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.CommandText = strQuery;
                                cmd.Connection = con;
                                // BranchId comes from PageBase and scopes this read and every
                                // staging and merge statement that follows.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(DS);
                                con.Close();

                                if (DS.Tables.Count > 0)
                                {
                                    // The remote and flag stages run only when a pending row was
                                    // found.
                                    if (DS.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection conn = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", conn))
                                            {
                                                try
                                                {
                                                    conn.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Removes remote staging rows left for this branch
                                                    // so they cannot be merged together with the new
                                                    // row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_DepartmentIndentGenerate WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                                                    {
                                                        try
                                                        {
                                                            // The bulk copy limit is given in seconds.
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_DepartmentIndentGenerate";
                                                            // Copies the row by column position into the remote
                                                            // staging table.
                                                            bulkCopy.WriteToServer(DS.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A logged bulk copy failure leaves the remote
                                                            // staging table without this branch's rows, so the
                                                            // merge counts 0.
                                                            cn.write_Log(@"DepartmentIndentGenerate", "1", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // The 60-second command limit covers the UPDATE,
                                                    // INSERT and final DELETE below.
                                                    cmd1.CommandTimeout = 60;
                                                    // Overwrites an existing remote indent with the
                                                    // staged values when IndentID and BranchId both
                                                    // match.
                                                    strQuery = "UPDATE d1 SET " + strDepartmentIndentGenerate2 + " FROM DepartmentIndentGenerate d1 INNER JOIN Z_Temp_DepartmentIndentGenerate d2 ON d1.IndentID=d2.IndentID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strQuery;
                                                    i = i + cmd1.ExecuteNonQuery();

                                                    strQuery = " INSERT INTO DepartmentIndentGenerate (" + strDepartmentIndentGenerate1 + ")";
                                                    strQuery = strQuery + " SELECT " + strDepartmentIndentGenerate1;
                                                    // The NOT EXISTS test on IndentID and BranchId
                                                    // inserts only indents the remote table does not
                                                    // have yet; running it after the UPDATE keeps the
                                                    // count at one per staged row.
                                                    strQuery = strQuery + " FROM Z_Temp_DepartmentIndentGenerate tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT IndentID,BranchId FROM DepartmentIndentGenerate tbl WHERE tbl.IndentID=tb.IndentID AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strQuery;
                                                    // Example: an indent already on the server gives 1 +
                                                    // 0 and a new one gives 0 + 1, so i = 1 in both
                                                    // cases.
                                                    i = i + cmd1.ExecuteNonQuery();

                                                    strQuery = " ;DELETE FROM Z_Temp_DepartmentIndentGenerate WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    // Clears the remote staging rows of this branch
                                                    // after the merge.
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged as code "2"; the count check below still
                                                    // runs with the current value of i.
                                                    cn.write_Log(@"DepartmentIndentGenerate", "2", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn.Close();
                                                }
                                            }
                                        }

                                        // The local row is flagged only if i is not below the
                                        // number of rows read, which for one row means at least
                                        // one remote row was changed.
                                        if (!(i < DS.Tables[0].Rows.Count))
                                        {
                                            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", conn))
                                                {
                                                    try
                                                    {
                                                        conn.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears local staging of this branch so the flag
                                                        // join sees only the row just uploaded.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_DepartmentIndentGenerate WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (System.Data.SqlClient.SqlBulkCopy bulkCopy = new System.Data.SqlClient.SqlBulkCopy(conn))
                                                        {
                                                            try
                                                            {
                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_DepartmentIndentGenerate";
                                                                // Stages the uploaded row locally so its IndentID
                                                                // and BranchId can be joined against the source
                                                                // table.
                                                                bulkCopy.WriteToServer(DS.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Code "3" marks a failed local bulk copy; with no
                                                                // staged row the join flags nothing.
                                                                cn.write_Log(@"DepartmentIndentGenerate", "3", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on the uploaded indent so the
                                                        // next tick's query skips it, then clears local
                                                        // staging in the same batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM DepartmentIndentGenerate d1 INNER JOIN Z_Temp_DepartmentIndentGenerate d2 ON d1.IndentID=d2.IndentID AND d1.BranchId=d2.BranchId;";
                                                        strQuery = strQuery + " ;DELETE FROM Z_Temp_DepartmentIndentGenerate WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strQuery;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code "4" covers local flagging failures; the
                                                        // indent stays pending and is sent again later.
                                                        cn.write_Log(@"DepartmentIndentGenerate", "4", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        conn.Close();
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
                // Restarting the timer here schedules the next upload cycle.
                tmrDepartmentIndentGenerate.Enabled = true;
            }
            catch (Exception ex)
            {
                // Failures outside the inner blocks, including the initial read, are logged as
                // code "5" before the timer is restarted.
                cn.write_Log(@"DepartmentIndentGenerate", "5", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                tmrDepartmentIndentGenerate.Enabled = true;
            }
        }

        /// <summary>
        /// Loads the column list and SET clause for DepartmentIndentGenerateTrans into
        /// strDepartmentIndentGenerateTrans1 and strDepartmentIndentGenerateTrans2; the Trans tick
        /// needs both before it can build its SQL.
        /// </summary>
        private void tmrDepartmentIndentGenerateTrans_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet DS = new DataSet())
                        {
                            // Calls the procedure with the Trans table name so it returns the
                            // fragments for that table.
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'DepartmentIndentGenerateTrans'";

                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(DS);
                            con.Close();

                            // Table 0 supplies the column list and table 1 the SET clause, each
                            // from its first cell.
                            if (DS.Tables.Count > 0)
                            {
                                strDepartmentIndentGenerateTrans1 = DS.Tables[0].Rows[0][0].ToString();
                                strDepartmentIndentGenerateTrans2 = DS.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads pending DepartmentIndentGenerateTrans rows keyed on TransId and BranchId using
        /// the same staged read, remote merge and local flag sequence as the other handlers in this
        /// class.
        /// </summary>
        private void tmrDepartmentIndentGenerateTrans_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Stops the timer for the length of the cycle so that no second upload of the same
                // row can begin.
                tmrDepartmentIndentGenerateTrans.Enabled = false;
                int i = 0;
                string strQuery = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet DS = new DataSet())
                            {
                                // Takes the pending row with the lowest TransId for this branch,
                                // so Trans rows are uploaded one at a time in key order.
                                strQuery = "SELECT TOP 1 " + strDepartmentIndentGenerateTrans1 + " FROM DepartmentIndentGenerateTrans WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TransId";

                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.CommandText = strQuery;
                                cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                // The filled row, at most one, is both the upload payload and the
                                // target count for the merge check.
                                da.Fill(DS);
                                con.Close();

                                if (DS.Tables.Count > 0)
                                {
                                    // An empty result means there is nothing pending and the
                                    // handler ends after re-enabling the timer.
                                    if (DS.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection conn = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", conn))
                                            {
                                                try
                                                {
                                                    conn.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Empties this branch's remote staging rows before
                                                    // copying, so only the current row takes part in the
                                                    // merge.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_DepartmentIndentGenerateTrans WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_DepartmentIndentGenerateTrans";
                                                            // Matches columns by position, so the loaded column
                                                            // list must follow the column order of
                                                            // Z_Temp_DepartmentIndentGenerateTrans.
                                                            bulkCopy.WriteToServer(DS.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // After a logged bulk copy failure nothing is staged
                                                            // for this branch, the merge counts 0 and the row
                                                            // stays pending.
                                                            cn.write_Log(@"DepartmentIndentGenerateTrans", "1", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60;
                                                    // Existing remote Trans rows with matching TransId
                                                    // and BranchId take the staged values through the
                                                    // loaded SET clause.
                                                    strQuery = "UPDATE d1 SET " + strDepartmentIndentGenerateTrans2 + " FROM DepartmentIndentGenerateTrans d1 INNER JOIN Z_Temp_DepartmentIndentGenerateTrans d2 ON d1.TransId=d2.TransId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strQuery;
                                                    i = i + cmd1.ExecuteNonQuery();

                                                    strQuery = " INSERT INTO DepartmentIndentGenerateTrans (" + strDepartmentIndentGenerateTrans1 + ")";
                                                    strQuery = strQuery + " SELECT " + strDepartmentIndentGenerateTrans1;
                                                    // Inserts the staged row only when its TransId and
                                                    // BranchId pair is missing remotely, so the UPDATE
                                                    // and INSERT together count it once.
                                                    strQuery = strQuery + " FROM Z_Temp_DepartmentIndentGenerateTrans tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransId,BranchId FROM DepartmentIndentGenerateTrans tbl WHERE tbl.TransId=tb.TransId AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strQuery;
                                                    // i ends at 1 for a successfully merged row, whether
                                                    // the UPDATE or the INSERT changed it.
                                                    i = i + cmd1.ExecuteNonQuery();

                                                    strQuery = " ;DELETE FROM Z_Temp_DepartmentIndentGenerateTrans WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strQuery;
                                                    // Clears the remote staging rows of this branch once
                                                    // the merge is done.
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged as code "2"; control continues to the count
                                                    // check with the current value of i.
                                                    cn.write_Log(@"DepartmentIndentGenerateTrans", "2", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn.Close();
                                                }
                                            }
                                        }

                                        // Only a merge that changed at least as many rows as were
                                        // read lets the local row be flagged, so an i of 0 leaves
                                        // it for the next tick.
                                        if (!(i < DS.Tables[0].Rows.Count))
                                        {
                                            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", conn))
                                                {
                                                    try
                                                    {
                                                        conn.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears this branch's local staging rows so the
                                                        // flag join cannot match any other row.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_DepartmentIndentGenerateTrans WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (System.Data.SqlClient.SqlBulkCopy bulkCopy = new System.Data.SqlClient.SqlBulkCopy(conn))
                                                        {
                                                            try
                                                            {
                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_DepartmentIndentGenerateTrans";
                                                                // Copies the uploaded row into local staging to
                                                                // supply the keys for the flag update.
                                                                bulkCopy.WriteToServer(DS.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Code "3" records a failed local bulk copy; nothing
                                                                // is flagged and the row is retried.
                                                                cn.write_Log(@"DepartmentIndentGenerateTrans", "3", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;
                                                        // Marks the uploaded Trans row with ServerUpdate1=1
                                                        // by joining on TransId and BranchId, and clears
                                                        // local staging in the same batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM DepartmentIndentGenerateTrans d1 INNER JOIN Z_Temp_DepartmentIndentGenerateTrans d2 ON d1.TransId=d2.TransId AND d1.BranchId=d2.BranchId;";
                                                        strQuery = strQuery + " ;DELETE FROM Z_Temp_DepartmentIndentGenerateTrans WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strQuery;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code "4" covers failures while flagging; the row
                                                        // remains pending and will be uploaded again.
                                                        cn.write_Log(@"DepartmentIndentGenerateTrans", "4", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        conn.Close();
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
                // Re-enabling the timer after all stages allows the next cycle to begin.
                tmrDepartmentIndentGenerateTrans.Enabled = true;
            }
            catch (Exception ex)
            {
                // Errors from the local read or any other step not caught inside are logged as
                // code "5", and the timer is restarted so uploads continue.
                cn.write_Log(@"DepartmentIndentGenerateTrans", "5", @"***Error Found******" + ex.ToString() + @"******Error Found***");
                tmrDepartmentIndentGenerateTrans.Enabled = true;
            }
        }
    }
}
