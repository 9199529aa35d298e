/*
 * Pushes unsent rows from local branch tables to an upload server one row per timer tick, then
 * marks each row as sent locally once the server has taken it. Each Tick handler reads the
 * lowest-keyed row with ServerUpdate1=0 for PageBase.BranchId and bulk copies it into a Z_Temp_
 * staging table on the upload server. It then upserts the row there, first with an UPDATE joined
 * on key and BranchId and then with an INSERT of staged rows not yet present. Only when the rows
 * affected reach the rows read does it copy the row into the local staging table and set
 * ServerUpdate1=1 locally. The column list and SET clause in that SQL come from string fields that
 * a matching _Get method fills from Set_XMLdata1_TypeIUD, so that call has to run before the
 * table's ticks do useful work.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region "Reports"
        #region "Transactions"
        #region "tmrMembership_QueryRemark"
        /// <summary>
        /// Sends one pending Membership_QueryRemark row per tick. It reads from the connection
        /// string returned by cn.getConnection(), writes to the one from
        /// cn.getConnectionServerUpload(), and writes back locally. The SQL is built from
        /// strMembership_QueryRemark1 (a column list used in SELECT and INSERT) and
        /// strMembership_QueryRemark2 (the text placed after SET in the server UPDATE).
        /// </summary>
        private void tmrMembership_QueryRemark_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is off while the work runs, so a slow upload is not overlapped by the
                // next tick. Both the normal path and the outer catch switch it back on, so a
                // failure only delays the row until a later tick.
                tmrMembership_QueryRemark.Enabled = false;
                // Sums the rows affected by the server UPDATE and INSERT. This count alone decides
                // whether the local row gets marked as sent.
                int intCount = 0;
                string strsql = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ad = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // TOP 1 with ORDER BY ID sends the pending rows oldest key first, one
                            // per tick. Once a row has ServerUpdate1=1 it drops out of this
                            // filter, so the next tick picks the following ID. A row that keeps
                            // failing stays first in line.
                            strsql = "SELECT TOP 1 " + strMembership_QueryRemark1 + " FROM Membership_QueryRemark WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                            if (conn.State == ConnectionState.Open)
                                conn.Close();
                            conn.Open();
                            cmd.CommandText = strsql;
                            // BranchId goes in as a parameter. Only the column list is
                            // concatenated into the SQL text.
                            cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                            cmd.Connection = conn;
                            ad.SelectCommand = cmd;
                            // Fill leaves the DataSet holding a disconnected copy of the row. The
                            // same DataTable is bulk copied twice below, first to the server and
                            // then locally.
                            ad.Fill(ds);
                            conn.Close();
                            // If no row is pending, nothing else runs and the timer is simply
                            // re-enabled.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                SqlConnection conn1;
                                // conn1 is declared outside the using so the same variable can be
                                // reused for the local connection in the second block.
                                using (conn1 = new SqlConnection(cn.getConnectionServerUpload()))
                                using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                {
                                    try
                                    {
                                        conn1.Open();
                                        // The parameter stays in the command's Parameters
                                        // collection while CommandText changes. Every statement
                                        // sent on cmd1 below can therefore use @BranchId without
                                        // adding it again.
                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        // Clears this branch's leftover rows from the server
                                        // staging table before copying. Without this, rows from an
                                        // earlier failed tick would take part in the UPDATE/INSERT
                                        // join.
                                        cmd1.CommandText = "DELETE FROM Z_Temp_Membership_QueryRemark WHERE BranchId=@BranchId";
                                        cmd1.ExecuteNonQuery();
                                        using (SqlBulkCopy bc = new SqlBulkCopy(conn1))
                                        {
                                            try
                                            {
                                                // BulkCopyTimeout is in seconds.
                                                bc.BulkCopyTimeout = 60000;
                                                bc.DestinationTableName = "Z_Temp_Membership_QueryRemark";
                                                // Columns are mapped by position by default, so the
                                                // DataTable column order from
                                                // strMembership_QueryRemark1 must line up with the
                                                // Z_Temp_Membership_QueryRemark columns.
                                                bc.WriteToServer(ds.Tables[0]);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failed bulk copy is logged and then execution
                                                // falls through to the UPDATE and INSERT. With
                                                // nothing staged, those affect 0 rows, intCount
                                                // stays 0, and the local row is left unmarked to be
                                                // retried.
                                                cn.write_Log("Membership_QueryRemark", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                bc.Close();
                                            }
                                        }
                                        // CommandTimeout is in seconds. This 60 applies to the
                                        // UPDATE, INSERT and DELETE that follow on this command.
                                        cmd1.CommandTimeout = 60;
                                        // Overwrites existing server rows that match the staged
                                        // row on ID and BranchId, using the SET assignments in
                                        // strMembership_QueryRemark2. ExecuteNonQuery returns the
                                        // matched row count, which is added to intCount.
                                        strsql = "UPDATE d1 SET " + strMembership_QueryRemark2 + " FROM Membership_QueryRemark d1 INNER JOIN Z_Temp_Membership_QueryRemark d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                        cmd1.CommandText = strsql;
                                        intCount = intCount + cmd1.ExecuteNonQuery();
                                        // Inserts staged rows whose ID/BranchId pair is not yet on
                                        // the server. Together with the UPDATE, each staged row is
                                        // either updated or inserted, never both.
                                        strsql = " INSERT INTO Membership_QueryRemark (" + strMembership_QueryRemark1 + ")";
                                        strsql = strsql + " SELECT " + strMembership_QueryRemark1;
                                        strsql = strsql + " FROM Z_Temp_Membership_QueryRemark tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM Membership_QueryRemark tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                        cmd1.CommandText = strsql;
                                        // Example: a row that is new to the server gives 0 from
                                        // the UPDATE and 1 from the INSERT, so intCount=1. A row
                                        // already there gives 1 from the UPDATE and 0 from the
                                        // INSERT, so intCount is again 1.
                                        intCount = intCount + cmd1.ExecuteNonQuery();
                                        // Empties the staging rows for this branch once they have
                                        // been merged.
                                        strsql = " ;DELETE FROM Z_Temp_Membership_QueryRemark WHERE BranchId=@BranchId";
                                        cmd1.CommandText = strsql;
                                        cmd1.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure in opening, clearing, updating or inserting
                                        // is logged here with step code "2". intCount keeps
                                        // whatever it had reached, and the method goes on to the
                                        // check below.
                                        cn.write_Log("Membership_QueryRemark", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        conn1.Close();
                                    }
                                }
                                // With TOP 1, Rows.Count is 1, so at least one affected row is
                                // needed. If intCount is 0, the local row keeps ServerUpdate1=0
                                // and is sent again on a later tick.
                                if (intCount >= ds.Tables[0].Rows.Count)
                                {
                                    // This block runs against the local database
                                    // (cn.getConnection()). The same row goes into a local
                                    // Z_Temp_Membership_QueryRemark table so it can be joined to
                                    // mark the source row.
                                    using (conn1 = new SqlConnection(cn.getConnection()))
                                    using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                    {
                                        try
                                        {
                                            conn1.Open();
                                            cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                            // Clears this branch's rows from the local staging
                                            // table so the join below marks only the row just
                                            // sent.
                                            cmd1.CommandText = "DELETE FROM Z_Temp_Membership_QueryRemark WHERE BranchId=@BranchId";
                                            cmd1.ExecuteNonQuery();
                                            using (SqlBulkCopy bc = new SqlBulkCopy(conn1))
                                            {
                                                try
                                                {
                                                    bc.BulkCopyTimeout = 60000;
                                                    bc.DestinationTableName = "Z_Temp_Membership_QueryRemark";
                                                    // If this copy fails, the error is logged with step
                                                    // "3" and the UPDATE below matches nothing. The row
                                                    // stays unsent and is pushed to the server again on
                                                    // a later tick.
                                                    bc.WriteToServer(ds.Tables[0]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("Membership_QueryRemark", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    bc.Close();
                                                }
                                            }
                                            // Here the command timeout is 60000 seconds, not the
                                            // 60 used for the server statements.
                                            cmd1.CommandTimeout = 60000;
                                            // Marks every local row that matches a staged row on
                                            // ID and BranchId as sent. The staging rows for this
                                            // branch are then deleted in the same batch.
                                            strsql = "UPDATE d1 SET ServerUpdate1=1 FROM Membership_QueryRemark d1 INNER JOIN Z_Temp_Membership_QueryRemark d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                            strsql = strsql + " ;DELETE FROM Z_Temp_Membership_QueryRemark WHERE BranchId=@BranchId";
                                            cmd1.CommandText = strsql;
                                            cmd1.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("Membership_QueryRemark", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            conn1.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strsql = null;
                // This re-enable is reached on the normal path, including when no row was pending.
                tmrMembership_QueryRemark.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step "5" catches errors outside the inner blocks, such as a failed local read or
                // a SELECT built from an empty column list. The timer is still turned back on.
                cn.write_Log("Membership_QueryRemark", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMembership_QueryRemark.Enabled = true;
            }
        }
        #endregion
        #region "tmrMenuItem_Group_Master"
        /// <summary>
        /// Loads the SQL fragments for MenuItem_Group_Master from the local database into
        /// strMenuItem_Group_Master1 and strMenuItem_Group_Master2, which
        /// tmrMenuItem_Group_Master_Tick splices into its statements.
        /// </summary>
        private void tmrMenuItem_Group_Master_Get()
        {
            #region "Functionality to get records from Server"
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            {
                using (SqlDataAdapter ad = new SqlDataAdapter())
                {
                    using (DataSet ds = new DataSet())
                    {
                        // The table name is passed as a literal inside the EXEC text, not as a
                        // parameter.
                        string strsql = "EXEC Set_XMLdata1_TypeIUD 'MenuItem_Group_Master'";
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                        conn.Open();
                        cmd.CommandText = strsql;
                        cmd.Connection = conn;
                        ad.SelectCommand = cmd;
                        ad.Fill(ds);
                        conn.Close();
                        // The procedure is read as returning two result sets. The first cell of
                        // the first set is the column list, and the first cell of the second is
                        // the SET clause.
                        if (ds.Tables.Count > 0)
                        {
                            // Used in the tick's SELECT, in the INSERT column list and in the
                            // INSERT's SELECT. Its column order therefore sets the order that the
                            // bulk copy maps into the staging table.
                            strMenuItem_Group_Master1 = ds.Tables[0].Rows[0][0].ToString();
                            // Used only after SET in the server UPDATE, so it must be a list of
                            // assignments valid against aliases d1 and d2.
                            strMenuItem_Group_Master2 = ds.Tables[1].Rows[0][0].ToString();
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Same send-then-mark cycle as the Membership_QueryRemark tick, keyed on MenuGroupID. Log
        /// entries are tagged "MenuItem_Group_Master" with step codes "1" to "5" in the same
        /// positions.
        /// </summary>
        private void tmrMenuItem_Group_Master_Tick(object sender, EventArgs e)
        {           
            #region "Sender to Server"
            try
            {
                // Disabled during the work so ticks don't overlap, and re-enabled on both the
                // normal and the error path.
                tmrMenuItem_Group_Master.Enabled = false;
                int intCount = 0;
                string strsql = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ad = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Sends the lowest pending MenuGroupID for this branch. If
                            // strMenuItem_Group_Master1 has not been loaded by
                            // tmrMenuItem_Group_Master_Get, this SQL is malformed and the outer
                            // catch logs step "5".
                            strsql = "SELECT TOP 1 " + strMenuItem_Group_Master1 + " FROM MenuItem_Group_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY MenuGroupID";
                            if (conn.State == ConnectionState.Open)
                                conn.Close();
                            conn.Open();
                            cmd.CommandText = strsql;
                            cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                            cmd.Connection = conn;
                            ad.SelectCommand = cmd;
                            ad.Fill(ds);
                            conn.Close();
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                SqlConnection conn1;
                                // This server connection holds the bulk copy, the upsert and the
                                // staging cleanup. Errors in it are logged but don't stop the
                                // intCount check below.
                                using (conn1 = new SqlConnection(cn.getConnectionServerUpload()))
                                using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                {
                                    try
                                    {
                                        conn1.Open();
                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmd1.CommandText = "DELETE FROM Z_Temp_MenuItem_Group_Master WHERE BranchId=@BranchId";
                                        cmd1.ExecuteNonQuery();
                                        using (SqlBulkCopy bc = new SqlBulkCopy(conn1))
                                        {
                                            try
                                            {
                                                bc.BulkCopyTimeout = 60000;
                                                bc.DestinationTableName = "Z_Temp_MenuItem_Group_Master";
                                                bc.WriteToServer(ds.Tables[0]);
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("MenuItem_Group_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                bc.Close();
                                            }
                                        }
                                        cmd1.CommandTimeout = 60;
                                        // The server row is matched on MenuGroupID plus BranchId,
                                        // so the same MenuGroupID from different branches stays
                                        // separate.
                                        strsql = "UPDATE d1 SET " + strMenuItem_Group_Master2 + " FROM MenuItem_Group_Master d1 INNER JOIN Z_Temp_MenuItem_Group_Master d2 ON d1.MenuGroupID=d2.MenuGroupID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                        cmd1.CommandText = strsql;
                                        intCount = intCount + cmd1.ExecuteNonQuery();
                                        strsql = " INSERT INTO MenuItem_Group_Master (" + strMenuItem_Group_Master1 + ")";
                                        strsql = strsql + " SELECT " + strMenuItem_Group_Master1;
                                        // The NOT EXISTS uses the same two-column key as the
                                        // UPDATE join, so a row counted by the UPDATE is never
                                        // inserted again.
                                        strsql = strsql + " FROM Z_Temp_MenuItem_Group_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MenuGroupID,BranchId FROM MenuItem_Group_Master tbl WHERE tbl.MenuGroupID=tb.MenuGroupID AND tbl.BranchId=tb.BranchId)";
                                        cmd1.CommandText = strsql;
                                        intCount = intCount + cmd1.ExecuteNonQuery();
                                        strsql = " ;DELETE FROM Z_Temp_MenuItem_Group_Master WHERE BranchId=@BranchId";
                                        cmd1.CommandText = strsql;
                                        cmd1.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        cn.write_Log("MenuItem_Group_Master", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        conn1.Close();
                                    }
                                }
                                // Example: if the INSERT inserts 1 row, intCount=1 >= 1 and the
                                // local row is marked. If both statements threw before counting,
                                // intCount=0 and the row waits for a later tick.
                                if (intCount >= ds.Tables[0].Rows.Count)
                                {
                                    // Repeats the staging copy locally so the join below can find
                                    // the source row by MenuGroupID and BranchId.
                                    using (conn1 = new SqlConnection(cn.getConnection()))
                                    using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                    {
                                        try
                                        {
                                            conn1.Open();
                                            cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                            cmd1.CommandText = "DELETE FROM Z_Temp_MenuItem_Group_Master WHERE BranchId=@BranchId";
                                            cmd1.ExecuteNonQuery();
                                            using (SqlBulkCopy bc = new SqlBulkCopy(conn1))
                                            {
                                                try
                                                {
                                                    bc.BulkCopyTimeout = 60000;
                                                    bc.DestinationTableName = "Z_Temp_MenuItem_Group_Master";
                                                    bc.WriteToServer(ds.Tables[0]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("MenuItem_Group_Master", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    bc.Close();
                                                }
                                            }
                                            cmd1.CommandTimeout = 60000;
                                            // This local UPDATE joins on MenuGroupID and BranchId,
                                            // with no @BranchId filter. It sets ServerUpdate1=1 on
                                            // whatever the staging table holds after the earlier
                                            // DELETE.
                                            strsql = "UPDATE d1 SET ServerUpdate1=1 FROM MenuItem_Group_Master d1 INNER JOIN Z_Temp_MenuItem_Group_Master d2 ON d1.MenuGroupID=d2.MenuGroupID AND d1.BranchId=d2.BranchId;";
                                            strsql = strsql + " ;DELETE FROM Z_Temp_MenuItem_Group_Master WHERE BranchId=@BranchId";
                                            cmd1.CommandText = strsql;
                                            cmd1.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("MenuItem_Group_Master", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            conn1.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strsql = null;
                // Reached on the normal path, including when no pending row was found.
                tmrMenuItem_Group_Master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Also re-enables the timer, so a logged error does not stop future uploads of
                // this table.
                cn.write_Log("MenuItem_Group_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMenuItem_Group_Master.Enabled = true;
            }
            #endregion
        }
        #endregion
        #region "tmrMenuItem_Group_Setting"
        /// <summary>
        /// Fills strMenuItem_Group_Setting1 and strMenuItem_Group_Setting2 from
        /// Set_XMLdata1_TypeIUD for use by tmrMenuItem_Group_Setting_Tick.
        /// </summary>
        private void tmrMenuItem_Group_Setting_Get()
        {
            #region "Functionality to get records from Server"
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            {
                using (SqlDataAdapter ad = new SqlDataAdapter())
                {
                    using (DataSet ds = new DataSet())
                    {
                        // Same procedure as the other _Get methods, with the table name
                        // MenuItem_Group_Setting.
                        string strsql = "EXEC Set_XMLdata1_TypeIUD 'MenuItem_Group_Setting'";
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                        conn.Open();
                        cmd.CommandText = strsql;
                        cmd.Connection = conn;
                        ad.SelectCommand = cmd;
                        ad.Fill(ds);
                        conn.Close();
                        if (ds.Tables.Count > 0)
                        {
                            // Column list for MenuItem_Group_Setting, used in the SELECT and the
                            // INSERT and so also fixing the bulk-copy column order.
                            strMenuItem_Group_Setting1 = ds.Tables[0].Rows[0][0].ToString();
                            strMenuItem_Group_Setting2 = ds.Tables[1].Rows[0][0].ToString();
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Send-then-mark cycle for MenuItem_Group_Setting, keyed on Menu_GroupId and BranchId,
        /// logging under "MenuItem_Group_Setting".
        /// </summary>
        private void tmrMenuItem_Group_Setting_Tick(object sender, EventArgs e)
        {            
            #region "Sender to Server"
            try
            {
                tmrMenuItem_Group_Setting.Enabled = false;
                int intCount = 0;
                string strsql = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ad = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Picks the lowest pending Menu_GroupId for the branch. A row is sent
                            // on each tick until it is marked locally.
                            strsql = "SELECT TOP 1 " + strMenuItem_Group_Setting1 + " FROM MenuItem_Group_Setting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Menu_GroupId";
                            if (conn.State == ConnectionState.Open)
                                conn.Close();
                            conn.Open();
                            cmd.CommandText = strsql;
                            cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                            cmd.Connection = conn;
                            ad.SelectCommand = cmd;
                            ad.Fill(ds);
                            conn.Close();
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                SqlConnection conn1;
                                using (conn1 = new SqlConnection(cn.getConnectionServerUpload()))
                                using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                {
                                    try
                                    {
                                        conn1.Open();
                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmd1.CommandText = "DELETE FROM Z_Temp_MenuItem_Group_Setting WHERE BranchId=@BranchId";
                                        cmd1.ExecuteNonQuery();
                                        using (SqlBulkCopy bc = new SqlBulkCopy(conn1))
                                        {
                                            try
                                            {
                                                bc.BulkCopyTimeout = 60000;
                                                bc.DestinationTableName = "Z_Temp_MenuItem_Group_Setting";
                                                bc.WriteToServer(ds.Tables[0]);
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("MenuItem_Group_Setting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                bc.Close();
                                            }
                                        }
                                        cmd1.CommandTimeout = 60;
                                        // Applies strMenuItem_Group_Setting2 to the server row
                                        // that matches on Menu_GroupId and BranchId. The affected
                                        // count goes into intCount.
                                        strsql = "UPDATE d1 SET " + strMenuItem_Group_Setting2 + " FROM MenuItem_Group_Setting d1 INNER JOIN Z_Temp_MenuItem_Group_Setting d2 ON d1.Menu_GroupId=d2.Menu_GroupId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                        cmd1.CommandText = strsql;
                                        intCount = intCount + cmd1.ExecuteNonQuery();
                                        strsql = " INSERT INTO MenuItem_Group_Setting (" + strMenuItem_Group_Setting1 + ")";
                                        strsql = strsql + " SELECT " + strMenuItem_Group_Setting1;
                                        // Adds the staged row only when no server row has the same
                                        // Menu_GroupId and BranchId.
                                        strsql = strsql + " FROM Z_Temp_MenuItem_Group_Setting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Menu_GroupId,BranchId FROM MenuItem_Group_Setting tbl WHERE tbl.Menu_GroupId=tb.Menu_GroupId AND tbl.BranchId=tb.BranchId)";
                                        cmd1.CommandText = strsql;
                                        intCount = intCount + cmd1.ExecuteNonQuery();
                                        strsql = " ;DELETE FROM Z_Temp_MenuItem_Group_Setting WHERE BranchId=@BranchId";
                                        cmd1.CommandText = strsql;
                                        cmd1.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        cn.write_Log("MenuItem_Group_Setting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        conn1.Close();
                                    }
                                }
                                // The local mark happens only when the server UPDATE plus INSERT
                                // affected at least as many rows as were read, which is one here.
                                if (intCount >= ds.Tables[0].Rows.Count)
                                {
                                    using (conn1 = new SqlConnection(cn.getConnection()))
                                    using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                    {
                                        try
                                        {
                                            conn1.Open();
                                            cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                            cmd1.CommandText = "DELETE FROM Z_Temp_MenuItem_Group_Setting WHERE BranchId=@BranchId";
                                            cmd1.ExecuteNonQuery();
                                            using (SqlBulkCopy bc = new SqlBulkCopy(conn1))
                                            {
                                                try
                                                {
                                                    bc.BulkCopyTimeout = 60000;
                                                    bc.DestinationTableName = "Z_Temp_MenuItem_Group_Setting";
                                                    bc.WriteToServer(ds.Tables[0]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("MenuItem_Group_Setting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    bc.Close();
                                                }
                                            }
                                            cmd1.CommandTimeout = 60000;
                                            // Marks the matched local MenuItem_Group_Setting row
                                            // as sent and then clears the local staging rows for
                                            // this branch.
                                            strsql = "UPDATE d1 SET ServerUpdate1=1 FROM MenuItem_Group_Setting d1 INNER JOIN Z_Temp_MenuItem_Group_Setting d2 ON d1.Menu_GroupId=d2.Menu_GroupId AND d1.BranchId=d2.BranchId;";
                                            strsql = strsql + " ;DELETE FROM Z_Temp_MenuItem_Group_Setting WHERE BranchId=@BranchId";
                                            cmd1.CommandText = strsql;
                                            cmd1.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("MenuItem_Group_Setting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            conn1.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strsql = null;
                tmrMenuItem_Group_Setting.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("MenuItem_Group_Setting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // The timer is switched back on even after an unexpected error, so the table is
                // retried on the next tick.
                tmrMenuItem_Group_Setting.Enabled = true;
            }
            #endregion
        }
        #endregion
        #region "tmrMenuItemMaster"
        /// <summary>
        /// Fills strMenuItemMaster1 and strMenuItemMaster2 from Set_XMLdata1_TypeIUD for use by
        /// tmrMenuItemMaster_Tick.
        /// </summary>
        private void tmrMenuItemMaster_Get()
        {
            #region "Functionality to get records from Server"
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            {
                using (SqlDataAdapter ad = new SqlDataAdapter())
                {
                    using (DataSet ds = new DataSet())
                    {
                        // The table name MenuItemMaster selects which column list and SET clause
                        // the procedure returns.
                        string strsql = "EXEC Set_XMLdata1_TypeIUD 'MenuItemMaster'";
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                        conn.Open();
                        cmd.CommandText = strsql;
                        cmd.Connection = conn;
                        ad.SelectCommand = cmd;
                        ad.Fill(ds);
                        conn.Close();
                        if (ds.Tables.Count > 0)
                        {
                            // Column list for MenuItemMaster. It must include ItemId and BranchId,
                            // because the server and local joins and the NOT EXISTS check read
                            // them from the staged row.
                            strMenuItemMaster1 = ds.Tables[0].Rows[0][0].ToString();
                            strMenuItemMaster2 = ds.Tables[1].Rows[0][0].ToString();
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Send-then-mark cycle for MenuItemMaster, keyed on ItemId and BranchId, logging under
        /// "MenuItemMaster".
        /// </summary>
        private void tmrMenuItemMaster_Tick(object sender, EventArgs e)
        {            
            #region "Sender to Server"
            try
            {
                tmrMenuItemMaster.Enabled = false;
                int intCount = 0;
                string strsql = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ad = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // One pending item per tick, lowest ItemId first, limited to the
                            // current branch.
                            strsql = "SELECT TOP 1 " + strMenuItemMaster1 + " FROM MenuItemMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ItemId";
                            if (conn.State == ConnectionState.Open)
                                conn.Close();
                            conn.Open();
                            cmd.CommandText = strsql;
                            cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                            cmd.Connection = conn;
                            ad.SelectCommand = cmd;
                            ad.Fill(ds);
                            conn.Close();
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                SqlConnection conn1;
                                using (conn1 = new SqlConnection(cn.getConnectionServerUpload()))
                                using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                {
                                    try
                                    {
                                        conn1.Open();
                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                        cmd1.CommandText = "DELETE FROM Z_Temp_MenuItemMaster WHERE BranchId=@BranchId";
                                        cmd1.ExecuteNonQuery();
                                        using (SqlBulkCopy bc = new SqlBulkCopy(conn1))
                                        {
                                            try
                                            {
                                                bc.BulkCopyTimeout = 60000;
                                                bc.DestinationTableName = "Z_Temp_MenuItemMaster";
                                                bc.WriteToServer(ds.Tables[0]);
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("MenuItemMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                bc.Close();
                                            }
                                        }
                                        cmd1.CommandTimeout = 60;
                                        // Updates the server item that matches on ItemId and
                                        // BranchId, using the SET clause from strMenuItemMaster2.
                                        strsql = "UPDATE d1 SET " + strMenuItemMaster2 + " FROM MenuItemMaster d1 INNER JOIN Z_Temp_MenuItemMaster d2 ON d1.ItemId=d2.ItemId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                        cmd1.CommandText = strsql;
                                        intCount = intCount + cmd1.ExecuteNonQuery();
                                        strsql = " INSERT INTO MenuItemMaster (" + strMenuItemMaster1 + ")";
                                        strsql = strsql + " SELECT " + strMenuItemMaster1;
                                        // Inserts the staged item only if the server has no row
                                        // with that ItemId and BranchId. Each row is therefore
                                        // either updated or inserted.
                                        strsql = strsql + " FROM Z_Temp_MenuItemMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ItemId,BranchId FROM MenuItemMaster tbl WHERE tbl.ItemId=tb.ItemId AND tbl.BranchId=tb.BranchId)";
                                        cmd1.CommandText = strsql;
                                        intCount = intCount + cmd1.ExecuteNonQuery();
                                        strsql = " ;DELETE FROM Z_Temp_MenuItemMaster WHERE BranchId=@BranchId";
                                        cmd1.CommandText = strsql;
                                        cmd1.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        cn.write_Log("MenuItemMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        conn1.Close();
                                    }
                                }
                                // Example: a row that exists on the server gives UPDATE 1 and
                                // INSERT 0, so intCount=1 >= 1 and the local item is marked as
                                // sent.
                                if (intCount >= ds.Tables[0].Rows.Count)
                                {
                                    using (conn1 = new SqlConnection(cn.getConnection()))
                                    using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                    {
                                        try
                                        {
                                            conn1.Open();
                                            cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                            cmd1.CommandText = "DELETE FROM Z_Temp_MenuItemMaster WHERE BranchId=@BranchId";
                                            cmd1.ExecuteNonQuery();
                                            using (SqlBulkCopy bc = new SqlBulkCopy(conn1))
                                            {
                                                try
                                                {
                                                    bc.BulkCopyTimeout = 60000;
                                                    bc.DestinationTableName = "Z_Temp_MenuItemMaster";
                                                    bc.WriteToServer(ds.Tables[0]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("MenuItemMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    bc.Close();
                                                }
                                            }
                                            cmd1.CommandTimeout = 60000;
                                            // Marks the local MenuItemMaster row that matches on
                                            // ItemId and BranchId, then removes this branch's
                                            // local staging rows in the same batch.
                                            strsql = "UPDATE d1 SET ServerUpdate1=1 FROM MenuItemMaster d1 INNER JOIN Z_Temp_MenuItemMaster d2 ON d1.ItemId=d2.ItemId AND d1.BranchId=d2.BranchId;";
                                            strsql = strsql + " ;DELETE FROM Z_Temp_MenuItemMaster WHERE BranchId=@BranchId";
                                            cmd1.CommandText = strsql;
                                            cmd1.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("MenuItemMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            conn1.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strsql = null;
                tmrMenuItemMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("MenuItemMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Logs step "5" and turns the timer back on, so errors do not stop later sends.
                tmrMenuItemMaster.Enabled = true;
            }
            #endregion
        }
        #endregion
        #region "tmrMenuItemMasterLog"
        /// <summary>
        /// Fills strMenuItemMasterLog1 and strMenuItemMasterLog2 from Set_XMLdata1_TypeIUD, the
        /// same way as the other _Get methods.
        /// </summary>
        private void tmrMenuItemMasterLog_Get()
        {
            #region "Functionality to get records from Server"
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            using (SqlCommand cmd = new SqlCommand())
            {
                using (SqlDataAdapter ad = new SqlDataAdapter())
                {
                    using (DataSet ds = new DataSet())
                    {
                        // Requests the column list and SET clause for the MenuItemMasterLog table.
                        string strsql = "EXEC Set_XMLdata1_TypeIUD 'MenuItemMasterLog'";
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                        conn.Open();
                        cmd.CommandText = strsql;
                        cmd.Connection = conn;
                        ad.SelectCommand = cmd;
                        ad.Fill(ds);
                        conn.Close();
                        if (ds.Tables.Count > 0)
                        {
                            // First result set, first cell: the column list for MenuItemMasterLog.
                            strMenuItemMasterLog1 = ds.Tables[0].Rows[0][0].ToString();
                            // Second result set, first cell: the SET clause for MenuItemMasterLog.
                            strMenuItemMasterLog2 = ds.Tables[1].Rows[0][0].ToString();
                        }
                    }
                }
            }
            #endregion
        }
        #endregion
        #endregion
        #endregion
    }
}
