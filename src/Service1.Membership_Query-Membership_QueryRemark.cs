using System;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Data;
using System.Data.SqlClient;


namespace TelvaRio
{    
    public partial class Service1: System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Runs one upload cycle for Membership_Query: reads at most one unsent row for this
        /// branch, merges it into the server copy, and flags it locally only if the server merge
        /// touched at least that many rows. The step codes passed to write_Log tell where a failure
        /// happened: 1 server bulk copy, 2 server merge, 3 local bulk copy, 4 local flag update, 5
        /// anything outside those blocks, such as the first local read.
        /// </summary>
        private void tmrMembership_Query_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Turning the timer off first keeps this timer from starting another cycle on the
                // same row while this one is still working; the normal end and the outer catch
                // both turn it back on.
                tmrMembership_Query.Enabled = false;
                // Running total of the rows the server UPDATE and INSERT report as affected; it
                // stays 0 when the merge fails before either returns, and it is later compared
                // with the number of rows read.
                int iInt1 = 0;
                string strSqlCmd = "";
                using (SqlConnection cnCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Only rows of this branch still at ServerUpdate1=0 are read,
                                // lowest QueryID first, and TOP 1 limits each tick to a single
                                // row. SqlBulkCopy has no column mappings set below, so it matches
                                // this column list to Z_Temp_Membership_Query by position, and the
                                // list's order has to line up with that table's columns.
                                strSqlCmd = "SELECT TOP 1 " + strMembership_Query1 + " FROM Membership_Query WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY QueryID";
                                if (cnCon.State == ConnectionState.Open) cnCon.Close();
                                cnCon.Open();
                                cmd.CommandText = strSqlCmd;
                                // PageBase.BranchId chooses which branch's rows this service
                                // sends; the same value filters the staging deletes and the server
                                // merge below.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cnCon;
                                da.SelectCommand = cmd;
                                // Fill leaves a connection it found open still open, so the local
                                // connection is closed right after the read instead of being held
                                // during the server round trips.
                                da.Fill(ds);
                                cnCon.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // With no pending row the tick skips everything and only turns
                                    // the timer back on.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        //First Update 
                                        using (SqlConnection cnCon1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnCon1))
                                            {
                                                try
                                                {
                                                    // Opening inside the try means an unreachable upload
                                                    // server is logged as step 2 instead of ending the
                                                    // tick, and the row stays unflagged for the next
                                                    // attempt.
                                                    cnCon1.Open();
                                                    // The parameter is added once and stays on cmd1
                                                    // while its CommandText changes, so each later
                                                    // statement on this command can use @BranchId
                                                    // without adding it again.
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clearing this branch's staging rows first keeps
                                                    // leftovers from an earlier cycle that stopped part
                                                    // way from being merged along with the new row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Membership_Query WHERE BranchId=@BranchId";
                                                    // This delete runs under the command's default
                                                    // timeout of 30 seconds, because CommandTimeout is
                                                    // set only further down.
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy foo = new SqlBulkCopy(cnCon1))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is counted in seconds, so 60000
                                                            // lets the copy run for up to about 16.7 hours.
                                                            foo.BulkCopyTimeout = 60000;
                                                            foo.DestinationTableName = "Z_Temp_Membership_Query";
                                                            foo.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception errors1)
                                                        {
                                                            // A failed copy is logged as step 1 and not
                                                            // rethrown, so the merge still runs; with this
                                                            // branch's staging rows just cleared, the UPDATE and
                                                            // INSERT then affect 0 rows, iInt1 stays 0, and the
                                                            // row is left unflagged.
                                                            cn.write_Log("Membership_Query", "1", "***Error Found******" + errors1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            // Closing in finally ends the bulk copy whether or
                                                            // not it threw, before the merge statements reuse
                                                            // the same connection.
                                                            foo.Close();
                                                        }
                                                    }
                                                    // The 60-second limit covers the UPDATE, INSERT and
                                                    // closing delete that follow on this command.
                                                    cmd1.CommandTimeout = 60;
                                                    // strMembership_Query2 supplies the SET assignments,
                                                    // and the join on QueryID and BranchId limits the
                                                    // update to server rows that already carry the
                                                    // staged key. The count returned is, for example, 1
                                                    // when the row was sent on an earlier cycle and 0
                                                    // when it is new.
                                                    strSqlCmd = "UPDATE d1 SET " + strMembership_Query2 + " FROM Membership_Query d1 INNER JOIN Z_Temp_Membership_Query d2 ON d1.QueryID=d2.QueryID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strSqlCmd;
                                                    iInt1 = iInt1 + cmd1.ExecuteNonQuery();
                                                    // Inserts staged rows whose QueryID and BranchId
                                                    // pair is not yet on the server, with the same
                                                    // column list as the read. For one staged row,
                                                    // either the UPDATE or this INSERT counts it: an
                                                    // existing row gives 1 + 0 and a new row 0 + 1, both
                                                    // totalling 1.
                                                    strSqlCmd = " INSERT INTO Membership_Query (" + strMembership_Query1 + ")";
                                                    strSqlCmd = strSqlCmd + " SELECT " + strMembership_Query1;
                                                    strSqlCmd = strSqlCmd + " FROM Z_Temp_Membership_Query tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT QueryID,BranchId FROM Membership_Query tbl WHERE tbl.QueryID=tb.QueryID AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strSqlCmd;
                                                    iInt1 = iInt1 + cmd1.ExecuteNonQuery();
                                                    // Empties this branch's staging rows once the merge
                                                    // is done; its row count is not added to iInt1.
                                                    strSqlCmd = " ;DELETE FROM Z_Temp_Membership_Query WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strSqlCmd;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception errors2)
                                                {
                                                    // If the UPDATE succeeded and a later statement
                                                    // threw, iInt1 already holds the UPDATE's count, and
                                                    // the check below can still pass.
                                                    cn.write_Log("Membership_Query", "2", "***Error Found******" + errors2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnCon1.Close();
                                                }
                                            }
                                        }
                                        //Mark as uploaded
                                        if (!(iInt1 < ds.Tables[0].Rows.Count))
                                        {
                                            // This block is reached only when iInt1 is at least
                                            // the number of rows read; with one row read, iInt1
                                            // must be 1 or more. A total of 0 skips the block, and
                                            // the same row is read again next tick. The work here
                                            // runs against the local database from getConnection.
                                            using (SqlConnection cnCon1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", cnCon1))
                                                {
                                                    try
                                                    {
                                                        cnCon1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Local staging rows for this branch are cleared so
                                                        // that the flag update's join picks up only the row
                                                        // just sent.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_Membership_Query WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();
                                                        using (SqlBulkCopy foo = new SqlBulkCopy(cnCon1))
                                                        {
                                                            try
                                                            {
                                                                foo.BulkCopyTimeout = 60000;
                                                                foo.DestinationTableName = "Z_Temp_Membership_Query";
                                                                // This copy uses the same positional match as the
                                                                // server copy; a failure is logged as step 3, and
                                                                // the flag update then finds no staged row, so
                                                                // ServerUpdate1 stays 0.
                                                                foo.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception errors1)
                                                            {
                                                                cn.write_Log("Membership_Query", "3", "***Error Found******" + errors1.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                foo.Close();
                                                            }
                                                        }
                                                        // 60000 seconds applies to the combined flag update
                                                        // and staging delete batch below.
                                                        cmd1.CommandTimeout = 60000;
                                                        // Setting ServerUpdate1 to 1 on the joined rows
                                                        // drops them from the ServerUpdate1=0 read, so the
                                                        // next tick moves on to the next QueryID.
                                                        strSqlCmd = "UPDATE d1 SET ServerUpdate1=1 FROM Membership_Query d1 INNER JOIN Z_Temp_Membership_Query d2 ON d1.QueryID=d2.QueryID AND d1.BranchId=d2.BranchId;";
                                                        // Both statements go in one batch and run in order
                                                        // in a single round trip; the affected-row count is
                                                        // not used.
                                                        strSqlCmd = strSqlCmd + " ;DELETE FROM Z_Temp_Membership_Query WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strSqlCmd;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception errors2)
                                                    {
                                                        // Step 4 covers the local open, delete or flag
                                                        // batch. If the flag was not set, the next tick
                                                        // merges the row again: the UPDATE writes the same
                                                        // values and NOT EXISTS prevents a second insert.
                                                        cn.write_Log("Membership_Query", "4", "***Error Found******" + errors2.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cnCon1.Close();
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
                strSqlCmd = null;
                // Reached on every path that does not throw, including when no row was pending, so
                // polling continues.
                tmrMembership_Query.Enabled = true;
            }
            catch (Exception errors3)
            {
                // Step 5 records errors the inner catches do not handle, such as a failed local
                // read; the timer is still turned back on, so the next tick retries.
                cn.write_Log("Membership_Query", "5", "***Error Found******" + errors3.ToString() + "******Error Found***");
                tmrMembership_Query.Enabled = true;
            }
        }
        /// <summary>
        /// Runs the same cycle as the Membership_Query tick against Membership_Query_Service, keyed
        /// by ServiceID and BranchId, with strMembership_Query_Service1 as the column list and
        /// strMembership_Query_Service2 as the SET clause. Log entries use this table name with the
        /// same step codes 1 to 5.
        /// </summary>
        private void tmrMembership_Query_Service_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The timer stays off until this cycle finishes or fails, so two cycles never send
                // the same ServiceID at once from this timer.
                tmrMembership_Query_Service.Enabled = false;
                // Counts the rows the server UPDATE and INSERT affect for the staged row.
                int iInt1 = 0;
                string strSqlCmd = "";
                using (SqlConnection cnCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Reads one row, lowest ServiceID first; the column order of
                                // strMembership_Query_Service1 must match
                                // Z_Temp_Membership_Query_Service by position for the bulk copies.
                                strSqlCmd = "SELECT TOP 1 " + strMembership_Query_Service1 + " FROM Membership_Query_Service WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ServiceID";
                                if (cnCon.State == ConnectionState.Open) cnCon.Close();
                                cnCon.Open();
                                cmd.CommandText = strSqlCmd;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cnCon;
                                da.SelectCommand = cmd;
                                // The local connection is closed straight after the read, because
                                // Fill leaves an opened connection open.
                                da.Fill(ds);
                                cnCon.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // An empty result means nothing is pending for this branch.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        //First Update 
                                        using (SqlConnection cnCon1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnCon1))
                                            {
                                                try
                                                {
                                                    // Opening inside the try turns a connection failure
                                                    // into a step 2 log entry, with iInt1 still 0.
                                                    cnCon1.Open();
                                                    // One @BranchId parameter serves the delete, UPDATE,
                                                    // INSERT and closing delete as the text changes.
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Removes this branch's staging rows left by an
                                                    // earlier cycle, so only the new row is merged.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Membership_Query_Service WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy foo = new SqlBulkCopy(cnCon1))
                                                    {
                                                        try
                                                        {
                                                            // The timeout is counted in seconds, so 60000 allows
                                                            // the copy about 16.7 hours.
                                                            foo.BulkCopyTimeout = 60000;
                                                            foo.DestinationTableName = "Z_Temp_Membership_Query_Service";
                                                            foo.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception errors1)
                                                        {
                                                            // After a logged copy failure the merge still runs
                                                            // on an empty staging set for this branch, adds 0 to
                                                            // iInt1, and the row is not flagged.
                                                            cn.write_Log("Membership_Query_Service", "1", "***Error Found******" + errors1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            foo.Close();
                                                        }
                                                    }
                                                    // 60 seconds applies to each of the following merge
                                                    // statements.
                                                    cmd1.CommandTimeout = 60;
                                                    // Updates the server rows whose ServiceID and
                                                    // BranchId match the staged row; an already-sent row
                                                    // adds 1 to iInt1, a new one adds 0.
                                                    strSqlCmd = "UPDATE d1 SET " + strMembership_Query_Service2 + " FROM Membership_Query_Service d1 INNER JOIN Z_Temp_Membership_Query_Service d2 ON d1.ServiceID=d2.ServiceID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strSqlCmd;
                                                    iInt1 = iInt1 + cmd1.ExecuteNonQuery();
                                                    // This INSERT adds the staged row only when its
                                                    // ServiceID and BranchId pair is absent on the
                                                    // server, so a new row adds 1 here and an existing
                                                    // one adds 0.
                                                    strSqlCmd = " INSERT INTO Membership_Query_Service (" + strMembership_Query_Service1 + ")";
                                                    strSqlCmd = strSqlCmd + " SELECT " + strMembership_Query_Service1;
                                                    strSqlCmd = strSqlCmd + " FROM Z_Temp_Membership_Query_Service tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ServiceID,BranchId FROM Membership_Query_Service tbl WHERE tbl.ServiceID=tb.ServiceID AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strSqlCmd;
                                                    iInt1 = iInt1 + cmd1.ExecuteNonQuery();
                                                    // Clears this branch's staging rows after the merge;
                                                    // the result is not counted.
                                                    strSqlCmd = " ;DELETE FROM Z_Temp_Membership_Query_Service WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strSqlCmd;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception errors2)
                                                {
                                                    // A logged step 2 failure leaves iInt1 at whatever
                                                    // the completed statements added.
                                                    cn.write_Log("Membership_Query_Service", "2", "***Error Found******" + errors2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnCon1.Close();
                                                }
                                            }
                                        }
                                        //Mark as uploaded
                                        if (!(iInt1 < ds.Tables[0].Rows.Count))
                                        {
                                            // Entered only when the server counts reached the rows
                                            // read, for example 1 of 1; the work switches to the
                                            // local database to flag the row.
                                            using (SqlConnection cnCon1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", cnCon1))
                                                {
                                                    try
                                                    {
                                                        cnCon1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears local staging rows for this branch before
                                                        // copying in the row that was just sent.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_Membership_Query_Service WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();
                                                        using (SqlBulkCopy foo = new SqlBulkCopy(cnCon1))
                                                        {
                                                            try
                                                            {
                                                                foo.BulkCopyTimeout = 60000;
                                                                foo.DestinationTableName = "Z_Temp_Membership_Query_Service";
                                                                // A failure here is logged as step 3, and the flag
                                                                // update then joins no rows.
                                                                foo.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception errors1)
                                                            {
                                                                cn.write_Log("Membership_Query_Service", "3", "***Error Found******" + errors1.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                foo.Close();
                                                            }
                                                        }
                                                        // 60000 seconds applies to the flag-and-clear batch.
                                                        cmd1.CommandTimeout = 60000;
                                                        // The join on ServiceID and BranchId flags the
                                                        // staged local row, so later reads with
                                                        // ServerUpdate1=0 skip it.
                                                        strSqlCmd = "UPDATE d1 SET ServerUpdate1=1 FROM Membership_Query_Service d1 INNER JOIN Z_Temp_Membership_Query_Service d2 ON d1.ServiceID=d2.ServiceID AND d1.BranchId=d2.BranchId;";
                                                        strSqlCmd = strSqlCmd + " ;DELETE FROM Z_Temp_Membership_Query_Service WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strSqlCmd;
                                                        // Runs the update and the staging delete as one
                                                        // batch, in that order.
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception errors2)
                                                    {
                                                        // When step 4 fails the row stays at 0, and the
                                                        // whole merge repeats next tick without inserting a
                                                        // second copy, because of the NOT EXISTS check.
                                                        cn.write_Log("Membership_Query_Service", "4", "***Error Found******" + errors2.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cnCon1.Close();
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
                strSqlCmd = null;
                // Turned back on after a normal finish, with or without a pending row.
                tmrMembership_Query_Service.Enabled = true;
            }
            catch (Exception errors3)
            {
                // Outer errors are logged as step 5, and the timer is re-enabled so that polling
                // does not stop.
                cn.write_Log("Membership_Query_Service", "5", "***Error Found******" + errors3.ToString() + "******Error Found***");
                tmrMembership_Query_Service.Enabled = true;
            }
        }
        /// <summary>
        /// Loads the two strings the Membership_Query_Service tick splices into its SQL by running
        /// Set_XMLdata1_TypeIUD with that table name. The first cell of the first result set
        /// becomes the column list, and the first cell of the second result set becomes the SET
        /// clause. The guard checks only that some result set came back; fewer than two result
        /// sets, or an empty first one, make the indexing throw, and with no catch here the
        /// exception reaches the caller.
        /// </summary>
        private void tmrMembership_Query_Service_Get()
        {
            using (SqlConnection cnCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is part of the literal EXEC text, so no parameter is
                            // added to cmd.
                            string strSqlCmd = "EXEC Set_XMLdata1_TypeIUD 'Membership_Query_Service'";
                            if (cnCon.State == ConnectionState.Open) cnCon.Close();
                            cnCon.Open();
                            cmd.CommandText = strSqlCmd;
                            cmd.Connection = cnCon;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            // The connection is closed after Fill, because Fill leaves an opened
                            // connection open.
                            cnCon.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Table 0 feeds the SELECT and INSERT column lists, and table 1
                                // feeds only the UPDATE SET text.
                                strMembership_Query_Service1 = ds.Tables[0].Rows[0][0].ToString();
                                strMembership_Query_Service2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same upload cycle for Membership_Query_Service_Delete, keyed by ServiceIDLog
        /// and BranchId, with strMembership_Query_Service_Delete1 and
        /// strMembership_Query_Service_Delete2 as the column list and SET clause. Its log entries
        /// carry this table name and step codes 1 to 5.
        /// </summary>
        private void tmrMembership_Query_Service_Delete_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The timer is disabled for the length of the cycle and re-enabled on both exit
                // paths.
                tmrMembership_Query_Service_Delete.Enabled = false;
                // Holds the UPDATE plus INSERT counts from the server, later compared with the one
                // row read.
                int iInt1 = 0;
                string strSqlCmd = "";
                using (SqlConnection cnCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the unsent row with the lowest ServiceIDLog for this
                                // branch; its column order must fit
                                // Z_Temp_Membership_Query_Service_Delete by position.
                                strSqlCmd = "SELECT TOP 1 " + strMembership_Query_Service_Delete1 + " FROM Membership_Query_Service_Delete WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ServiceIDLog";
                                if (cnCon.State == ConnectionState.Open) cnCon.Close();
                                cnCon.Open();
                                cmd.CommandText = strSqlCmd;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cnCon;
                                da.SelectCommand = cmd;
                                // Fill leaves the opened connection open, so it is closed on the
                                // next line before the server work.
                                da.Fill(ds);
                                cnCon.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // With no row read, nothing is sent and the tick ends.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        //First Update 
                                        using (SqlConnection cnCon1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnCon1))
                                            {
                                                try
                                                {
                                                    // Opening the upload connection inside the try sends
                                                    // an open failure to the step 2 log entry.
                                                    cnCon1.Open();
                                                    // The single parameter carries over to each
                                                    // statement run on cmd1.
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Removes this branch's old staging rows before the
                                                    // new copy.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Membership_Query_Service_Delete WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy foo = new SqlBulkCopy(cnCon1))
                                                    {
                                                        try
                                                        {
                                                            foo.BulkCopyTimeout = 60000;
                                                            foo.DestinationTableName = "Z_Temp_Membership_Query_Service_Delete";
                                                            // A failure to copy is logged as step 1 without
                                                            // stopping the merge, which then affects 0 rows, so
                                                            // the row is not flagged.
                                                            foo.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception errors1)
                                                        {
                                                            cn.write_Log("Membership_Query_Service_Delete", "1", "***Error Found******" + errors1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            foo.Close();
                                                        }
                                                    }
                                                    // Raises the timeout to 60 seconds for the merge
                                                    // statements.
                                                    cmd1.CommandTimeout = 60;
                                                    // Applies the SET clause to a server row with the
                                                    // same ServiceIDLog and BranchId; an existing row
                                                    // adds 1 to iInt1.
                                                    strSqlCmd = "UPDATE d1 SET " + strMembership_Query_Service_Delete2 + " FROM Membership_Query_Service_Delete d1 INNER JOIN Z_Temp_Membership_Query_Service_Delete d2 ON d1.ServiceIDLog=d2.ServiceIDLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strSqlCmd;
                                                    iInt1 = iInt1 + cmd1.ExecuteNonQuery();
                                                    // Adds the staged row when no server row has its
                                                    // ServiceIDLog and BranchId, so a new row adds 1
                                                    // here instead of in the UPDATE.
                                                    strSqlCmd = " INSERT INTO Membership_Query_Service_Delete (" + strMembership_Query_Service_Delete1 + ")";
                                                    strSqlCmd = strSqlCmd + " SELECT " + strMembership_Query_Service_Delete1;
                                                    strSqlCmd = strSqlCmd + " FROM Z_Temp_Membership_Query_Service_Delete tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ServiceIDLog,BranchId FROM Membership_Query_Service_Delete tbl WHERE tbl.ServiceIDLog=tb.ServiceIDLog AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strSqlCmd;
                                                    iInt1 = iInt1 + cmd1.ExecuteNonQuery();
                                                    // Empties this branch's server staging rows after
                                                    // the merge.
                                                    strSqlCmd = " ;DELETE FROM Z_Temp_Membership_Query_Service_Delete WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strSqlCmd;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception errors2)
                                                {
                                                    // Errors in the server open, delete or merge are
                                                    // logged as step 2.
                                                    cn.write_Log("Membership_Query_Service_Delete", "2", "***Error Found******" + errors2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnCon1.Close();
                                                }
                                            }
                                        }
                                        //Mark as uploaded
                                        if (!(iInt1 < ds.Tables[0].Rows.Count))
                                        {
                                            // Reached only if the server counts total at least the
                                            // rows read; the work now runs on the local database
                                            // to set the flag.
                                            using (SqlConnection cnCon1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", cnCon1))
                                                {
                                                    try
                                                    {
                                                        cnCon1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Leaves only the just-sent row in this branch's
                                                        // local staging rows.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_Membership_Query_Service_Delete WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();
                                                        using (SqlBulkCopy foo = new SqlBulkCopy(cnCon1))
                                                        {
                                                            try
                                                            {
                                                                foo.BulkCopyTimeout = 60000;
                                                                foo.DestinationTableName = "Z_Temp_Membership_Query_Service_Delete";
                                                                // A logged step 3 failure leaves nothing staged, so
                                                                // the flag is not set.
                                                                foo.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception errors1)
                                                            {
                                                                cn.write_Log("Membership_Query_Service_Delete", "3", "***Error Found******" + errors1.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                foo.Close();
                                                            }
                                                        }
                                                        // 60000 seconds applies to the flag batch.
                                                        cmd1.CommandTimeout = 60000;
                                                        // Flags the local row matched on ServiceIDLog and
                                                        // BranchId, so the next tick reads the next
                                                        // ServiceIDLog.
                                                        strSqlCmd = "UPDATE d1 SET ServerUpdate1=1 FROM Membership_Query_Service_Delete d1 INNER JOIN Z_Temp_Membership_Query_Service_Delete d2 ON d1.ServiceIDLog=d2.ServiceIDLog AND d1.BranchId=d2.BranchId;";
                                                        strSqlCmd = strSqlCmd + " ;DELETE FROM Z_Temp_Membership_Query_Service_Delete WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strSqlCmd;
                                                        // The flag update and the staging delete run in one
                                                        // batch.
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception errors2)
                                                    {
                                                        // Step 4 failures leave the row unflagged, so it is
                                                        // merged again on a later tick.
                                                        cn.write_Log("Membership_Query_Service_Delete", "4", "***Error Found******" + errors2.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cnCon1.Close();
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
                strSqlCmd = null;
                // Re-enables polling after a normal finish.
                tmrMembership_Query_Service_Delete.Enabled = true;
            }
            catch (Exception errors3)
            {
                // Step 5 logs errors from outside the inner blocks and keeps the timer running.
                cn.write_Log("Membership_Query_Service_Delete", "5", "***Error Found******" + errors3.ToString() + "******Error Found***");
                tmrMembership_Query_Service_Delete.Enabled = true;
            }
        }
        /// <summary>
        /// Loads strMembership_Query_Service_Delete1 and strMembership_Query_Service_Delete2 from
        /// the two result sets of Set_XMLdata1_TypeIUD run with 'Membership_Query_Service_Delete';
        /// a missing second set or an empty first one throws to the caller.
        /// </summary>
        private void tmrMembership_Query_Service_Delete_Get()
        {
            using (SqlConnection cnCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is fixed in the command text.
                            string strSqlCmd = "EXEC Set_XMLdata1_TypeIUD 'Membership_Query_Service_Delete'";
                            if (cnCon.State == ConnectionState.Open) cnCon.Close();
                            cnCon.Open();
                            cmd.CommandText = strSqlCmd;
                            cmd.Connection = cnCon;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cnCon.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // The first cell of each result set is taken, and any other rows
                                // or columns are ignored.
                                strMembership_Query_Service_Delete1 = ds.Tables[0].Rows[0][0].ToString();
                                strMembership_Query_Service_Delete2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same upload cycle for Membership_Query_Service_Details, keyed by SDID and
        /// BranchId, with strMembership_Query_Service_Details1 and
        /// strMembership_Query_Service_Details2 spliced into its SQL and the same step codes 1 to 5
        /// in its log entries.
        /// </summary>
        private void tmrMembership_Query_Service_Details_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The timer is kept off for the duration of the cycle so that it does not overlap
                // itself.
                tmrMembership_Query_Service_Details.Enabled = false;
                // Sums the rows the server UPDATE and INSERT affect.
                int iInt1 = 0;
                string strSqlCmd = "";
                using (SqlConnection cnCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the unsent row with the lowest SDID for this branch; the
                                // column list order has to match
                                // Z_Temp_Membership_Query_Service_Details by position.
                                strSqlCmd = "SELECT TOP 1 " + strMembership_Query_Service_Details1 + " FROM Membership_Query_Service_Details WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SDID";
                                if (cnCon.State == ConnectionState.Open) cnCon.Close();
                                cnCon.Open();
                                cmd.CommandText = strSqlCmd;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cnCon;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                // Closed right after the read, because Fill leaves the connection
                                // open.
                                cnCon.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // Without a pending row, the tick only re-enables its timer.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        //First Update 
                                        using (SqlConnection cnCon1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnCon1))
                                            {
                                                try
                                                {
                                                    // An unreachable server ends up in the step 2 log
                                                    // entry, and the row stays unflagged.
                                                    cnCon1.Open();
                                                    // Added once; every later statement on cmd1 reuses
                                                    // @BranchId.
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Old staging rows for this branch are removed
                                                    // before the new copy.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Membership_Query_Service_Details WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy foo = new SqlBulkCopy(cnCon1))
                                                    {
                                                        try
                                                        {
                                                            foo.BulkCopyTimeout = 60000;
                                                            foo.DestinationTableName = "Z_Temp_Membership_Query_Service_Details";
                                                            // If this copy fails, it is logged as step 1 and the
                                                            // merge finds nothing for this branch.
                                                            foo.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception errors1)
                                                        {
                                                            cn.write_Log("Membership_Query_Service_Details", "1", "***Error Found******" + errors1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            foo.Close();
                                                        }
                                                    }
                                                    // Sets the 60-second timeout for the merge
                                                    // statements.
                                                    cmd1.CommandTimeout = 60;
                                                    // Updates the server row with a matching SDID and
                                                    // BranchId; the count is 1 for a row sent before and
                                                    // 0 for a new one.
                                                    strSqlCmd = "UPDATE d1 SET " + strMembership_Query_Service_Details2 + " FROM Membership_Query_Service_Details d1 INNER JOIN Z_Temp_Membership_Query_Service_Details d2 ON d1.SDID=d2.SDID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strSqlCmd;
                                                    iInt1 = iInt1 + cmd1.ExecuteNonQuery();
                                                    // Inserts the staged row only when its SDID and
                                                    // BranchId pair is new on the server, so the UPDATE
                                                    // and INSERT together count it once.
                                                    strSqlCmd = " INSERT INTO Membership_Query_Service_Details (" + strMembership_Query_Service_Details1 + ")";
                                                    strSqlCmd = strSqlCmd + " SELECT " + strMembership_Query_Service_Details1;
                                                    strSqlCmd = strSqlCmd + " FROM Z_Temp_Membership_Query_Service_Details tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SDID,BranchId FROM Membership_Query_Service_Details tbl WHERE tbl.SDID=tb.SDID AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strSqlCmd;
                                                    iInt1 = iInt1 + cmd1.ExecuteNonQuery();
                                                    // Clears this branch's server staging rows; the
                                                    // count is not kept.
                                                    strSqlCmd = " ;DELETE FROM Z_Temp_Membership_Query_Service_Details WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strSqlCmd;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception errors2)
                                                {
                                                    // Step 2 covers failures of the server open, delete,
                                                    // UPDATE or INSERT.
                                                    cn.write_Log("Membership_Query_Service_Details", "2", "***Error Found******" + errors2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnCon1.Close();
                                                }
                                            }
                                        }
                                        //Mark as uploaded
                                        if (!(iInt1 < ds.Tables[0].Rows.Count))
                                        {
                                            // Only when the server counts reach the rows read does
                                            // the row get flagged, on the local database.
                                            using (SqlConnection cnCon1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", cnCon1))
                                                {
                                                    try
                                                    {
                                                        cnCon1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears this branch's local staging rows so that
                                                        // the join sees only the sent row.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_Membership_Query_Service_Details WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();
                                                        using (SqlBulkCopy foo = new SqlBulkCopy(cnCon1))
                                                        {
                                                            try
                                                            {
                                                                foo.BulkCopyTimeout = 60000;
                                                                foo.DestinationTableName = "Z_Temp_Membership_Query_Service_Details";
                                                                // A logged step 3 failure here means no local row
                                                                // gets flagged.
                                                                foo.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception errors1)
                                                            {
                                                                cn.write_Log("Membership_Query_Service_Details", "3", "***Error Found******" + errors1.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                foo.Close();
                                                            }
                                                        }
                                                        // 60000 seconds applies to the final batch.
                                                        cmd1.CommandTimeout = 60000;
                                                        // Flags the local row matched on SDID and BranchId,
                                                        // which drops it from the ServerUpdate1=0 read.
                                                        strSqlCmd = "UPDATE d1 SET ServerUpdate1=1 FROM Membership_Query_Service_Details d1 INNER JOIN Z_Temp_Membership_Query_Service_Details d2 ON d1.SDID=d2.SDID AND d1.BranchId=d2.BranchId;";
                                                        strSqlCmd = strSqlCmd + " ;DELETE FROM Z_Temp_Membership_Query_Service_Details WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strSqlCmd;
                                                        // Update and delete run together as one batch.
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception errors2)
                                                    {
                                                        // If step 4 fails, the row is sent again on a later
                                                        // tick without being duplicated on the server.
                                                        cn.write_Log("Membership_Query_Service_Details", "4", "***Error Found******" + errors2.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cnCon1.Close();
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
                strSqlCmd = null;
                // Polling resumes after a normal finish.
                tmrMembership_Query_Service_Details.Enabled = true;
            }
            catch (Exception errors3)
            {
                cn.write_Log("Membership_Query_Service_Details", "5", "***Error Found******" + errors3.ToString() + "******Error Found***");
                // The timer is re-enabled even after an outer error.
                tmrMembership_Query_Service_Details.Enabled = true;
            }
        }
        /// <summary>
        /// Fills strMembership_Query_Service_Details1 and strMembership_Query_Service_Details2 from
        /// Set_XMLdata1_TypeIUD run with 'Membership_Query_Service_Details'; errors, including
        /// missing result sets, are not caught here.
        /// </summary>
        private void tmrMembership_Query_Service_Details_Get()
        {
            using (SqlConnection cnCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The command carries no parameters; the table name is literal text.
                            string strSqlCmd = "EXEC Set_XMLdata1_TypeIUD 'Membership_Query_Service_Details'";
                            if (cnCon.State == ConnectionState.Open) cnCon.Close();
                            cnCon.Open();
                            cmd.CommandText = strSqlCmd;
                            cmd.Connection = cnCon;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cnCon.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Stores the column list from result set 0 and the SET clause from
                                // result set 1.
                                strMembership_Query_Service_Details1 = ds.Tables[0].Rows[0][0].ToString();
                                strMembership_Query_Service_Details2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads strMembership_QueryRemark1 and strMembership_QueryRemark2 the same way as the
        /// other Get methods, calling Set_XMLdata1_TypeIUD with 'Membership_QueryRemark'; fewer
        /// than two result sets or an empty first one throw to the caller.
        /// </summary>
        private void tmrMembership_QueryRemark_Get()
        {
            using (SqlConnection cnCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The procedure name and table name are fixed in the text, so cmd
                            // needs no parameters.
                            string strSqlCmd = "EXEC Set_XMLdata1_TypeIUD 'Membership_QueryRemark'";
                            if (cnCon.State == ConnectionState.Open) cnCon.Close();
                            cnCon.Open();
                            cmd.CommandText = strSqlCmd;
                            cmd.Connection = cnCon;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cnCon.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // The first cell of result set 0 goes into the first field and the
                                // first cell of result set 1 into the second.
                                strMembership_QueryRemark1 = ds.Tables[0].Rows[0][0].ToString();
                                strMembership_QueryRemark2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
    }
}
