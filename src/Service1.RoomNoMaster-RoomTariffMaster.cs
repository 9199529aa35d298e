/*
 * Copies pending room, room plan type, room shift and room tariff records from the local database
 * to an upload server, one row per timer tick, and then marks each copied row as sent locally.
 * Each table has a pair of methods. The _Get method runs a stored procedure that returns a column
 * list and an UPDATE SET clause and stores both in class fields, and the _Tick handler builds its
 * SQL from those fields, so the fields must be filled before the handler's statements can work. A
 * tick takes the lowest-id row with ServerUpdate1=0 for PageBase.BranchId, bulk copies it into a
 * Z_Temp_ staging table on the server, updates the matching server row or inserts a new one, and
 * clears the staging rows. The local ServerUpdate1 flag is set only when the server statements
 * touched at least as many rows as were read; otherwise the row stays pending and is picked again
 * on a later tick. Failures are written through cn.write_Log with the table name and a step code
 * from 1 to 5 instead of being thrown.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.ServiceProcess;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        //RoomNoMaster
        private void tmrRoomNoMaster_Get()
        {
            // Fills strRoomNoMaster1 and strRoomNoMaster2 from the first cell of the procedure's
            // first two result sets. tmrRoomNoMaster_Tick uses the first as the column list of its
            // SELECT and INSERT and the second as the SET clause of its server UPDATE.
            using (SqlConnection cn_Upload = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adap = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is passed as a literal argument, so this call needs
                            // no parameters, unlike the Tick handler's commands.
                            string sqlstr = "EXEC Set_XMLdata1_TypeIUD 'RoomNoMaster'";
                            if (cn_Upload.State == System.Data.ConnectionState.Open) cn_Upload.Close();
                            cn_Upload.Open();
                            cmd.CommandText = sqlstr;
                            cmd.Connection = cn_Upload;
                            adap.SelectCommand = cmd;
                            // Fill creates one DataTable per result set in order, so Tables[0] and
                            // Tables[1] are the procedure's first and second result sets.
                            adap.Fill(ds);
                            cn_Upload.Close();
                            // This check only covers the case of no result set at all, where both
                            // fields keep their previous values. With a single result set, or a
                            // first set with no rows, the indexing below throws, and this method
                            // does not catch it.
                            if (ds.Tables.Count > 0)
                            {
                                // ToString on a DBNull cell gives an empty string, which would
                                // leave the Tick handler's SELECT without a column list.
                                strRoomNoMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoomNoMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Timer handler that moves at most one pending RoomNoMaster row to the upload server per
        /// tick and marks it as sent locally once the server has taken it.
        /// </summary>
        private void tmrRoomNoMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off first keeps another tick from starting while this one is
                // still talking to both databases; the normal path and the outer catch both turn
                // it back on.
                tmrRoomNoMaster.Enabled = false;
                // UpdateCount adds up the rows affected by the server UPDATE and INSERT. It stays
                // 0 if the server block fails before either statement runs.
                int UpdateCount = 0;
                string sql = "";
                using (SqlConnection cn_Upload = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adap = new SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds = new System.Data.DataSet())
                            {
                                // TOP 1 with ORDER BY RoomId picks the pending row with the lowest
                                // RoomId for this branch. If strRoomNoMaster1 is still empty, the
                                // statement is malformed, and the error reaches the outer catch as
                                // step 5.
                                sql = "SELECT TOP 1 " + strRoomNoMaster1 + " FROM RoomNoMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RoomId";

                                if (cn_Upload.State == System.Data.ConnectionState.Open)
                                    cn_Upload.Close();
                                cn_Upload.Open();
                                cmd.CommandText = sql;
                                cmd.Connection = cn_Upload;
                                // @BranchId restricts the read to this branch, and the same value
                                // is bound again on each of the later commands.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adap.SelectCommand = cmd;
                                adap.Fill(ds);
                                cn_Upload.Close();
                                // When no row is pending, nothing else happens on this tick apart
                                // from turning the timer back on.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // The server side uses a separate connection string from
                                    // getConnectionServerUpload, while the local read and the flag
                                    // update use getConnection.
                                    using (SqlConnection cnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServer = new SqlCommand("", cnServer))
                                        {
                                            try
                                            {
                                                cnServer.Open();
                                                // The parameter is added once and stays on
                                                // cmdServer, so it serves every CommandText assigned
                                                // below, and each of them refers to @BranchId.
                                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Clearing this branch's staging rows first means
                                                // the UPDATE and INSERT below see only the row just
                                                // read.
                                                cmdServer.CommandText = "DELETE FROM Z_Temp_RoomNoMaster WHERE BranchId=@BranchId";
                                                cmdServer.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnServer))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is measured in seconds.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_RoomNoMaster";
                                                        // Without column mappings, SqlBulkCopy matches
                                                        // columns by ordinal position, so the order of the
                                                        // columns in strRoomNoMaster1 must line up with the
                                                        // layout of Z_Temp_RoomNoMaster.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A bulk copy failure is logged as step 1 and not
                                                        // rethrown. The UPDATE and INSERT still run against
                                                        // the staging table that was just cleared, both
                                                        // affect 0 rows, and UpdateCount stays 0.
                                                        cn.write_Log("RoomNoMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                // This 60-second timeout applies to the UPDATE,
                                                // INSERT and DELETE that follow on cmdServer.
                                                cmdServer.CommandTimeout = 60;

                                                //Update RoomNoMaster
                                                sql = "UPDATE d1 SET " + strRoomNoMaster2 + " FROM RoomNoMaster d1 INNER JOIN Z_Temp_RoomNoMaster d2 ON d1.RoomId=d2.RoomId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                // The UPDATE joins the server table to the staged
                                                // row on RoomId and BranchId and applies
                                                // strRoomNoMaster2 as the SET list, which may refer
                                                // to the aliases d1 and d2.
                                                cmdServer.CommandText = sql;
                                                // ExecuteNonQuery returns the number of rows
                                                // affected, and that number is added to UpdateCount.
                                                UpdateCount = UpdateCount + cmdServer.ExecuteNonQuery();

                                                //Insert RoomNoMaster
                                                sql = " INSERT INTO RoomNoMaster (" + strRoomNoMaster1 + ")";
                                                sql = sql + " SELECT " + strRoomNoMaster1;
                                                // NOT EXISTS limits the INSERT to staged keys that
                                                // are missing on the server, so each staged row is
                                                // counted once. A row that already exists gives
                                                // update 1 and insert 0, a new row gives update 0
                                                // and insert 1, and either way UpdateCount ends at
                                                // 1.
                                                sql = sql + " FROM Z_Temp_RoomNoMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomId,BranchId FROM RoomNoMaster tbl WHERE tbl.RoomId=tb.RoomId AND tbl.BranchId=tb.BranchId)";
                                                cmdServer.CommandText = sql;
                                                UpdateCount = UpdateCount + cmdServer.ExecuteNonQuery();

                                                // Removes this branch's staged rows so the server
                                                // staging table is left empty after a successful
                                                // pass; the leading semicolon only separates an
                                                // empty statement.
                                                sql = " ;DELETE FROM Z_Temp_RoomNoMaster WHERE BranchId=@BranchId";
                                                cmdServer.CommandText = sql;
                                                cmdServer.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step 2 covers connection, UPDATE, INSERT and
                                                // cleanup failures. UpdateCount keeps whatever had
                                                // been added before the failing statement, for
                                                // example 0 if the UPDATE itself failed.
                                                cn.write_Log("RoomNoMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                // Closing in finally releases the server connection
                                                // on both paths before the local flag step opens its
                                                // own connection.
                                                cnServer.Close();
                                            }
                                        }
                                    }

                                    // Only one row is read, so Rows.Count is 1 and the flag is set
                                    // once UpdateCount reaches 1. With 0, the row keeps
                                    // ServerUpdate1=0 and the next tick selects the same RoomId
                                    // again.
                                    if (UpdateCount >= ds.Tables[0].Rows.Count)
                                    {
                                        //Update Server Update
                                        using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                                        {
                                            // This connection points at the local database the row
                                            // was read from.
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // The local database has its own Z_Temp_RoomNoMaster
                                                    // table. It is cleared for this branch so that the
                                                    // flag update joins only on the row just sent.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_RoomNoMaster WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_RoomNoMaster";
                                                            // The same DataTable that went to the server is
                                                            // copied into local staging to give the flag update
                                                            // its keys.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If this copy fails (step 3), local staging stays
                                                            // empty and no flag is set. The row is then sent
                                                            // again on a later tick, where the server UPDATE
                                                            // matches the existing row instead of inserting a
                                                            // duplicate.
                                                            cn.write_Log("RoomNoMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // CommandTimeout is in seconds and applies to the
                                                    // combined statement below.
                                                    cmd1.CommandTimeout = 60000;

                                                    // Two statements run as one batch: the first sets
                                                    // ServerUpdate1=1 on the local rows whose RoomId and
                                                    // BranchId match staging, and the second clears this
                                                    // branch's staging rows.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM RoomNoMaster d1 INNER JOIN Z_Temp_RoomNoMaster d2 ON d1.RoomId=d2.RoomId AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_RoomNoMaster WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = sql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 4 logs a failure of the local flag update,
                                                    // and the row stays pending for a later tick.
                                                    cn.write_Log("RoomNoMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn1.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Reached after the using blocks have disposed every connection, command, adapter
                // and DataSet, whether or not a row was pending.
                tmrRoomNoMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 catches anything the inner handlers do not, such as a failed local
                // SELECT, and the timer is turned back on so polling continues.
                cn.write_Log("RoomNoMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); ;
                tmrRoomNoMaster.Enabled = true;
            }
        }

        //RoomPlanTypeMaster
        private void tmrRoomPlanTypeMaster_Get()
        {
            // Fills strRoomPlanTypeMaster1, the column list, and strRoomPlanTypeMaster2, the SET
            // clause, that tmrRoomPlanTypeMaster_Tick builds its SQL from.
            using (SqlConnection cn_Upload = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adap = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string sqlstr = "EXEC Set_XMLdata1_TypeIUD 'RoomPlanTypeMaster'";
                            if (cn_Upload.State == System.Data.ConnectionState.Open) cn_Upload.Close();
                            cn_Upload.Open();
                            cmd.CommandText = sqlstr;
                            cmd.Connection = cn_Upload;
                            adap.SelectCommand = cmd;
                            // The result sets arrive as Tables[0] and Tables[1]. A single result
                            // set or an empty first set makes the indexing below throw, and this
                            // method does not catch it.
                            adap.Fill(ds);
                            cn_Upload.Close();
                            // If no result set comes back, the two fields keep their previous
                            // values.
                            if (ds.Tables.Count > 0)
                            {
                                strRoomPlanTypeMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoomPlanTypeMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Timer handler that moves at most one pending RoomPlanTypeMaster row per tick, keyed on
        /// RoomPlanTypeId and BranchId.
        /// </summary>
        private void tmrRoomPlanTypeMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off while this tick runs, and it is turned back on in both the
                // normal path and the outer catch.
                tmrRoomPlanTypeMaster.Enabled = false;
                int UpdateCount = 0;
                string sql = "";
                using (SqlConnection cn_Upload = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adap = new SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds = new System.Data.DataSet())
                            {
                                // Picks the pending row with the lowest RoomPlanTypeId for this
                                // branch. An empty strRoomPlanTypeMaster1 makes the SELECT
                                // malformed, which is logged as step 5.
                                sql = "SELECT TOP 1 " + strRoomPlanTypeMaster1 + " FROM RoomPlanTypeMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RoomPlanTypeId";

                                if (cn_Upload.State == System.Data.ConnectionState.Open)
                                    cn_Upload.Close();
                                cn_Upload.Open();
                                cmd.CommandText = sql;
                                cmd.Connection = cn_Upload;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adap.SelectCommand = cmd;
                                adap.Fill(ds);
                                cn_Upload.Close();
                                // Continues only when a pending row was found.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServer = new SqlCommand("", cnServer))
                                        {
                                            try
                                            {
                                                cnServer.Open();
                                                // The single @BranchId parameter is reused by every
                                                // statement run through cmdServer.
                                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Clearing server staging for this branch keeps
                                                // earlier leftovers out of the join.
                                                cmdServer.CommandText = "DELETE FROM Z_Temp_RoomPlanTypeMaster WHERE BranchId=@BranchId";
                                                cmdServer.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnServer))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_RoomPlanTypeMaster";
                                                        // Columns are matched by position, so
                                                        // strRoomPlanTypeMaster1 must list them in the order
                                                        // of Z_Temp_RoomPlanTypeMaster.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Step 1 is logged and not rethrown. The UPDATE and
                                                        // INSERT then find no staged row, and UpdateCount
                                                        // stays 0.
                                                        cn.write_Log("RoomPlanTypeMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                cmdServer.CommandTimeout = 60;

                                                //Update RoomPlanTypeMaster
                                                sql = "UPDATE d1 SET " + strRoomPlanTypeMaster2 + " FROM RoomPlanTypeMaster d1 INNER JOIN Z_Temp_RoomPlanTypeMaster d2 ON d1.RoomPlanTypeId=d2.RoomPlanTypeId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                // Applies strRoomPlanTypeMaster2 to the server row
                                                // that matches the staged RoomPlanTypeId and
                                                // BranchId.
                                                cmdServer.CommandText = sql;
                                                UpdateCount = UpdateCount + cmdServer.ExecuteNonQuery();

                                                //Insert RoomPlanTypeMaster
                                                sql = " INSERT INTO RoomPlanTypeMaster (" + strRoomPlanTypeMaster1 + ")";
                                                sql = sql + " SELECT " + strRoomPlanTypeMaster1;
                                                // Inserts the staged row only when its key is
                                                // absent, so UPDATE plus INSERT together count 1 for
                                                // one row, whether it already existed or was new.
                                                sql = sql + " FROM Z_Temp_RoomPlanTypeMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomPlanTypeId,BranchId FROM RoomPlanTypeMaster tbl WHERE tbl.RoomPlanTypeId=tb.RoomPlanTypeId AND tbl.BranchId=tb.BranchId)";
                                                cmdServer.CommandText = sql;
                                                UpdateCount = UpdateCount + cmdServer.ExecuteNonQuery();

                                                sql = " ;DELETE FROM Z_Temp_RoomPlanTypeMaster WHERE BranchId=@BranchId";
                                                cmdServer.CommandText = sql;
                                                // Leaves this branch's server staging empty for the
                                                // next tick.
                                                cmdServer.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                // Step 2 keeps any count added before the failure.
                                                cn.write_Log("RoomPlanTypeMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnServer.Close();
                                            }
                                        }
                                    }

                                    // With one row read, the local flag is set only when the
                                    // server UPDATE or INSERT affected at least one row. Otherwise
                                    // the same RoomPlanTypeId is retried on the next tick.
                                    if (UpdateCount >= ds.Tables[0].Rows.Count)
                                    {
                                        //Update Server Update
                                        using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Local staging is cleared for this branch before
                                                    // the row is copied in for the flag join.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_RoomPlanTypeMaster WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_RoomPlanTypeMaster";
                                                            // The row that was sent to the server is staged
                                                            // locally so its key can drive the flag update.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Step 3 leaves local staging empty, so no flag is
                                                            // set and the row is sent again later, where the
                                                            // server UPDATE matches it.
                                                            cn.write_Log("RoomPlanTypeMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60000;

                                                    // Marks the local rows matching the staged
                                                    // RoomPlanTypeId and BranchId as sent, then clears
                                                    // staging in the same batch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM RoomPlanTypeMaster d1 INNER JOIN Z_Temp_RoomPlanTypeMaster d2 ON d1.RoomPlanTypeId=d2.RoomPlanTypeId AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_RoomPlanTypeMaster WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = sql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 4 leaves the row pending.
                                                    cn.write_Log("RoomPlanTypeMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn1.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Turns polling back on after a completed tick.
                tmrRoomPlanTypeMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 covers failures outside the inner handlers, and the timer is turned back
                // on here as well.
                cn.write_Log("RoomPlanTypeMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); ;
                tmrRoomPlanTypeMaster.Enabled = true;
            }
        }

        //RoomShift
        private void tmrRoomShift_Get()
        {
            // Fills strRoomShift1, the column list, and strRoomShift2, the SET clause, for
            // tmrRoomShift_Tick.
            using (SqlConnection cn_Upload = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adap = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string sqlstr = "EXEC Set_XMLdata1_TypeIUD 'RoomShift'";
                            if (cn_Upload.State == System.Data.ConnectionState.Open) cn_Upload.Close();
                            cn_Upload.Open();
                            cmd.CommandText = sqlstr;
                            cmd.Connection = cn_Upload;
                            adap.SelectCommand = cmd;
                            // Tables[0] and Tables[1] come from the procedure's first and second
                            // result sets, and each needs at least one row for the indexing below.
                            adap.Fill(ds);
                            cn_Upload.Close();
                            // With no result set, strRoomShift1 and strRoomShift2 are left
                            // unchanged.
                            if (ds.Tables.Count > 0)
                            {
                                strRoomShift1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoomShift2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Timer handler that moves at most one pending RoomShift row per tick, keyed on RSId and
        /// BranchId.
        /// </summary>
        private void tmrRoomShift_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is off for the whole tick so runs do not overlap.
                tmrRoomShift.Enabled = false;
                int UpdateCount = 0;
                string sql = "";
                using (SqlConnection cn_Upload = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adap = new SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds = new System.Data.DataSet())
                            {
                                // Picks the pending row with the lowest RSId for this branch,
                                // using strRoomShift1 as the column list.
                                sql = "SELECT TOP 1 " + strRoomShift1 + " FROM RoomShift WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RSId";

                                if (cn_Upload.State == System.Data.ConnectionState.Open)
                                    cn_Upload.Close();
                                cn_Upload.Open();
                                cmd.CommandText = sql;
                                cmd.Connection = cn_Upload;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adap.SelectCommand = cmd;
                                adap.Fill(ds);
                                cn_Upload.Close();
                                // An empty result ends the tick without touching the server.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServer = new SqlCommand("", cnServer))
                                        {
                                            try
                                            {
                                                cnServer.Open();
                                                // Bound once and reused by the DELETE, UPDATE,
                                                // INSERT and final DELETE on cmdServer.
                                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Clearing server staging for this branch first
                                                // keeps only the current row in the join.
                                                cmdServer.CommandText = "DELETE FROM Z_Temp_RoomShift WHERE BranchId=@BranchId";
                                                cmdServer.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnServer))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_RoomShift";
                                                        // Ordinal column matching requires strRoomShift1 to
                                                        // follow the column order of Z_Temp_RoomShift.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // After a step 1 failure the later statements find
                                                        // no staged row, and UpdateCount stays 0.
                                                        cn.write_Log("RoomShift", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                cmdServer.CommandTimeout = 60;

                                                //Update RoomShift
                                                sql = "UPDATE d1 SET " + strRoomShift2 + " FROM RoomShift d1 INNER JOIN Z_Temp_RoomShift d2 ON d1.RSId=d2.RSId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServer.CommandText = sql;
                                                UpdateCount = UpdateCount + cmdServer.ExecuteNonQuery();

                                                //Insert RoomShift
                                                sql = " INSERT INTO RoomShift (" + strRoomShift1 + ")";
                                                sql = sql + " SELECT " + strRoomShift1;
                                                // The NOT EXISTS guard keeps an already present RSId
                                                // from being inserted a second time, so the total
                                                // for one row is 1.
                                                sql = sql + " FROM Z_Temp_RoomShift tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RSId,BranchId FROM RoomShift tbl WHERE tbl.RSId=tb.RSId AND tbl.BranchId=tb.BranchId)";
                                                cmdServer.CommandText = sql;
                                                UpdateCount = UpdateCount + cmdServer.ExecuteNonQuery();

                                                sql = " ;DELETE FROM Z_Temp_RoomShift WHERE BranchId=@BranchId";
                                                cmdServer.CommandText = sql;
                                                // Leaves this branch's server staging empty.
                                                cmdServer.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                // Step 2 logs the failure, and the count so far is
                                                // kept.
                                                cn.write_Log("RoomShift", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnServer.Close();
                                            }
                                        }
                                    }

                                    // For the single row read, the flag step needs UpdateCount of
                                    // at least 1; with 0 the same RSId is picked again on the next
                                    // tick.
                                    if (UpdateCount >= ds.Tables[0].Rows.Count)
                                    {
                                        //Update Server Update
                                        using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Local staging for this branch is cleared so the
                                                    // flag join sees only this row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_RoomShift WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_RoomShift";
                                                            // Copies the sent row into local staging to supply
                                                            // its RSId and BranchId.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Step 3 leaves no staged key, so the row stays
                                                            // pending and is re-sent later as an UPDATE on the
                                                            // server.
                                                            cn.write_Log("RoomShift", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60000;

                                                    // Sets ServerUpdate1=1 on the local rows matching
                                                    // the staged RSId and BranchId, then clears staging
                                                    // in the same command.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM RoomShift d1 INNER JOIN Z_Temp_RoomShift d2 ON d1.RSId=d2.RSId AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_RoomShift WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = sql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 4 leaves the row pending.
                                                    cn.write_Log("RoomShift", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn1.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Turns polling back on after a normal pass.
                tmrRoomShift.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 handles the remaining failures, such as a malformed SELECT when
                // strRoomShift1 is empty, and turns the timer back on.
                cn.write_Log("RoomShift", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); ;
                tmrRoomShift.Enabled = true;
            }
        }

        //RoomTariffMaster
        private void tmrRoomTariffMaster_Get()
        {
            // Fills strRoomTariffMaster1, the column list, and strRoomTariffMaster2, the SET
            // clause, that tmrRoomTariffMaster_Tick concatenates into its SQL.
            using (SqlConnection cn_Upload = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adap = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string sqlstr = "EXEC Set_XMLdata1_TypeIUD 'RoomTariffMaster'";
                            if (cn_Upload.State == System.Data.ConnectionState.Open) cn_Upload.Close();
                            cn_Upload.Open();
                            cmd.CommandText = sqlstr;
                            cmd.Connection = cn_Upload;
                            adap.SelectCommand = cmd;
                            // Each result set becomes one DataTable, and the first cell of each of
                            // the first two is read below.
                            adap.Fill(ds);
                            cn_Upload.Close();
                            // With no result set, the previous values of both fields stay in
                            // place.
                            if (ds.Tables.Count > 0)
                            {
                                strRoomTariffMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoomTariffMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Timer handler that moves at most one pending RoomTariffMaster row per tick, keyed on
        /// RoomTariffId and BranchId.
        /// </summary>
        private void tmrRoomTariffMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off while this tick's database work runs.
                tmrRoomTariffMaster.Enabled = false;
                int UpdateCount = 0;
                string sql = "";
                using (SqlConnection cn_Upload = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adap = new SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds = new System.Data.DataSet())
                            {
                                // Picks the pending row with the lowest RoomTariffId for this
                                // branch.
                                sql = "SELECT TOP 1 " + strRoomTariffMaster1 + " FROM RoomTariffMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RoomTariffId";

                                if (cn_Upload.State == System.Data.ConnectionState.Open)
                                    cn_Upload.Close();
                                cn_Upload.Open();
                                cmd.CommandText = sql;
                                cmd.Connection = cn_Upload;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adap.SelectCommand = cmd;
                                adap.Fill(ds);
                                cn_Upload.Close();
                                // Only a found row leads to the server work below.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServer = new SqlCommand("", cnServer))
                                        {
                                            try
                                            {
                                                cnServer.Open();
                                                // This parameter serves every statement later
                                                // assigned to cmdServer.
                                                cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Server staging is cleared for this branch before
                                                // the new row is copied in.
                                                cmdServer.CommandText = "DELETE FROM Z_Temp_RoomTariffMaster WHERE BranchId=@BranchId";
                                                cmdServer.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnServer))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_RoomTariffMaster";
                                                        // Columns are matched by position, so
                                                        // strRoomTariffMaster1 has to follow the column
                                                        // order of Z_Temp_RoomTariffMaster.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // After a step 1 failure, staging holds no row and
                                                        // UpdateCount stays 0.
                                                        cn.write_Log("RoomTariffMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                cmdServer.CommandTimeout = 60;

                                                //Update RoomTariffMaster
                                                sql = "UPDATE d1 SET " + strRoomTariffMaster2 + " FROM RoomTariffMaster d1 INNER JOIN Z_Temp_RoomTariffMaster d2 ON d1.RoomTariffId=d2.RoomTariffId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServer.CommandText = sql;
                                                UpdateCount = UpdateCount + cmdServer.ExecuteNonQuery();

                                                //Insert RoomTariffMaster
                                                sql = " INSERT INTO RoomTariffMaster (" + strRoomTariffMaster1 + ")";
                                                sql = sql + " SELECT " + strRoomTariffMaster1;
                                                // Inserts only when the key is missing, so an
                                                // existing row counts 1 through the UPDATE and a new
                                                // one counts 1 through the INSERT.
                                                sql = sql + " FROM Z_Temp_RoomTariffMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomTariffId,BranchId FROM RoomTariffMaster tbl WHERE tbl.RoomTariffId=tb.RoomTariffId AND tbl.BranchId=tb.BranchId)";
                                                cmdServer.CommandText = sql;
                                                UpdateCount = UpdateCount + cmdServer.ExecuteNonQuery();
                                                 
                                                sql = " ;DELETE FROM Z_Temp_RoomTariffMaster WHERE BranchId=@BranchId";
                                                cmdServer.CommandText = sql;
                                                // Clears this branch's server staging after the
                                                // merge.
                                                cmdServer.ExecuteNonQuery();

                                            }
                                            catch (Exception ex)
                                            {
                                                // Step 2 logs the failure and keeps any count
                                                // already added.
                                                cn.write_Log("RoomTariffMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnServer.Close();
                                            }
                                        }
                                    }

                                    // A count of 0 for the one row read leaves it pending, and the
                                    // next tick selects the same RoomTariffId again.
                                    if (UpdateCount >= ds.Tables[0].Rows.Count)
                                    {
                                        //Update Server Update
                                        using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Local staging for this branch is cleared so the
                                                    // flag update joins only on the row just sent.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_RoomTariffMaster WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_RoomTariffMaster";
                                                            // The same row is staged locally to supply the key
                                                            // for the flag update.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Step 3 leaves the row unflagged, so it is re-sent
                                                            // on a later tick and matched by the server UPDATE.
                                                            cn.write_Log("RoomTariffMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60000;

                                                    // Flags the local rows matching the staged
                                                    // RoomTariffId and BranchId as sent, then clears
                                                    // staging in one batch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM RoomTariffMaster d1 INNER JOIN Z_Temp_RoomTariffMaster d2 ON d1.RoomTariffId=d2.RoomTariffId AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_RoomTariffMaster WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = sql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 4 keeps the row pending.
                                                    cn.write_Log("RoomTariffMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn1.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Turns polling back on once the tick's work is done.
                tmrRoomTariffMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step 5 logs failures not handled by the inner catches and turns the timer back
                // on so uploads continue.
                cn.write_Log("RoomTariffMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); ;
                tmrRoomTariffMaster.Enabled = true;
            }
        }

    }
}
