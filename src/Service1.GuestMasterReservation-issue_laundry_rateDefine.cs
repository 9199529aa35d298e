/*
 * Uploads locally changed rows of GuestMasterReservation, GuestServicesStatus, HouseKeeping and
 * ImagePathSetting from the branch database to the central server, one row per timer tick, and
 * loads the SQL fragments those uploads are built from. Each _Get method runs Set_XMLdata1_TypeIUD
 * for one table name and stores two strings in Service1 fields: a column list used in SELECT and
 * INSERT, and a SET clause used in UPDATE. Each Tick method reads the lowest-keyed row of its
 * table whose ServerUpdate1 is 0 for PageBase.BranchId and bulk copies it into a Z_Temp_ staging
 * table on the server. There it updates the matching row, or inserts it if absent, and then, if
 * the affected-row count covers the row read, stages the row locally and sets its ServerUpdate1 to
 * 1. A row whose upload fails keeps ServerUpdate1 at 0 and is picked up again on a later tick. A
 * table's fragment fields have to be loaded before its timer ticks, because the Tick splices them
 * straight into its queries.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Net.NetworkInformation;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Uploads at most one GuestMasterReservation row per call, keyed by GuestId and BranchId,
        /// in three phases: read from the branch database, merge into the server through a staging
        /// table, then flag the row as sent on the branch. Errors are caught and logged under the
        /// name GuestMasterReservation with a step code from 1 to 5, so the location of a failure
        /// can be read from the log.
        /// </summary>
        private void tmrGuestMasterReservation_Tick(object sender, EventArgs e)
        {
            try
            {

                // Stops the timer while the upload runs, so a slow round trip to the server does
                // not start another tick on the same pending row. Both exit paths, normal and the
                // outer catch, turn it back on.
                tmrGuestMasterReservation.Enabled = false;

                // Sum of the rows affected by the server UPDATE and INSERT. It stays at 0 if the
                // server phase fails before those statements run, and that keeps the row from
                // being flagged as sent.
                int checkCount = 0;
                string str = "";

                using (SqlConnection connection = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand ToCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {

                                // Picks the single oldest pending row for this branch:
                                // ServerUpdate1=0 marks rows not yet sent, and ORDER BY GuestId
                                // chooses the lowest GuestId. The column list comes from
                                // strGuestMasterReservation1, so the DataTable has the same
                                // columns that the server INSERT names. A backlog of N pending
                                // rows therefore takes N ticks to clear.
                                str = "SELECT TOP 1 " + strGuestMasterReservation1 + @" FROM GuestMasterReservation WHERE ServerUpdate1=0 AND BranchId=@BranchId"
                          + @" ORDER BY GuestId";

                                if (connection.State == ConnectionState.Open)
                                    connection.Close();
                                // The branch connection is held only for this read and is closed
                                // right after Fill, before the server is contacted.
                                connection.Open();
                                ToCmd.CommandText = str;
                                ToCmd.Connection = connection;
                                // BranchId goes in as a parameter, while the column list is
                                // spliced in as text.
                                ToCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = ToCmd;
                                // The result lands in ds.Tables[0], and that one DataTable is
                                // reused as the source of both bulk copies below.
                                da.Fill(ds);
                                connection.Close();


                                if (ds.Tables.Count > 0)
                                {
                                    // An empty result means nothing is pending for this branch,
                                    // and the tick ends without contacting the server.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // From here to the count check the work happens on the central
                                        // server, through the upload connection string rather than
                                        // the branch one.
                                        using (SqlConnection connectionSC = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand ToCmdSC = new SqlCommand("", connectionSC))
                                            {

                                                try
                                                {
                                                    connectionSC.Open();
                                                    // The single @BranchId parameter stays on ToCmdSC
                                                    // and serves every statement later assigned to its
                                                    // CommandText, including the UPDATE and INSERT.
                                                    ToCmdSC.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's staging rows first, so rows
                                                    // left over from an earlier tick that stopped midway
                                                    // are not merged again along with the new row. Rows
                                                    // staged under other BranchId values are left
                                                    // untouched.
                                                    ToCmdSC.CommandText = "DELETE FROM Z_Temp_GuestMasterReservation WHERE BranchId=@BranchId";
                                                    ToCmdSC.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopyStatus3 = new SqlBulkCopy(connectionSC))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is in seconds. A copy error is
                                                            // logged as step 1 and not rethrown. The UPDATE and
                                                            // INSERT then run against a staging table just
                                                            // emptied for this branch, match nothing, and leave
                                                            // checkCount at 0, so the row is not flagged.
                                                            bulkCopyStatus3.BulkCopyTimeout = 60000;
                                                            bulkCopyStatus3.DestinationTableName = "Z_Temp_GuestMasterReservation";
                                                            // Without column mappings SqlBulkCopy matches
                                                            // columns by position, so the staging table's column
                                                            // order has to line up with the order in
                                                            // strGuestMasterReservation1.
                                                            bulkCopyStatus3.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("GuestMasterReservation", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopyStatus3.Close();
                                                        }
                                                    }

                                                    // CommandTimeout is in seconds and covers the
                                                    // UPDATE, INSERT and cleanup DELETE that follow on
                                                    // this command.
                                                    ToCmdSC.CommandTimeout = 60;
                                                    // Updates the server row that already has the staged
                                                    // GuestId and BranchId, using the SET clause in
                                                    // strGuestMasterReservation2. It runs before the
                                                    // INSERT; if the INSERT came first, a new row would
                                                    // be matched here as well and counted twice.
                                                    str = @"UPDATE d1 SET " + strGuestMasterReservation2 + " FROM GuestMasterReservation d1 " +
                                                        @"INNER JOIN Z_Temp_GuestMasterReservation d2 ON d1.GuestId=d2.GuestId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    ToCmdSC.CommandText = str;
                                                    // Example: for a GuestId the server already holds,
                                                    // this returns 1 and the INSERT below returns 0; for
                                                    // a new GuestId it returns 0 and the INSERT returns
                                                    // 1. Either way checkCount ends at 1.
                                                    checkCount = checkCount + ToCmdSC.ExecuteNonQuery();

                                                    str = @" INSERT INTO GuestMasterReservation (" + strGuestMasterReservation1 + ")";
                                                    str = str + @" SELECT " + strGuestMasterReservation1;
                                                    // NOT EXISTS skips staged rows whose GuestId and
                                                    // BranchId are already on the server, so a row just
                                                    // updated is not inserted again as a duplicate.
                                                    str = str + @" FROM Z_Temp_GuestMasterReservation tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT GuestId,BranchId FROM GuestMasterReservation tbl WHERE tbl.GuestId=tb.GuestId AND tbl.BranchId=tb.BranchId)";
                                                    ToCmdSC.CommandText = str;
                                                    checkCount = checkCount + ToCmdSC.ExecuteNonQuery();

                                                    // Empties this branch's staging rows, so the next
                                                    // tick's DELETE and copy start from a clean table.
                                                    str = @" ;DELETE FROM Z_Temp_GuestMasterReservation WHERE BranchId=@BranchId";
                                                    ToCmdSC.CommandText = str;
                                                    ToCmdSC.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 2 covers opening the server connection and
                                                    // running the SQL. The exception is not rethrown,
                                                    // and the count check below then decides from
                                                    // checkCount whether the row gets flagged.
                                                    cn.write_Log("GuestMasterReservation", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    // The server connection is closed here, before the
                                                    // branch connection for the flagging phase is
                                                    // opened.
                                                    connectionSC.Close();
                                                }
                                            }
                                        }

                                        // Flags the row only if the server reported at least as
                                        // many affected rows as were read. Example: 1 row read,
                                        // UPDATE 0 and INSERT 1, so checkCount is 1 and 1 >= 1
                                        // lets the flag be set. If the server phase failed, 0 < 1
                                        // and the row stays pending for the next tick.
                                        if (checkCount >= ds.Tables[0].Rows.Count)
                                        {
                                            // This phase goes back to the branch database through
                                            // cn.getConnection() and uses a
                                            // Z_Temp_GuestMasterReservation table there to find
                                            // the rows to flag.
                                            using (SqlConnection cmdConnection = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand ToCmd1 = new SqlCommand("", cmdConnection))
                                                {
                                                    try
                                                    {

                                                        cmdConnection.Open();
                                                        ToCmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears the branch-side staging rows for this
                                                        // BranchId, so only rows copied in by this tick take
                                                        // part in the flag UPDATE.
                                                        ToCmd1.CommandText = "DELETE FROM Z_Temp_GuestMasterReservation WHERE BranchId=@BranchId";
                                                        ToCmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopyStatus91 = new SqlBulkCopy(cmdConnection))
                                                        {
                                                            try
                                                            {
                                                                bulkCopyStatus91.BulkCopyTimeout = 60000;
                                                                bulkCopyStatus91.DestinationTableName = "Z_Temp_GuestMasterReservation";
                                                                // Copies the same DataTable that went to the server,
                                                                // so the flag is set on the rows whose keys were
                                                                // uploaded.
                                                                bulkCopyStatus91.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // If this copy fails, the local staging table is
                                                                // empty, the flag UPDATE matches nothing, and the
                                                                // row is uploaded again on a later tick.
                                                                cn.write_Log("GuestMasterReservation", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopyStatus91.Close();
                                                            }
                                                        }

                                                        // Timeout in seconds for the flag UPDATE and cleanup
                                                        // DELETE, which run as one batch.
                                                        ToCmd1.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on rows whose GuestId and
                                                        // BranchId match a staged row, which removes them
                                                        // from the SELECT at the top of this method.
                                                        str = @"UPDATE d1 SET ServerUpdate1=1 FROM GuestMasterReservation d1 " +
                                                           @"INNER JOIN Z_Temp_GuestMasterReservation d2 ON d1.GuestId=d2.GuestId AND d1.BranchId=d2.BranchId;";

                                                        // The cleanup DELETE is appended to the same batch
                                                        // and uses the @BranchId parameter added to ToCmd1
                                                        // above.
                                                        str = str + @" ;DELETE FROM Z_Temp_GuestMasterReservation WHERE BranchId=@BranchId";

                                                        ToCmd1.CommandText = str;
                                                        ToCmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A step 4 failure leaves ServerUpdate1 at 0, so the
                                                        // row is sent again later. The server UPDATE then
                                                        // matches the existing row, and NOT EXISTS keeps the
                                                        // INSERT from adding a second copy.
                                                        cn.write_Log("GuestMasterReservation", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cmdConnection.Close();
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

                str = null;

                // Re-enabled only after all phases finish, so the next tick's SELECT already sees
                // any flag this tick set.
                tmrGuestMasterReservation.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step code 5 covers failures outside the inner try blocks, such as reading from
                // the branch database or the count check. The timer is restarted here too so
                // that one error does not stop uploads for good.
                cn.write_Log("GuestMasterReservation", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrGuestMasterReservation.Enabled = true;
            }
        }

        /// <summary>
        /// Loads the two GuestServicesStatus fragments from Set_XMLdata1_TypeIUD. The first cell of
        /// the first result set becomes strGuestServicesStatus1, the column list, and the first
        /// cell of the second result set becomes strGuestServicesStatus2, the SET clause. There is
        /// no try block here, so a database error goes to the caller.
        /// </summary>
        private void tmrGuestServicesStatus_Get()
        {
            using (SqlConnection connection = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand ToCmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is written into the SQL text as a literal, not passed
                            // as a parameter.
                            string str = "EXEC Set_XMLdata1_TypeIUD 'GuestServicesStatus'";
                            if (connection.State == ConnectionState.Open)
                                connection.Close();
                            connection.Open();
                            ToCmd.CommandText = str;
                            ToCmd.Connection = connection;
                            da.SelectCommand = ToCmd;
                            da.Fill(ds);
                            connection.Close();

                            // Row 0 of both result sets is read, so the procedure is expected to
                            // return two result sets with at least one row each.
                            if (ds.Tables.Count > 0)
                            {
                                strGuestServicesStatus1 = ds.Tables[0].Rows[0][0].ToString();
                                strGuestServicesStatus2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same three-phase upload as tmrGuestMasterReservation_Tick for
        /// GuestServicesStatus, keyed by GSSId and BranchId. It builds its SQL from
        /// strGuestServicesStatus1 and strGuestServicesStatus2, which tmrGuestServicesStatus_Get
        /// fills, and logs under the name GuestServicesStatus.
        /// </summary>
        private void tmrGuestServicesStatus_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disables this table's own timer only. The other tables' timers keep running on
                // their own schedules.
                tmrGuestServicesStatus.Enabled = false;

                // Counts server rows affected by the UPDATE plus the INSERT, and is compared
                // against the one row read.
                int checkCount = 0;
                string str = "";

                using (SqlConnection connection = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand ToCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {

                                // One row per tick, lowest GSSId first. The count check below
                                // therefore checks against 1.
                                str = "SELECT TOP 1 " + strGuestServicesStatus1 + @" FROM GuestServicesStatus WHERE ServerUpdate1=0 AND BranchId=@BranchId"
                          + @" ORDER BY GSSId";

                                if (connection.State == ConnectionState.Open)
                                    connection.Close();
                                connection.Open();
                                ToCmd.CommandText = str;
                                ToCmd.Connection = connection;
                                // Only BranchId is parameterised; the column list above is
                                // concatenated into the text.
                                ToCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = ToCmd;
                                da.Fill(ds);
                                connection.Close();


                                if (ds.Tables.Count > 0)
                                {
                                    // No pending GuestServicesStatus row for this branch means the
                                    // rest of the tick is skipped.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Server side: every statement in this block goes through
                                        // cn.getConnectionServerUpload().
                                        using (SqlConnection connectionSC = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand ToCmdSC = new SqlCommand("", connectionSC))
                                            {

                                                try
                                                {
                                                    connectionSC.Open();
                                                    // Added once and reused by each of the statements
                                                    // that share ToCmdSC.
                                                    ToCmdSC.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Removes this branch's leftover staging rows before
                                                    // the copy, so only the row read on this tick is
                                                    // merged.
                                                    ToCmdSC.CommandText = "DELETE FROM Z_Temp_GuestServicesStatus WHERE BranchId=@BranchId";
                                                    ToCmdSC.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopyStatus3 = new SqlBulkCopy(connectionSC))
                                                    {
                                                        try
                                                        {
                                                            bulkCopyStatus3.BulkCopyTimeout = 60000;
                                                            bulkCopyStatus3.DestinationTableName = "Z_Temp_GuestServicesStatus";
                                                            // Columns are copied by position into
                                                            // Z_Temp_GuestServicesStatus. A failure is logged as
                                                            // step 1, and with nothing staged the merge that
                                                            // follows affects 0 rows.
                                                            bulkCopyStatus3.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("GuestServicesStatus", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopyStatus3.Close();
                                                        }
                                                    }

                                                    ToCmdSC.CommandTimeout = 60;
                                                    // Updates an existing server row that matches on
                                                    // GSSId and BranchId with the
                                                    // strGuestServicesStatus2 SET clause. It comes
                                                    // before the INSERT so that a newly inserted row is
                                                    // not counted a second time.
                                                    str = @"UPDATE d1 SET " + strGuestServicesStatus2 + " FROM GuestServicesStatus d1 " +
                                                        @"INNER JOIN Z_Temp_GuestServicesStatus d2 ON d1.GSSId=d2.GSSId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    ToCmdSC.CommandText = str;
                                                    // Adds 1 if the server already had this GSSId for
                                                    // the branch, otherwise 0.
                                                    checkCount = checkCount + ToCmdSC.ExecuteNonQuery();

                                                    str = @" INSERT INTO GuestServicesStatus (" + strGuestServicesStatus1 + ")";
                                                    str = str + @" SELECT " + strGuestServicesStatus1;
                                                    // Inserts only staged rows with no server row of the
                                                    // same GSSId and BranchId, so an existing row is
                                                    // handled by the UPDATE alone.
                                                    str = str + @" FROM Z_Temp_GuestServicesStatus tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT GSSId,BranchId FROM GuestServicesStatus tbl WHERE tbl.GSSId=tb.GSSId AND tbl.BranchId=tb.BranchId)";
                                                    ToCmdSC.CommandText = str;
                                                    // Adds 1 for a new GSSId. Together with the UPDATE,
                                                    // one uploaded row gives a checkCount of 1.
                                                    checkCount = checkCount + ToCmdSC.ExecuteNonQuery();

                                                    // Clears the server staging rows for this branch
                                                    // once the merge is done.
                                                    str = @" ;DELETE FROM Z_Temp_GuestServicesStatus WHERE BranchId=@BranchId";
                                                    ToCmdSC.CommandText = str;
                                                    ToCmdSC.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("GuestServicesStatus", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connectionSC.Close();
                                                }
                                            }
                                        }

                                        // A checkCount of at least the rows read, here 1, means
                                        // the server holds the row, so it is flagged locally.
                                        // Otherwise it stays pending.
                                        if (checkCount >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection cmdConnection = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand ToCmd1 = new SqlCommand("", cmdConnection))
                                                {
                                                    try
                                                    {

                                                        cmdConnection.Open();
                                                        ToCmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Branch-side staging is cleared for this BranchId,
                                                        // so the flag join sees only this tick's row.
                                                        ToCmd1.CommandText = "DELETE FROM Z_Temp_GuestServicesStatus WHERE BranchId=@BranchId";
                                                        ToCmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopyStatus91 = new SqlBulkCopy(cmdConnection))
                                                        {
                                                            try
                                                            {
                                                                bulkCopyStatus91.BulkCopyTimeout = 60000;
                                                                bulkCopyStatus91.DestinationTableName = "Z_Temp_GuestServicesStatus";
                                                                // The uploaded DataTable is staged locally to drive
                                                                // the flag UPDATE. A failure is logged as step 3 and
                                                                // leaves the row pending.
                                                                bulkCopyStatus91.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("GuestServicesStatus", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopyStatus91.Close();
                                                            }
                                                        }

                                                        ToCmd1.CommandTimeout = 60000;
                                                        // Flags rows matching a staged GSSId and BranchId as
                                                        // sent, so the SELECT at the top no longer returns
                                                        // them.
                                                        str = @"UPDATE d1 SET ServerUpdate1=1 FROM GuestServicesStatus d1 " +
                                                           @"INNER JOIN Z_Temp_GuestServicesStatus d2 ON d1.GSSId=d2.GSSId AND d1.BranchId=d2.BranchId;";

                                                        str = str + @" ;DELETE FROM Z_Temp_GuestServicesStatus WHERE BranchId=@BranchId";

                                                        ToCmd1.CommandText = str;
                                                        // The flag UPDATE and the cleanup DELETE go to the
                                                        // branch database together in this one call.
                                                        ToCmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // If flagging fails, the row is resent later, and
                                                        // the server UPDATE overwrites the copy already
                                                        // there instead of inserting a duplicate.
                                                        cn.write_Log("GuestServicesStatus", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cmdConnection.Close();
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

                str = null;

                // Turns the timer back on after a completed pass, whether or not a row was found.
                tmrGuestServicesStatus.Enabled = true;
            }
            catch (Exception ex)
            {
                // Outer failures, such as the branch read, are logged as step 5, and the timer is
                // restarted so uploads go on.
                cn.write_Log("GuestServicesStatus", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrGuestServicesStatus.Enabled = true;
            }
        }

        /// <summary>
        /// Loads the HouseKeeping column list into strHouseKeeping1 and its UPDATE SET clause into
        /// strHouseKeeping2, from the first cell of the first and second result sets of
        /// Set_XMLdata1_TypeIUD. tmrHouseKeeping_Tick depends on both fields.
        /// </summary>
        private void tmrHouseKeeping_Get()
        {
            using (SqlConnection connection = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand ToCmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The procedure is called with the table name as a literal in the
                            // command text.
                            string str = "EXEC Set_XMLdata1_TypeIUD 'HouseKeeping'";
                            if (connection.State == ConnectionState.Open)
                                connection.Close();
                            connection.Open();
                            ToCmd.CommandText = str;
                            ToCmd.Connection = connection;
                            da.SelectCommand = ToCmd;
                            da.Fill(ds);
                            connection.Close();

                            if (ds.Tables.Count > 0)
                            {
                                strHouseKeeping1 = ds.Tables[0].Rows[0][0].ToString();
                                // Reading Tables[1] requires the procedure to return a second
                                // result set; only Tables.Count > 0 is checked before it.
                                strHouseKeeping2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the three-phase upload for HouseKeeping, keyed by HKId and BranchId: one pending
        /// row is read, merged into the server via Z_Temp_HouseKeeping, then flagged locally with
        /// ServerUpdate1=1 if the server counts cover it. Errors are logged under the name
        /// HouseKeeping with step codes 1 to 5.
        /// </summary>
        private void tmrHouseKeeping_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops further ticks of this timer until the upload below finishes or fails.
                tmrHouseKeeping.Enabled = false;

                // Server-side affected-row total, compared with the row count read from the
                // branch.
                int checkCount = 0;
                string str = "";

                using (SqlConnection connection = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand ToCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {

                                // Takes the lowest HKId among this branch's rows not yet sent, one
                                // row per tick.
                                str = "SELECT TOP 1 " + strHouseKeeping1 + @" FROM HouseKeeping WHERE ServerUpdate1=0 AND BranchId=@BranchId"
                          + @" ORDER BY HKId";

                                if (connection.State == ConnectionState.Open)
                                    connection.Close();
                                connection.Open();
                                ToCmd.CommandText = str;
                                ToCmd.Connection = connection;
                                ToCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = ToCmd;
                                da.Fill(ds);
                                // Branch connection is closed after the read; the server and flag
                                // phases open their own connections.
                                connection.Close();


                                if (ds.Tables.Count > 0)
                                {
                                    // Continues only when a pending row was found.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection connectionSC = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand ToCmdSC = new SqlCommand("", connectionSC))
                                            {

                                                try
                                                {
                                                    connectionSC.Open();
                                                    // @BranchId is attached once and used by the DELETE,
                                                    // UPDATE, INSERT and cleanup statements on ToCmdSC.
                                                    ToCmdSC.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears stale staging rows for this branch, for
                                                    // example from a tick that failed after its copy, so
                                                    // they are not merged with this one.
                                                    ToCmdSC.CommandText = "DELETE FROM Z_Temp_HouseKeeping WHERE BranchId=@BranchId";
                                                    ToCmdSC.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopyStatus3 = new SqlBulkCopy(connectionSC))
                                                    {
                                                        try
                                                        {
                                                            bulkCopyStatus3.BulkCopyTimeout = 60000;
                                                            bulkCopyStatus3.DestinationTableName = "Z_Temp_HouseKeeping";
                                                            // A copy failure is logged as step 1. The staging
                                                            // table is then empty for this branch, both merge
                                                            // statements affect 0 rows, and the row is not
                                                            // flagged.
                                                            bulkCopyStatus3.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("HouseKeeping", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopyStatus3.Close();
                                                        }
                                                    }

                                                    ToCmdSC.CommandTimeout = 60;
                                                    // Updates the matching server row by HKId and
                                                    // BranchId using strHouseKeeping2. Running it before
                                                    // the INSERT keeps a freshly inserted row from being
                                                    // counted by this UPDATE as well.
                                                    str = @"UPDATE d1 SET " + strHouseKeeping2 + " FROM HouseKeeping d1 " +
                                                        @"INNER JOIN Z_Temp_HouseKeeping d2 ON d1.HKId=d2.HKId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    ToCmdSC.CommandText = str;
                                                    // Example: an HKId already on the server gives 1
                                                    // here and 0 from the INSERT; a new HKId gives 0
                                                    // here and 1 there.
                                                    checkCount = checkCount + ToCmdSC.ExecuteNonQuery();

                                                    str = @" INSERT INTO HouseKeeping (" + strHouseKeeping1 + ")";
                                                    str = str + @" SELECT " + strHouseKeeping1;
                                                    // Adds only the staged rows the server does not have
                                                    // yet by HKId and BranchId, so an update and an
                                                    // insert never both apply to the same row.
                                                    str = str + @" FROM Z_Temp_HouseKeeping tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT HKId,BranchId FROM HouseKeeping tbl WHERE tbl.HKId=tb.HKId AND tbl.BranchId=tb.BranchId)";
                                                    ToCmdSC.CommandText = str;
                                                    checkCount = checkCount + ToCmdSC.ExecuteNonQuery();

                                                    str = @" ;DELETE FROM Z_Temp_HouseKeeping WHERE BranchId=@BranchId";
                                                    ToCmdSC.CommandText = str;
                                                    // Cleanup of this branch's server staging rows after
                                                    // the merge.
                                                    ToCmdSC.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 2 is logged and the method continues, so a
                                                    // partial server failure is judged only by
                                                    // checkCount below.
                                                    cn.write_Log("HouseKeeping", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connectionSC.Close();
                                                }
                                            }
                                        }

                                        // Example: 1 row read and checkCount 1, so the row is
                                        // flagged; checkCount 0 leaves it pending for the next
                                        // tick.
                                        if (checkCount >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection cmdConnection = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand ToCmd1 = new SqlCommand("", cmdConnection))
                                                {
                                                    try
                                                    {

                                                        cmdConnection.Open();
                                                        ToCmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // The branch database has its own
                                                        // Z_Temp_HouseKeeping; this clears this branch's
                                                        // rows in it before staging the uploaded row.
                                                        ToCmd1.CommandText = "DELETE FROM Z_Temp_HouseKeeping WHERE BranchId=@BranchId";
                                                        ToCmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopyStatus91 = new SqlBulkCopy(cmdConnection))
                                                        {
                                                            try
                                                            {
                                                                bulkCopyStatus91.BulkCopyTimeout = 60000;
                                                                bulkCopyStatus91.DestinationTableName = "Z_Temp_HouseKeeping";
                                                                // Stages the same rows that were sent, so the flag
                                                                // UPDATE below can match them by key.
                                                                bulkCopyStatus91.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("HouseKeeping", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopyStatus91.Close();
                                                            }
                                                        }

                                                        // Timeout in seconds for the combined flag UPDATE
                                                        // and DELETE batch.
                                                        ToCmd1.CommandTimeout = 60000;
                                                        // Marking ServerUpdate1=1 takes the row out of the
                                                        // pending SELECT. The join matches on both HKId and
                                                        // BranchId.
                                                        str = @"UPDATE d1 SET ServerUpdate1=1 FROM HouseKeeping d1 " +
                                                           @"INNER JOIN Z_Temp_HouseKeeping d2 ON d1.HKId=d2.HKId AND d1.BranchId=d2.BranchId;";

                                                        // Cleanup shares the batch and the @BranchId
                                                        // parameter with the UPDATE.
                                                        str = str + @" ;DELETE FROM Z_Temp_HouseKeeping WHERE BranchId=@BranchId";

                                                        ToCmd1.CommandText = str;
                                                        ToCmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A step 4 failure leaves the row pending. Resending
                                                        // it is absorbed on the server by the
                                                        // UPDATE-then-NOT EXISTS sequence.
                                                        cn.write_Log("HouseKeeping", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cmdConnection.Close();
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

                str = null;

                // Re-enabled after every phase has run or logged its error.
                tmrHouseKeeping.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 catches failures outside the inner try blocks and keeps the timer
                // running.
                cn.write_Log("HouseKeeping", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrHouseKeeping.Enabled = true;
            }
        }

        /// <summary>
        /// Loads strImagePathSetting1, the column list, and strImagePathSetting2, the SET clause,
        /// for ImagePathSetting from the first cells of the two result sets of
        /// Set_XMLdata1_TypeIUD. Errors are not caught here and reach the caller.
        /// </summary>
        private void tmrImagePathSetting_Get()
        {
            using (SqlConnection connection = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand ToCmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name travels as a literal inside the EXEC text.
                            string str = "EXEC Set_XMLdata1_TypeIUD 'ImagePathSetting'";
                            if (connection.State == ConnectionState.Open)
                                connection.Close();
                            connection.Open();
                            ToCmd.CommandText = str;
                            ToCmd.Connection = connection;
                            da.SelectCommand = ToCmd;
                            da.Fill(ds);
                            connection.Close();

                            // Both Tables[0] and Tables[1] are read after this check, so two
                            // non-empty result sets are expected.
                            if (ds.Tables.Count > 0)
                            {
                                strImagePathSetting1 = ds.Tables[0].Rows[0][0].ToString();
                                strImagePathSetting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the three-phase upload for ImagePathSetting, keyed by PathId and BranchId, with SQL
        /// built from the strImagePathSetting fields and errors logged under the name
        /// ImagePathSetting.
        /// </summary>
        private void tmrImagePathSetting_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is off for the duration of the upload and is switched back on at both
                // exits.
                tmrImagePathSetting.Enabled = false;

                // Becomes the server UPDATE count plus the INSERT count for the staged row.
                int checkCount = 0;
                string str = "";

                using (SqlConnection connection = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand ToCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {

                                // One row per tick, lowest PathId first, so the count check below
                                // compares against 1.
                                str = "SELECT TOP 1 " + strImagePathSetting1 + @" FROM ImagePathSetting WHERE ServerUpdate1=0 AND BranchId=@BranchId"
                          + @" ORDER BY PathId";

                                if (connection.State == ConnectionState.Open)
                                    connection.Close();
                                connection.Open();
                                ToCmd.CommandText = str;
                                ToCmd.Connection = connection;
                                // Filters to this branch; the column list in the text comes from
                                // strImagePathSetting1.
                                ToCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = ToCmd;
                                da.Fill(ds);
                                connection.Close();


                                if (ds.Tables.Count > 0)
                                {
                                    // Nothing pending for this branch ends the tick here.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection connectionSC = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand ToCmdSC = new SqlCommand("", connectionSC))
                                            {

                                                try
                                                {
                                                    connectionSC.Open();
                                                    // One @BranchId parameter serves all later
                                                    // statements on ToCmdSC.
                                                    ToCmdSC.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Starts from an empty server staging set for this
                                                    // branch, so earlier leftovers are not merged.
                                                    ToCmdSC.CommandText = "DELETE FROM Z_Temp_ImagePathSetting WHERE BranchId=@BranchId";
                                                    ToCmdSC.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopyStatus3 = new SqlBulkCopy(connectionSC))
                                                    {
                                                        try
                                                        {
                                                            bulkCopyStatus3.BulkCopyTimeout = 60000;
                                                            bulkCopyStatus3.DestinationTableName = "Z_Temp_ImagePathSetting";
                                                            // Copies by column position into
                                                            // Z_Temp_ImagePathSetting. A failure is logged as
                                                            // step 1 and leads to a checkCount of 0.
                                                            bulkCopyStatus3.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("ImagePathSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopyStatus3.Close();
                                                        }
                                                    }

                                                    ToCmdSC.CommandTimeout = 60;
                                                    // Applies strImagePathSetting2 to the server row
                                                    // with the same PathId and BranchId. It runs before
                                                    // the INSERT so a newly added row does not also
                                                    // count as updated.
                                                    str = @"UPDATE d1 SET " + strImagePathSetting2 + " FROM ImagePathSetting d1 " +
                                                        @"INNER JOIN Z_Temp_ImagePathSetting d2 ON d1.PathId=d2.PathId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    ToCmdSC.CommandText = str;
                                                    // 1 if the server already had this PathId for the
                                                    // branch, else 0.
                                                    checkCount = checkCount + ToCmdSC.ExecuteNonQuery();

                                                    str = @" INSERT INTO ImagePathSetting (" + strImagePathSetting1 + ")";
                                                    str = str + @" SELECT " + strImagePathSetting1;
                                                    // Inserts only when no server row has the same
                                                    // PathId and BranchId, so a row is not added twice.
                                                    str = str + @" FROM Z_Temp_ImagePathSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT PathId,BranchId FROM ImagePathSetting tbl WHERE tbl.PathId=tb.PathId AND tbl.BranchId=tb.BranchId)";
                                                    ToCmdSC.CommandText = str;
                                                    // 1 for a new PathId, so one uploaded row gives a
                                                    // total of 1 whether it was updated or inserted.
                                                    checkCount = checkCount + ToCmdSC.ExecuteNonQuery();

                                                    str = @" ;DELETE FROM Z_Temp_ImagePathSetting WHERE BranchId=@BranchId";
                                                    ToCmdSC.CommandText = str;
                                                    // Leaves the server staging table empty for this
                                                    // branch for the next tick.
                                                    ToCmdSC.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Server errors are logged as step 2 and not
                                                    // rethrown; the check below uses checkCount to
                                                    // decide.
                                                    cn.write_Log("ImagePathSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connectionSC.Close();
                                                }
                                            }
                                        }

                                        // Flagging goes ahead only when checkCount is at least the
                                        // rows read, 1 here. A failed upload gives 0 and the row
                                        // stays pending.
                                        if (checkCount >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection cmdConnection = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand ToCmd1 = new SqlCommand("", cmdConnection))
                                                {
                                                    try
                                                    {

                                                        cmdConnection.Open();
                                                        ToCmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears this branch's rows in the local
                                                        // Z_Temp_ImagePathSetting before staging the
                                                        // uploaded row.
                                                        ToCmd1.CommandText = "DELETE FROM Z_Temp_ImagePathSetting WHERE BranchId=@BranchId";
                                                        ToCmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopyStatus91 = new SqlBulkCopy(cmdConnection))
                                                        {
                                                            try
                                                            {
                                                                bulkCopyStatus91.BulkCopyTimeout = 60000;
                                                                bulkCopyStatus91.DestinationTableName = "Z_Temp_ImagePathSetting";
                                                                // The DataTable sent to the server is staged locally
                                                                // so the flag UPDATE can find the same keys.
                                                                bulkCopyStatus91.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("ImagePathSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopyStatus91.Close();
                                                            }
                                                        }

                                                        ToCmd1.CommandTimeout = 60000;
                                                        // Marks matching PathId and BranchId rows as sent,
                                                        // so they drop out of the pending SELECT.
                                                        str = @"UPDATE d1 SET ServerUpdate1=1 FROM ImagePathSetting d1 " +
                                                           @"INNER JOIN Z_Temp_ImagePathSetting d2 ON d1.PathId=d2.PathId AND d1.BranchId=d2.BranchId;";

                                                        str = str + @" ;DELETE FROM Z_Temp_ImagePathSetting WHERE BranchId=@BranchId";

                                                        ToCmd1.CommandText = str;
                                                        // Runs the flag UPDATE and the local staging cleanup
                                                        // together.
                                                        ToCmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // On a step 4 failure the row stays pending, and on
                                                        // resend the server UPDATE matches it instead of
                                                        // inserting a duplicate.
                                                        cn.write_Log("ImagePathSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cmdConnection.Close();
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

                str = null;

                // Timer restarted after a finished pass.
                tmrImagePathSetting.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs step 5 for failures outside the inner blocks and restarts the timer, so one
                // error does not halt this table's uploads.
                cn.write_Log("ImagePathSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrImagePathSetting.Enabled = true;
            }
        }

        /// <summary>
        /// Loads strissue_laundry_rateDefine1 and strissue_laundry_rateDefine2 from the first cells
        /// of the first and second result sets that Set_XMLdata1_TypeIUD returns for
        /// issue_laundry_rateDefine, in the same way as the other _Get methods. Database errors are
        /// not caught here and reach the caller.
        /// </summary>
        private void tmrissue_laundry_rateDefine_Get()
        {
            using (SqlConnection connection = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand ToCmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Table name passed as a literal in the procedure call, as in the
                            // other _Get methods.
                            string str = "EXEC Set_XMLdata1_TypeIUD 'issue_laundry_rateDefine'";
                            if (connection.State == ConnectionState.Open)
                                connection.Close();
                            connection.Open();
                            ToCmd.CommandText = str;
                            ToCmd.Connection = connection;
                            da.SelectCommand = ToCmd;
                            da.Fill(ds);
                            connection.Close();

                            // Both result sets are read by index after this check, so the
                            // procedure has to return two with a row each.
                            if (ds.Tables.Count > 0)
                            {
                                strissue_laundry_rateDefine1 = ds.Tables[0].Rows[0][0].ToString();
                                strissue_laundry_rateDefine2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
    }
}
