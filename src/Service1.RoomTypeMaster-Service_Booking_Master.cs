/*
 * Copies rows of four local tables (RoomTypeMaster, SerialNoCR, SerialNoSetting and
 * Service_Booking_Master) to an upload server, one row per timer tick, and then flags each copied
 * row locally. Each table has a pair of methods. A _Get method runs Set_XMLdata1_TypeIUD with the
 * table name and stores two SQL text fragments in fields. A _Tick handler splices those fragments
 * into its SELECT, UPDATE and INSERT statements. A tick takes the lowest-keyed row whose
 * ServerUpdate1 is 0 for PageBase.BranchId, bulk-copies it into a Z_Temp_ staging table on the
 * server and upserts it from there; only if the affected-row count covers the row does it stage
 * the row again locally to set ServerUpdate1=1. Each handler stops its own timer while it works
 * and restarts it on both success and failure, so ticks of one timer never overlap.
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
        /// Fetches the two SQL fragments for RoomTypeMaster. The first cell of the procedure's
        /// first result set goes to strRoomTypeMaster1, which the tick uses as a column list in its
        /// SELECT and INSERT. The first cell of the second result set goes to strRoomTypeMaster2,
        /// which the tick places after SET in its UPDATE. The tick concatenates these fields
        /// straight into SQL, so this must run before tmrRoomTypeMaster first fires. There is no
        /// try block here, so a failed connection or query propagates to the caller.
        /// </summary>
        private void tmrRoomTypeMaster_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string sSQL = "EXEC Set_XMLdata1_TypeIUD 'RoomTypeMaster'";

                            // A new SqlConnection starts closed, so this check does nothing on
                            // first use; the Open below is what actually connects.
                            if (cnn.State == ConnectionState.Open) { cnn.Close(); }
                            cnn.Open();

                            cmd.CommandText = sSQL;
                            cmd.Connection = cnn;
                            da.SelectCommand = cmd;
                            // Fill leaves an already-open connection open, so the explicit Close
                            // on the next line is what releases it.
                            da.Fill(ds);
                            cnn.Close();

                            // When the procedure returns no result set, both fields keep whatever
                            // they held before. Otherwise both the first and second result sets
                            // are read, each at row 0, column 0.
                            if (ds.Tables.Count > 0)
                            {
                                strRoomTypeMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoomTypeMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Timer handler that moves at most one RoomTypeMaster row per tick from the local database
        /// to the upload server. It reads the row, copies and upserts it on the server while
        /// counting affected rows, and marks it uploaded locally only when that count reaches the
        /// number of rows read. Errors in each stage are logged with a step code from 1 to 5 rather
        /// than rethrown, so an unmarked row is simply picked up again on a later tick.
        /// </summary>
        private void tmrRoomTypeMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping the timer first keeps a slow upload from overlapping the next tick;
                // both exits of the outer try turn it back on.
                tmrRoomTypeMaster.Enabled = false;

                // Sums the rows changed by the server UPDATE and INSERT; it is later compared with
                // the number of rows read to decide whether to flag them as uploaded.
                int RecordCnt = 0;
                string sqlCmd = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY RoomTypeId makes each tick take the lowest
                                // RoomTypeId still at ServerUpdate1=0 for this branch; flagging
                                // moves that row out of this filter, so the next tick reaches the
                                // following one. The selected columns come from
                                // strRoomTypeMaster1, and the bulk copies below send the DataTable
                                // as read.
                                sqlCmd = "SELECT TOP 1 " + strRoomTypeMaster1 + " FROM RoomTypeMaster WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY RoomTypeId";

                                if (cnn.State == ConnectionState.Open) { cnn.Close(); }
                                cnn.Open();

                                cmd.CommandText = sqlCmd;
                                cmd.Connection = cnn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cnn.Close();

                                // An empty result means nothing is pending for this branch, so the
                                // tick does no server or flag work and only restarts the timer.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region Copy Data of RoomTypeMaster on Server

                                    // Uses the upload connection string rather than getConnection,
                                    // so everything in this region runs against the server.
                                    using (SqlConnection cnnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServer = new SqlCommand("", cnnServer))
                                        {
                                            try
                                            {
                                                cnnServer.Open();
                                                // @BranchId is added once and stays on cmdServer, so
                                                // the UPDATE and INSERT texts set later can refer to
                                                // it even though CommandText changes; the DELETE
                                                // statements instead splice the branch in as text.
                                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's staging rows first so that
                                                // leftovers from an earlier tick cannot join into
                                                // the UPDATE or feed the INSERT.
                                                cmdServer.CommandText = "DELETE FROM Z_Temp_RoomTypeMaster WHERE BranchId=" + PageBase.BranchId; cmdServer.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnnServer))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds. With no column
                                                        // mappings set, SqlBulkCopy matches the DataTable's
                                                        // columns to Z_Temp_RoomTypeMaster by position, so
                                                        // the order of the strRoomTypeMaster1 list matters.
                                                        bulkcopy.BulkCopyTimeout = 60000; bulkcopy.DestinationTableName = "Z_Temp_RoomTypeMaster"; bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }

                                                    catch (Exception ex)
                                                    {
                                                        // A bulk copy failure is only logged. The UPDATE and
                                                        // INSERT still run against a staging table with no
                                                        // rows for this branch, change nothing, and leave
                                                        // RecordCnt at 0, so the row is not flagged.
                                                        cn.write_Log("RoomTypeMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }

                                                    finally
                                                    {
                                                        // Closing the bulk copy does not close cnnServer,
                                                        // which was passed in already open, so the
                                                        // statements below can still use it.
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                // Sixty seconds for each of the UPDATE, INSERT and
                                                // closing DELETE that follow.
                                                cmdServer.CommandTimeout = 60;
                                                // Updates server rows whose RoomTypeId and BranchId
                                                // match a staged row, using the SET text from
                                                // strRoomTypeMaster2. For a row already on the
                                                // server this returns 1, and the INSERT below then
                                                // returns 0.
                                                sqlCmd = "UPDATE d1 SET " + strRoomTypeMaster2 + " FROM RoomTypeMaster d1 INNER JOIN Z_Temp_RoomTypeMaster d2 ON d1.RoomTypeId=d2.RoomTypeId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServer.CommandText = sqlCmd; RecordCnt = RecordCnt + cmdServer.ExecuteNonQuery();

                                                // Inserts staged rows that have no server row with
                                                // the same RoomTypeId and BranchId, so a row is
                                                // either updated or inserted, never both. For
                                                // example, a new row gives UPDATE 0 plus INSERT 1,
                                                // so RecordCnt is 1, which meets the one row read.
                                                sqlCmd = " INSERT INTO RoomTypeMaster (" + strRoomTypeMaster1 + ")";
                                                sqlCmd = sqlCmd + " SELECT " + strRoomTypeMaster1; sqlCmd = sqlCmd + " FROM Z_Temp_RoomTypeMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomTypeId,BranchId FROM RoomTypeMaster tbl WHERE tbl.RoomTypeId=tb.RoomTypeId AND tbl.BranchId=tb.BranchId)";
                                                cmdServer.CommandText = sqlCmd; RecordCnt = RecordCnt + cmdServer.ExecuteNonQuery();

                                                // Empties staging for this branch once the upsert is
                                                // done; this count is not added to RecordCnt.
                                                sqlCmd = " ;DELETE FROM Z_Temp_RoomTypeMaster WHERE BranchId=" + PageBase.BranchId;
                                                cmdServer.CommandText = sqlCmd; cmdServer.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any failure in opening, clearing, upserting or
                                                // cleanup lands here. RecordCnt keeps whatever was
                                                // added before the failing statement, so a failed
                                                // INSERT after a zero-row UPDATE leaves it at 0 and
                                                // the row stays unflagged.
                                                cn.write_Log("RoomTypeMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnnServer.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    // Flags only when the server reported at least as many changed
                                    // rows as were read; with TOP 1 that means 1 or more. When the
                                    // test fails, ServerUpdate1 stays 0 and the same row is
                                    // retried on the next tick.
                                    if (RecordCnt >= ds.Tables[0].Rows.Count)
                                    {
                                        #region Updating as Upload Status

                                        // Not wrapped in a using block; the outer finally below
                                        // disposes it after the inner finally has closed it.
                                        SqlConnection cnn1 = new SqlConnection(cn.getConnection());

                                        try
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                            {
                                                try
                                                {
                                                    cnn1.Open();
                                                    // Marking goes through a local copy of the same
                                                    // staging table: it is cleared for the branch,
                                                    // filled with the row just uploaded, and then joined
                                                    // to RoomTypeMaster.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_RoomTypeMaster WHERE BranchId=" + PageBase.BranchId; cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn1))
                                                    {
                                                        try
                                                        {
                                                            // Copies the same DataTable that went to the server,
                                                            // so the rows flagged are the ones that were
                                                            // uploaded.
                                                            bulkcopy.BulkCopyTimeout = 60000; bulkcopy.DestinationTableName = "Z_Temp_RoomTypeMaster"; bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }

                                                        catch (Exception ex)
                                                        {
                                                            // If this bulk copy fails, the local staging table
                                                            // has nothing to join, so the UPDATE sets no flags.
                                                            // The row is then sent to the server again on a
                                                            // later tick, where it is updated rather than
                                                            // inserted.
                                                            cn.write_Log("RoomTypeMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }

                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60000;
                                                    // The join on RoomTypeId and BranchId limits the
                                                    // flag to staged rows. The DELETE in the same batch
                                                    // then clears this branch's staging rows, and both
                                                    // statements run as one command text.
                                                    sqlCmd = "UPDATE d1 SET ServerUpdate1=1 FROM RoomTypeMaster d1 INNER JOIN Z_Temp_RoomTypeMaster d2 ON d1.RoomTypeId=d2.RoomTypeId AND d1.BranchId=d2.BranchId;";
                                                    sqlCmd = sqlCmd + " ;DELETE FROM Z_Temp_RoomTypeMaster WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.CommandText = sqlCmd; cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged only. A row left at ServerUpdate1=0 is sent
                                                    // again later, and the server-side UPDATE path
                                                    // absorbs the repeat.
                                                    cn.write_Log("RoomTypeMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnn1.Close();
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            // Dispose runs even if creating the command or the
                                            // inner handling throws.
                                            cnn1.Dispose();
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }

                sqlCmd = null;

                // Restarts polling after a normal pass, including one where nothing was pending or
                // an inner step failed.
                tmrRoomTypeMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches what escapes the inner handlers, such as a failure reading the pending
                // row. The timer is restarted here too, so one error does not stop uploads for
                // this table.
                cn.write_Log("RoomTypeMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrRoomTypeMaster.Enabled = true;
            }
        }

        /// <summary>
        /// Loads SQL fragments for SerialNoCR in the same way as for RoomTypeMaster. The
        /// procedure's first two result sets supply strSerialNoCR1, the column list, and
        /// strSerialNoCR2, the SET text, both of which tmrSerialNoCR_Tick concatenates into its
        /// SQL.
        /// </summary>
        private void tmrSerialNoCR_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string sSQL = "EXEC Set_XMLdata1_TypeIUD 'SerialNoCR'";

                            if (cnn.State == ConnectionState.Open) { cnn.Close(); }
                            cnn.Open();

                            cmd.CommandText = sSQL;
                            cmd.Connection = cnn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cnn.Close();

                            // Reads Tables[1] as well as Tables[0] whenever at least one table
                            // came back.
                            if (ds.Tables.Count > 0)
                            {
                                strSerialNoCR1 = ds.Tables[0].Rows[0][0].ToString();
                                strSerialNoCR2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Uploads one SerialNoCR row per tick, keyed on SNo and BranchId. It uses the same three
        /// stages, staging-table handling and error step codes as the RoomTypeMaster handler, with
        /// the strSerialNoCR fields.
        /// </summary>
        private void tmrSerialNoCR_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turned off so ticks do not overlap; it is restored at both exits.
                tmrSerialNoCR.Enabled = false;

                int RecordCnt = 0;
                string sqlCmd = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the smallest SNo not yet uploaded for this branch.
                                sqlCmd = "SELECT TOP 1 " + strSerialNoCR1 + " FROM SerialNoCR WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY SNo";

                                if (cnn.State == ConnectionState.Open) { cnn.Close(); }
                                cnn.Open();

                                cmd.CommandText = sqlCmd;
                                cmd.Connection = cnn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cnn.Close();

                                // With nothing pending, no server connection is opened this tick.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region Copy Data of SerialNoCR on Server

                                    using (SqlConnection cnnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServer = new SqlCommand("", cnnServer))
                                        {
                                            try
                                            {
                                                cnnServer.Open();
                                                // Kept on cmdServer across the later CommandText
                                                // changes, so the UPDATE and INSERT can use
                                                // @BranchId.
                                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes stale staging rows for the branch before
                                                // the new row is copied in.
                                                cmdServer.CommandText = "DELETE FROM Z_Temp_SerialNoCR WHERE BranchId=" + PageBase.BranchId; cmdServer.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnnServer))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000; bulkcopy.DestinationTableName = "Z_Temp_SerialNoCR"; bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }

                                                    catch (Exception ex)
                                                    {
                                                        // Bulk copy errors are logged and the upsert still
                                                        // runs; with no staged row it changes nothing, and
                                                        // RecordCnt stays 0.
                                                        cn.write_Log("SerialNoCR", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }

                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                cmdServer.CommandTimeout = 60;
                                                // Matches on SNo and BranchId and returns 1 if the
                                                // row already exists on the server.
                                                sqlCmd = "UPDATE d1 SET " + strSerialNoCR2 + " FROM SerialNoCR d1 INNER JOIN Z_Temp_SerialNoCR d2 ON d1.SNo=d2.SNo AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServer.CommandText = sqlCmd; RecordCnt = RecordCnt + cmdServer.ExecuteNonQuery();

                                                // NOT EXISTS on SNo and BranchId makes this insert
                                                // only rows the UPDATE could not match, so the two
                                                // counts together equal the staged row count.
                                                sqlCmd = " INSERT INTO SerialNoCR (" + strSerialNoCR1 + ")";
                                                sqlCmd = sqlCmd + " SELECT " + strSerialNoCR1; sqlCmd = sqlCmd + " FROM Z_Temp_SerialNoCR tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SNo,BranchId FROM SerialNoCR tbl WHERE tbl.SNo=tb.SNo AND tbl.BranchId=tb.BranchId)";
                                                cmdServer.CommandText = sqlCmd; RecordCnt = RecordCnt + cmdServer.ExecuteNonQuery();

                                                sqlCmd = " ;DELETE FROM Z_Temp_SerialNoCR WHERE BranchId=" + PageBase.BranchId;
                                                cmdServer.CommandText = sqlCmd; cmdServer.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("SerialNoCR", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnnServer.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    // For the single row read, a RecordCnt of 1 means the server
                                    // accepted it; 0 leaves the row unflagged for retry.
                                    if (RecordCnt >= ds.Tables[0].Rows.Count)
                                    {
                                        #region Updating as Upload Status

                                        // Disposed in the outer finally rather than by a using
                                        // block.
                                        SqlConnection cnn1 = new SqlConnection(cn.getConnection());

                                        try
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                            {
                                                try
                                                {
                                                    cnn1.Open();
                                                    // Local staging is cleared, refilled with the
                                                    // uploaded row and joined to SerialNoCR to set its
                                                    // flag.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_SerialNoCR WHERE BranchId=" + PageBase.BranchId; cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn1))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000; bulkcopy.DestinationTableName = "Z_Temp_SerialNoCR"; bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }

                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("SerialNoCR", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }

                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 only on SerialNoCR rows that
                                                    // match staged rows, then clears the branch's
                                                    // staging in the same batch.
                                                    sqlCmd = "UPDATE d1 SET ServerUpdate1=1 FROM SerialNoCR d1 INNER JOIN Z_Temp_SerialNoCR d2 ON d1.SNo=d2.SNo AND d1.BranchId=d2.BranchId;";
                                                    sqlCmd = sqlCmd + " ;DELETE FROM Z_Temp_SerialNoCR WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.CommandText = sqlCmd; cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // On failure the row keeps ServerUpdate1=0 and is
                                                    // re-sent, and the server UPDATE path absorbs the
                                                    // repeat.
                                                    cn.write_Log("SerialNoCR", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnn1.Close();
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            cnn1.Dispose();
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }

                sqlCmd = null;

                tmrSerialNoCR.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs step 5 and restarts the timer so this table keeps polling after an
                // unexpected error.
                cn.write_Log("SerialNoCR", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrSerialNoCR.Enabled = true;
            }
        }

        /// <summary>
        /// Loads strSerialNoSetting1 and strSerialNoSetting2 from the first cell of the procedure's
        /// first and second result sets; tmrSerialNoSetting_Tick depends on them being set before
        /// it runs.
        /// </summary>
        private void tmrSerialNoSetting_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string sSQL = "EXEC Set_XMLdata1_TypeIUD 'SerialNoSetting'";

                            if (cnn.State == ConnectionState.Open) { cnn.Close(); }
                            cnn.Open();

                            cmd.CommandText = sSQL;
                            cmd.Connection = cnn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cnn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                strSerialNoSetting1 = ds.Tables[0].Rows[0][0].ToString();
                                strSerialNoSetting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Uploads one SerialNoSetting row per tick, keyed on SNo and BranchId. It reads the row
        /// locally, upserts it on the server through Z_Temp_SerialNoSetting, and then flags it
        /// locally if the server counted a change.
        /// </summary>
        private void tmrSerialNoSetting_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrSerialNoSetting.Enabled = false;

                int RecordCnt = 0;
                string sqlCmd = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the oldest pending row by SNo for the current branch; the
                                // columns selected are those listed in strSerialNoSetting1.
                                sqlCmd = "SELECT TOP 1 " + strSerialNoSetting1 + " FROM SerialNoSetting WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY SNo";

                                if (cnn.State == ConnectionState.Open) { cnn.Close(); }
                                cnn.Open();

                                cmd.CommandText = sqlCmd;
                                cmd.Connection = cnn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cnn.Close();

                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region Copy Data of SerialNoSetting on Server

                                    using (SqlConnection cnnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServer = new SqlCommand("", cnnServer))
                                        {
                                            try
                                            {
                                                cnnServer.Open();
                                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's staging so that only the row
                                                // copied next is joined.
                                                cmdServer.CommandText = "DELETE FROM Z_Temp_SerialNoSetting WHERE BranchId=" + PageBase.BranchId; cmdServer.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnnServer))
                                                {
                                                    try
                                                    {
                                                        // Columns are matched to Z_Temp_SerialNoSetting by
                                                        // position, and the timeout is in seconds.
                                                        bulkcopy.BulkCopyTimeout = 60000; bulkcopy.DestinationTableName = "Z_Temp_SerialNoSetting"; bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }

                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("SerialNoSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }

                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                cmdServer.CommandTimeout = 60;
                                                // RecordCnt gains 1 here when the row already exists
                                                // on the server.
                                                sqlCmd = "UPDATE d1 SET " + strSerialNoSetting2 + " FROM SerialNoSetting d1 INNER JOIN Z_Temp_SerialNoSetting d2 ON d1.SNo=d2.SNo AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServer.CommandText = sqlCmd; RecordCnt = RecordCnt + cmdServer.ExecuteNonQuery();

                                                // RecordCnt gains 1 here instead when the row is
                                                // new. A row cannot count in both statements,
                                                // because NOT EXISTS skips rows the UPDATE matched.
                                                sqlCmd = " INSERT INTO SerialNoSetting (" + strSerialNoSetting1 + ")";
                                                sqlCmd = sqlCmd + " SELECT " + strSerialNoSetting1; sqlCmd = sqlCmd + " FROM Z_Temp_SerialNoSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SNo,BranchId FROM SerialNoSetting tbl WHERE tbl.SNo=tb.SNo AND tbl.BranchId=tb.BranchId)";
                                                cmdServer.CommandText = sqlCmd; RecordCnt = RecordCnt + cmdServer.ExecuteNonQuery();

                                                sqlCmd = " ;DELETE FROM Z_Temp_SerialNoSetting WHERE BranchId=" + PageBase.BranchId;
                                                cmdServer.CommandText = sqlCmd; cmdServer.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Logged as step 2; any count added before the
                                                // failure still goes to the check below.
                                                cn.write_Log("SerialNoSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnnServer.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    // Example: for a new row the UPDATE returned 0 and the INSERT
                                    // 1, so RecordCnt 1 >= 1 and the row is flagged.
                                    if (RecordCnt >= ds.Tables[0].Rows.Count)
                                    {
                                        #region Updating as Upload Status

                                        SqlConnection cnn1 = new SqlConnection(cn.getConnection());

                                        try
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                            {
                                                try
                                                {
                                                    cnn1.Open();
                                                    // This local staging round trip is used only to mark
                                                    // the uploaded row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_SerialNoSetting WHERE BranchId=" + PageBase.BranchId; cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn1))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000; bulkcopy.DestinationTableName = "Z_Temp_SerialNoSetting"; bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }

                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("SerialNoSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }

                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60000;
                                                    // The join on SNo and BranchId sets the flag on the
                                                    // staged row only; the appended DELETE then empties
                                                    // staging for the branch.
                                                    sqlCmd = "UPDATE d1 SET ServerUpdate1=1 FROM SerialNoSetting d1 INNER JOIN Z_Temp_SerialNoSetting d2 ON d1.SNo=d2.SNo AND d1.BranchId=d2.BranchId;";
                                                    sqlCmd = sqlCmd + " ;DELETE FROM Z_Temp_SerialNoSetting WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.CommandText = sqlCmd; cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("SerialNoSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnn1.Close();
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            cnn1.Dispose();
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }

                sqlCmd = null;

                // Turned back on after a normal pass.
                tmrSerialNoSetting.Enabled = true;
            }
            catch (Exception ex)
            {
                // Outer errors are logged as step 5, and the timer is restarted so polling
                // continues.
                cn.write_Log("SerialNoSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrSerialNoSetting.Enabled = true;
            }
        }


        /// <summary>
        /// Fills strService_Booking_Master1 and strService_Booking_Master2 from
        /// Set_XMLdata1_TypeIUD called with 'Service_Booking_Master'; on an empty result the fields
        /// keep their previous text.
        /// </summary>
        private void tmrService_Booking_Master_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string sSQL = "EXEC Set_XMLdata1_TypeIUD 'Service_Booking_Master'";

                            if (cnn.State == ConnectionState.Open) { cnn.Close(); }
                            cnn.Open();

                            cmd.CommandText = sSQL;
                            cmd.Connection = cnn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cnn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                strService_Booking_Master1 = ds.Tables[0].Rows[0][0].ToString();
                                strService_Booking_Master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads pending Service_Booking_Master rows one at a time, keyed on Booking_id and
        /// BranchId. Each row goes through Z_Temp_Service_Booking_Master on the server, and again
        /// through the local copy to set ServerUpdate1.
        /// </summary>
        private void tmrService_Booking_Master_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled for the whole pass and re-enabled on both the normal and the error
                // exit.
                tmrService_Booking_Master.Enabled = false;

                int RecordCnt = 0;
                string sqlCmd = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the lowest Booking_id still at ServerUpdate1=0 for this
                                // branch.
                                sqlCmd = "SELECT TOP 1 " + strService_Booking_Master1 + " FROM Service_Booking_Master WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY Booking_id";

                                if (cnn.State == ConnectionState.Open) { cnn.Close(); }
                                cnn.Open();

                                cmd.CommandText = sqlCmd;
                                cmd.Connection = cnn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cnn.Close();

                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region Copy Data of Service_Booking_Master on Server

                                    using (SqlConnection cnnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServer = new SqlCommand("", cnnServer))
                                        {
                                            try
                                            {
                                                cnnServer.Open();
                                                // Bound once for the later UPDATE and INSERT texts
                                                // on this same command.
                                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Staging rows for the branch are removed before the
                                                // new row is bulk-copied in.
                                                cmdServer.CommandText = "DELETE FROM Z_Temp_Service_Booking_Master WHERE BranchId=" + PageBase.BranchId; cmdServer.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnnServer))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000; bulkcopy.DestinationTableName = "Z_Temp_Service_Booking_Master"; bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }

                                                    catch (Exception ex)
                                                    {
                                                        // Logged and not rethrown. The upsert then finds no
                                                        // staged row, RecordCnt stays 0, and the row is
                                                        // retried.
                                                        cn.write_Log("Service_Booking_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }

                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                cmdServer.CommandTimeout = 60;
                                                // Updates an existing server booking matched on
                                                // Booking_id and BranchId, using the SET text from
                                                // strService_Booking_Master2.
                                                sqlCmd = "UPDATE d1 SET " + strService_Booking_Master2 + " FROM Service_Booking_Master d1 INNER JOIN Z_Temp_Service_Booking_Master d2 ON d1.Booking_id=d2.Booking_id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServer.CommandText = sqlCmd; RecordCnt = RecordCnt + cmdServer.ExecuteNonQuery();

                                                sqlCmd = " INSERT INTO Service_Booking_Master (" + strService_Booking_Master1 + ")";
                                                // Inserts the staged booking only if no server row
                                                // has its Booking_id and BranchId.
                                                sqlCmd = sqlCmd + " SELECT " + strService_Booking_Master1; sqlCmd = sqlCmd + " FROM Z_Temp_Service_Booking_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Booking_id,BranchId FROM Service_Booking_Master tbl WHERE tbl.Booking_id=tb.Booking_id AND tbl.BranchId=tb.BranchId)";
                                                cmdServer.CommandText = sqlCmd; RecordCnt = RecordCnt + cmdServer.ExecuteNonQuery();

                                                // Clears the branch's server staging; this count is
                                                // not added to RecordCnt.
                                                sqlCmd = " ;DELETE FROM Z_Temp_Service_Booking_Master WHERE BranchId=" + PageBase.BranchId;
                                                cmdServer.CommandText = sqlCmd; cmdServer.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("Service_Booking_Master", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnnServer.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    // Only one row was read, so the flag is set only when the
                                    // UPDATE or the INSERT changed at least one row.
                                    if (RecordCnt >= ds.Tables[0].Rows.Count)
                                    {
                                        #region Updating as Upload Status

                                        // Closed by the inner finally and disposed by the outer
                                        // one.
                                        SqlConnection cnn1 = new SqlConnection(cn.getConnection());

                                        try
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                            {
                                                try
                                                {
                                                    cnn1.Open();
                                                    // Stages the uploaded row locally so the flag UPDATE
                                                    // can join on it.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Service_Booking_Master WHERE BranchId=" + PageBase.BranchId; cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn1))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000; bulkcopy.DestinationTableName = "Z_Temp_Service_Booking_Master"; bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }

                                                        catch (Exception ex)
                                                        {
                                                            // A failed local bulk copy leaves the join empty, so
                                                            // no flag is set and the booking is uploaded again
                                                            // later.
                                                            cn.write_Log("Service_Booking_Master", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }

                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60000;
                                                    // Flags staged bookings as uploaded; the DELETE in
                                                    // the same batch then clears local staging for the
                                                    // branch.
                                                    sqlCmd = "UPDATE d1 SET ServerUpdate1=1 FROM Service_Booking_Master d1 INNER JOIN Z_Temp_Service_Booking_Master d2 ON d1.Booking_id=d2.Booking_id AND d1.BranchId=d2.BranchId;";
                                                    sqlCmd = sqlCmd + " ;DELETE FROM Z_Temp_Service_Booking_Master WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.CommandText = sqlCmd; cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged as step 4, and the row stays at
                                                    // ServerUpdate1=0.
                                                    cn.write_Log("Service_Booking_Master", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnn1.Close();
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            cnn1.Dispose();
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }

                sqlCmd = null;

                tmrService_Booking_Master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 covers errors outside the inner handlers, such as a failure reading the
                // pending row; restarting the timer keeps later ticks coming.
                cn.write_Log("Service_Booking_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrService_Booking_Master.Enabled = true;
            }
        }
    }
}
