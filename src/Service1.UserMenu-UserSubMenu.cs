/*
 * Moves pending rows of the UserMenu, UserRights, UserRightsForm and UserRole_Master tables from
 * the local database to an upload server, one row per timer tick. Each tick handler stops its own
 * timer and reads the lowest-keyed row for the current branch whose ServerUpdate1 is 0. It
 * bulk-copies that row into a branch-scoped staging table on the upload server, then updates the
 * matching server row or inserts it if absent. When those two statements together affect at least
 * as many rows as were read, the row is staged again locally and flagged ServerUpdate1=1, so later
 * ticks move on to the next row. Each table's column list and SET clause come from the
 * Set_XMLdata1_TypeIUD procedure, as the _Get methods load them, and every stage logs its errors
 * through cn.write_Log with a code from 1 to 5.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Timers;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Syncs UserMenu rows, matched on MenuId and BranchId. strUserMenu1 serves as the column
        /// list for both the SELECT and the server INSERT, and strUserMenu2 as the SET clause of
        /// the server UPDATE. Both must already hold valid SQL fragments when the tick fires.
        /// </summary>
        private void tmrUserMenu_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off first stops a second tick from starting while this one is
                // still working against two databases. Both the normal path and the outer catch
                // switch it back on.
                tmrUserMenu.Enabled = false;

                // iCur adds up the rows affected on the upload server by the UPDATE and the
                // INSERT. Only this count decides whether the local row is flagged as sent, so a
                // failure before either statement leaves it at 0.
                int iCur = 0;
                // query is reused for every statement in turn, so at any point it holds whichever
                // SQL text was built last.
                string query = "";
                using (System.Data.SqlClient.SqlConnection cn1 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter da_sel = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds_sel = new System.Data.DataSet())
                            {
                                // TOP 1 with ORDER BY MenuId sends only the pending row with the
                                // lowest MenuId for this branch. For example, pending MenuIds 4, 7
                                // and 9 go out on three successive ticks, each moving on only
                                // after the previous row was flagged. The column list is spliced
                                // directly into the text, so its columns must exist on UserMenu.
                                query = "SELECT TOP 1 " + strUserMenu1 + " FROM UserMenu WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY MenuId";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cmd.CommandText = query;
                                cmd.Connection = cn1;
                                // @BranchId limits the read to PageBase.BranchId. The same value
                                // scopes every staging-table delete below, so branches sharing a
                                // staging table do not clear each other's rows.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da_sel.SelectCommand = cmd;
                                // DataAdapter.Fill leaves a connection open if it was already open
                                // when Fill started, which is why the connection is closed
                                // explicitly on the next line.
                                da_sel.Fill(ds_sel);
                                cn1.Close();
                                // If no pending row was found, nothing else runs this tick;
                                // control falls through to re-enabling the timer.
                                if (ds_sel.Tables.Count > 0 && ds_sel.Tables[0].Rows.Count > 0)
                                {
                                    // This connection goes to the upload server through
                                    // getConnectionServerUpload. Its failures are caught and
                                    // logged here, so control still reaches the local flagging
                                    // check, which then decides from iCur alone.
                                    using (System.Data.SqlClient.SqlConnection cn2 = new System.Data.SqlClient.SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        try
                                        {
                                            // The command is built with the SELECT text, but
                                            // CommandText is replaced before every execution. Its
                                            // @BranchId parameter stays attached and is used by
                                            // each later statement on this connection.
                                            using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand(query, cn2))
                                            {
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cn2.Open();
                                                // Clearing this branch's staging rows first ensures
                                                // the staging table holds only the row read this
                                                // tick when the UPDATE and INSERT join against it.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_UserMenu WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();
                                                // With no ColumnMappings set, SqlBulkCopy matches
                                                // source and destination columns by position.
                                                // Z_Temp_UserMenu's column order therefore has to
                                                // line up with the order of the columns in
                                                // strUserMenu1.
                                                using (System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is measured in seconds.
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_UserMenu";
                                                        bulkcopy.WriteToServer(ds_sel.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed bulk copy is logged as stage 1 and not
                                                        // rethrown, so the UPDATE and INSERT still run. If
                                                        // nothing reached the staging table, both affect 0
                                                        // rows, iCur stays 0, and the row is picked up again
                                                        // on the next tick.
                                                        cn.write_Log("UserMenu", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }
                                                // CommandTimeout is also in seconds and applies to
                                                // each of the following statements on this command.
                                                cmd1.CommandTimeout = 60;
                                                // Overwrites the server copy of every staged row
                                                // that already exists there, matched on MenuId and
                                                // BranchId, using the SET clause from strUserMenu2.
                                                // The WHERE keeps other branches' staged rows out of
                                                // the join.
                                                query = "UPDATE d1 SET " + strUserMenu2 + " FROM UserMenu d1 INNER JOIN Z_Temp_UserMenu d2 " +
                                                    "ON d1.MenuId=d2.MenuId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = query; iCur += cmd1.ExecuteNonQuery();
                                                // Inserts staged rows whose MenuId and BranchId pair
                                                // is not yet on the server. Because the UPDATE runs
                                                // before the INSERT, a row is counted once by one
                                                // statement or the other. An existing row gives 1 +
                                                // 0 and a new row gives 0 + 1, so iCur ends at 1
                                                // either way.
                                                query = " INSERT INTO UserMenu (" + strUserMenu1 + ")"; ;
                                                query += " SELECT " + strUserMenu1;
                                                query += " FROM Z_Temp_UserMenu tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MenuId,BranchId FROM UserMenu tbl WHERE tbl.MenuId=tb.MenuId AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = query; iCur += cmd1.ExecuteNonQuery();
                                                // Removes this branch's staging rows once they are
                                                // merged, leaving the server staging table empty for
                                                // the next tick. Its row count is deliberately kept
                                                // out of iCur.
                                                query = " ;DELETE FROM Z_Temp_UserMenu WHERE BranchId=@BranchId";
                                                cmd1.CommandText = query; cmd1.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure on the upload side, such as a refused
                                            // connection or a failed UPDATE or INSERT, is logged
                                            // as stage 2. iCur keeps whatever was added before the
                                            // failure.
                                            cn.write_Log("UserMenu", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            cn2.Close();
                                        }
                                    }
                                    // With a single row read, Rows.Count is 1. The row is flagged
                                    // only if the server UPDATE or INSERT reported at least one
                                    // affected row; otherwise it keeps ServerUpdate1=0 and is read
                                    // again on the next tick.
                                    if (iCur >= ds_sel.Tables[0].Rows.Count)
                                    {
                                        // Flagging happens in the local database on a fresh
                                        // connection. The same row is staged into the local
                                        // Z_Temp_UserMenu so the flagging UPDATE can join on its
                                        // key.
                                        using (System.Data.SqlClient.SqlConnection cn3 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                                        {
                                            try
                                            {
                                                using (System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand(query, cn3))
                                                {
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cn3.Open();
                                                    // Clears the branch's rows in the local staging
                                                    // table so the join below sees only the row just
                                                    // sent.
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_UserMenu WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();
                                                    // The local staging table is filled by position as
                                                    // well, so its column order must match strUserMenu1
                                                    // too.
                                                    using (System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy(cn3))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_UserMenu";
                                                            bulkcopy.WriteToServer(ds_sel.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A local bulk copy failure is logged as stage 3.
                                                            // The flagging UPDATE then finds no staged row and
                                                            // the source row stays pending.
                                                            cn.write_Log("UserMenu", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }
                                                    cmd2.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the local rows matching
                                                    // the staged MenuId and BranchId, then clears the
                                                    // branch's staging rows, both in one batch. Once
                                                    // flagged, the row no longer meets the next tick's
                                                    // ServerUpdate1=0 filter.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM UserMenu d1 INNER JOIN Z_Temp_UserMenu d2 " +
                                                        "ON d1.MenuId=d2.MenuId AND d1.BranchId=d2.BranchId;";
                                                    query += " ;DELETE FROM Z_Temp_UserMenu WHERE BranchId=@BranchId";
                                                    cmd2.CommandText = query;
                                                    cmd2.ExecuteNonQuery();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Failures while flagging are logged as stage 4. The
                                                // server already holds the row, so the next tick
                                                // sends it again and the UPDATE simply rewrites it.
                                                cn.write_Log("UserMenu", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn3.Close();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                query = null;

                tmrUserMenu.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 catches anything outside the inner handlers, such as a failure of the
                // local SELECT. The timer is switched back on here so one error does not stop the
                // sync for good.
                cn.write_Log("UserMenu", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrUserMenu.Enabled = true;
            }
        }

        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'UserRights'. The first cell of its first result table
        /// goes into strUserRights1, the column list the UserRights tick selects and inserts. The
        /// first cell of its second result table goes into strUserRights2, the SET clause of that
        /// tick's UPDATE. The procedure therefore has to return two tables, each with at least one
        /// row. If it returns no tables, both fields keep their earlier values. Nothing is caught
        /// here, so errors reach the caller.
        /// </summary>
        void tmrUserRights_Get()
        {
            using (System.Data.SqlClient.SqlConnection cn1 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter da_sel = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds_sel = new System.Data.DataSet())
                            {
                                string query = "EXEC Set_XMLdata1_TypeIUD 'UserRights'";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cmd.CommandText = query;
                                cmd.Connection = cn1;
                                da_sel.SelectCommand = cmd;
                                // The procedure call returns its results as tables that Fill loads
                                // into ds_sel in order.
                                da_sel.Fill(ds_sel);
                                cn1.Close();
                                if (ds_sel.Tables.Count > 0)
                                {
                                    strUserRights1 = ds_sel.Tables[0].Rows[0][0].ToString();
                                    strUserRights2 = ds_sel.Tables[1].Rows[0][0].ToString();
                                }
                            }
                        }
                    }
                }
        }
        /// <summary>
        /// Applies the same server merge and local flagging as the UserMenu tick to UserRights,
        /// matching rows on URId and BranchId. It uses strUserRights1 and strUserRights2, and its
        /// log entries are tagged "UserRights" with the same stage codes.
        /// </summary>
        private void tmrUserRights_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrUserRights.Enabled = false;

                int iCur = 0;
                string query = "";
                using (System.Data.SqlClient.SqlConnection cn1 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter da_sel = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds_sel = new System.Data.DataSet())
                            {
                                // Picks the pending UserRights row with the lowest URId for this
                                // branch, so rows go out one per tick in URId order.
                                query = "SELECT TOP 1 " + strUserRights1 + " FROM UserRights WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY URId";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cmd.CommandText = query;
                                cmd.Connection = cn1;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da_sel.SelectCommand = cmd;
                                da_sel.Fill(ds_sel);
                                cn1.Close();
                                if (ds_sel.Tables.Count > 0 && ds_sel.Tables[0].Rows.Count > 0)
                                {
                                    using (System.Data.SqlClient.SqlConnection cn2 = new System.Data.SqlClient.SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        try
                                        {
                                            using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand(query, cn2))
                                            {
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cn2.Open();
                                                // Empties this branch's server staging rows so only
                                                // the row read this tick is merged.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_UserRights WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();
                                                using (System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_UserRights";
                                                        // The positional column match means
                                                        // Z_Temp_UserRights has to follow the column order
                                                        // of strUserRights1.
                                                        bulkcopy.WriteToServer(ds_sel.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("UserRights", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }
                                                cmd1.CommandTimeout = 60;
                                                // Updates the existing server rows that share URId
                                                // and BranchId with the staged row, adding the
                                                // affected count to iCur.
                                                query = "UPDATE d1 SET " + strUserRights2 + " FROM UserRights d1 INNER JOIN Z_Temp_UserRights d2 " +
                                                    "ON d1.URId=d2.URId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = query; iCur += cmd1.ExecuteNonQuery();
                                                // Adds the staged row on the server only when no
                                                // UserRights row with the same URId and BranchId
                                                // exists, so together with the UPDATE it contributes
                                                // 1 to iCur.
                                                query = " INSERT INTO UserRights (" + strUserRights1 + ")"; ;
                                                query += " SELECT " + strUserRights1;
                                                query += " FROM Z_Temp_UserRights tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT URId,BranchId FROM UserRights tbl WHERE tbl.URId=tb.URId AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = query; iCur += cmd1.ExecuteNonQuery();
                                                query = " ;DELETE FROM Z_Temp_UserRights WHERE BranchId=@BranchId";
                                                cmd1.CommandText = query; cmd1.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("UserRights", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            cn2.Close();
                                        }
                                    }
                                    // Same rule as for UserMenu: one row read, so at least one
                                    // affected row on the server is needed before the local row is
                                    // flagged.
                                    if (iCur >= ds_sel.Tables[0].Rows.Count)
                                    {
                                        using (System.Data.SqlClient.SqlConnection cn3 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                                        {
                                            try
                                            {
                                                using (System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand(query, cn3))
                                                {
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cn3.Open();
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_UserRights WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();
                                                    using (System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy(cn3))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_UserRights";
                                                            bulkcopy.WriteToServer(ds_sel.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("UserRights", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }
                                                    cmd2.CommandTimeout = 60000;
                                                    // Flags the local UserRights row that matches the
                                                    // staged URId and BranchId as sent, then empties the
                                                    // local staging rows for the branch.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM UserRights d1 INNER JOIN Z_Temp_UserRights d2 " +
                                                        "ON d1.URId=d2.URId AND d1.BranchId=d2.BranchId;";
                                                    query += " ;DELETE FROM Z_Temp_UserRights WHERE BranchId=@BranchId";
                                                    cmd2.CommandText = query;
                                                    cmd2.ExecuteNonQuery();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("UserRights", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn3.Close();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                query = null;

                tmrUserRights.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs stage 5 for UserRights and turns the timer back on so the next interval
                // retries.
                cn.write_Log("UserRights", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrUserRights.Enabled = true;
            }
        }

        /// <summary>
        /// Loads strUserRightsForm1, the column list, and strUserRightsForm2, the SET clause, from
        /// the first cell of the procedure's first and second result tables for 'UserRightsForm'.
        /// The same two-table requirement applies as for the other loaders.
        /// </summary>
        void tmrUserRightsForm_Get()
        {
            using (System.Data.SqlClient.SqlConnection cn1 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter da_sel = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet ds_sel = new System.Data.DataSet())
                        {
                            string query = "EXEC Set_XMLdata1_TypeIUD 'UserRightsForm'";
                            if (cn1.State == ConnectionState.Open) cn1.Close();
                            cn1.Open();
                            cmd.CommandText = query;
                            cmd.Connection = cn1;
                            da_sel.SelectCommand = cmd;
                            da_sel.Fill(ds_sel);
                            cn1.Close();
                            if (ds_sel.Tables.Count > 0)
                            {
                                strUserRightsForm1 = ds_sel.Tables[0].Rows[0][0].ToString();
                                strUserRightsForm2 = ds_sel.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same merge and flagging to UserRightsForm. Like UserRights, it matches rows
        /// on URId and BranchId, here in the UserRightsForm table and its Z_Temp_UserRightsForm
        /// staging table.
        /// </summary>
        private void tmrUserRightsForm_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrUserRightsForm.Enabled = false;

                int iCur = 0;
                string query = "";
                using (System.Data.SqlClient.SqlConnection cn1 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter da_sel = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds_sel = new System.Data.DataSet())
                            {
                                // Selects one pending UserRightsForm row for the branch, lowest
                                // URId first, using the column list from strUserRightsForm1.
                                query = "SELECT TOP 1 " + strUserRightsForm1 + " FROM UserRightsForm WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY URId";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cmd.CommandText = query;
                                cmd.Connection = cn1;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da_sel.SelectCommand = cmd;
                                da_sel.Fill(ds_sel);
                                cn1.Close();
                                if (ds_sel.Tables.Count > 0 && ds_sel.Tables[0].Rows.Count > 0)
                                {
                                    using (System.Data.SqlClient.SqlConnection cn2 = new System.Data.SqlClient.SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        try
                                        {
                                            using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand(query, cn2))
                                            {
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cn2.Open();
                                                // Resets the branch's rows in the server staging
                                                // table before the new row is copied in.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_UserRightsForm WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();
                                                using (System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_UserRightsForm";
                                                        // Positional copy, so Z_Temp_UserRightsForm must
                                                        // follow the column order of strUserRightsForm1.
                                                        bulkcopy.WriteToServer(ds_sel.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("UserRightsForm", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }
                                                cmd1.CommandTimeout = 60;
                                                // The server UPDATE uses the SET clause from
                                                // strUserRightsForm2, restricted to staged rows of
                                                // this branch.
                                                query = "UPDATE d1 SET " + strUserRightsForm2 + " FROM UserRightsForm d1 INNER JOIN Z_Temp_UserRightsForm d2 " +
                                                    "ON d1.URId=d2.URId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = query; iCur += cmd1.ExecuteNonQuery();
                                                // Inserts the staged row when its URId and BranchId
                                                // pair is missing from the server's UserRightsForm.
                                                // The UPDATE and INSERT together give iCur its
                                                // count.
                                                query = " INSERT INTO UserRightsForm (" + strUserRightsForm1 + ")"; ;
                                                query += " SELECT " + strUserRightsForm1;
                                                query += " FROM Z_Temp_UserRightsForm tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT URId,BranchId FROM UserRightsForm tbl WHERE tbl.URId=tb.URId AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = query; iCur += cmd1.ExecuteNonQuery();
                                                query = " ;DELETE FROM Z_Temp_UserRightsForm WHERE BranchId=@BranchId";
                                                cmd1.CommandText = query; cmd1.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("UserRightsForm", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            cn2.Close();
                                        }
                                    }
                                    // Proceeds to local flagging only when the server side
                                    // reported at least one affected row for the single row read.
                                    if (iCur >= ds_sel.Tables[0].Rows.Count)
                                    {
                                        using (System.Data.SqlClient.SqlConnection cn3 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                                        {
                                            try
                                            {
                                                using (System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand(query, cn3))
                                                {
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cn3.Open();
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_UserRightsForm WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();
                                                    using (System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy(cn3))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_UserRightsForm";
                                                            // Restages the row locally so the flagging join can
                                                            // find it by key.
                                                            bulkcopy.WriteToServer(ds_sel.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("UserRightsForm", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }
                                                    cmd2.CommandTimeout = 60000;
                                                    // Marks the matching local UserRightsForm row with
                                                    // ServerUpdate1=1 and clears the branch's local
                                                    // staging rows.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM UserRightsForm d1 INNER JOIN Z_Temp_UserRightsForm d2 " +
                                                        "ON d1.URId=d2.URId AND d1.BranchId=d2.BranchId;";
                                                    query += " ;DELETE FROM Z_Temp_UserRightsForm WHERE BranchId=@BranchId";
                                                    cmd2.CommandText = query;
                                                    cmd2.ExecuteNonQuery();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("UserRightsForm", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn3.Close();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                query = null;

                tmrUserRightsForm.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs stage 5 for UserRightsForm and re-enables the timer.
                cn.write_Log("UserRightsForm", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrUserRightsForm.Enabled = true;
            }
        }

        /// <summary>
        /// Loads strUserRole_Master1 and strUserRole_Master2 from the first cell of the first and
        /// second result tables that Set_XMLdata1_TypeIUD returns for 'UserRole_Master'. These are
        /// the column list and SET clause the UserRole_Master tick uses.
        /// </summary>
        void tmrUserRole_Master_Get()
        {
            using (System.Data.SqlClient.SqlConnection cn1 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter da_sel = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet ds_sel = new System.Data.DataSet())
                        {
                            string query = "EXEC Set_XMLdata1_TypeIUD 'UserRole_Master'";
                            if (cn1.State == ConnectionState.Open) cn1.Close();
                            cn1.Open();
                            cmd.CommandText = query;
                            cmd.Connection = cn1;
                            da_sel.SelectCommand = cmd;
                            da_sel.Fill(ds_sel);
                            cn1.Close();
                            if (ds_sel.Tables.Count > 0)
                            {
                                strUserRole_Master1 = ds_sel.Tables[0].Rows[0][0].ToString();
                                strUserRole_Master2 = ds_sel.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same merge and flagging to UserRole_Master, matching rows on RoleId and
        /// BranchId, with staging table Z_Temp_UserRole_Master and log tag "UserRole_Master".
        /// </summary>
        private void tmrUserRole_Master_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrUserRole_Master.Enabled = false;

                int iCur = 0;
                string query = "";
                using (System.Data.SqlClient.SqlConnection cn1 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter da_sel = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds_sel = new System.Data.DataSet())
                            {
                                // Takes the pending role row with the lowest RoleId for this
                                // branch.
                                query = "SELECT TOP 1 " + strUserRole_Master1 + " FROM UserRole_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RoleId";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cmd.CommandText = query;
                                cmd.Connection = cn1;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da_sel.SelectCommand = cmd;
                                da_sel.Fill(ds_sel);
                                cn1.Close();
                                if (ds_sel.Tables.Count>0 && ds_sel.Tables[0].Rows.Count > 0)
                                {
                                    using (System.Data.SqlClient.SqlConnection cn2 = new System.Data.SqlClient.SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        try
                                        {
                                            using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand(query, cn2))
                                            {
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cn2.Open();
                                                // Clears this branch's rows from the server staging
                                                // table first, so the merge sees only the current
                                                // row.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_UserRole_Master WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();
                                                using (System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_UserRole_Master";
                                                        // Copies by column position, so
                                                        // Z_Temp_UserRole_Master has to match the order of
                                                        // strUserRole_Master1.
                                                        bulkcopy.WriteToServer(ds_sel.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("UserRole_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }
                                                cmd1.CommandTimeout = 60;
                                                // Updates the server role row that shares RoleId and
                                                // BranchId with the staged row, using
                                                // strUserRole_Master2 as the SET clause.
                                                query = "UPDATE d1 SET " + strUserRole_Master2 + " FROM UserRole_Master d1 INNER JOIN Z_Temp_UserRole_Master d2 " +
                                                    "ON d1.RoleId=d2.RoleId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = query; iCur += cmd1.ExecuteNonQuery();
                                                query = " INSERT INTO UserRole_Master (" + strUserRole_Master1 + ")"; ;
                                                query += " SELECT " + strUserRole_Master1;
                                                // Inserts the staged role only when no server row
                                                // has the same RoleId and BranchId, so each staged
                                                // row adds at most one to iCur through either
                                                // statement.
                                                query += " FROM Z_Temp_UserRole_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoleId,BranchId FROM UserRole_Master tbl WHERE tbl.RoleId=tb.RoleId AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = query; iCur += cmd1.ExecuteNonQuery();
                                                query = " ;DELETE FROM Z_Temp_UserRole_Master WHERE BranchId=@BranchId";
                                                cmd1.CommandText = query; cmd1.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("UserRole_Master", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            cn2.Close();
                                        }
                                    }
                                    // If the server UPDATE and INSERT affected no row, the role
                                    // keeps ServerUpdate1=0 and the next tick tries it again.
                                    if (iCur >= ds_sel.Tables[0].Rows.Count)
                                    {
                                        using (System.Data.SqlClient.SqlConnection cn3 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                                        {
                                            try
                                            {
                                                using (System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand(query, cn3))
                                                {
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cn3.Open();
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_UserRole_Master WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();
                                                    using (System.Data.SqlClient.SqlBulkCopy bulkcopy = new System.Data.SqlClient.SqlBulkCopy(cn3))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_UserRole_Master";
                                                            // Restages the role row locally so the flagging
                                                            // UPDATE can join on RoleId and BranchId.
                                                            bulkcopy.WriteToServer(ds_sel.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("UserRole_Master", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }
                                                    cmd2.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the matching local role
                                                    // row and clears the branch's local staging rows in
                                                    // the same batch.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM UserRole_Master d1 INNER JOIN Z_Temp_UserRole_Master d2 " +
                                                        "ON d1.RoleId=d2.RoleId AND d1.BranchId=d2.BranchId;";
                                                    query += " ;DELETE FROM Z_Temp_UserRole_Master WHERE BranchId=@BranchId";
                                                    cmd2.CommandText = query;
                                                    cmd2.ExecuteNonQuery();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("UserRole_Master", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn3.Close();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                query = null;

                tmrUserRole_Master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs stage 5 for UserRole_Master and turns the timer back on.
                cn.write_Log("UserRole_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrUserRole_Master.Enabled = true;
            }
        }

        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'UserSubMenu' and stores the first cell of its first and
        /// second result tables in strUserSubMenu1 and strUserSubMenu2. As with the other loaders,
        /// it expects two result tables with a row each, and it lets errors reach the caller.
        /// </summary>
        void tmrUserSubMenu_Get()
        {
            using (System.Data.SqlClient.SqlConnection cn1 = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter da_sel = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet ds_sel = new System.Data.DataSet())
                        {
                            string query = "EXEC Set_XMLdata1_TypeIUD 'UserSubMenu'";
                            if (cn1.State == ConnectionState.Open) cn1.Close();
                            cn1.Open();
                            cmd.CommandText = query;
                            cmd.Connection = cn1;
                            da_sel.SelectCommand = cmd;
                            da_sel.Fill(ds_sel);
                            cn1.Close();
                            if (ds_sel.Tables.Count > 0)
                            {
                                strUserSubMenu1 = ds_sel.Tables[0].Rows[0][0].ToString();
                                strUserSubMenu2 = ds_sel.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
    }
}
