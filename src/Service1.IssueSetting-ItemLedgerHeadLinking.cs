/*
 * Copies pending rows from the local database to an upload server, one row per timer tick, for
 * several tables of the current branch, and flags each row locally once the server has it. Each
 * _Get method runs a stored procedure that yields two SQL fragments per table: a column list (the
 * field ending in 1) and a SET assignment list (the field ending in 2). The matching _Tick handler
 * splices both into its SELECT, INSERT and UPDATE text, so the fragments must be filled before
 * that handler runs. A tick reads the lowest-keyed row with ServerUpdate1=0, stages it in the
 * server's Z_Temp_ table, merges it into the server table by key and BranchId, then stages it
 * again locally to set ServerUpdate1=1.
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Data.OleDb;
using System.Net.NetworkInformation;
using System.Data.SqlClient;
using System.Net.Mail;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Runs one sync pass for IssueSetting. Errors are logged under "IssueSetting" with a stage
        /// code: 1 is the server bulk copy, 2 the server delete, update or insert, 3 the local bulk
        /// copy, 4 the local flagging, and 5 anything outside those blocks, such as the first read.
        /// Inner errors are logged and swallowed, so later steps still run.
        /// </summary>
        private void tmrIssueSetting_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off for the whole pass. Both the normal path and the outer catch
                // turn it back on, so a failure does not stop later ticks.
                tmrIssueSetting.Enabled = false;
                // Holds the rows affected by the server UPDATE and INSERT added together. It is
                // later compared with the number of rows read to decide whether the local row may
                // be marked as sent.
                int iRowInsertedUpdated = 0;
                string strSql = "";
                
                using (SqlConnection SCn = new SqlConnection(cn.getConnection()))
                using (SqlCommand SCmd = new SqlCommand())
                using (SqlDataAdapter SDa = new SqlDataAdapter())
                using (DataSet SDs = new DataSet())
                {
                    // Reads only the oldest pending row for this branch (lowest TransID with
                    // ServerUpdate1=0), so a backlog drains one row per tick. strIssueSetting1 is
                    // the column list here, so its columns also shape the DataTable given to both
                    // bulk copies.
                    strSql = "SELECT TOP 1 " + strIssueSetting1 + " FROM IssueSetting WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY TransID";
                    if (SCn.State == ConnectionState.Open) SCn.Close();
                    SCn.Open();
                    SCmd.CommandText = strSql;
                    SCmd.Connection = SCn;
                    SDa.SelectCommand = SCmd;
                    SDa.Fill(SDs);
                    SCn.Close();
                    // When no pending row comes back, nothing is sent and the pass goes straight
                    // to re-enabling the timer.
                    if (SDs.Tables.Count > 0 && SDs.Tables[0].Rows.Count > 0)
                    {
                        // The merge runs on the upload server, through a different connection
                        // string from the local one used for the read.
                        using (SqlConnection SDcn = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand SDcmd = new SqlCommand("", SDcn))
                        {
                            try
                            {
                                SDcn.Open();
                                // The parameter is added once and reused by the UPDATE and INSERT
                                // below. The DELETE statements put BranchId directly into their
                                // text instead.
                                SDcmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Clears this branch's staging rows first, so the join and NOT
                                // EXISTS below see only the row just read and no rows left from an
                                // earlier pass that stopped partway.
                                SDcmd.CommandText = "DELETE FROM Z_Temp_IssueSetting WHERE BranchId=" + PageBase.BranchId;
                                SDcmd.ExecuteNonQuery();
                                using (SqlBulkCopy SDbC = new SqlBulkCopy(SDcn))
                                {
                                    try
                                    {
                                        // BulkCopyTimeout and CommandTimeout are both in seconds.
                                        // The copy gets 60000 seconds, while the server statements
                                        // below get 60.
                                        SDbC.BulkCopyTimeout = 60000;
                                        SDbC.DestinationTableName = "Z_Temp_IssueSetting";
                                        // No column mappings are set, so SqlBulkCopy matches
                                        // columns by position. The server staging table's column
                                        // order has to line up with strIssueSetting1.
                                        SDbC.WriteToServer(SDs.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        // The error is swallowed here. Because staging was emptied
                                        // just before, a failed copy leaves nothing to join. The
                                        // UPDATE and INSERT then both return 0,
                                        // iRowInsertedUpdated stays 0, and the same row is tried
                                        // again on the next tick.
                                        cn.write_Log("IssueSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        SDbC.Close();
                                    }
                                }
                                SDcmd.CommandTimeout = 60;
                                // The first half of an upsert. It updates server rows that match a
                                // staged row on TransID and BranchId, using the assignments in
                                // strIssueSetting2, and its row count goes into the running total.
                                strSql = "UPDATE d1 SET " + strIssueSetting2 + " FROM IssueSetting d1 INNER JOIN Z_Temp_IssueSetting d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                SDcmd.CommandText = strSql;
                                iRowInsertedUpdated += SDcmd.ExecuteNonQuery();
                                strSql = " INSERT INTO IssueSetting (" + strIssueSetting1 + ")";
                                strSql += " SELECT " + strIssueSetting1;
                                // NOT EXISTS on the same key pair stops the insert from
                                // duplicating a row the UPDATE has just changed. Together the two
                                // statements affect each staged row once.
                                strSql += " FROM Z_Temp_IssueSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransID,BranchId FROM IssueSetting tbl WHERE tbl.TransID=tb.TransID AND tbl.BranchId=tb.BranchId)";
                                SDcmd.CommandText = strSql;
                                // Worked example: if the row already exists on the server, UPDATE
                                // returns 1 and INSERT 0, giving a total of 1. If it is new,
                                // UPDATE returns 0 and INSERT 1, again a total of 1. Either way
                                // the total matches the single row read.
                                iRowInsertedUpdated += SDcmd.ExecuteNonQuery();
                                // Leaves the server staging table empty for this branch after the
                                // merge.
                                strSql = " ;DELETE FROM Z_Temp_IssueSetting WHERE BranchId=" + PageBase.BranchId;
                                SDcmd.CommandText = strSql;
                                SDcmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // Any server failure after the connection opens lands here.
                                // Whatever was counted before the failure still feeds the check
                                // below.
                                cn.write_Log("IssueSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                SDcn.Close();
                            }
                        }
                        
                         
                        // The row is flagged locally only when the server reported at least as
                        // many affected rows as were read. With TOP 1 that means one. Otherwise
                        // ServerUpdate1 stays 0 and the row is sent again later.
                        if (iRowInsertedUpdated >= SDs.Tables[0].Rows.Count)
                        {
                            // Back on the local database. The row is marked by staging the same
                            // DataTable locally and joining on it, not by a key parameter.
                            using (SqlConnection SCnS = new SqlConnection(cn.getConnection()))
                            using (SqlCommand SCmdS = new SqlCommand("", SCnS))
                            {
                                try
                                {
                                    
                                    SCnS.Open();
                                    // The same clearing as on the server, applied to the local
                                    // staging table, so the join below matches only this pass's
                                    // row for the branch.
                                    SCmdS.CommandText = "DELETE FROM Z_Temp_IssueSetting WHERE BranchId=" + PageBase.BranchId;
                                    SCmdS.ExecuteNonQuery();
                                    using(SqlBulkCopy SbC = new SqlBulkCopy(SCnS))
                                    {
                                        try
                                        {
                                            SbC.BulkCopyTimeout = 60000;
                                            SbC.DestinationTableName = "Z_Temp_IssueSetting";
                                            // SDs still holds the row read at the start. The same
                                            // data now goes into the local Z_Temp_IssueSetting.
                                            SbC.WriteToServer(SDs.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("IssueSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            SbC.Close();
                                        }
                                    }
                                    SCmdS.CommandTimeout = 60000;
                                    // Sets ServerUpdate1=1 on local rows that match a staged row
                                    // by TransID and BranchId. This removes the row from the
                                    // SELECT at the top, so the next tick moves on to the next
                                    // TransID. The staging delete runs in the same batch.
                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM IssueSetting d1 INNER JOIN Z_Temp_IssueSetting d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId;";
                                    strSql += " ;DELETE FROM Z_Temp_IssueSetting WHERE BranchId=" + PageBase.BranchId;
                                    SCmdS.CommandText = strSql;
                                    SCmdS.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    // If flagging fails, the row keeps ServerUpdate1=0 and is sent
                                    // again next tick. The server UPDATE then matches it, because
                                    // the row is already there.
                                    cn.write_Log("IssueSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    SCnS.Close();
                                }
                            }
                          }                          
                    }
                }
                strSql = null;
                // Runs after a normal pass, including one that found no pending row.
                tmrIssueSetting.Enabled = true;
            }
            catch (Exception ex)
            {
                // Handles failures outside the inner blocks, such as the local read. The timer is
                // restarted here too, so sync carries on with the next tick.
                cn.write_Log("IssueSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrIssueSetting.Enabled = true;
            } 
        }



        /// <summary>
        /// Fills strIssueTransctionReturn1 and strIssueTransctionReturn2 from the stored procedure.
        /// The first cell of the first result set becomes the column list and the first cell of the
        /// second becomes the SET list. tmrIssueTransctionReturn_Tick builds its SQL from both.
        /// </summary>
        private void tmrIssueTransctionReturn_Get()
        {
            using (SqlConnection SCn = new SqlConnection(cn.getConnection()))
            using (SqlCommand SCmd = new SqlCommand())
            using (SqlDataAdapter SDa = new SqlDataAdapter())
            using (DataSet SDs = new DataSet())
            {
                string strSql = "EXEC Set_XMLdata1_TypeIUD 'IssueTransctionReturn'";
                if (SCn.State == ConnectionState.Open) SCn.Close();
                SCn.Open();
                SCmd.CommandText = strSql;
                SCmd.Connection = SCn;
                SDa.SelectCommand = SCmd;
                SDa.Fill(SDs);
                SCn.Close();
                // The guard only checks that some result set came back. Both fields are then read
                // from row 0 of tables 0 and 1.
                if (SDs.Tables.Count > 0)
                {
                    strIssueTransctionReturn1 = SDs.Tables[0].Rows[0][0].ToString();
                    strIssueTransctionReturn2 = SDs.Tables[1].Rows[0][0].ToString();
                }
            }

        }

        /// <summary>
        /// Runs the same pass as the IssueSetting handler, for IssueTransctionReturn, keyed by
        /// TransID and BranchId. Errors are logged under "IssueTransctionReturn" with the same
        /// stage codes 1 to 5.
        /// </summary>
        private void tmrIssueTransctionReturn_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turned off for the pass and back on at both exits below.
                tmrIssueTransctionReturn.Enabled = false;
                int iRowInsertedUpdated = 0;
                string strSql = "";

                using (SqlConnection SCn = new SqlConnection(cn.getConnection()))
                using (SqlCommand SCmd = new SqlCommand())
                using (SqlDataAdapter SDa = new SqlDataAdapter())
                using (DataSet SDs = new DataSet())
                {
                    // Takes the lowest TransID still pending for this branch.
                    // strIssueTransctionReturn1 supplies the selected columns and so the shape of
                    // the staged DataTable.
                    strSql = "SELECT TOP 1 " + strIssueTransctionReturn1 + " FROM IssueTransctionReturn WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY TransID";
                    if (SCn.State == ConnectionState.Open) SCn.Close();
                    SCn.Open();
                    SCmd.CommandText = strSql;
                    SCmd.Connection = SCn;
                    SDa.SelectCommand = SCmd;
                    SDa.Fill(SDs);
                    SCn.Close();
                    if (SDs.Tables.Count > 0 && SDs.Tables[0].Rows.Count > 0)
                    {
                        using (SqlConnection SDcn = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand SDcmd = new SqlCommand("", SDcn))
                        {
                            try
                            {
                                SDcn.Open();
                                SDcmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Empties the server staging rows for this branch before the copy,
                                // so the merge acts only on the row just read.
                                SDcmd.CommandText = "DELETE FROM Z_Temp_IssueTransctionReturn WHERE BranchId=" + PageBase.BranchId;
                                SDcmd.ExecuteNonQuery();
                                using (SqlBulkCopy SDbC = new SqlBulkCopy(SDcn))
                                {
                                    try
                                    {
                                        SDbC.BulkCopyTimeout = 60000;
                                        SDbC.DestinationTableName = "Z_Temp_IssueTransctionReturn";
                                        // Columns are copied by position into
                                        // Z_Temp_IssueTransctionReturn. On failure the error is
                                        // logged with code 1, and the merge below then finds
                                        // nothing staged for the branch.
                                        SDbC.WriteToServer(SDs.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        cn.write_Log("IssueTransctionReturn", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        SDbC.Close();
                                    }
                                }
                                SDcmd.CommandTimeout = 60;
                                // Updates existing server rows through the SET list in
                                // strIssueTransctionReturn2. The count of rows changed is added to
                                // the total.
                                strSql = "UPDATE d1 SET " + strIssueTransctionReturn2 + " FROM IssueTransctionReturn d1 INNER JOIN Z_Temp_IssueTransctionReturn d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                SDcmd.CommandText = strSql;
                                iRowInsertedUpdated += SDcmd.ExecuteNonQuery();
                                strSql = " INSERT INTO IssueTransctionReturn (" + strIssueTransctionReturn1 + ")";
                                strSql += " SELECT " + strIssueTransctionReturn1;
                                // Inserts staged rows that have no server row with the same
                                // TransID and BranchId, so a row is either updated or inserted,
                                // never both.
                                strSql += " FROM Z_Temp_IssueTransctionReturn tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransID,BranchId FROM IssueTransctionReturn tbl WHERE tbl.TransID=tb.TransID AND tbl.BranchId=tb.BranchId)";
                                SDcmd.CommandText = strSql;
                                // The total after both statements is 1 when the single row reached
                                // the server by either path, and 0 when nothing was staged.
                                iRowInsertedUpdated += SDcmd.ExecuteNonQuery();
                                strSql = " ;DELETE FROM Z_Temp_IssueTransctionReturn WHERE BranchId=" + PageBase.BranchId;
                                SDcmd.CommandText = strSql;
                                SDcmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                cn.write_Log("IssueTransctionReturn", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                SDcn.Close();
                            }
                        }



                        // Flags locally only when the server total covers every row read. A zero
                        // total leaves the row pending for a retry.
                        if (iRowInsertedUpdated >= SDs.Tables[0].Rows.Count)
                        {
                            using (SqlConnection SCnS = new SqlConnection(cn.getConnection()))
                            using (SqlCommand SCmdS = new SqlCommand("", SCnS))
                            {
                                try
                                {

                                    SCnS.Open();
                                    // Clears the local staging rows for this branch before
                                    // restaging the row read at the start.
                                    SCmdS.CommandText = "DELETE FROM Z_Temp_IssueTransctionReturn WHERE BranchId=" + PageBase.BranchId;
                                    SCmdS.ExecuteNonQuery();
                                    using (SqlBulkCopy SbC = new SqlBulkCopy(SCnS))
                                    {
                                        try
                                        {
                                            SbC.BulkCopyTimeout = 60000;
                                            SbC.DestinationTableName = "Z_Temp_IssueTransctionReturn";
                                            SbC.WriteToServer(SDs.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("IssueTransctionReturn", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            SbC.Close();
                                        }
                                    }
                                    SCmdS.CommandTimeout = 60000;
                                    // Marks the matching local return row as sent by joining on
                                    // TransID and BranchId, then clears the local staging rows in
                                    // the same batch.
                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM IssueTransctionReturn d1 INNER JOIN Z_Temp_IssueTransctionReturn d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId;";
                                    strSql += " ;DELETE FROM Z_Temp_IssueTransctionReturn WHERE BranchId=" + PageBase.BranchId;
                                    SCmdS.CommandText = strSql;
                                    SCmdS.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    cn.write_Log("IssueTransctionReturn", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    SCnS.Close();
                                }
                            }
                        }
                    }
                }
                strSql = null;
                // Restarts the timer once the pass ends normally. The catch below restarts it
                // after a failure.
                tmrIssueTransctionReturn.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("IssueTransctionReturn", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrIssueTransctionReturn.Enabled = true;
            } 
        }






        /// <summary>
        /// Loads the column list and SET list for ItemCategoryMaster into strItemCategoryMaster1
        /// and strItemCategoryMaster2. These come from the first cell of the procedure's first and
        /// second result sets, and must be loaded before tmrItemCategoryMaster_Tick builds its SQL.
        /// </summary>
        private void tmrItemCategoryMaster_Get()
        {
            using (SqlConnection SCn = new SqlConnection(cn.getConnection()))
            using (SqlCommand SCmd = new SqlCommand())
            using (SqlDataAdapter SDa = new SqlDataAdapter())
            using (DataSet SDs = new DataSet())
            {
                string strSql = "EXEC Set_XMLdata1_TypeIUD 'ItemCategoryMaster'";
                if (SCn.State == ConnectionState.Open) SCn.Close();
                SCn.Open();
                SCmd.CommandText = strSql;
                SCmd.Connection = SCn;
                SDa.SelectCommand = SCmd;
                SDa.Fill(SDs);
                SCn.Close();
                if (SDs.Tables.Count > 0)
                {
                    strItemCategoryMaster1 = SDs.Tables[0].Rows[0][0].ToString();
                    strItemCategoryMaster2 = SDs.Tables[1].Rows[0][0].ToString();
                }
            }

        }

        /// <summary>
        /// Syncs one ItemCategoryMaster row per tick. It matches rows on ItemCatID plus BranchId
        /// instead of TransID, and logs under "ItemCategoryMaster" with stage codes 1 to 5.
        /// </summary>
        private void tmrItemCategoryMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrItemCategoryMaster.Enabled = false;
                int iRowInsertedUpdated = 0;
                string strSql = "";

                using (SqlConnection SCn = new SqlConnection(cn.getConnection()))
                using (SqlCommand SCmd = new SqlCommand())
                using (SqlDataAdapter SDa = new SqlDataAdapter())
                using (DataSet SDs = new DataSet())
                {
                    // Orders by ItemCatID, so pending categories are sent in ascending ID order,
                    // one per pass.
                    strSql = "SELECT TOP 1 " + strItemCategoryMaster1 + " FROM ItemCategoryMaster WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY ItemCatID";
                    if (SCn.State == ConnectionState.Open) SCn.Close();
                    SCn.Open();
                    SCmd.CommandText = strSql;
                    SCmd.Connection = SCn;
                    SDa.SelectCommand = SCmd;
                    SDa.Fill(SDs);
                    SCn.Close();
                    if (SDs.Tables.Count > 0 && SDs.Tables[0].Rows.Count > 0)
                    {
                        using (SqlConnection SDcn = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand SDcmd = new SqlCommand("", SDcn))
                        {
                            try
                            {
                                SDcn.Open();
                                SDcmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Removes this branch's leftover staging rows on the server, so
                                // the UPDATE and NOT EXISTS below see only the current category.
                                SDcmd.CommandText = "DELETE FROM Z_Temp_ItemCategoryMaster WHERE BranchId=" + PageBase.BranchId;
                                SDcmd.ExecuteNonQuery();
                                using (SqlBulkCopy SDbC = new SqlBulkCopy(SDcn))
                                {
                                    try
                                    {
                                        SDbC.BulkCopyTimeout = 60000;
                                        SDbC.DestinationTableName = "Z_Temp_ItemCategoryMaster";
                                        // Writes the one-row DataTable to
                                        // Z_Temp_ItemCategoryMaster by column position.
                                        SDbC.WriteToServer(SDs.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        cn.write_Log("ItemCategoryMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        SDbC.Close();
                                    }
                                }
                                SDcmd.CommandTimeout = 60;
                                // Updates the server category that matches on ItemCatID and
                                // BranchId, using the assignments from strItemCategoryMaster2.
                                strSql = "UPDATE d1 SET " + strItemCategoryMaster2 + " FROM ItemCategoryMaster d1 INNER JOIN Z_Temp_ItemCategoryMaster d2 ON d1.ItemCatID=d2.ItemCatID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                SDcmd.CommandText = strSql;
                                iRowInsertedUpdated += SDcmd.ExecuteNonQuery();
                                strSql = " INSERT INTO ItemCategoryMaster (" + strItemCategoryMaster1 + ")";
                                strSql += " SELECT " + strItemCategoryMaster1;
                                // Inserts the category only if the server has no row with the same
                                // ItemCatID and BranchId. Its count joins the UPDATE count, so the
                                // total is 1 whichever path applied.
                                strSql += " FROM Z_Temp_ItemCategoryMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ItemCatID,BranchId FROM ItemCategoryMaster tbl WHERE tbl.ItemCatID=tb.ItemCatID AND tbl.BranchId=tb.BranchId)";
                                SDcmd.CommandText = strSql;
                                iRowInsertedUpdated += SDcmd.ExecuteNonQuery();
                                strSql = " ;DELETE FROM Z_Temp_ItemCategoryMaster WHERE BranchId=" + PageBase.BranchId;
                                SDcmd.CommandText = strSql;
                                SDcmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                cn.write_Log("ItemCategoryMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                SDcn.Close();
                            }
                        }



                        // A total below the number of rows read, for example 0 after a failed
                        // copy, skips the flagging, so the category is picked up again on the next
                        // tick.
                        if (iRowInsertedUpdated >= SDs.Tables[0].Rows.Count)
                        {
                            using (SqlConnection SCnS = new SqlConnection(cn.getConnection()))
                            using (SqlCommand SCmdS = new SqlCommand("", SCnS))
                            {
                                try
                                {

                                    SCnS.Open();
                                    // Local staging for the branch is emptied so the join below
                                    // matches only this pass's category.
                                    SCmdS.CommandText = "DELETE FROM Z_Temp_ItemCategoryMaster WHERE BranchId=" + PageBase.BranchId;
                                    SCmdS.ExecuteNonQuery();
                                    using (SqlBulkCopy SbC = new SqlBulkCopy(SCnS))
                                    {
                                        try
                                        {
                                            SbC.BulkCopyTimeout = 60000;
                                            SbC.DestinationTableName = "Z_Temp_ItemCategoryMaster";
                                            SbC.WriteToServer(SDs.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("ItemCategoryMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            SbC.Close();
                                        }
                                    }
                                    SCmdS.CommandTimeout = 60000;
                                    // Setting ServerUpdate1=1 on the joined local row takes it out
                                    // of the pending SELECT. The staging cleanup runs in the same
                                    // batch.
                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM ItemCategoryMaster d1 INNER JOIN Z_Temp_ItemCategoryMaster d2 ON d1.ItemCatID=d2.ItemCatID AND d1.BranchId=d2.BranchId;";
                                    strSql += " ;DELETE FROM Z_Temp_ItemCategoryMaster WHERE BranchId=" + PageBase.BranchId;
                                    SCmdS.CommandText = strSql;
                                    SCmdS.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    // A failure here leaves the category pending. The next pass
                                    // re-sends it, and the server UPDATE path takes it.
                                    cn.write_Log("ItemCategoryMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    SCnS.Close();
                                }
                            }
                        }
                    }
                }
                strSql = null;
                tmrItemCategoryMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("ItemCategoryMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrItemCategoryMaster.Enabled = true;
            } 
        }





        /// <summary>
        /// Loads strItemCategorySetting1 (column list) and strItemCategorySetting2 (SET list) from
        /// the first cell of the procedure's first two result sets. tmrItemCategorySetting_Tick
        /// depends on both.
        /// </summary>
        private void tmrItemCategorySetting_Get()
        {
            using (SqlConnection SCn = new SqlConnection(cn.getConnection()))
            using (SqlCommand SCmd = new SqlCommand())
            using (SqlDataAdapter SDa = new SqlDataAdapter())
            using (DataSet SDs = new DataSet())
            {
                string strSql = "EXEC Set_XMLdata1_TypeIUD 'ItemCategorySetting'";
                if (SCn.State == ConnectionState.Open) SCn.Close();
                SCn.Open();
                SCmd.CommandText = strSql;
                SCmd.Connection = SCn;
                SDa.SelectCommand = SCmd;
                SDa.Fill(SDs);
                SCn.Close();
                if (SDs.Tables.Count > 0)
                {
                    strItemCategorySetting1 = SDs.Tables[0].Rows[0][0].ToString();
                    strItemCategorySetting2 = SDs.Tables[1].Rows[0][0].ToString();
                }
            }

        }


        /// <summary>
        /// Syncs ItemCategorySetting rows one at a time, matching on ICSId plus BranchId, and logs
        /// under "ItemCategorySetting" with stage codes 1 to 5.
        /// </summary>
        private void tmrItemCategorySetting_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled for the duration of the pass and re-enabled on both exits.
                tmrItemCategorySetting.Enabled = false;
                int iRowInsertedUpdated = 0;
                string strSql = "";

                using (SqlConnection SCn = new SqlConnection(cn.getConnection()))
                using (SqlCommand SCmd = new SqlCommand())
                using (SqlDataAdapter SDa = new SqlDataAdapter())
                using (DataSet SDs = new DataSet())
                {
                    // Picks the pending setting with the lowest ICSId for this branch.
                    strSql = "SELECT TOP 1 " + strItemCategorySetting1 + " FROM ItemCategorySetting WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY ICSId";
                    if (SCn.State == ConnectionState.Open) SCn.Close();
                    SCn.Open();
                    SCmd.CommandText = strSql;
                    SCmd.Connection = SCn;
                    SDa.SelectCommand = SCmd;
                    SDa.Fill(SDs);
                    SCn.Close();
                    if (SDs.Tables.Count > 0 && SDs.Tables[0].Rows.Count > 0)
                    {
                        using (SqlConnection SDcn = new SqlConnection(cn.getConnectionServerUpload()))
                        using (SqlCommand SDcmd = new SqlCommand("", SDcn))
                        {
                            try
                            {
                                SDcn.Open();
                                SDcmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Clears the branch's server staging rows so the merge cannot pick
                                // up a setting left from an earlier, interrupted pass.
                                SDcmd.CommandText = "DELETE FROM Z_Temp_ItemCategorySetting WHERE BranchId=" + PageBase.BranchId;
                                SDcmd.ExecuteNonQuery();
                                using (SqlBulkCopy SDbC = new SqlBulkCopy(SDcn))
                                {
                                    try
                                    {
                                        SDbC.BulkCopyTimeout = 60000;
                                        SDbC.DestinationTableName = "Z_Temp_ItemCategorySetting";
                                        // Copies by column position into
                                        // Z_Temp_ItemCategorySetting. A failure is logged with
                                        // code 1 and leaves the total at 0.
                                        SDbC.WriteToServer(SDs.Tables[0]);
                                    }
                                    catch (Exception ex)
                                    {
                                        cn.write_Log("ItemCategorySetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                    }
                                    finally
                                    {
                                        SDbC.Close();
                                    }
                                }
                                SDcmd.CommandTimeout = 60;
                                // Updates the server setting matching on ICSId and BranchId, using
                                // the assignments in strItemCategorySetting2.
                                strSql = "UPDATE d1 SET " + strItemCategorySetting2 + " FROM ItemCategorySetting d1 INNER JOIN Z_Temp_ItemCategorySetting d2 ON d1.ICSId=d2.ICSId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                SDcmd.CommandText = strSql;
                                iRowInsertedUpdated += SDcmd.ExecuteNonQuery();
                                strSql = " INSERT INTO ItemCategorySetting (" + strItemCategorySetting1 + ")";
                                strSql += " SELECT " + strItemCategorySetting1;
                                // Adds the setting only when no server row shares its ICSId and
                                // BranchId. A row the UPDATE touched is not inserted again.
                                strSql += " FROM Z_Temp_ItemCategorySetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ICSId,BranchId FROM ItemCategorySetting tbl WHERE tbl.ICSId=tb.ICSId AND tbl.BranchId=tb.BranchId)";
                                SDcmd.CommandText = strSql;
                                iRowInsertedUpdated += SDcmd.ExecuteNonQuery();
                                strSql = " ;DELETE FROM Z_Temp_ItemCategorySetting WHERE BranchId=" + PageBase.BranchId;
                                SDcmd.CommandText = strSql;
                                SDcmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                cn.write_Log("ItemCategorySetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                            }
                            finally
                            {
                                SDcn.Close();
                            }
                        }



                        // Flags the setting only if the server's update and insert counts together
                        // reach the one row read.
                        if (iRowInsertedUpdated >= SDs.Tables[0].Rows.Count)
                        {
                            using (SqlConnection SCnS = new SqlConnection(cn.getConnection()))
                            using (SqlCommand SCmdS = new SqlCommand("", SCnS))
                            {
                                try
                                {

                                    SCnS.Open();
                                    // Local staging is cleared for the branch before the same row
                                    // is copied in.
                                    SCmdS.CommandText = "DELETE FROM Z_Temp_ItemCategorySetting WHERE BranchId=" + PageBase.BranchId;
                                    SCmdS.ExecuteNonQuery();
                                    using (SqlBulkCopy SbC = new SqlBulkCopy(SCnS))
                                    {
                                        try
                                        {
                                            SbC.BulkCopyTimeout = 60000;
                                            SbC.DestinationTableName = "Z_Temp_ItemCategorySetting";
                                            SbC.WriteToServer(SDs.Tables[0]);
                                        }
                                        catch (Exception ex)
                                        {
                                            cn.write_Log("ItemCategorySetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                        }
                                        finally
                                        {
                                            SbC.Close();
                                        }
                                    }
                                    SCmdS.CommandTimeout = 60000;
                                    // Marks the local setting as sent by joining on ICSId and
                                    // BranchId, which stops it being selected again, and clears
                                    // the local staging rows.
                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM ItemCategorySetting d1 INNER JOIN Z_Temp_ItemCategorySetting d2 ON d1.ICSId=d2.ICSId AND d1.BranchId=d2.BranchId;";
                                    strSql += " ;DELETE FROM Z_Temp_ItemCategorySetting WHERE BranchId=" + PageBase.BranchId;
                                    SCmdS.CommandText = strSql;
                                    SCmdS.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    cn.write_Log("ItemCategorySetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                }
                                finally
                                {
                                    SCnS.Close();
                                }
                            }
                        }
                    }
                }
                strSql = null;
                // Restarts the timer after a normal pass. The catch block below restarts it after
                // an unexpected error.
                tmrItemCategorySetting.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("ItemCategorySetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrItemCategorySetting.Enabled = true;
            } 
        }










        /// <summary>
        /// Loads strItemLedgerHeadLinking1 and strItemLedgerHeadLinking2 from the first cell of the
        /// procedure's first and second result sets, in the same way as the other _Get methods.
        /// </summary>
        private void tmrItemLedgerHeadLinking_Get()
        {
            using (SqlConnection SCn = new SqlConnection(cn.getConnection()))
            using (SqlCommand SCmd = new SqlCommand())
            using (SqlDataAdapter SDa = new SqlDataAdapter())
            using (DataSet SDs = new DataSet())
            {
                string strSql = "EXEC Set_XMLdata1_TypeIUD 'ItemLedgerHeadLinking'";
                if (SCn.State == ConnectionState.Open) SCn.Close();
                SCn.Open();
                SCmd.CommandText = strSql;
                SCmd.Connection = SCn;
                SDa.SelectCommand = SCmd;
                SDa.Fill(SDs);
                SCn.Close();
                if (SDs.Tables.Count > 0)
                {
                    strItemLedgerHeadLinking1 = SDs.Tables[0].Rows[0][0].ToString();
                    strItemLedgerHeadLinking2 = SDs.Tables[1].Rows[0][0].ToString();
                }
            }

        }
    }
}
