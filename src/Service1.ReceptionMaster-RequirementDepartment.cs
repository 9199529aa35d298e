/*
 * Copies branch rows from a local SQL Server database to an upload server, one row per timer tick,
 * using column text loaded at runtime. Each _Get method runs Set_XMLdata1_TypeIUD for one table
 * and keeps two strings: a column list for SELECT and INSERT, and a SET clause for UPDATE. Each
 * tick reads the lowest-keyed local row with ServerUpdate1=0 for PageBase.BranchId, stages it in a
 * Z_Temp_ table on the server, then updates matching server rows and inserts missing ones. Only if
 * those statements touch at least as many rows as were read is the row staged locally and flagged
 * ServerUpdate1=1, so a failed pass is retried.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region ReceptionMaster

        /// <summary>
        /// Uploads at most one pending ReceptionMaster row per call and flags it as sent locally
        /// only after the server accepted it. The SQL is built from strReceptionMaster1 (column
        /// list) and strReceptionMaster2 (SET clause), so both fields must hold their column text
        /// before the first tick. Failures are logged under "ReceptionMaster" with a stage code: 1
        /// server bulk copy, 2 server statements, 3 local bulk copy, 4 local flagging, 5 anything
        /// else, such as the local read.
        /// </summary>
        private void tmrReceptionMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off for the whole pass keeps it from raising another tick on
                // the same pending row while this one is still working against both databases;
                // both exits below turn it back on.
                tmrReceptionMaster.Enabled = false;

                // Sum of rows affected by the server UPDATE and INSERT; it is compared with the
                // number of rows read to decide whether the local row may be flagged as sent.
                int _Count = 0;
                string _Query = "";

                #region Local -> Server : Take Record Local

                using (SqlConnection a = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adb = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY ReceptionId sends the lowest-keyed unsent
                                // row first, so one row moves per tick; a backlog of 50 rows needs
                                // 50 successful ticks to clear. The column list is spliced into
                                // the text, while the branch goes in as a parameter.
                                _Query = "SELECT TOP 1 " + strReceptionMaster1 + " FROM ReceptionMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ReceptionId";

                                if (a.State == ConnectionState.Open) a.Close();
                                a.Open();
                                cmd.CommandText = _Query;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = a;
                                adb.SelectCommand = cmd;
                                // Fill runs the SELECT and puts the result in ds.Tables[0]; that
                                // same DataTable later feeds both bulk copies unchanged.
                                adb.Fill(ds);
                                // The local connection is released before the server is contacted,
                                // so no local connection stays open during the remote work.
                                a.Close();

                                // With no pending row for this branch the pass does nothing except
                                // turn the timer back on.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region If....Yes

                                    // All statements in this block go through the connection
                                    // string from cn.getConnectionServerUpload, not the local one.
                                    using (SqlConnection conSV = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdSV = new SqlCommand("", conSV))
                                        {
                                            // Any failure in the server steps is logged with code
                                            // "2" and the pass continues; _Count then holds only
                                            // what ran before the failure, which keeps it below
                                            // the row count when neither the UPDATE nor the INSERT
                                            // succeeded, and the local row stays pending for the
                                            // next tick.
                                            try
                                            {
                                                #region SendServer

                                                conSV.Open();
                                                // The parameter is added once and stays on cmdSV, so
                                                // the DELETE, UPDATE, INSERT and final DELETE below
                                                // all reuse the same @BranchId value while only
                                                // CommandText changes.
                                                cmdSV.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's leftovers in the server
                                                // staging table first, so the UPDATE and INSERT see
                                                // only the row read in this pass; staged rows of
                                                // other branches are left alone.
                                                cmdSV.CommandText = "DELETE FROM Z_Temp_ReceptionMaster WHERE BranchId=@BranchId";
                                                cmdSV.ExecuteNonQuery();

                                                // With no ColumnMappings set, SqlBulkCopy matches
                                                // source and destination columns by position, so the
                                                // order of strReceptionMaster1 has to line up with
                                                // the column order of Z_Temp_ReceptionMaster.
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conSV))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds, so this allows up
                                                        // to 60000 seconds for the write.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_ReceptionMaster";
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // A failed bulk copy is logged with code "1" but
                                                        // does not stop the pass; the staging table was just
                                                        // cleared, so the UPDATE and INSERT then match
                                                        // nothing, _Count stays 0 and the local row stays
                                                        // pending.
                                                        cn.write_Log("ReceptionMaster", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                // Each server statement from here on gets 60
                                                // seconds, far less than the bulk copy allowance.
                                                cmdSV.CommandTimeout = 60;
                                                // The SET text from strReceptionMaster2 copies
                                                // staged values onto server rows with the same
                                                // ReceptionId and BranchId; for one staged row that
                                                // already exists on the server this returns 1.
                                                _Query = "UPDATE d1 SET " + strReceptionMaster2 +
                                                    " FROM ReceptionMaster d1 INNER JOIN Z_Temp_ReceptionMaster d2 ON d1.ReceptionId=d2.ReceptionId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                cmdSV.CommandText = _Query;
                                                _Count = _Count + cmdSV.ExecuteNonQuery();

                                                // Inserts staged rows whose ReceptionId and BranchId
                                                // pair is absent on the server, using the same
                                                // column list for target and source so the positions
                                                // line up.
                                                _Query = " INSERT INTO ReceptionMaster (" + strReceptionMaster1 + ")";
                                                _Query = _Query + " SELECT " + strReceptionMaster1;
                                                // The UPDATE runs first and NOT EXISTS skips keys
                                                // already on the server, so a staged row is matched
                                                // by the UPDATE or by the INSERT, not both: an
                                                // existing row gives 1 + 0, a new row gives 0 + 1.
                                                _Query = _Query + " FROM Z_Temp_ReceptionMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ReceptionId,BranchId FROM ReceptionMaster tbl WHERE tbl.ReceptionId=tb.ReceptionId AND tbl.BranchId=tb.BranchId)";

                                                cmdSV.CommandText = _Query;
                                                _Count = _Count + cmdSV.ExecuteNonQuery();

                                                // Removes this branch's staged rows after the merge,
                                                // leaving the server staging table free of them
                                                // until the next pass.
                                                _Query = " ;DELETE FROM Z_Temp_ReceptionMaster WHERE BranchId=@BranchId";
                                                cmdSV.CommandText = _Query;
                                                cmdSV.ExecuteNonQuery();
                                                #endregion
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Code "2" covers failures to open the server
                                                // connection or to run the DELETE, UPDATE, INSERT or
                                                // final DELETE.
                                                cn.write_Log("ReceptionMaster", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conSV.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    #region If... Uploaded, Mark Local

                                    // Decides whether the local row may be flagged. With one row
                                    // read and the row already on the server, UPDATE 1 + INSERT 0
                                    // = 1 and 1 >= 1 passes; with the server unreachable, _Count
                                    // stays 0, 0 >= 1 fails, and the same row is picked again next
                                    // tick.
                                    if (_Count >= ds.Tables[0].Rows.Count)
                                    {
                                        // Flagging runs against the local database through a new
                                        // connection, because the reading connection was closed
                                        // before the upload.
                                        using (SqlConnection con = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd2 = new SqlCommand("", con))
                                            {
                                                try
                                                {
                                                    #region Mark Local

                                                    con.Open();
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The local database has its own
                                                    // Z_Temp_ReceptionMaster; the row is staged there
                                                    // too so the flagging UPDATE can find it by a join
                                                    // on its key columns.
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_ReceptionMaster WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy2 = new SqlBulkCopy(con))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy2.BulkCopyTimeout = 60000;
                                                            bulkCopy2.DestinationTableName = "Z_Temp_ReceptionMaster";
                                                            // Writes the same DataTable that was uploaded, so
                                                            // the row flagged below is the row the server
                                                            // accepted.
                                                            bulkCopy2.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex3)
                                                        {
                                                            // If this copy fails it is logged with code "3"; the
                                                            // UPDATE below then joins nothing and the row stays
                                                            // pending, so a later tick uploads it again, where
                                                            // the server UPDATE matches the existing row instead
                                                            // of inserting a second one.
                                                            cn.write_Log("ReceptionMaster", "3", "***Error Found******" + ex3.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy2.Close();
                                                        }
                                                    }

                                                    // The local flag-and-clear batch is allowed up to
                                                    // 60000 seconds.
                                                    cmd2.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on local rows matching staged
                                                    // rows by ReceptionId and BranchId, which drops the
                                                    // row from the TOP 1 selection of later ticks; the
                                                    // appended DELETE then clears this branch's staging
                                                    // rows in the same call.
                                                    _Query = "UPDATE d1 SET ServerUpdate1=1 FROM ReceptionMaster d1 INNER JOIN Z_Temp_ReceptionMaster d2 ON d1.ReceptionId=d2.ReceptionId AND d1.BranchId=d2.BranchId;";
                                                    _Query = _Query + " ;DELETE FROM Z_Temp_ReceptionMaster WHERE BranchId=@BranchId";

                                                    cmd2.CommandText = _Query;
                                                    cmd2.ExecuteNonQuery();
                                                    #endregion
                                                }
                                                catch (Exception ex4)
                                                {
                                                    // Code "4" marks a failure while opening the local
                                                    // connection, clearing the staging table or flagging
                                                    // the row.
                                                    cn.write_Log("ReceptionMaster", "4", "***Error Found******" + ex4.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con.Close();
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }

                _Query = null;
                // On the normal path the timer is turned back on only after both databases are
                // done, so the next tick starts a fresh pass.
                tmrReceptionMaster.Enabled = true;

                #endregion
            }
            catch (Exception ex)
            {
                // Code "5" catches what the inner handlers do not, chiefly failures of the local
                // read such as an unreachable local database or column text the SELECT cannot use.
                cn.write_Log("ReceptionMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Without this the timer would stay off after one such failure and ReceptionMaster
                // rows would stop being uploaded for as long as the service runs.
                tmrReceptionMaster.Enabled = true;
            }
        }

        #endregion

        #region ReceptionSetting

        /// <summary>
        /// Loads the column text for ReceptionSetting: the first cell of the first result set
        /// becomes strReceptionSetting1, the column list used in SELECT and INSERT, and the first
        /// cell of the second result set becomes strReceptionSetting2, the SET clause used in the
        /// server UPDATE. It has to run before tmrReceptionSetting_Tick builds its queries, and it
        /// has no handler of its own, so a connection or procedure failure reaches the caller.
        /// </summary>
        private void tmrReceptionSetting_Get()
        {
            using (SqlConnection a = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adb = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is passed as a literal, so the procedure returns the
                            // column text for this one table.
                            string _QueryGetEntityColumn = "EXEC Set_XMLdata1_TypeIUD 'ReceptionSetting'";

                            if (a.State == ConnectionState.Open) a.Close();
                            a.Open();
                            cmd.CommandText = _QueryGetEntityColumn;
                            cmd.Connection = a;
                            adb.SelectCommand = cmd;
                            // Each result set returned by the procedure becomes one table in ds,
                            // in the order returned.
                            adb.Fill(ds);
                            a.Close();

                            // When the procedure returns no result sets the fields keep whatever
                            // they held before.
                            if (ds.Tables.Count > 0)
                            {
                                // The text is used verbatim inside later SQL statements, so it has
                                // to be ready-made column syntax.
                                strReceptionSetting1 = ds.Tables[0].Rows[0][0].ToString();
                                strReceptionSetting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads at most one pending ReceptionSetting row per call with the same read, stage,
        /// merge and flag steps as tmrReceptionMaster_Tick, keyed on ID and BranchId. Its SQL comes
        /// from strReceptionSetting1 and strReceptionSetting2, filled by tmrReceptionSetting_Get,
        /// and failures are logged under "ReceptionSetting" with the same stage codes 1 to 5.
        /// </summary>
        private void tmrReceptionSetting_Tick(object sender, EventArgs e)
        {
            try
            {
                // Keeps this timer from raising another tick until the current pass has finished
                // with both databases.
                tmrReceptionSetting.Enabled = false;

                // Rows affected on the server by the UPDATE plus the INSERT, checked against the
                // rows read before flagging locally.
                int _Count = 0;
                string _Query = "";

                #region Local -> Server : Take Record Local

                using (SqlConnection a = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adb = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the pending row with the lowest ID for this branch;
                                // ServerUpdate1=0 is what keeps a row in this selection until it
                                // is flagged.
                                _Query = "SELECT TOP 1 " + strReceptionSetting1 + " FROM ReceptionSetting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";

                                if (a.State == ConnectionState.Open) a.Close();
                                a.Open();
                                cmd.CommandText = _Query;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = a;
                                adb.SelectCommand = cmd;
                                adb.Fill(ds);
                                a.Close();

                                // No pending row means no server connection is opened on this
                                // tick.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region If.... Yes

                                    using (SqlConnection conSV = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdSV = new SqlCommand("", conSV))
                                        {
                                            try
                                            {
                                                #region SendServer

                                                conSV.Open();
                                                // One @BranchId parameter serves every statement run
                                                // through cmdSV below.
                                                cmdSV.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's rows from the server staging
                                                // table so only the row read now takes part in the
                                                // merge.
                                                cmdSV.CommandText = "DELETE FROM Z_Temp_ReceptionSetting WHERE BranchId=@BranchId";
                                                cmdSV.ExecuteNonQuery();

                                                // Columns are matched by position, so
                                                // strReceptionSetting1 has to follow the column
                                                // order of Z_Temp_ReceptionSetting.
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conSV))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_ReceptionSetting";
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // After a failed copy the merge finds nothing
                                                        // staged, _Count stays 0 and the row is retried next
                                                        // tick.
                                                        cn.write_Log("ReceptionSetting", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                cmdSV.CommandTimeout = 60;
                                                // Copies staged values onto server rows sharing ID
                                                // and BranchId, using the SET text from
                                                // strReceptionSetting2.
                                                _Query = "UPDATE d1 SET " + strReceptionSetting2 +
                                                    " FROM ReceptionSetting d1 INNER JOIN Z_Temp_ReceptionSetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                cmdSV.CommandText = _Query;
                                                _Count = _Count + cmdSV.ExecuteNonQuery();

                                                // Adds staged rows that have no server row with the
                                                // same ID and BranchId, listing the columns in the
                                                // same order on both sides.
                                                _Query = " INSERT INTO ReceptionSetting (" + strReceptionSetting1 + ")";
                                                _Query = _Query + " SELECT " + strReceptionSetting1;
                                                _Query = _Query + " FROM Z_Temp_ReceptionSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM ReceptionSetting tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";

                                                cmdSV.CommandText = _Query;
                                                // Because the UPDATE ran first and the INSERT skips
                                                // existing keys, one staged row adds 1 to _Count
                                                // whether it was new or already on the server.
                                                _Count = _Count + cmdSV.ExecuteNonQuery();

                                                // Leaves no staged rows of this branch behind on the
                                                // server.
                                                _Query = " ;DELETE FROM Z_Temp_ReceptionSetting WHERE BranchId=@BranchId";
                                                cmdSV.CommandText = _Query;
                                                cmdSV.ExecuteNonQuery();
                                                #endregion
                                            }
                                            catch (Exception ex2)
                                            {
                                                cn.write_Log("ReceptionSetting", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conSV.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    #region If... Uploaded, Mark Local

                                    // A row is flagged only when _Count reaches the rows read;
                                    // with TOP 1 that means at least one server row was updated or
                                    // inserted.
                                    if (_Count >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection con = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd2 = new SqlCommand("", con))
                                            {
                                                try
                                                {
                                                    #region Mark Local

                                                    con.Open();
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Staging the row in the local
                                                    // Z_Temp_ReceptionSetting lets the flagging UPDATE
                                                    // reach it through a join on ID and BranchId.
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_ReceptionSetting WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy2 = new SqlBulkCopy(con))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy2.BulkCopyTimeout = 60000;
                                                            bulkCopy2.DestinationTableName = "Z_Temp_ReceptionSetting";
                                                            // Stages the same DataTable that was uploaded, so
                                                            // only the accepted row is flagged.
                                                            bulkCopy2.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex3)
                                                        {
                                                            cn.write_Log("ReceptionSetting", "3", "***Error Found******" + ex3.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy2.Close();
                                                        }
                                                    }

                                                    cmd2.CommandTimeout = 60000;
                                                    // Marks matching local rows as sent and clears the
                                                    // local staging rows for this branch in one batch.
                                                    _Query = "UPDATE d1 SET ServerUpdate1=1 FROM ReceptionSetting d1 INNER JOIN Z_Temp_ReceptionSetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    _Query = _Query + " ;DELETE FROM Z_Temp_ReceptionSetting WHERE BranchId=@BranchId";

                                                    cmd2.CommandText = _Query;
                                                    cmd2.ExecuteNonQuery();
                                                    #endregion
                                                }
                                                catch (Exception ex4)
                                                {
                                                    cn.write_Log("ReceptionSetting", "4", "***Error Found******" + ex4.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con.Close();
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }

                _Query = null;
                // The timer comes back on once both databases are done, ready for the next pending
                // row.
                tmrReceptionSetting.Enabled = true;

                #endregion
            }
            catch (Exception ex)
            {
                // Code "5" logs failures outside the inner handlers, such as the local read.
                cn.write_Log("ReceptionSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // The timer is re-enabled here too, so one failure does not stop ReceptionSetting
                // uploads for good.
                tmrReceptionSetting.Enabled = true;
            }
        }

        #endregion

        #region Recipe_ItemStockRateSetting

        /// <summary>
        /// Loads the column text for Recipe_ItemStockRateSetting from Set_XMLdata1_TypeIUD: result
        /// set 0 gives strRecipe_ItemStockRateSetting1 for SELECT and INSERT, result set 1 gives
        /// strRecipe_ItemStockRateSetting2 for the server UPDATE.
        /// tmrRecipe_ItemStockRateSetting_Tick reads both fields, so this has to run first;
        /// exceptions are not handled here.
        /// </summary>
        private void tmrRecipe_ItemStockRateSetting_Get()
        {
            using (SqlConnection a = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adb = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Asks the procedure for this table only.
                            string _QueryGetEntityColumn = "EXEC Set_XMLdata1_TypeIUD 'Recipe_ItemStockRateSetting'";

                            if (a.State == ConnectionState.Open) a.Close();
                            a.Open();
                            cmd.CommandText = _QueryGetEntityColumn;
                            cmd.Connection = a;
                            adb.SelectCommand = cmd;
                            adb.Fill(ds);
                            a.Close();

                            // With no result sets returned the two fields are left unchanged.
                            if (ds.Tables.Count > 0)
                            {
                                strRecipe_ItemStockRateSetting1 = ds.Tables[0].Rows[0][0].ToString();
                                strRecipe_ItemStockRateSetting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads at most one pending Recipe_ItemStockRateSetting row per call and flags it
        /// locally once the server accepted it, keyed on ID and BranchId. Its SQL comes from the
        /// two fields set by tmrRecipe_ItemStockRateSetting_Get, and failures are logged under
        /// "Recipe_ItemStockRateSetting" with stage codes 1 to 5.
        /// </summary>
        private void tmrRecipe_ItemStockRateSetting_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off for the whole pass so ticks on this table do not overlap.
                tmrRecipe_ItemStockRateSetting.Enabled = false;

                int _Count = 0;
                string _Query = "";

                #region Local -> Server : Take Record Local

                using (SqlConnection a = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adb = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // One row per tick, lowest ID first, limited to this branch and to
                                // rows not yet flagged as sent.
                                _Query = "SELECT TOP 1 " + strRecipe_ItemStockRateSetting1 + " FROM Recipe_ItemStockRateSetting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";

                                if (a.State == ConnectionState.Open) a.Close();
                                a.Open();
                                cmd.CommandText = _Query;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = a;
                                adb.SelectCommand = cmd;
                                adb.Fill(ds);
                                a.Close();

                                // Nothing is sent when this branch has no pending row.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region If... Yes

                                    using (SqlConnection conSV = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdSV = new SqlCommand("", conSV))
                                        {
                                            try
                                            {
                                                #region SendServer

                                                conSV.Open();
                                                // The parameter stays on cmdSV and is reused by the
                                                // staging DELETE, the UPDATE, the INSERT and the
                                                // final DELETE.
                                                cmdSV.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmdSV.CommandText = "DELETE FROM Z_Temp_Recipe_ItemStockRateSetting WHERE BranchId=@BranchId";
                                                cmdSV.ExecuteNonQuery();

                                                // Source columns map to
                                                // Z_Temp_Recipe_ItemStockRateSetting by position,
                                                // following the order of
                                                // strRecipe_ItemStockRateSetting1.
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conSV))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_Recipe_ItemStockRateSetting";
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // A failed copy leaves the staging table empty for
                                                        // this branch, so the merge counts 0 and the row is
                                                        // retried later.
                                                        cn.write_Log("Recipe_ItemStockRateSetting", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                cmdSV.CommandTimeout = 60;
                                                // Applies the SET text from
                                                // strRecipe_ItemStockRateSetting2 to server rows
                                                // matching staged rows on ID and BranchId.
                                                _Query = "UPDATE d1 SET " + strRecipe_ItemStockRateSetting2 +
                                                    " FROM Recipe_ItemStockRateSetting d1 INNER JOIN Z_Temp_Recipe_ItemStockRateSetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                cmdSV.CommandText = _Query;
                                                _Count = _Count + cmdSV.ExecuteNonQuery();

                                                _Query = " INSERT INTO Recipe_ItemStockRateSetting (" + strRecipe_ItemStockRateSetting1 + ")";
                                                _Query = _Query + " SELECT " + strRecipe_ItemStockRateSetting1;
                                                // NOT EXISTS limits the INSERT to keys the server
                                                // does not have yet, so it never repeats a row the
                                                // UPDATE already matched.
                                                _Query = _Query + " FROM Z_Temp_Recipe_ItemStockRateSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM Recipe_ItemStockRateSetting tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";

                                                cmdSV.CommandText = _Query;
                                                // For one new row _Count ends as 0 + 1 = 1; for one
                                                // existing row it ends as 1 + 0 = 1; either way the
                                                // check below passes.
                                                _Count = _Count + cmdSV.ExecuteNonQuery();

                                                _Query = " ;DELETE FROM Z_Temp_Recipe_ItemStockRateSetting WHERE BranchId=@BranchId";
                                                cmdSV.CommandText = _Query;
                                                cmdSV.ExecuteNonQuery();
                                                #endregion
                                            }
                                            catch (Exception ex2)
                                            {
                                                cn.write_Log("Recipe_ItemStockRateSetting", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conSV.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    #region If... Uploaded, Mark Local

                                    // If the server steps failed before the UPDATE or INSERT
                                    // affected anything, _Count is 0 and the row stays pending.
                                    if (_Count >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection con = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd2 = new SqlCommand("", con))
                                            {
                                                try
                                                {
                                                    #region Mark Local

                                                    con.Open();
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's rows from the local staging
                                                    // table before the accepted row is copied in.
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_Recipe_ItemStockRateSetting WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy2 = new SqlBulkCopy(con))
                                                    {
                                                        try
                                                        {
                                                            // Allows up to 60000 seconds for the local staging
                                                            // write.
                                                            bulkCopy2.BulkCopyTimeout = 60000;
                                                            bulkCopy2.DestinationTableName = "Z_Temp_Recipe_ItemStockRateSetting";
                                                            bulkCopy2.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex3)
                                                        {
                                                            cn.write_Log("Recipe_ItemStockRateSetting", "3", "***Error Found******" + ex3.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy2.Close();
                                                        }
                                                    }

                                                    cmd2.CommandTimeout = 60000;
                                                    // Flags the staged row as sent locally and clears
                                                    // the local staging rows of this branch in one call.
                                                    _Query = "UPDATE d1 SET ServerUpdate1=1 FROM Recipe_ItemStockRateSetting d1 INNER JOIN Z_Temp_Recipe_ItemStockRateSetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    _Query = _Query + " ;DELETE FROM Z_Temp_Recipe_ItemStockRateSetting WHERE BranchId=@BranchId";

                                                    cmd2.CommandText = _Query;
                                                    cmd2.ExecuteNonQuery();
                                                    #endregion
                                                }
                                                catch (Exception ex4)
                                                {
                                                    cn.write_Log("Recipe_ItemStockRateSetting", "4", "***Error Found******" + ex4.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con.Close();
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }

                _Query = null;
                // Normal exit: the timer resumes after both databases are done.
                tmrRecipe_ItemStockRateSetting.Enabled = true;

                #endregion
            }
            catch (Exception ex)
            {
                // Code "5" logs failures outside the inner handlers and the next line turns the
                // timer back on, so uploads for this table continue after an error.
                cn.write_Log("Recipe_ItemStockRateSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrRecipe_ItemStockRateSetting.Enabled = true;
            }
        }

        #endregion

        #region ReminderMaster

        /// <summary>
        /// Loads the column text for ReminderMaster from Set_XMLdata1_TypeIUD into
        /// strReminderMaster1 (columns for SELECT and INSERT) and strReminderMaster2 (SET clause
        /// for the server UPDATE), each taken from the first cell of its result set.
        /// tmrReminderMaster_Tick depends on both fields, so this has to run before its first tick.
        /// </summary>
        private void tmrReminderMaster_Get()
        {
            using (SqlConnection a = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adb = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The procedure is asked for the ReminderMaster column text only.
                            string _QueryGetEntityColumn = "EXEC Set_XMLdata1_TypeIUD 'ReminderMaster'";

                            if (a.State == ConnectionState.Open) a.Close();
                            a.Open();
                            cmd.CommandText = _QueryGetEntityColumn;
                            cmd.Connection = a;
                            adb.SelectCommand = cmd;
                            adb.Fill(ds);
                            a.Close();

                            // Without result sets the previous field values stay in place.
                            if (ds.Tables.Count > 0)
                            {
                                strReminderMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strReminderMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads at most one pending ReminderMaster row per call and flags it locally once the
        /// server accepted it, keyed on ID and BranchId. It reads strReminderMaster1 and
        /// strReminderMaster2, and logs failures under "ReminderMaster" with the same stage codes 1
        /// to 5.
        /// </summary>
        private void tmrReminderMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled for the length of the pass so the same pending row is not picked up by
                // an overlapping tick.
                tmrReminderMaster.Enabled = false;

                int _Count = 0;
                string _Query = "";

                #region Local -> Server : Take Record Local

                using (SqlConnection a = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adb = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Chooses the unsent ReminderMaster row with the lowest ID for
                                // this branch.
                                _Query = "SELECT TOP 1 " + strReminderMaster1 + " FROM ReminderMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";

                                if (a.State == ConnectionState.Open) a.Close();
                                a.Open();
                                cmd.CommandText = _Query;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = a;
                                adb.SelectCommand = cmd;
                                adb.Fill(ds);
                                a.Close();

                                // Continues only when a pending row was found.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region if... Yes

                                    using (SqlConnection conSV = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdSV = new SqlCommand("", conSV))
                                        {
                                            try
                                            {
                                                #region SendServer

                                                conSV.Open();
                                                // Shared by every statement this command runs
                                                // against the server.
                                                cmdSV.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmdSV.CommandText = "DELETE FROM Z_Temp_ReminderMaster WHERE BranchId=@BranchId";
                                                cmdSV.ExecuteNonQuery();

                                                // Positional column mapping: strReminderMaster1 has
                                                // to follow the column order of
                                                // Z_Temp_ReminderMaster.
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conSV))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_ReminderMaster";
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // The merge that follows finds nothing staged after
                                                        // a failed copy, so the row stays pending.
                                                        cn.write_Log("ReminderMaster", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                cmdSV.CommandTimeout = 60;
                                                // Copies staged values onto server rows with the
                                                // same ID and BranchId using the SET text from
                                                // strReminderMaster2.
                                                _Query = "UPDATE d1 SET " + strReminderMaster2 +
                                                    " FROM ReminderMaster d1 INNER JOIN Z_Temp_ReminderMaster d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                cmdSV.CommandText = _Query;
                                                _Count = _Count + cmdSV.ExecuteNonQuery();

                                                _Query = " INSERT INTO ReminderMaster (" + strReminderMaster1 + ")";
                                                _Query = _Query + " SELECT " + strReminderMaster1;
                                                // Inserts only staged rows whose ID and BranchId
                                                // pair is absent on the server.
                                                _Query = _Query + " FROM Z_Temp_ReminderMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM ReminderMaster tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";

                                                cmdSV.CommandText = _Query;
                                                // Adds the inserted count to the updated count, so
                                                // one staged row yields 1 whether it was new or
                                                // existing.
                                                _Count = _Count + cmdSV.ExecuteNonQuery();

                                                _Query = " ;DELETE FROM Z_Temp_ReminderMaster WHERE BranchId=@BranchId";
                                                cmdSV.CommandText = _Query;
                                                cmdSV.ExecuteNonQuery();
                                                #endregion
                                            }
                                            catch (Exception ex2)
                                            {
                                                cn.write_Log("ReminderMaster", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conSV.Close();
                                            }
                                        }
                                    }

                                    #endregion

                                    #region If... Uploaded, Mark Local

                                    // Flags the local row only when the server took at least as
                                    // many rows as were read.
                                    if (_Count >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection con = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd2 = new SqlCommand("", con))
                                            {
                                                try
                                                {
                                                    #region Mark Local

                                                    con.Open();
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's rows from the local staging
                                                    // table so only the accepted row is joined below.
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_ReminderMaster WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy2 = new SqlBulkCopy(con))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy2.BulkCopyTimeout = 60000;
                                                            bulkCopy2.DestinationTableName = "Z_Temp_ReminderMaster";
                                                            // Stages the uploaded DataTable locally, which is
                                                            // what the flagging UPDATE joins against.
                                                            bulkCopy2.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex3)
                                                        {
                                                            cn.write_Log("ReminderMaster", "3", "***Error Found******" + ex3.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy2.Close();
                                                        }
                                                    }

                                                    cmd2.CommandTimeout = 60000;
                                                    // Marks the row as sent, removing it from later
                                                    // selections, then clears the local staging rows of
                                                    // this branch.
                                                    _Query = "UPDATE d1 SET ServerUpdate1=1 FROM ReminderMaster d1 INNER JOIN Z_Temp_ReminderMaster d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    _Query = _Query + " ;DELETE FROM Z_Temp_ReminderMaster WHERE BranchId=@BranchId";

                                                    cmd2.CommandText = _Query;
                                                    cmd2.ExecuteNonQuery();
                                                    #endregion
                                                }
                                                catch (Exception ex4)
                                                {
                                                    cn.write_Log("ReminderMaster", "4", "***Error Found******" + ex4.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con.Close();
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                    }
                }

                _Query = null;
                // The timer resumes for the next pending row once both databases are done.
                tmrReminderMaster.Enabled = true;

                #endregion
            }
            catch (Exception ex)
            {
                // Code "5" logs failures not caught by the inner handlers, and the next line turns
                // the timer back on so uploads continue.
                cn.write_Log("ReminderMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrReminderMaster.Enabled = true;
            }
        }

        #endregion

        #region RequirementDepartment

        /// <summary>
        /// Loads the column text for RequirementDepartment into strRequirementDepartment1 and
        /// strRequirementDepartment2 from the first cells of the two result sets of
        /// Set_XMLdata1_TypeIUD, following the same pattern as the other _Get methods. Any
        /// exception reaches the caller.
        /// </summary>
        private void tmrRequirementDepartment_Get()
        {
            using (SqlConnection a = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adb = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The procedure is asked for the RequirementDepartment column text
                            // only.
                            string _QueryGetEntityColumn = "EXEC Set_XMLdata1_TypeIUD 'RequirementDepartment'";

                            if (a.State == ConnectionState.Open) a.Close();
                            a.Open();
                            cmd.CommandText = _QueryGetEntityColumn;
                            cmd.Connection = a;
                            adb.SelectCommand = cmd;
                            adb.Fill(ds);
                            a.Close();

                            // When no result sets come back both fields keep their previous
                            // values.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list, the text a tick spliced into its SELECT and INSERT
                                // statements would use.
                                strRequirementDepartment1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET clause from the second result set, the text a server UPDATE
                                // for this table would use.
                                strRequirementDepartment2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
