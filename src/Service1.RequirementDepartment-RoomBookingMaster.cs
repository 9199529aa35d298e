/*
 * Uploads unsent rows from the local database to an upload server, one row per timer tick, for
 * each of several tables keyed by BranchId. Each _Get method runs the stored procedure
 * Set_XMLdata1_TypeIUD for one table and keeps two strings in class fields: a column list (the …1
 * field) and an UPDATE SET list (the …2 field). The matching _Tick method uses those fields. It
 * reads the lowest-keyed row with ServerUpdate1=0 and bulk-copies it into a Z_Temp_ staging table
 * on the upload server. It then updates matching server rows, inserts missing ones and clears the
 * staging table. Only if the affected-row count reaches the number of rows read does it stage the
 * same row locally and set ServerUpdate1=1 there. The _Get method must therefore fill the fields
 * before its tick runs, and every statement filters on PageBase.BranchId.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Timers;
using System.Windows.Forms;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region RequirementDepartment

        /// <summary>
        /// Pushes one RequirementDepartment row to the upload server, then marks it as sent
        /// locally. Errors at each stage are caught and logged, and the timer is switched back on
        /// whether the pass succeeds or throws.
        /// </summary>
        private void tmrRequirementDepartment_Tick(object sender, EventArgs e)
        {
            try
            {
                // Switching the timer off first keeps it from raising another tick while this pass
                // is still talking to both databases. Both exits re-enable it, at the end of the
                // try and in the outer catch.
                tmrRequirementDepartment.Enabled = false;
                int iRetVal;
                string sSql;
                using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlAdpt = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Counts rows affected on the upload server. It decides at the end
                                // whether the row may be marked as sent.
                                iRetVal = 0;
                                // TOP 1 with ORDER BY Req_Id sends the oldest unsent row first, so
                                // each tick moves at most one row. The same column list is reused
                                // later for the INSERT, so the table read here has the column
                                // order the staging table receives.
                                sSql = "SELECT TOP 1 " + strRequirementDepartment1 + " FROM RequirementDepartment WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Req_Id";

                                if (SqlCon.State == ConnectionState.Open)
                                    SqlCon.Close();
                                SqlCon.Open();
                                SqlCmd.CommandText = sSql;
                                // The branch filter keeps this service from picking up rows that
                                // belong to other branches in the same local table.
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                SqlCmd.Connection = SqlCon;
                                SqlAdpt.SelectCommand = SqlCmd;
                                // Fill creates Tables[0] even when no row matches. That is why the
                                // check below also tests Rows.Count.
                                SqlAdpt.Fill(ds);
                                // The local connection is released before the upload-server work
                                // starts, so no connection stays open across the slower remote
                                // steps.
                                SqlCon.Close();
                                // With zero rows there is nothing to send, and the method goes
                                // straight to re-enabling the timer.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // getConnectionServerUpload gives the remote side. The
                                    // staging, update and insert steps below all run there, not on
                                    // the local database.
                                    using (SqlConnection SqlConOnline = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand SqlCmdOnline = new SqlCommand("", SqlConOnline))
                                        {
                                            try
                                            {
                                                SqlConOnline.Open();
                                                // The parameter is added once. It stays on the
                                                // command while CommandText is swapped for each
                                                // later statement, so every one of them sees the
                                                // same @BranchId.
                                                SqlCmdOnline.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first means
                                                // leftovers from an earlier pass that failed midway
                                                // are not merged again together with the new row.
                                                SqlCmdOnline.CommandText = "DELETE FROM Z_Temp_RequirementDepartment WHERE BranchId=@BranchId";
                                                SqlCmdOnline.ExecuteNonQuery();
                                                // No ColumnMappings are set, so SqlBulkCopy maps
                                                // source columns to Z_Temp_RequirementDepartment by
                                                // position. The column list must follow the staging
                                                // table's column order.
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(SqlConOnline))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_RequirementDepartment";
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception Err)
                                                    {
                                                      // A bulk-copy failure is only logged here, and
                                                      // execution carries on. The staging table is then
                                                      // empty, so the UPDATE and INSERT below affect 0
                                                      // rows. iRetVal stays 0, which is below the 1 row
                                                      // read, so the row is not marked and is tried again
                                                      // next tick.
                                                      cn.write_Log("RequirementDepartment", "1", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                // Sets a 60-second limit for the UPDATE, INSERT and
                                                // DELETE that follow on this command.
                                                SqlCmdOnline.CommandTimeout = 60;

                                                // Overwrites the server copy of any staged row that
                                                // already exists there, matched on Req_Id plus
                                                // BranchId. strRequirementDepartment2 is placed
                                                // after SET, so it must be an assignment list valid
                                                // against the aliases d1 (target) and d2 (staging).
                                                sSql = "UPDATE d1 SET " + strRequirementDepartment2 + " FROM RequirementDepartment d1 INNER JOIN Z_Temp_RequirementDepartment d2 ON d1.Req_Id=d2.Req_Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                SqlCmdOnline.CommandText = sSql;
                                                // For a row the server already has, this adds 1.
                                                iRetVal += SqlCmdOnline.ExecuteNonQuery();

                                                // The UPDATE runs before this INSERT, and NOT EXISTS
                                                // skips keys already present. So a staged row is
                                                // either updated or inserted, never both, and each
                                                // staged row adds to iRetVal once.
                                                sSql = " INSERT INTO RequirementDepartment (" + strRequirementDepartment1 + ")";
                                                sSql = sSql + " SELECT " + strRequirementDepartment1;
                                                sSql += " FROM Z_Temp_RequirementDepartment tb WHERE NOT EXISTS (SELECT Req_Id,BranchId FROM RequirementDepartment tbl WHERE tbl.Req_Id=tb.Req_Id AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                SqlCmdOnline.CommandText = sSql;
                                                // Example: with one row read, an existing key gives
                                                // UPDATE 1 + INSERT 0 = 1, and a new key gives 0 + 1
                                                // = 1. Either way iRetVal reaches 1.
                                                iRetVal += SqlCmdOnline.ExecuteNonQuery();

                                                // Empties the server staging table for this branch
                                                // once the merge is done, so the next pass starts
                                                // from an empty table.
                                                sSql = " ;DELETE FROM Z_Temp_RequirementDepartment WHERE BranchId=@BranchId";
                                                SqlCmdOnline.CommandText = sSql;
                                                SqlCmdOnline.ExecuteNonQuery();
                                            }
                                            catch (Exception Err)
                                            {
                                              // Stage "2" covers the remote connection and the
                                              // merge statements. iRetVal keeps whatever was added
                                              // before the failure, and the check below decides
                                              // whether to mark the row.
                                              cn.write_Log("RequirementDepartment", "2", "***Error Found******" + Err.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                SqlConOnline.Close();
                                            }
                                        }
                                    }
                                    // Marks the row only when the server reported at least as many
                                    // affected rows as were read. With 1 row read and iRetVal 0,
                                    // the local flag stays 0 and the same row is selected again
                                    // next tick.
                                    if (iRetVal >= ds.Tables[0].Rows.Count)
                                    {
                                        // This second block uses cn.getConnection(), the local
                                        // database. It bulk-copies into a
                                        // Z_Temp_RequirementDepartment table there, so the sent
                                        // row can be found by a join.
                                        using (SqlConnection SqlConOnline = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand SqlCmdOnline = new SqlCommand("", SqlConOnline))
                                            {
                                                try
                                                {
                                                    SqlConOnline.Open();
                                                    SqlCmdOnline.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears local staging rows for this branch so the
                                                    // join below only sees the row just sent.
                                                    SqlCmdOnline.CommandText = "DELETE FROM Z_Temp_RequirementDepartment WHERE BranchId=@BranchId";
                                                    SqlCmdOnline.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(SqlConOnline))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_RequirementDepartment";
                                                            // The same DataTable that went to the server is
                                                            // staged locally. The marking UPDATE can then join
                                                            // on exactly the keys that were uploaded.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception Err)
                                                        {
                                                          // If the local copy fails, the join finds nothing
                                                          // and no row is marked. The row is uploaded again
                                                          // next tick, which hits the server UPDATE path.
                                                          cn.write_Log("RequirementDepartment", "3", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // Local marking runs under a 60000-second command
                                                    // timeout, set separately from the 60 seconds used
                                                    // on the server.
                                                    SqlCmdOnline.CommandTimeout = 60000;
                                                    // Setting ServerUpdate1=1 drops the row out of the
                                                    // next tick's SELECT, so the following pass picks
                                                    // the next lowest Req_Id. The join matches on Req_Id
                                                    // and BranchId.
                                                    sSql = "UPDATE d1 SET ServerUpdate1=1 FROM RequirementDepartment d1 INNER JOIN Z_Temp_RequirementDepartment d2 ON d1.Req_Id=d2.Req_Id AND d1.BranchId=d2.BranchId;";
                                                    // Both statements go in one batch, so the local
                                                    // staging rows are removed in the same call that
                                                    // marks the row.
                                                    sSql = sSql + " ;DELETE FROM Z_Temp_RequirementDepartment WHERE BranchId=@BranchId";
                                                    SqlCmdOnline.CommandText = sSql;
                                                    SqlCmdOnline.ExecuteNonQuery();
                                                }
                                                catch (Exception Err)
                                                {
                                                  // Stage "4" means the row reached the server but may
                                                  // not be marked locally. It will be sent again next
                                                  // tick.
                                                  cn.write_Log("RequirementDepartment", "4", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    SqlConOnline.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sSql = null;
                // Restarts polling after a normal pass, including one where nothing was found or
                // an inner stage logged an error.
                tmrRequirementDepartment.Enabled = true;
            }
            catch (Exception Err)
            {
              // Stage "5" catches anything outside the inner handlers, such as the local SELECT.
              // The timer is re-enabled here too, so one failure does not stop the upload loop.
              cn.write_Log("RequirementDepartment", "5", "***Error Found******" + Err.ToString() + "******Error Found***");
                tmrRequirementDepartment.Enabled = true;
            }
        }

        #endregion


        #region RequirementDepartmentTrans

        /// <summary>
        /// Loads the column list and SET list for RequirementDepartmentTrans into
        /// strRequirementDepartmentTrans1 and strRequirementDepartmentTrans2. The tick for this
        /// table builds its SELECT, INSERT and UPDATE from these fields, so this has to run before
        /// that tick does any work.
        /// </summary>
        private void tmrRequirementDepartmentTrans_Get()
        {
            using (SqlConnection sqlCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand sqlComd = new SqlCommand())
                {
                    using (SqlDataAdapter sqlAdpt = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The stored procedure receives the table name and returns the text
                            // pieces in its first two result sets.
                            string sSql = "EXEC Set_XMLdata1_TypeIUD 'RequirementDepartmentTrans'";
                            if (sqlCon.State == ConnectionState.Open)
                                sqlCon.Close();
                            sqlCon.Open();
                            sqlComd.CommandText = sSql;
                            sqlComd.Connection = sqlCon;
                            sqlAdpt.SelectCommand = sqlComd;
                            sqlAdpt.Fill(ds);
                            sqlCon.Close();

                            // Only the first row and first column of each result set is taken.
                            // With no result sets the fields keep their previous values.
                            if (ds.Tables.Count > 0)
                            {
                                // The first cell becomes the column list used in the tick's SELECT
                                // and in both halves of its INSERT … SELECT.
                                strRequirementDepartmentTrans1 = ds.Tables[0].Rows[0][0].ToString();
                                // The second cell becomes the text placed after SET in the tick's
                                // server-side UPDATE, with d1 and d2 as aliases.
                                strRequirementDepartmentTrans2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like the RequirementDepartment tick, keyed on Trans_Id and BranchId. It sends one
        /// row to Z_Temp_RequirementDepartmentTrans on the server, merges it, and marks it
        /// ServerUpdate1=1 locally only when the server-side count reaches the rows read.
        /// </summary>
        private void tmrRequirementDepartmentTrans_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off until this pass finishes, so two passes never stage the same
                // branch's rows at once.
                tmrRequirementDepartmentTrans.Enabled = false;
                int iRetVal;
                string sSql;
                using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlAdpt = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                iRetVal = 0;
                                // The oldest unsent Trans_Id for the branch comes first. The
                                // column list must be loaded by tmrRequirementDepartmentTrans_Get
                                // before this runs.
                                sSql = "SELECT TOP 1 " + strRequirementDepartmentTrans1 + " FROM RequirementDepartmentTrans WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Trans_Id";

                                if (SqlCon.State == ConnectionState.Open)
                                    SqlCon.Close();
                                SqlCon.Open();
                                SqlCmd.CommandText = sSql;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                SqlCmd.Connection = SqlCon;
                                SqlAdpt.SelectCommand = SqlCmd;
                                SqlAdpt.Fill(ds);
                                SqlCon.Close();
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection SqlConOnline = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand SqlCmdOnline = new SqlCommand("", SqlConOnline))
                                        {
                                            try
                                            {
                                                SqlConOnline.Open();
                                                SqlCmdOnline.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes earlier staging rows for this branch on
                                                // the server so the merge below only handles the row
                                                // just read.
                                                SqlCmdOnline.CommandText = "DELETE FROM Z_Temp_RequirementDepartmentTrans WHERE BranchId=@BranchId";
                                                SqlCmdOnline.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(SqlConOnline))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_RequirementDepartmentTrans";
                                                        // Columns are copied by position into the staging
                                                        // table, so strRequirementDepartmentTrans1 must list
                                                        // them in that table's order.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception Err)
                                                    {
                                                      // When the copy fails, the staging table stays empty
                                                      // and both merge statements affect 0 rows. The row
                                                      // is then left unmarked for the next tick.
                                                      cn.write_Log("RequirementDepartmentTrans", "1", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                SqlCmdOnline.CommandTimeout = 60;

                                                // Updates the server row with the same Trans_Id and
                                                // BranchId, using the SET list from
                                                // strRequirementDepartmentTrans2.
                                                sSql = "UPDATE d1 SET " + strRequirementDepartmentTrans2 + " FROM RequirementDepartmentTrans d1 INNER JOIN Z_Temp_RequirementDepartmentTrans d2 ON d1.Trans_Id=d2.Trans_Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                SqlCmdOnline.CommandText = sSql;
                                                iRetVal += SqlCmdOnline.ExecuteNonQuery();

                                                sSql = " INSERT INTO RequirementDepartmentTrans (" + strRequirementDepartmentTrans1 + ")";
                                                sSql = sSql + " SELECT " + strRequirementDepartmentTrans1;
                                                // The branch filter is written before NOT EXISTS
                                                // here, but it has the same meaning as in the other
                                                // tables. Only staged keys missing on the server are
                                                // inserted.
                                                sSql += " FROM Z_Temp_RequirementDepartmentTrans tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Trans_Id,BranchId FROM RequirementDepartmentTrans tbl WHERE tbl.Trans_Id=tb.Trans_Id AND tbl.BranchId=tb.BranchId)";
                                                SqlCmdOnline.CommandText = sSql;
                                                // One new row gives UPDATE 0 + INSERT 1, so iRetVal
                                                // = 1, which equals the single row read.
                                                iRetVal += SqlCmdOnline.ExecuteNonQuery();

                                                sSql = " ;DELETE FROM Z_Temp_RequirementDepartmentTrans WHERE BranchId=@BranchId";
                                                SqlCmdOnline.CommandText = sSql;
                                                SqlCmdOnline.ExecuteNonQuery();
                                            }
                                            catch (Exception Err)
                                            {
                                              // Logged as stage "2". Any count already added stays
                                              // in iRetVal for the check below.
                                              cn.write_Log("RequirementDepartmentTrans", "2", "***Error Found******" + Err.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                SqlConOnline.Close();
                                            }
                                        }
                                    }
                                    // If the merge affected fewer rows than were read, the local
                                    // flag is left at 0 and the row is retried next tick.
                                    if (iRetVal >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection SqlConOnline = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand SqlCmdOnline = new SqlCommand("", SqlConOnline))
                                            {
                                                try
                                                {
                                                    SqlConOnline.Open();
                                                    SqlCmdOnline.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    SqlCmdOnline.CommandText = "DELETE FROM Z_Temp_RequirementDepartmentTrans WHERE BranchId=@BranchId";
                                                    // Local staging is cleared before the copy so the
                                                    // marking join does not pick up stale keys.
                                                    SqlCmdOnline.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(SqlConOnline))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_RequirementDepartmentTrans";
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception Err)
                                                        {
                                                          cn.write_Log("RequirementDepartmentTrans", "3", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    SqlCmdOnline.CommandTimeout = 60000;
                                                    // Marks every local row whose Trans_Id and BranchId
                                                    // appear in the local staging table as sent. The
                                                    // batch then empties that staging table for the
                                                    // branch.
                                                    sSql = "UPDATE d1 SET ServerUpdate1=1 FROM RequirementDepartmentTrans d1 INNER JOIN Z_Temp_RequirementDepartmentTrans d2 ON d1.Trans_Id=d2.Trans_Id AND d1.BranchId=d2.BranchId;";
                                                    sSql = sSql + " ;DELETE FROM Z_Temp_RequirementDepartmentTrans WHERE BranchId=@BranchId";
                                                    SqlCmdOnline.CommandText = sSql;
                                                    SqlCmdOnline.ExecuteNonQuery();
                                                }
                                                catch (Exception Err)
                                                {
                                                  // Stage "4": the server has the row, but the local
                                                  // flag may still be 0, so the row is re-sent and
                                                  // updated on the server next time.
                                                  cn.write_Log("RequirementDepartmentTrans", "4", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    SqlConOnline.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sSql = null;
                // Polling resumes after a normal pass.
                tmrRequirementDepartmentTrans.Enabled = true;
            }
            catch (Exception Err)
            {
              // Stage "5" covers failures outside the inner handlers. The timer is still switched
              // back on.
              cn.write_Log("RequirementDepartmentTrans", "5", "***Error Found******" + Err.ToString() + "******Error Found***");
                tmrRequirementDepartmentTrans.Enabled = true;
            }
        }

        #endregion


        #region Room_Linked

        /// <summary>
        /// Fills strRoom_Linked1 and strRoom_Linked2 from Set_XMLdata1_TypeIUD for Room_Linked. The
        /// Room_Linked tick relies on both fields for its SELECT, INSERT and UPDATE text.
        /// </summary>
        private void tmrRoom_Linked_Get()
        {
            using (SqlConnection sqlCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand sqlComd = new SqlCommand())
                {
                    using (SqlDataAdapter sqlAdpt = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The argument selects which table's column list and SET list the
                            // procedure returns.
                            string sSql = "EXEC Set_XMLdata1_TypeIUD 'Room_Linked'";
                            if (sqlCon.State == ConnectionState.Open)
                                sqlCon.Close();
                            sqlCon.Open();
                            sqlComd.CommandText = sSql;
                            sqlComd.Connection = sqlCon;
                            sqlAdpt.SelectCommand = sqlComd;
                            sqlAdpt.Fill(ds);
                            sqlCon.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // The first result set's first cell is the column list, and the
                                // second result set's first cell is the SET list.
                                strRoom_Linked1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoom_Linked2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves one Room_Linked row per tick, keyed on LUId and BranchId. It uses the same server
        /// merge, count check and local ServerUpdate1 marking as the other tables here.
        /// </summary>
        private void tmrRoom_Linked_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is off during the pass so no second tick starts while both connections
                // are in use.
                tmrRoom_Linked.Enabled = false;
                int iRetVal;
                string sSql;
                using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlAdpt = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                iRetVal = 0;
                                // The lowest unsent LUId for the branch is read first, using the
                                // column list from tmrRoom_Linked_Get.
                                sSql = "SELECT TOP 1 " + strRoom_Linked1 + " FROM Room_Linked WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY LUId";

                                if (SqlCon.State == ConnectionState.Open)
                                    SqlCon.Close();
                                SqlCon.Open();
                                SqlCmd.CommandText = sSql;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                SqlCmd.Connection = SqlCon;
                                SqlAdpt.SelectCommand = SqlCmd;
                                SqlAdpt.Fill(ds);
                                SqlCon.Close();
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection SqlConOnline = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand SqlCmdOnline = new SqlCommand("", SqlConOnline))
                                        {
                                            try
                                            {
                                                SqlConOnline.Open();
                                                SqlCmdOnline.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's server staging rows first
                                                // stops rows from an interrupted pass being merged
                                                // twice.
                                                SqlCmdOnline.CommandText = "DELETE FROM Z_Temp_Room_Linked WHERE BranchId=@BranchId";
                                                SqlCmdOnline.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(SqlConOnline))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_Room_Linked";
                                                        // The bulk copy maps by column position into
                                                        // Z_Temp_Room_Linked, so the column list's order
                                                        // must match that table.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception Err)
                                                    {
                                                      cn.write_Log("Room_Linked", "1", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                SqlCmdOnline.CommandTimeout = 60;

                                                // Existing server rows with the same LUId and
                                                // BranchId are overwritten using strRoom_Linked2.
                                                // Each match adds one to iRetVal.
                                                sSql = "UPDATE d1 SET " + strRoom_Linked2 + " FROM Room_Linked d1 INNER JOIN Z_Temp_Room_Linked d2 ON d1.LUId=d2.LUId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                SqlCmdOnline.CommandText = sSql;
                                                iRetVal += SqlCmdOnline.ExecuteNonQuery();

                                                sSql = " INSERT INTO Room_Linked (" + strRoom_Linked1 + ")";
                                                sSql = sSql + " SELECT " + strRoom_Linked1;
                                                // Because this runs after the UPDATE and skips keys
                                                // already present, a staged LUId counts once, either
                                                // as updated or as inserted.
                                                sSql += " FROM Z_Temp_Room_Linked tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT LUId,BranchId FROM Room_Linked tbl WHERE tbl.LUId=tb.LUId AND tbl.BranchId=tb.BranchId)";
                                                SqlCmdOnline.CommandText = sSql;
                                                iRetVal += SqlCmdOnline.ExecuteNonQuery();

                                                sSql = " ;DELETE FROM Z_Temp_Room_Linked WHERE BranchId=@BranchId";
                                                SqlCmdOnline.CommandText = sSql;
                                                // Clears the server staging rows for the branch
                                                // after the merge.
                                                SqlCmdOnline.ExecuteNonQuery();
                                            }
                                            catch (Exception Err)
                                            {
                                              // Stage "2" logs remote failures. The partial count
                                              // decides the check below.
                                              cn.write_Log("Room_Linked", "2", "***Error Found******" + Err.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                SqlConOnline.Close();
                                            }
                                        }
                                    }
                                    // Example: one row read with iRetVal 0 after a failed copy
                                    // means 0 < 1, so the row is not marked and is sent again next
                                    // tick.
                                    if (iRetVal >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection SqlConOnline = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand SqlCmdOnline = new SqlCommand("", SqlConOnline))
                                            {
                                                try
                                                {
                                                    SqlConOnline.Open();
                                                    SqlCmdOnline.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    SqlCmdOnline.CommandText = "DELETE FROM Z_Temp_Room_Linked WHERE BranchId=@BranchId";
                                                    // The local Z_Temp_Room_Linked is cleared so the
                                                    // join only sees the row being marked.
                                                    SqlCmdOnline.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(SqlConOnline))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Room_Linked";
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception Err)
                                                        {
                                                          cn.write_Log("Room_Linked", "3", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    SqlCmdOnline.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 for the LUId just sent, so
                                                    // the next tick moves on to the next unsent LUId,
                                                    // and clears local staging in the same batch.
                                                    sSql = "UPDATE d1 SET ServerUpdate1=1 FROM Room_Linked d1 INNER JOIN Z_Temp_Room_Linked d2 ON d1.LUId=d2.LUId AND d1.BranchId=d2.BranchId;";
                                                    sSql = sSql + " ;DELETE FROM Z_Temp_Room_Linked WHERE BranchId=@BranchId";
                                                    SqlCmdOnline.CommandText = sSql;
                                                    SqlCmdOnline.ExecuteNonQuery();
                                                }
                                                catch (Exception Err)
                                                {
                                                  // Stage "4": the upload went through but marking may
                                                  // not have, so the row is uploaded again next tick.
                                                  cn.write_Log("Room_Linked", "4", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    SqlConOnline.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sSql = null;
                // The timer is switched back on after a normal pass.
                tmrRoom_Linked.Enabled = true;
            }
            catch (Exception Err)
            {
              // Stage "5" logs any failure outside the inner handlers and still restarts the
              // timer.
              cn.write_Log("Room_Linked", "5", "***Error Found******" + Err.ToString() + "******Error Found***");
                tmrRoom_Linked.Enabled = true;
            }
        }

        #endregion


        #region Room_Linked_Booking

        /// <summary>
        /// Loads strRoom_Linked_Booking1 and strRoom_Linked_Booking2 for Room_Linked_Booking. Its
        /// tick builds all of its SQL from these fields, so this must run before the tick.
        /// </summary>
        private void tmrRoom_Linked_Booking_Get()
        {
            using (SqlConnection sqlCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand sqlComd = new SqlCommand())
                {
                    using (SqlDataAdapter sqlAdpt = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Asks the procedure for Room_Linked_Booking's column list and SET
                            // list.
                            string sSql = "EXEC Set_XMLdata1_TypeIUD 'Room_Linked_Booking'";
                            if (sqlCon.State == ConnectionState.Open)
                                sqlCon.Close();
                            sqlCon.Open();
                            sqlComd.CommandText = sSql;
                            sqlComd.Connection = sqlCon;
                            sqlAdpt.SelectCommand = sqlComd;
                            sqlAdpt.Fill(ds);
                            sqlCon.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // The first cell of each of the first two result sets is kept. The
                                // column list comes first and the SET list second.
                                strRoom_Linked_Booking1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoom_Linked_Booking2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends one Room_Linked_Booking row per tick, keyed on RLBId and BranchId. It follows the
        /// same steps: server staging, merge, count check, then local staging and marking.
        /// </summary>
        private void tmrRoom_Linked_Booking_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is held off during the pass so ticks do not overlap.
                tmrRoom_Linked_Booking.Enabled = false;
                int iRetVal;
                string sSql;
                using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlAdpt = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                iRetVal = 0;
                                // The lowest unsent RLBId for the branch is chosen, so rows go up
                                // in key order.
                                sSql = "SELECT TOP 1 " + strRoom_Linked_Booking1 + " FROM Room_Linked_Booking WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY RLBId";

                                if (SqlCon.State == ConnectionState.Open)
                                    SqlCon.Close();
                                SqlCon.Open();
                                SqlCmd.CommandText = sSql;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                SqlCmd.Connection = SqlCon;
                                SqlAdpt.SelectCommand = SqlCmd;
                                SqlAdpt.Fill(ds);
                                SqlCon.Close();
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection SqlConOnline = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand SqlCmdOnline = new SqlCommand("", SqlConOnline))
                                        {
                                            try
                                            {
                                                SqlConOnline.Open();
                                                SqlCmdOnline.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Stale staging rows for this branch are cleared on
                                                // the server before the new row is copied in.
                                                SqlCmdOnline.CommandText = "DELETE FROM Z_Temp_Room_Linked_Booking WHERE BranchId=@BranchId";
                                                SqlCmdOnline.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(SqlConOnline))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_Room_Linked_Booking";
                                                        // The copy is by position into
                                                        // Z_Temp_Room_Linked_Booking, so
                                                        // strRoom_Linked_Booking1 must follow that table's
                                                        // column order.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception Err)
                                                    {
                                                      // A failed copy leaves both merge statements at 0
                                                      // affected rows, so the row is not marked and stays
                                                      // queued.
                                                      cn.write_Log("Room_Linked_Booking", "1", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                SqlCmdOnline.CommandTimeout = 60;

                                                // Updates the server row with the same RLBId and
                                                // BranchId through the SET list in
                                                // strRoom_Linked_Booking2.
                                                sSql = "UPDATE d1 SET " + strRoom_Linked_Booking2 + " FROM Room_Linked_Booking d1 INNER JOIN Z_Temp_Room_Linked_Booking d2 ON d1.RLBId=d2.RLBId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                SqlCmdOnline.CommandText = sSql;
                                                iRetVal += SqlCmdOnline.ExecuteNonQuery();

                                                sSql = " INSERT INTO Room_Linked_Booking (" + strRoom_Linked_Booking1 + ")";
                                                sSql = sSql + " SELECT " + strRoom_Linked_Booking1;
                                                // Inserts only staged RLBIds the server lacks. Since
                                                // this follows the UPDATE, each staged row adds
                                                // exactly once to iRetVal.
                                                sSql += " FROM Z_Temp_Room_Linked_Booking tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RLBId,BranchId FROM Room_Linked_Booking tbl WHERE tbl.RLBId=tb.RLBId AND tbl.BranchId=tb.BranchId)";
                                                SqlCmdOnline.CommandText = sSql;
                                                iRetVal += SqlCmdOnline.ExecuteNonQuery();

                                                sSql = " ;DELETE FROM Z_Temp_Room_Linked_Booking WHERE BranchId=@BranchId";
                                                SqlCmdOnline.CommandText = sSql;
                                                // Clears the server staging rows for the branch
                                                // after the merge.
                                                SqlCmdOnline.ExecuteNonQuery();
                                            }
                                            catch (Exception Err)
                                            {
                                              // Stage "2": whatever count was reached before the
                                              // error is used by the check below.
                                              cn.write_Log("Room_Linked_Booking", "2", "***Error Found******" + Err.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                SqlConOnline.Close();
                                            }
                                        }
                                    }
                                    // The row is marked as sent only when iRetVal is at least the
                                    // number of rows read, which is 1 here.
                                    if (iRetVal >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection SqlConOnline = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand SqlCmdOnline = new SqlCommand("", SqlConOnline))
                                            {
                                                try
                                                {
                                                    SqlConOnline.Open();
                                                    SqlCmdOnline.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    SqlCmdOnline.CommandText = "DELETE FROM Z_Temp_Room_Linked_Booking WHERE BranchId=@BranchId";
                                                    // Local staging for the branch is emptied so the
                                                    // marking join only matches the row just uploaded.
                                                    SqlCmdOnline.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(SqlConOnline))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Room_Linked_Booking";
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception Err)
                                                        {
                                                          cn.write_Log("Room_Linked_Booking", "3", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    SqlCmdOnline.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 for the uploaded RLBId and
                                                    // removes the local staging rows in one batch.
                                                    sSql = "UPDATE d1 SET ServerUpdate1=1 FROM Room_Linked_Booking d1 INNER JOIN Z_Temp_Room_Linked_Booking d2 ON d1.RLBId=d2.RLBId AND d1.BranchId=d2.BranchId;";
                                                    sSql = sSql + " ;DELETE FROM Z_Temp_Room_Linked_Booking WHERE BranchId=@BranchId";
                                                    SqlCmdOnline.CommandText = sSql;
                                                    SqlCmdOnline.ExecuteNonQuery();
                                                }
                                                catch (Exception Err)
                                                {
                                                  // Stage "4": if marking fails, the server already
                                                  // holds the row, and the next tick re-sends it
                                                  // through the UPDATE path.
                                                  cn.write_Log("Room_Linked_Booking", "4", "***Error Found******" + Err.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    SqlConOnline.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sSql = null;
                // Restarts polling after a normal pass.
                tmrRoom_Linked_Booking.Enabled = true;
            }
            catch (Exception Err)
            {
              // Stage "5" covers errors outside the inner handlers and keeps the timer running.
              cn.write_Log("Room_Linked_Booking", "5", "***Error Found******" + Err.ToString() + "******Error Found***");
                tmrRoom_Linked_Booking.Enabled = true;
            }
        }

        #endregion


        #region RoomBookingMaster

        /// <summary>
        /// Fills strRoomBookingMaster1 and strRoomBookingMaster2 from Set_XMLdata1_TypeIUD for
        /// RoomBookingMaster, the same way as the other _Get methods.
        /// </summary>
        private void tmrRoomBookingMaster_Get()
        {
            using (SqlConnection sqlCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand sqlComd = new SqlCommand())
                {
                    using (SqlDataAdapter sqlAdpt = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name passed to the procedure selects which column list and
                            // SET list come back.
                            string sSql = "EXEC Set_XMLdata1_TypeIUD 'RoomBookingMaster'";
                            if (sqlCon.State == ConnectionState.Open)
                                sqlCon.Close();
                            sqlCon.Open();
                            sqlComd.CommandText = sSql;
                            sqlComd.Connection = sqlCon;
                            sqlAdpt.SelectCommand = sqlComd;
                            sqlAdpt.Fill(ds);
                            sqlCon.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // The first result set's first cell is kept as the column list for
                                // RoomBookingMaster.
                                strRoomBookingMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                // The second result set's first cell is kept as the SET list for
                                // RoomBookingMaster's server-side UPDATE.
                                strRoomBookingMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion

    }
}
