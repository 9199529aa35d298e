/*
 * Copies rows of four room tables one at a time from the local database to an upload server, then
 * flags each copied row as sent in the local database. Helper methods load the SQL column lists
 * and SET clauses that each transfer needs. Each tick handler pauses its own timer and reads the
 * lowest-keyed row of the branch whose ServerUpdate1 is 0. It stages that row in a Z_Temp_ table
 * on the upload server and merges it there with an UPDATE, then an INSERT of keys the server
 * lacks. Only when those two statements report enough affected rows does it stage the row again
 * locally and set ServerUpdate1 to 1. The string fields a _Get method fills must hold their values
 * before the matching tick runs, and failures are logged with a stage code from 1 to 5 and
 * swallowed, so an unflagged row is picked up again later.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI;
using System.ServiceProcess;
using System.Timers;

namespace TelvaRio
{
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Timer handler for RoomBookingMaster that transfers at most one unsent row per tick. The
        /// column list strRoomBookingMaster1 drives the local SELECT, the staging bulk copy and the
        /// remote INSERT, and strRoomBookingMaster2 is spliced after SET in the remote UPDATE. Rows
        /// are picked in RoomDailyId order, so an unsent row that keeps failing is selected again
        /// on every tick, ahead of rows with higher keys.
        /// </summary>
        private void tmrRoomBookingMaster_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The timer is switched off for the whole run so a slow transfer cannot overlap
                // the next tick; both the normal path and the outer catch turn it back on.
                tmrRoomBookingMaster.Enabled = false;
                // Sum of the rows affected by the remote UPDATE and INSERT; it decides whether the
                // local row may be flagged as sent.
                int intServerCt = 0;
                string strSql = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdOff = new SqlCommand())
                    {
                        using (SqlDataAdapter daOff = new SqlDataAdapter())
                        {
                            using (DataSet dsOff = new DataSet())
                            {
                                // Only one row of the current branch with ServerUpdate1=0 is
                                // fetched. Its columns are whatever strRoomBookingMaster1 lists,
                                // and that list is concatenated into the SQL text rather than
                                // passed as a parameter.
                                strSql = "SELECT TOP 1 " + strRoomBookingMaster1 + " FROM RoomBookingMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RoomDailyId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmdOff.CommandText = strSql;
                                cmdOff.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdOff.Connection = con;
                                daOff.SelectCommand = cmdOff;
                                daOff.Fill(dsOff);
                                // The local connection is closed before the remote work, so it is
                                // not held open while the upload server is busy.
                                con.Close();
                                // With no pending row, none of the remote or local work below runs
                                // and the timer is simply re-enabled.
                                if (dsOff.Tables.Count > 0 && dsOff.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection conOn = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdOn = new SqlCommand("", conOn))
                                        {
                                            try
                                            {
                                                conOn.Open();
                                                // The parameter is added once and stays on the
                                                // command through every later CommandText change, so
                                                // all remote statements below filter on the same
                                                // branch.
                                                cmdOn.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's leftovers from an earlier
                                                // run, so the merge below sees only the row just
                                                // read.
                                                cmdOn.CommandText = "DELETE FROM Z_Temp_RoomBookingMaster WHERE BranchId=@BranchId";
                                                cmdOn.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(conOn))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is measured in seconds, so 60000
                                                        // allows about 16 hours 40 minutes.
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_RoomBookingMaster";
                                                        // SqlBulkCopy without column mappings matches
                                                        // columns by ordinal position. The column order in
                                                        // strRoomBookingMaster1 therefore has to line up
                                                        // with the column order of Z_Temp_RoomBookingMaster.
                                                        objbulk.WriteToServer(dsOff.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed bulk copy is logged with code 1 and
                                                        // swallowed. The staging table then holds no row for
                                                        // the branch, so the UPDATE and INSERT below affect
                                                        // 0 rows, intServerCt stays 0 and the row is not
                                                        // flagged; a later tick retries it.
                                                        cn.write_Log("RoomBookingMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                // Each remote merge statement below may run for 60
                                                // seconds.
                                                cmdOn.CommandTimeout = 60;
                                                // Overwrites an existing remote row that has the
                                                // same RoomDailyId and BranchId, using the SET
                                                // clause from strRoomBookingMaster2. With one staged
                                                // row that already exists remotely, this returns 1.
                                                strSql = "UPDATE d1 SET " + strRoomBookingMaster2 + " FROM RoomBookingMaster d1 INNER JOIN Z_Temp_RoomBookingMaster d2 ON d1.RoomDailyId=d2.RoomDailyId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdOn.CommandText = strSql;
                                                intServerCt = intServerCt + cmdOn.ExecuteNonQuery();
                                                // Adds the staged row only when no remote row has
                                                // its key pair, so a row counted by the UPDATE is
                                                // not inserted again. For a single staged row, the
                                                // UPDATE and INSERT together return 1 whichever of
                                                // them matched.
                                                strSql = " INSERT INTO RoomBookingMaster (" + strRoomBookingMaster1 + ")";
                                                strSql = strSql + " SELECT " + strRoomBookingMaster1;
                                                strSql = strSql + " FROM Z_Temp_RoomBookingMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomDailyId,BranchId FROM RoomBookingMaster tbl WHERE tbl.RoomDailyId=tb.RoomDailyId AND tbl.BranchId=tb.BranchId)";
                                                cmdOn.CommandText = strSql;
                                                intServerCt = intServerCt + cmdOn.ExecuteNonQuery();
                                                // Empties the remote staging rows of this branch;
                                                // its row count is not added to intServerCt.
                                                strSql = " ;DELETE FROM Z_Temp_RoomBookingMaster WHERE BranchId=@BranchId";
                                                cmdOn.CommandText = strSql;
                                                cmdOn.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2 covers opening the upload connection and
                                                // the merge statements. Whatever intServerCt reached
                                                // before the failure still counts: an UPDATE
                                                // returning 1 followed by a failing INSERT or DELETE
                                                // still lets the row be flagged.
                                                cn.write_Log("RoomBookingMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conOn.Close();
                                            }
                                        }
                                    }
                                    // With one fetched row this needs at least 1 affected remote
                                    // row. An UPDATE hit (1 + 0) or an INSERT (0 + 1) passes,
                                    // while 0 + 0 from an empty staging table skips the flagging.
                                    if (intServerCt >= dsOff.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection conOff = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdMark = new SqlCommand("", conOff))
                                            {
                                                try
                                                {
                                                    conOff.Open();
                                                    cmdMark.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The local database has a staging table of the same
                                                    // name; it is cleared for this branch and reused to
                                                    // identify which local row to flag.
                                                    cmdMark.CommandText = "DELETE FROM Z_Temp_RoomBookingMaster WHERE BranchId=@BranchId";
                                                    cmdMark.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(conOff))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_RoomBookingMaster";
                                                            // The same DataTable read at the start is copied
                                                            // again, this time into the local database.
                                                            objbulk.WriteToServer(dsOff.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If this copy fails, the local staging table is
                                                            // empty and the flag UPDATE below matches nothing.
                                                            // The row stays at ServerUpdate1=0 even though the
                                                            // server already holds it, so the next tick sends it
                                                            // again and it goes through the remote UPDATE
                                                            // instead of the INSERT.
                                                            cn.write_Log("RoomBookingMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    // 60000 seconds, the same figure as the bulk copy
                                                    // timeout.
                                                    cmdMark.CommandTimeout = 60000;
                                                    // The join on RoomDailyId and BranchId limits the
                                                    // flag to local rows that are present in the staging
                                                    // table. The DELETE in the same batch then empties
                                                    // this branch's staging rows.
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM RoomBookingMaster d1 INNER JOIN Z_Temp_RoomBookingMaster d2 ON d1.RoomDailyId=d2.RoomDailyId AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_RoomBookingMaster WHERE BranchId=@BranchId";
                                                    cmdMark.CommandText = strSql;
                                                    cmdMark.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4: the server copy stays in place but the
                                                    // local row is not flagged, so it is sent again on a
                                                    // later tick.
                                                    cn.write_Log("RoomBookingMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conOff.Close();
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
                // The normal path re-enables the timer; the catch below does the same, so an error
                // caught here does not leave the transfer stopped.
                tmrRoomBookingMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 catches anything outside the inner try blocks, such as a failing local
                // SELECT when the column list does not fit the table.
                cn.write_Log("RoomBookingMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrRoomBookingMaster.Enabled = true;
            }
        }
        /// <summary>
        /// Loads the two SQL fragments for RoomCategoryMaster by running Set_XMLdata1_TypeIUD. The
        /// first cell of the first result set becomes strRoomCategoryMaster1, the column list, and
        /// the first cell of the second becomes strRoomCategoryMaster2, the SET clause. Only the
        /// table count is checked, so the procedure has to return at least two result sets, each
        /// with a row, or the indexing throws. There is no try block here, so that exception
        /// reaches the caller.
        /// </summary>
        private void tmrRoomCategoryMaster_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdOff = new SqlCommand())
                {
                    using (SqlDataAdapter daOff = new SqlDataAdapter())
                    {
                        using (DataSet dsOff = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'RoomCategoryMaster'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmdOff.CommandText = strSql;
                            cmdOff.Connection = con;
                            daOff.SelectCommand = cmdOff;
                            // Fill puts each result set of the procedure into its own DataTable,
                            // in the order they are returned; Tables[0] and Tables[1] below rely
                            // on that order.
                            daOff.Fill(dsOff);
                            con.Close();
                            if (dsOff.Tables.Count > 0)
                            {
                                // Only row 0, column 0 of each table is read; any further rows or
                                // columns are ignored.
                                strRoomCategoryMaster1 = dsOff.Tables[0].Rows[0][0].ToString();
                                strRoomCategoryMaster2 = dsOff.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The same transfer as the RoomBookingMaster handler, applied to RoomCategoryMaster and
        /// keyed by RoomCategoryId and BranchId. It uses strRoomCategoryMaster1 and
        /// strRoomCategoryMaster2 from tmrRoomCategoryMaster_Get and logs under RoomCategoryMaster
        /// with the same stage codes 1 to 5.
        /// </summary>
        private void tmrRoomCategoryMaster_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Off while running so ticks do not overlap; turned back on at the end of both the
                // normal and the error path.
                tmrRoomCategoryMaster.Enabled = false;
                int intServerCt = 0;
                string strSql = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdOff = new SqlCommand())
                    {
                        using (SqlDataAdapter daOff = new SqlDataAdapter())
                        {
                            using (DataSet dsOff = new DataSet())
                            {
                                // Picks the lowest unsent RoomCategoryId for this branch; the same
                                // row is picked again until the local flag step succeeds.
                                strSql = "SELECT TOP 1 " + strRoomCategoryMaster1 + " FROM RoomCategoryMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RoomCategoryId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmdOff.CommandText = strSql;
                                cmdOff.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdOff.Connection = con;
                                daOff.SelectCommand = cmdOff;
                                daOff.Fill(dsOff);
                                con.Close();
                                // Both the table count and the row count are checked; an empty
                                // result skips all remote and local work.
                                if (dsOff.Tables.Count > 0 && dsOff.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection conOn = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdOn = new SqlCommand("", conOn))
                                        {
                                            try
                                            {
                                                conOn.Open();
                                                // Kept on the command for all four remote statements
                                                // that follow.
                                                cmdOn.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmdOn.CommandText = "DELETE FROM Z_Temp_RoomCategoryMaster WHERE BranchId=@BranchId";
                                                cmdOn.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(conOn))
                                                {
                                                    try
                                                    {
                                                        // In seconds, so roughly 16.7 hours for the bulk
                                                        // copy.
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_RoomCategoryMaster";
                                                        // Columns map by position, so the order in
                                                        // strRoomCategoryMaster1 must match the order in
                                                        // Z_Temp_RoomCategoryMaster.
                                                        objbulk.WriteToServer(dsOff.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // On failure, the staging table stays empty for the
                                                        // branch, both merge statements return 0, and the
                                                        // row is not flagged.
                                                        cn.write_Log("RoomCategoryMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                cmdOn.CommandTimeout = 60;
                                                // The SET clause comes from strRoomCategoryMaster2.
                                                // For the one staged row, this returns 1 if its
                                                // RoomCategoryId and BranchId already exist
                                                // remotely, otherwise 0.
                                                strSql = "UPDATE d1 SET " + strRoomCategoryMaster2 + " FROM RoomCategoryMaster d1 INNER JOIN Z_Temp_RoomCategoryMaster d2 ON d1.RoomCategoryId=d2.RoomCategoryId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdOn.CommandText = strSql;
                                                intServerCt = intServerCt + cmdOn.ExecuteNonQuery();
                                                // The INSERT returns 1 when the row was staged and
                                                // the UPDATE found no match, because NOT EXISTS
                                                // skips keys already present.
                                                strSql = " INSERT INTO RoomCategoryMaster (" + strRoomCategoryMaster1 + ")";
                                                strSql = strSql + " SELECT " + strRoomCategoryMaster1;
                                                strSql = strSql + " FROM Z_Temp_RoomCategoryMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomCategoryId,BranchId FROM RoomCategoryMaster tbl WHERE tbl.RoomCategoryId=tb.RoomCategoryId AND tbl.BranchId=tb.BranchId)";
                                                cmdOn.CommandText = strSql;
                                                intServerCt = intServerCt + cmdOn.ExecuteNonQuery();
                                                strSql = " ;DELETE FROM Z_Temp_RoomCategoryMaster WHERE BranchId=@BranchId";
                                                cmdOn.CommandText = strSql;
                                                cmdOn.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any count already added before the failure still
                                                // takes part in the check below.
                                                cn.write_Log("RoomCategoryMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conOn.Close();
                                            }
                                        }
                                    }
                                    // A new category gives 0 + 1 = 1 >= 1 and is flagged; a failed
                                    // bulk copy gives 0 + 0 = 0, and the row waits for the next
                                    // tick.
                                    if (intServerCt >= dsOff.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection conOff = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdMark = new SqlCommand("", conOff))
                                            {
                                                try
                                                {
                                                    conOff.Open();
                                                    cmdMark.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The local staging table is cleared for the branch
                                                    // before the same row is copied in.
                                                    cmdMark.CommandText = "DELETE FROM Z_Temp_RoomCategoryMaster WHERE BranchId=@BranchId";
                                                    cmdMark.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(conOff))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_RoomCategoryMaster";
                                                            // Reuses the row fetched at the start, so the flag
                                                            // step marks exactly the key pair that was sent.
                                                            objbulk.WriteToServer(dsOff.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("RoomCategoryMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmdMark.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the local row that matches
                                                    // the staged row, then clears the branch's staging
                                                    // rows in the same batch. Once flagged, the row no
                                                    // longer satisfies the SELECT at the top.
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM RoomCategoryMaster d1 INNER JOIN Z_Temp_RoomCategoryMaster d2 ON d1.RoomCategoryId=d2.RoomCategoryId AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_RoomCategoryMaster WHERE BranchId=@BranchId";
                                                    cmdMark.CommandText = strSql;
                                                    cmdMark.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure here leaves the row unflagged although
                                                    // the server has it; the next tick repeats the
                                                    // transfer, and the row lands in the remote UPDATE.
                                                    cn.write_Log("RoomCategoryMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conOff.Close();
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
                // Re-enabled only after both the remote and local steps have finished or failed.
                tmrRoomCategoryMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Outer failures, such as the local SELECT, are logged with code 5 and the timer
                // is restarted.
                cn.write_Log("RoomCategoryMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrRoomCategoryMaster.Enabled = true;
            }
        }
        /// <summary>
        /// Loads strRoomDailyMaster1 and strRoomDailyMaster2 for the RoomDailyMaster transfer from
        /// the two result sets of Set_XMLdata1_TypeIUD, in the same way as
        /// tmrRoomCategoryMaster_Get. Any exception, including a result with fewer than two tables
        /// or an empty first table, reaches the caller uncaught.
        /// </summary>
        private void tmrRoomDailyMaster_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdOff = new SqlCommand())
                {
                    using (SqlDataAdapter daOff = new SqlDataAdapter())
                    {
                        using (DataSet dsOff = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'RoomDailyMaster'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmdOff.CommandText = strSql;
                            cmdOff.Connection = con;
                            daOff.SelectCommand = cmdOff;
                            daOff.Fill(dsOff);
                            con.Close();
                            if (dsOff.Tables.Count > 0)
                            {
                                // The first value feeds the SELECT, bulk copy and INSERT column
                                // lists; the second is placed after SET in the remote UPDATE.
                                strRoomDailyMaster1 = dsOff.Tables[0].Rows[0][0].ToString();
                                strRoomDailyMaster2 = dsOff.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// RoomDailyMaster version of the transfer, keyed by RoomDailyId and BranchId and driven by
        /// the fragments from tmrRoomDailyMaster_Get. Stage codes are logged under RoomDailyMaster.
        /// </summary>
        private void tmrRoomDailyMaster_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Prevents a second run from starting while this one is still talking to either
                // database.
                tmrRoomDailyMaster.Enabled = false;
                int intServerCt = 0;
                string strSql = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdOff = new SqlCommand())
                    {
                        using (SqlDataAdapter daOff = new SqlDataAdapter())
                        {
                            using (DataSet dsOff = new DataSet())
                            {
                                // One unsent row per tick, in ascending RoomDailyId order, limited
                                // to the current branch.
                                strSql = "SELECT TOP 1 " + strRoomDailyMaster1 + " FROM RoomDailyMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RoomDailyId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmdOff.CommandText = strSql;
                                cmdOff.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdOff.Connection = con;
                                daOff.SelectCommand = cmdOff;
                                daOff.Fill(dsOff);
                                con.Close();
                                if (dsOff.Tables.Count > 0 && dsOff.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection conOn = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdOn = new SqlCommand("", conOn))
                                        {
                                            try
                                            {
                                                conOn.Open();
                                                // Shared by the staging cleanup, the UPDATE, the
                                                // INSERT and the final cleanup below.
                                                cmdOn.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmdOn.CommandText = "DELETE FROM Z_Temp_RoomDailyMaster WHERE BranchId=@BranchId";
                                                cmdOn.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(conOn))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_RoomDailyMaster";
                                                        // Without column mappings, the column positions in
                                                        // strRoomDailyMaster1 must match
                                                        // Z_Temp_RoomDailyMaster.
                                                        objbulk.WriteToServer(dsOff.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("RoomDailyMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                cmdOn.CommandTimeout = 60;
                                                // Updates the remote row with the same RoomDailyId
                                                // and BranchId; it returns 1 when that key pair
                                                // already exists on the server.
                                                strSql = "UPDATE d1 SET " + strRoomDailyMaster2 + " FROM RoomDailyMaster d1 INNER JOIN Z_Temp_RoomDailyMaster d2 ON d1.RoomDailyId=d2.RoomDailyId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdOn.CommandText = strSql;
                                                intServerCt = intServerCt + cmdOn.ExecuteNonQuery();
                                                // Inserts the staged row only if its key pair is
                                                // absent remotely, so the UPDATE and INSERT never
                                                // both count the same staged row.
                                                strSql = " INSERT INTO RoomDailyMaster (" + strRoomDailyMaster1 + ")";
                                                strSql = strSql + " SELECT " + strRoomDailyMaster1;
                                                strSql = strSql + " FROM Z_Temp_RoomDailyMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomDailyId,BranchId FROM RoomDailyMaster tbl WHERE tbl.RoomDailyId=tb.RoomDailyId AND tbl.BranchId=tb.BranchId)";
                                                cmdOn.CommandText = strSql;
                                                intServerCt = intServerCt + cmdOn.ExecuteNonQuery();
                                                strSql = " ;DELETE FROM Z_Temp_RoomDailyMaster WHERE BranchId=@BranchId";
                                                cmdOn.CommandText = strSql;
                                                cmdOn.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("RoomDailyMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conOn.Close();
                                            }
                                        }
                                    }
                                    // Flagging needs the merge to report at least as many affected
                                    // rows as were read, which is 1 here.
                                    if (intServerCt >= dsOff.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection conOff = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdMark = new SqlCommand("", conOff))
                                            {
                                                try
                                                {
                                                    conOff.Open();
                                                    cmdMark.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's local staging rows so that
                                                    // only the transferred row is used to find the row
                                                    // to flag.
                                                    cmdMark.CommandText = "DELETE FROM Z_Temp_RoomDailyMaster WHERE BranchId=@BranchId";
                                                    cmdMark.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(conOff))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_RoomDailyMaster";
                                                            objbulk.WriteToServer(dsOff.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("RoomDailyMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmdMark.CommandTimeout = 60000;
                                                    // Marks the matched local row as sent and empties
                                                    // the local staging rows of the branch in one batch.
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM RoomDailyMaster d1 INNER JOIN Z_Temp_RoomDailyMaster d2 ON d1.RoomDailyId=d2.RoomDailyId AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_RoomDailyMaster WHERE BranchId=@BranchId";
                                                    cmdMark.CommandText = strSql;
                                                    cmdMark.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // If flagging fails, the row stays pending and is
                                                    // resent; on the server it then goes through the
                                                    // UPDATE path.
                                                    cn.write_Log("RoomDailyMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conOff.Close();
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
                // Restarts the timer after a completed run, whether or not a row was found.
                tmrRoomDailyMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches errors outside the inner blocks, such as the local SELECT or connection
                // failures, and still restarts the timer.
                cn.write_Log("RoomDailyMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrRoomDailyMaster.Enabled = true;
            }
        }
        /// <summary>
        /// Loads strRoomDailyMasterBill1 and strRoomDailyMasterBill2 from Set_XMLdata1_TypeIUD for
        /// RoomDailyMasterBill. Both tables must hold at least one row, or the indexing throws to
        /// the caller.
        /// </summary>
        private void tmrRoomDailyMasterBill_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdOff = new SqlCommand())
                {
                    using (SqlDataAdapter daOff = new SqlDataAdapter())
                    {
                        using (DataSet dsOff = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'RoomDailyMasterBill'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmdOff.CommandText = strSql;
                            cmdOff.Connection = con;
                            daOff.SelectCommand = cmdOff;
                            daOff.Fill(dsOff);
                            con.Close();
                            if (dsOff.Tables.Count > 0)
                            {
                                // Column list used in the Bill handler's SELECT, bulk copy and
                                // INSERT; the next value is its UPDATE SET clause.
                                strRoomDailyMasterBill1 = dsOff.Tables[0].Rows[0][0].ToString();
                                strRoomDailyMasterBill2 = dsOff.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// RoomDailyMasterBill version of the transfer, keyed by RoomDailyIdBill and BranchId
        /// rather than RoomDailyId. It follows the same stage codes and flagging rule as the
        /// handlers above.
        /// </summary>
        private void tmrRoomDailyMasterBill_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Disabled during the run, so ticks cannot overlap.
                tmrRoomDailyMasterBill.Enabled = false;
                int intServerCt = 0;
                string strSql = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmdOff = new SqlCommand())
                    {
                        using (SqlDataAdapter daOff = new SqlDataAdapter())
                        {
                            using (DataSet dsOff = new DataSet())
                            {
                                // Ordered by RoomDailyIdBill, so the lowest unsent bill row of the
                                // branch goes first.
                                strSql = "SELECT TOP 1 " + strRoomDailyMasterBill1 + " FROM RoomDailyMasterBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RoomDailyIdBill";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmdOff.CommandText = strSql;
                                cmdOff.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmdOff.Connection = con;
                                daOff.SelectCommand = cmdOff;
                                daOff.Fill(dsOff);
                                con.Close();
                                if (dsOff.Tables.Count > 0 && dsOff.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection conOn = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdOn = new SqlCommand("", conOn))
                                        {
                                            try
                                            {
                                                conOn.Open();
                                                // The branch parameter stays on cmdOn across each
                                                // CommandText change below.
                                                cmdOn.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmdOn.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterBill WHERE BranchId=@BranchId";
                                                cmdOn.ExecuteNonQuery();
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(conOn))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_RoomDailyMasterBill";
                                                        // Ordinal column mapping requires
                                                        // strRoomDailyMasterBill1 to list columns in the
                                                        // order of Z_Temp_RoomDailyMasterBill.
                                                        objbulk.WriteToServer(dsOff.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("RoomDailyMasterBill", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                cmdOn.CommandTimeout = 60;
                                                // Matches on RoomDailyIdBill and BranchId and
                                                // applies the SET clause from
                                                // strRoomDailyMasterBill2.
                                                strSql = "UPDATE d1 SET " + strRoomDailyMasterBill2 + " FROM RoomDailyMasterBill d1 INNER JOIN Z_Temp_RoomDailyMasterBill d2 ON d1.RoomDailyIdBill=d2.RoomDailyIdBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdOn.CommandText = strSql;
                                                intServerCt = intServerCt + cmdOn.ExecuteNonQuery();
                                                strSql = " INSERT INTO RoomDailyMasterBill (" + strRoomDailyMasterBill1 + ")";
                                                strSql = strSql + " SELECT " + strRoomDailyMasterBill1;
                                                // NOT EXISTS on the same key pair keeps an updated
                                                // row from also being inserted.
                                                strSql = strSql + " FROM Z_Temp_RoomDailyMasterBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomDailyIdBill,BranchId FROM RoomDailyMasterBill tbl WHERE tbl.RoomDailyIdBill=tb.RoomDailyIdBill AND tbl.BranchId=tb.BranchId)";
                                                cmdOn.CommandText = strSql;
                                                intServerCt = intServerCt + cmdOn.ExecuteNonQuery();
                                                strSql = " ;DELETE FROM Z_Temp_RoomDailyMasterBill WHERE BranchId=@BranchId";
                                                cmdOn.CommandText = strSql;
                                                cmdOn.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("RoomDailyMasterBill", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conOn.Close();
                                            }
                                        }
                                    }
                                    // The flagging step runs only after the server reported at
                                    // least one affected row for the one row read, e.g. 1 + 0 for
                                    // an update or 0 + 1 for an insert.
                                    if (intServerCt >= dsOff.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection conOff = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdMark = new SqlCommand("", conOff))
                                            {
                                                try
                                                {
                                                    conOff.Open();
                                                    cmdMark.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdMark.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterBill WHERE BranchId=@BranchId";
                                                    cmdMark.ExecuteNonQuery();
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(conOff))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_RoomDailyMasterBill";
                                                            // The row read at the start is staged locally so the
                                                            // join below can find it.
                                                            objbulk.WriteToServer(dsOff.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("RoomDailyMasterBill", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmdMark.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the matching local bill
                                                    // row, then clears this branch's local staging rows.
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM RoomDailyMasterBill d1 INNER JOIN Z_Temp_RoomDailyMasterBill d2 ON d1.RoomDailyIdBill=d2.RoomDailyIdBill AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_RoomDailyMasterBill WHERE BranchId=@BranchId";
                                                    cmdMark.CommandText = strSql;
                                                    cmdMark.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged as code 4; the row stays unflagged and is
                                                    // resent on a later tick.
                                                    cn.write_Log("RoomDailyMasterBill", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conOff.Close();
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
                // Re-enabled at the end of the normal path.
                tmrRoomDailyMasterBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // Error path: log code 5 and restart the timer.
                cn.write_Log("RoomDailyMasterBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrRoomDailyMasterBill.Enabled = true;
            }
        }
        /// <summary>
        /// Loads strRoomDailyMasterLnk1 and strRoomDailyMasterLnk2 from the two result sets of
        /// Set_XMLdata1_TypeIUD for RoomDailyMasterLnk. It reads only the first cell of each result
        /// set, and any exception goes to the caller.
        /// </summary>
        private void tmrRoomDailyMasterLnk_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmdOff = new SqlCommand())
                {
                    using (SqlDataAdapter daOff = new SqlDataAdapter())
                    {
                        using (DataSet dsOff = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'RoomDailyMasterLnk'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmdOff.CommandText = strSql;
                            cmdOff.Connection = con;
                            daOff.SelectCommand = cmdOff;
                            daOff.Fill(dsOff);
                            con.Close();
                            if (dsOff.Tables.Count > 0)
                            {
                                // As with the other tables, the first value is a column list and
                                // the second an UPDATE SET clause.
                                strRoomDailyMasterLnk1 = dsOff.Tables[0].Rows[0][0].ToString();
                                strRoomDailyMasterLnk2 = dsOff.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
    }
}
