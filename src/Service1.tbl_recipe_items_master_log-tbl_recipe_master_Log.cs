/*
 * Copies rows from four branch tables in the getConnection database to the same-named tables in
 * the getConnectionServerUpload database, one row per timer tick per table. Each tick handler
 * reads the lowest-keyed row for PageBase.BranchId whose ServerUpdate1 is 0. It bulk-copies that
 * row into a Z_Temp_ staging table on the target, updates or inserts the real target row from
 * staging, and then, if the affected-row count reaches the number of rows read, stages the row
 * again on the source side to set ServerUpdate1=1. The column list and SET clause in these queries
 * come from shared string fields that the _Get methods fill from the Set_XMLdata1_TypeIUD
 * procedure, so those must be loaded before a tick builds its queries. Failures are passed to
 * write_Log with the table name and a stage code from 1 to 5, and every handler re-enables its
 * timer on both the success and the failure path.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Data.SqlClient;
using System.Xml.XPath;


namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {

        #region Table Replication

        #region tbl_recipe_items_master_log Service
        /// <summary>
        /// Timer handler for tbl_recipe_items_master_log; each call moves at most one unsent row
        /// and sets its ServerUpdate1 flag only once the target has accepted it.
        /// </summary>
        private void tmrtbl_recipe_items_master_log_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops the timer for the length of the pass so a slow round trip cannot start a
                // second tick on the same row; both exits below turn it back on.
                tmrtbl_recipe_items_master_log.Enabled = false;
                // Sum of rows affected by the target UPDATE and INSERT, compared with the fetched
                // row count to decide whether the source row can be flagged as sent.
                int intCnt = 0;
                string qry = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd1 = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the single oldest unsent row for this branch (lowest Tid
                                // with ServerUpdate1=0). strtbl_recipe_items_master_log1 supplies
                                // the column list, so it has to hold a valid comma-separated list
                                // before the first tick.
                                qry = "SELECT TOP 1 " + strtbl_recipe_items_master_log1 + " FROM tbl_recipe_items_master_log WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Tid";
                                if ((cn1.State == ConnectionState.Open)) { cn1.Close(); }
                                cn1.Open();
                                cmd1.CommandText = qry;
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd1.Connection = cn1;
                                da.SelectCommand = cmd1;
                                // When no row qualifies, the filled table has zero rows and the
                                // whole pass is skipped until the next tick.
                                da.Fill(ds);
                                cn1.Close();
                                if (((ds.Tables.Count > 0)) && ds.Tables[0].Rows.Count > 0)
                                {

                                    // The row goes through the staging table
                                    // Z_Temp_tbl_recipe_items_master_log on the target so the
                                    // update and insert can be done as joins against the real
                                    // table.
                                    using (SqlConnection cn2server = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd2server = new SqlCommand("", cn2server))
                                        {
                                            try
                                            {
                                                cn2server.Open();
                                                // The @BranchId parameter is added once and reused
                                                // by every CommandText later assigned to this
                                                // command.
                                                cmd2server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes this branch's leftover staging rows first,
                                                // so the joins below see only the row fetched in
                                                // this tick.
                                                cmd2server.CommandText = "DELETE FROM Z_Temp_tbl_recipe_items_master_log WHERE BranchId=@BranchId";
                                                cmd2server.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(cn2server))
                                                {
                                                    try
                                                    {
                                                        // SqlBulkCopy timeouts are in seconds.
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_tbl_recipe_items_master_log";
                                                        // With no column mappings set, SqlBulkCopy matches
                                                        // columns by ordinal, so the order of the select
                                                        // list must match the staging table's column order.
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed bulk copy is logged as stage 1 and not
                                                        // rethrown; staging was just emptied, so the update
                                                        // and insert below find nothing to merge and the row
                                                        // stays unsent.
                                                        cn.write_Log("tbl_recipe_items_master_log", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                // Seconds; applies to the merge and cleanup
                                                // statements that follow on this command.
                                                cmd2server.CommandTimeout = 60;
                                                // Overwrites the target row that matches the staged
                                                // row on Tid and BranchId, using the SET clause in
                                                // strtbl_recipe_items_master_log2; affects 1 row if
                                                // the row already exists on the target, 0 if it does
                                                // not.
                                                qry = "UPDATE d1 SET " + strtbl_recipe_items_master_log2 + " FROM tbl_recipe_items_master_log d1 INNER JOIN Z_Temp_tbl_recipe_items_master_log d2 ON d1.Tid=d2.Tid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd2server.CommandText = qry;
                                                intCnt = intCnt + cmd2server.ExecuteNonQuery();
                                                // Inserts staged rows that have no target row with
                                                // the same Tid and BranchId. Because the UPDATE runs
                                                // first, the counts do not overlap: an existing row
                                                // counts 1 there and 0 here, a new row 0 there and 1
                                                // here, so intCnt ends at 1 either way.
                                                qry = " INSERT INTO tbl_recipe_items_master_log (" + strtbl_recipe_items_master_log1 + ")";
                                                qry = qry + " SELECT " + strtbl_recipe_items_master_log1;
                                                qry = qry + " FROM Z_Temp_tbl_recipe_items_master_log tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Tid,BranchId FROM tbl_recipe_items_master_log tbl WHERE tbl.Tid=tb.Tid AND tbl.BranchId=tb.BranchId)";
                                                cmd2server.CommandText = qry;
                                                intCnt = intCnt + cmd2server.ExecuteNonQuery();

                                                // Empties this branch's staging rows on the target
                                                // once the merge is done.
                                                qry = " ;DELETE FROM Z_Temp_tbl_recipe_items_master_log WHERE BranchId=@BranchId";
                                                cmd2server.CommandText = qry;
                                                cmd2server.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any failure while opening or merging is logged as
                                                // stage 2 and swallowed; intCnt keeps whatever was
                                                // added before the failure, and that value decides
                                                // the check below.
                                                cn.write_Log("tbl_recipe_items_master_log", "2", "***Error Found******" + ex.ToString() + "******Error Found***");

                                            }
                                            finally
                                            {
                                                cn2server.Close();
                                            }
                                        }
                                    }

                                    // Flags the source row only when the target reported at least
                                    // as many affected rows as were fetched. Example: 1 row
                                    // fetched, update 0, insert 1, so 1 >= 1. If the target step
                                    // failed before either statement ran, 0 < 1 and the same row
                                    // is picked again next tick.
                                    if ((intCnt >= ds.Tables[0].Rows.Count))
                                    {
                                        // On the source side, the same fetched row is bulk-copied
                                        // into the source database's own
                                        // Z_Temp_tbl_recipe_items_master_log so the flag can be
                                        // set through a join on the key columns.
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Clears this branch's staging rows so only this
                                                    // tick's row takes part in the join.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_tbl_recipe_items_master_log WHERE BranchId=@BranchId";
                                                    cmd.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_tbl_recipe_items_master_log";
                                                            // The same DataTable is reused, so the source
                                                            // staging table also needs the fetched columns in
                                                            // the same ordinal order.
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Logged as stage 3. With staging left empty the
                                                            // flag update matches nothing, so the row is sent
                                                            // again on a later tick; the target's
                                                            // update-then-insert-if-missing merge turns that
                                                            // resend into an update rather than a second row.
                                                            cn.write_Log("tbl_recipe_items_master_log", "3", "***Error Found******" + ex.ToString() + "******Error Found***");

                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    // Seconds; covers the combined flag update and
                                                    // cleanup batch below.
                                                    cmd.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the source row that has a
                                                    // staged copy with the same Tid and BranchId; the
                                                    // branch condition comes only from the join to the
                                                    // staging table.
                                                    qry = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_recipe_items_master_log d1 INNER JOIN Z_Temp_tbl_recipe_items_master_log d2 ON d1.Tid=d2.Tid AND d1.BranchId=d2.BranchId;";
                                                    // Staging cleanup runs in the same batch, after the
                                                    // flag is set.
                                                    qry = qry + " ;DELETE FROM Z_Temp_tbl_recipe_items_master_log WHERE BranchId=@BranchId";
                                                    cmd.CommandText = qry;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Failures while flagging are logged as stage 4; the
                                                    // row keeps ServerUpdate1=0 and is sent again later.
                                                    cn.write_Log("tbl_recipe_items_master_log", "4", "***Error Found******" + ex.ToString() + "******Error Found***");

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
                qry = null;
                // Turned back on only after every connection in the pass has been disposed.
                tmrtbl_recipe_items_master_log.Enabled = true;
            }
            catch (Exception ex)
            {
                // Errors not caught inside, such as a failure opening the source connection or
                // filling the data set, are logged as stage 5, and the timer is still re-enabled
                // so polling continues.
                cn.write_Log("tbl_recipe_items_master_log", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_recipe_items_master_log.Enabled = true;
            }
        }


        #endregion

        #region tbl_recipe_items_master_Report Service
        /// <summary>
        /// Timer handler for tbl_recipe_items_master_Report, following the same fetch, stage, merge
        /// and flag sequence with Tid and BranchId as the row key.
        /// </summary>
        private void tmrtbl_recipe_items_master_Report_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled during the pass so ticks cannot overlap; re-enabled at both exits.
                tmrtbl_recipe_items_master_Report.Enabled = false;
                // Counts target rows affected by the update and insert for the fetched row.
                int intCnt = 0;
                string qry = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd1 = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Oldest unsent row for this branch, by Tid; the column list comes
                                // from strtbl_recipe_items_master_Report1, which
                                // tmrtbl_recipe_items_master_Report_Get loads.
                                qry = "SELECT TOP 1 " + strtbl_recipe_items_master_Report1 + " FROM tbl_recipe_items_master_Report WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Tid";
                                if ((cn1.State == ConnectionState.Open)) { cn1.Close(); }
                                cn1.Open();
                                cmd1.CommandText = qry;
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd1.Connection = cn1;
                                da.SelectCommand = cmd1;
                                // An empty result leaves zero rows and skips the rest of the pass.
                                da.Fill(ds);
                                cn1.Close();
                                if (((ds.Tables.Count > 0)) && ds.Tables[0].Rows.Count > 0)
                                {

                                    // The target merge goes through
                                    // Z_Temp_tbl_recipe_items_master_Report, which is cleared per
                                    // branch before and after use.
                                    using (SqlConnection cn2server = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd2server = new SqlCommand("", cn2server))
                                        {
                                            try
                                            {
                                                cn2server.Open();
                                                // One @BranchId parameter serves every statement
                                                // this command runs.
                                                cmd2server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes this branch's stale staging rows so only
                                                // this tick's row is merged.
                                                cmd2server.CommandText = "DELETE FROM Z_Temp_tbl_recipe_items_master_Report WHERE BranchId=@BranchId";
                                                cmd2server.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(cn2server))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_tbl_recipe_items_master_Report";
                                                        // Columns are matched by ordinal, so the select list
                                                        // order must follow the staging table's layout.
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage 1: with staging empty, the merge below
                                                        // affects nothing and the row is retried on a later
                                                        // tick.
                                                        cn.write_Log("tbl_recipe_items_master_Report", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                // Timeout in seconds for the merge statements.
                                                cmd2server.CommandTimeout = 60;
                                                // Updates the existing target row with the same Tid
                                                // and BranchId using the SET clause from
                                                // strtbl_recipe_items_master_Report2; 0 rows when
                                                // the target does not have it yet.
                                                qry = "UPDATE d1 SET " + strtbl_recipe_items_master_Report2 + " FROM tbl_recipe_items_master_Report d1 INNER JOIN Z_Temp_tbl_recipe_items_master_Report d2 ON d1.Tid=d2.Tid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd2server.CommandText = qry;
                                                intCnt = intCnt + cmd2server.ExecuteNonQuery();
                                                // Adds the row only if the target lacks that Tid and
                                                // BranchId; together with the update, one fetched
                                                // row yields exactly 1 affected row when the merge
                                                // succeeds.
                                                qry = " INSERT INTO tbl_recipe_items_master_Report (" + strtbl_recipe_items_master_Report1 + ")";
                                                qry = qry + " SELECT " + strtbl_recipe_items_master_Report1;
                                                qry = qry + " FROM Z_Temp_tbl_recipe_items_master_Report tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Tid,BranchId FROM tbl_recipe_items_master_Report tbl WHERE tbl.Tid=tb.Tid AND tbl.BranchId=tb.BranchId)";
                                                cmd2server.CommandText = qry;
                                                intCnt = intCnt + cmd2server.ExecuteNonQuery();

                                                // Clears this branch's staging rows on the target
                                                // after the merge.
                                                qry = " ;DELETE FROM Z_Temp_tbl_recipe_items_master_Report WHERE BranchId=@BranchId";
                                                cmd2server.CommandText = qry;
                                                cmd2server.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Stage 2 failures are swallowed, and the partial
                                                // intCnt decides whether flagging happens.
                                                cn.write_Log("tbl_recipe_items_master_Report", "2", "***Error Found******" + ex.ToString() + "******Error Found***");

                                            }
                                            finally
                                            {
                                                cn2server.Close();
                                            }
                                        }
                                    }

                                    // Requires affected rows to be at least the rows fetched (1);
                                    // otherwise ServerUpdate1 stays 0 and the row is resent.
                                    if ((intCnt >= ds.Tables[0].Rows.Count))
                                    {
                                        // Stages the same row in the source database's
                                        // Z_Temp_tbl_recipe_items_master_Report so the flag can be
                                        // set through a key join.
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Clears this branch's source staging rows before
                                                    // the copy.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_tbl_recipe_items_master_Report WHERE BranchId=@BranchId";
                                                    cmd.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_tbl_recipe_items_master_Report";
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Stage 3: the flag update then finds no staged row
                                                            // and the row is sent again later.
                                                            cn.write_Log("tbl_recipe_items_master_Report", "3", "***Error Found******" + ex.ToString() + "******Error Found***");

                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmd.CommandTimeout = 60000;
                                                    // Flags the matching source row by Tid and BranchId,
                                                    // then clears staging in the same batch.
                                                    qry = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_recipe_items_master_Report d1 INNER JOIN Z_Temp_tbl_recipe_items_master_Report d2 ON d1.Tid=d2.Tid AND d1.BranchId=d2.BranchId;";
                                                    qry = qry + " ;DELETE FROM Z_Temp_tbl_recipe_items_master_Report WHERE BranchId=@BranchId";
                                                    cmd.CommandText = qry;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage 4: the row stays unflagged and is retried.
                                                    cn.write_Log("tbl_recipe_items_master_Report", "4", "***Error Found******" + ex.ToString() + "******Error Found***");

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
                qry = null;
                tmrtbl_recipe_items_master_Report.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 catches failures outside the inner blocks and still restarts the timer.
                cn.write_Log("tbl_recipe_items_master_Report", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_recipe_items_master_Report.Enabled = true;
            }
        }
        /// <summary>
        /// Loads the two query fragments for tmrtbl_recipe_items_master_Report_Tick into
        /// strtbl_recipe_items_master_Report1 and strtbl_recipe_items_master_Report2; exceptions
        /// are not caught here and reach the caller.
        /// </summary>
        private void tmrtbl_recipe_items_master_Report_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd1 = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The procedure is expected to return two result sets, each with at
                            // least one row: the first cell of the first is the column list, and
                            // the first cell of the second is the UPDATE SET clause.
                            string qry = "EXEC Set_XMLdata1_TypeIUD 'tbl_recipe_items_master_Report'";
                            if ((cn1.State == ConnectionState.Open)) { cn1.Close(); }
                            cn1.Open();
                            cmd1.CommandText = qry;
                            cmd1.Connection = cn1;
                            da.SelectCommand = cmd1;
                            da.Fill(ds);
                            cn1.Close();
                            // Only the table count is checked; if no result set comes back, both
                            // fields keep their earlier values.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list used in the tick's SELECT and INSERT statements; an
                                // empty first result set makes Rows[0] throw.
                                strtbl_recipe_items_master_Report1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET clause used in the tick's target UPDATE; reading Tables[1]
                                // assumes a second result set is present.
                                strtbl_recipe_items_master_Report2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }


        #endregion

        #region tbl_recipe_master Service
        /// <summary>
        /// Timer handler for tbl_recipe_master; same one-row fetch, stage, merge and flag sequence,
        /// but keyed on Recipeid and BranchId.
        /// </summary>
        private void tmrtbl_recipe_master_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled so a long pass cannot overlap the next tick; re-enabled at both exits.
                tmrtbl_recipe_master.Enabled = false;
                // Rows affected on the target, used to decide whether to flag the source row.
                int intCnt = 0;
                string qry = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd1 = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Oldest unsent row for this branch by Recipeid; the column list
                                // is strtbl_recipe_master1, loaded by tmrtbl_recipe_master_Get.
                                qry = "SELECT TOP 1 " + strtbl_recipe_master1 + " FROM tbl_recipe_master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Recipeid";
                                if ((cn1.State == ConnectionState.Open)) { cn1.Close(); }
                                cn1.Open();
                                cmd1.CommandText = qry;
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd1.Connection = cn1;
                                da.SelectCommand = cmd1;
                                // A fill with zero rows skips the remainder of the pass.
                                da.Fill(ds);
                                cn1.Close();
                                if (((ds.Tables.Count > 0)) && ds.Tables[0].Rows.Count > 0)
                                {

                                    // Target merge through Z_Temp_tbl_recipe_master, cleared per
                                    // branch around each use.
                                    using (SqlConnection cn2server = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd2server = new SqlCommand("", cn2server))
                                        {
                                            try
                                            {
                                                cn2server.Open();
                                                cmd2server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's leftover staging rows so the
                                                // joins see only this row.
                                                cmd2server.CommandText = "DELETE FROM Z_Temp_tbl_recipe_master WHERE BranchId=@BranchId";
                                                cmd2server.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(cn2server))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_tbl_recipe_master";
                                                        // Ordinal column matching, so the select list must
                                                        // line up with Z_Temp_tbl_recipe_master.
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage 1: nothing is staged, so the merge affects 0
                                                        // rows and the row is not flagged.
                                                        cn.write_Log("tbl_recipe_master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                // Seconds, for the merge and cleanup statements.
                                                cmd2server.CommandTimeout = 60;
                                                // Updates the target recipe with the same Recipeid
                                                // and BranchId using the SET clause in
                                                // strtbl_recipe_master2.
                                                qry = "UPDATE d1 SET " + strtbl_recipe_master2 + " FROM tbl_recipe_master d1 INNER JOIN Z_Temp_tbl_recipe_master d2 ON d1.Recipeid=d2.Recipeid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd2server.CommandText = qry;
                                                intCnt = intCnt + cmd2server.ExecuteNonQuery();
                                                // Inserts the recipe only when no target row has
                                                // that Recipeid and BranchId, so a resend becomes an
                                                // update rather than a duplicate.
                                                qry = " INSERT INTO tbl_recipe_master (" + strtbl_recipe_master1 + ")";
                                                qry = qry + " SELECT " + strtbl_recipe_master1;
                                                qry = qry + " FROM Z_Temp_tbl_recipe_master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Recipeid,BranchId FROM tbl_recipe_master tbl WHERE tbl.Recipeid=tb.Recipeid AND tbl.BranchId=tb.BranchId)";
                                                cmd2server.CommandText = qry;
                                                intCnt = intCnt + cmd2server.ExecuteNonQuery();

                                                // Removes this branch's staging rows on the target
                                                // after the merge.
                                                qry = " ;DELETE FROM Z_Temp_tbl_recipe_master WHERE BranchId=@BranchId";
                                                cmd2server.CommandText = qry;
                                                cmd2server.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Stage 2: logged and swallowed; intCnt reflects
                                                // only statements that completed.
                                                cn.write_Log("tbl_recipe_master", "2", "***Error Found******" + ex.ToString() + "******Error Found***");

                                            }
                                            finally
                                            {
                                                cn2server.Close();
                                            }
                                        }
                                    }

                                    // Example: existing recipe, update 1 and insert 0, so intCnt
                                    // is 1, which is at least 1, and the row is flagged; if the
                                    // connection failed, intCnt is 0 and it is not.
                                    if ((intCnt >= ds.Tables[0].Rows.Count))
                                    {
                                        // Stages the row on the source side in
                                        // Z_Temp_tbl_recipe_master to drive the flag update.
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Clears source staging for this branch before
                                                    // copying.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_tbl_recipe_master WHERE BranchId=@BranchId";
                                                    cmd.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_tbl_recipe_master";
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Stage 3: without a staged row the flag is not set
                                                            // and the recipe is resent later.
                                                            cn.write_Log("tbl_recipe_master", "3", "***Error Found******" + ex.ToString() + "******Error Found***");

                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmd.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the source recipe matching
                                                    // the staged Recipeid and BranchId, then clears
                                                    // staging in the same batch.
                                                    qry = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_recipe_master d1 INNER JOIN Z_Temp_tbl_recipe_master d2 ON d1.Recipeid=d2.Recipeid AND d1.BranchId=d2.BranchId;";
                                                    qry = qry + " ;DELETE FROM Z_Temp_tbl_recipe_master WHERE BranchId=@BranchId";
                                                    cmd.CommandText = qry;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage 4: the source row keeps ServerUpdate1=0.
                                                    cn.write_Log("tbl_recipe_master", "4", "***Error Found******" + ex.ToString() + "******Error Found***");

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
                qry = null;
                tmrtbl_recipe_master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 covers failures outside the inner blocks; the timer is restarted
                // regardless.
                cn.write_Log("tbl_recipe_master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_recipe_master.Enabled = true;
            }
        }
        /// <summary>
        /// Fills strtbl_recipe_master1 (column list) and strtbl_recipe_master2 (SET clause) for
        /// tmrtbl_recipe_master_Tick; exceptions propagate to the caller.
        /// </summary>
        private void tmrtbl_recipe_master_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd1 = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Expects two result sets from the procedure, each with at least one
                            // row, and reads the first cell of each.
                            string qry = "EXEC Set_XMLdata1_TypeIUD 'tbl_recipe_master'";
                            if ((cn1.State == ConnectionState.Open)) { cn1.Close(); }
                            cn1.Open();
                            cmd1.CommandText = qry;
                            cmd1.Connection = cn1;
                            da.SelectCommand = cmd1;
                            da.Fill(ds);
                            cn1.Close();
                            // If no result set is returned, the fields keep their earlier values.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list for the SELECT and INSERT; Rows[0] throws when the
                                // first result set is empty.
                                strtbl_recipe_master1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET clause for the target UPDATE; this read assumes a second
                                // result set exists.
                                strtbl_recipe_master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }


        #endregion

        #region tbl_recipe_master_Log Service
        /// <summary>
        /// Timer handler for tbl_recipe_master_Log; same sequence as the other handlers, keyed on
        /// RecipeLogID and BranchId.
        /// </summary>
        private void tmrtbl_recipe_master_Log_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops the timer during the pass; both exits restart it.
                tmrtbl_recipe_master_Log.Enabled = false;
                // Target affected-row total for the fetched row.
                int intCnt = 0;
                string qry = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd1 = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Oldest unsent log row for this branch by RecipeLogID; the column
                                // list is strtbl_recipe_master_Log1, loaded by
                                // tmrtbl_recipe_master_Log_Get.
                                qry = "SELECT TOP 1 " + strtbl_recipe_master_Log1 + " FROM tbl_recipe_master_Log WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RecipeLogID";
                                if ((cn1.State == ConnectionState.Open)) { cn1.Close(); }
                                cn1.Open();
                                cmd1.CommandText = qry;
                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd1.Connection = cn1;
                                da.SelectCommand = cmd1;
                                // No qualifying row means zero rows and an early end to the pass.
                                da.Fill(ds);
                                cn1.Close();
                                if (((ds.Tables.Count > 0)) && ds.Tables[0].Rows.Count > 0)
                                {

                                    // Target merge via Z_Temp_tbl_recipe_master_Log.
                                    using (SqlConnection cn2server = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd2server = new SqlCommand("", cn2server))
                                        {
                                            try
                                            {
                                                cn2server.Open();
                                                cmd2server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's staging rows so only this
                                                // tick's log row is merged.
                                                cmd2server.CommandText = "DELETE FROM Z_Temp_tbl_recipe_master_Log WHERE BranchId=@BranchId";
                                                cmd2server.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(cn2server))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_tbl_recipe_master_Log";
                                                        // Columns are copied by ordinal into the staging
                                                        // table.
                                                        objbulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage 1: the empty staging table makes the merge a
                                                        // no-op, so the row stays unsent.
                                                        cn.write_Log("tbl_recipe_master_Log", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                // Seconds, for the merge statements below.
                                                cmd2server.CommandTimeout = 60;
                                                // Updates the existing target log row with the same
                                                // RecipeLogID and BranchId using the SET clause in
                                                // strtbl_recipe_master_Log2.
                                                qry = "UPDATE d1 SET " + strtbl_recipe_master_Log2 + " FROM tbl_recipe_master_Log d1 INNER JOIN Z_Temp_tbl_recipe_master_Log d2 ON d1.RecipeLogID=d2.RecipeLogID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd2server.CommandText = qry;
                                                intCnt = intCnt + cmd2server.ExecuteNonQuery();
                                                // Inserts the log row only when the target has no
                                                // row with that RecipeLogID and BranchId; the update
                                                // and insert together count 1 for the single fetched
                                                // row.
                                                qry = " INSERT INTO tbl_recipe_master_Log (" + strtbl_recipe_master_Log1 + ")";
                                                qry = qry + " SELECT " + strtbl_recipe_master_Log1;
                                                qry = qry + " FROM Z_Temp_tbl_recipe_master_Log tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RecipeLogID,BranchId FROM tbl_recipe_master_Log tbl WHERE tbl.RecipeLogID=tb.RecipeLogID AND tbl.BranchId=tb.BranchId)";
                                                cmd2server.CommandText = qry;
                                                intCnt = intCnt + cmd2server.ExecuteNonQuery();

                                                // Clears the branch's staging rows on the target.
                                                qry = " ;DELETE FROM Z_Temp_tbl_recipe_master_Log WHERE BranchId=@BranchId";
                                                cmd2server.CommandText = qry;
                                                cmd2server.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Stage 2: swallowed; the partial count governs
                                                // flagging.
                                                cn.write_Log("tbl_recipe_master_Log", "2", "***Error Found******" + ex.ToString() + "******Error Found***");

                                            }
                                            finally
                                            {
                                                cn2server.Close();
                                            }
                                        }
                                    }

                                    // Flag only when affected rows reach the fetched count, so 0
                                    // affected rows leaves the log row for the next tick.
                                    if ((intCnt >= ds.Tables[0].Rows.Count))
                                    {
                                        // Stages the row in the source
                                        // Z_Temp_tbl_recipe_master_Log so a key join can set its
                                        // flag.
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Clears source staging for this branch first.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_tbl_recipe_master_Log WHERE BranchId=@BranchId";
                                                    cmd.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_tbl_recipe_master_Log";
                                                            objbulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Stage 3: the flag update matches nothing and the
                                                            // row is resent later.
                                                            cn.write_Log("tbl_recipe_master_Log", "3", "***Error Found******" + ex.ToString() + "******Error Found***");

                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmd.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the source log row
                                                    // matching the staged RecipeLogID and BranchId, then
                                                    // clears staging in the same batch.
                                                    qry = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_recipe_master_Log d1 INNER JOIN Z_Temp_tbl_recipe_master_Log d2 ON d1.RecipeLogID=d2.RecipeLogID AND d1.BranchId=d2.BranchId;";
                                                    qry = qry + " ;DELETE FROM Z_Temp_tbl_recipe_master_Log WHERE BranchId=@BranchId";
                                                    cmd.CommandText = qry;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage 4: the row remains unflagged.
                                                    cn.write_Log("tbl_recipe_master_Log", "4", "***Error Found******" + ex.ToString() + "******Error Found***");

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
                qry = null;
                tmrtbl_recipe_master_Log.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 logs outer failures, and the timer is re-enabled so replication keeps
                // polling.
                cn.write_Log("tbl_recipe_master_Log", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_recipe_master_Log.Enabled = true;
            }
        }
        /// <summary>
        /// Loads strtbl_recipe_master_Log1 and strtbl_recipe_master_Log2 for
        /// tmrtbl_recipe_master_Log_Tick from the procedure's two result sets; exceptions propagate
        /// to the caller.
        /// </summary>
        private void tmrtbl_recipe_master_Log_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd1 = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string qry = "EXEC Set_XMLdata1_TypeIUD 'tbl_recipe_master_Log'";
                            if ((cn1.State == ConnectionState.Open)) { cn1.Close(); }
                            cn1.Open();
                            cmd1.CommandText = qry;
                            cmd1.Connection = cn1;
                            da.SelectCommand = cmd1;
                            da.Fill(ds);
                            cn1.Close();
                            // With no result set returned, the fields are left unchanged.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list; this read requires at least one row in the first
                                // result set.
                                strtbl_recipe_master_Log1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET clause; this read requires a second result set with at least
                                // one row.
                                strtbl_recipe_master_Log2 = ds.Tables[1].Rows[0][0].ToString();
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
