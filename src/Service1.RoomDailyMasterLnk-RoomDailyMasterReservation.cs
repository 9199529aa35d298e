/*
 * Copies pending rows of four room-daily tables (RoomDailyMasterLnk, RoomDailyMasterLog,
 * RoomDailyMasterLog_delete, RoomDailyMasterReservation) from the database opened with
 * cn.getConnection() to the one opened with cn.getConnectionServerUpload(), at most one row per
 * timer tick. Each table has a Tick handler that reads the lowest-keyed unsent row of
 * PageBase.BranchId, stages it in a Z_Temp_ table upstream, merges it into the real table there,
 * and then flags it as sent on the source side. The Get methods run Set_XMLdata1_TypeIUD for one
 * table name and keep two returned strings in fields: the first is spliced in as the column list
 * of the SELECT and INSERT, the second as the SET clause of the UPDATE, so a Get has to run before
 * its Tick. Failures inside a Tick are passed to cn.write_Log with the table name and a step code
 * from "1" to "5".
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Timers;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region Table_5 RoomDailyMasterLnk

        /// <summary>
        /// Two phases per tick: an upsert on the upload database, then ServerUpdate1=1 on the
        /// source, and the second runs only if the upsert's affected-row count reaches the number
        /// of rows read. Worked case: with one row read, if it already exists upstream the UPDATE
        /// returns 1 and the INSERT 0, and if it is new the UPDATE returns 0 and the INSERT 1.
        /// Either way countrow is 1, so the row is marked.
        /// </summary>
        private void tmrRoomDailyMasterLnk_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Disabling the timer keeps another tick from starting this pass while it is still
                // running. It is re-enabled at the end and in the outer catch, so a failed pass
                // does not stop later ones.
                tmrRoomDailyMasterLnk.Enabled = false;
                // Holds the sum of rows affected by the upstream UPDATE and INSERT. It stays 0 if
                // the upload phase throws before either statement completes, and that blocks the
                // status mark further down.
                int countrow = 0;
                string strqry = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY RoomDailyIdLnk picks this branch's
                                // lowest-keyed unsent row, so rows go up in key order, one per
                                // tick. A row that does not get marked stays first and is picked
                                // again on the next tick. The column list from
                                // strRoomDailyMasterLnk1 is reused for the upstream INSERT, so the
                                // columns line up on both sides.
                                strqry = "SELECT TOP 1 " + strRoomDailyMasterLnk1 + " FROM RoomDailyMasterLnk WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY RoomDailyIdLnk";

                                if (cnn.State == ConnectionState.Open)
                                    cnn.Close();
                                cnn.Open();
                                
                                cmd.CommandText = strqry;
                                cmd.Connection = cnn;
                                da.SelectCommand = cmd;
                                // Fill runs the SELECT into a DataTable that keeps the selected
                                // columns in order. This same table feeds both bulk copies below.
                                da.Fill(ds);
                                // The source connection is closed before the upload starts.
                                // Everything needed later lives in ds.
                                cnn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    // With no pending row, nothing is sent and the countrow check
                                    // is never reached.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        //upload to source
                                        using (SqlConnection cnnU = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdU = new SqlCommand("", cnnU))
                                            {
                                                try
                                                {
                                                    cnnU.Open();
                                                    // @BranchId stays attached to cmdU for every
                                                    // CommandText set later. Only the UPDATE and INSERT
                                                    // refer to it; the DELETE texts splice the BranchId
                                                    // in as a literal.
                                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Clearing this branch's staging rows first means
                                                    // the join and NOT EXISTS below see only the row
                                                    // copied in this pass. Without it, rows left by an
                                                    // earlier pass that failed before its final DELETE
                                                    // would be merged again and added into countrow.
                                                    cmdU.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterLnk WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdU.ExecuteNonQuery();

                                                    //bulkCopy to source server
                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(cnnU))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000; //in seconds
                                                            sbc.DestinationTableName = "Z_Temp_RoomDailyMasterLnk";
                                                            // With no ColumnMappings set, SqlBulkCopy maps
                                                            // DataTable columns to Z_Temp_RoomDailyMasterLnk by
                                                            // ordinal, so the staging table's column order must
                                                            // match strRoomDailyMasterLnk1. A failure is logged
                                                            // as step 1 and the code carries on. The staging
                                                            // table then holds nothing for this branch, so the
                                                            // UPDATE and INSERT affect 0 rows and the row is not
                                                            // marked.
                                                            sbc.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            cn.write_Log("RoomDailyMasterLnk", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { sbc.Close(); }
                                                    }

                                                    //update in destination
                                                    cmdU.CommandTimeout = 60;
                                                    // Updates upstream rows that match the staged row on
                                                    // RoomDailyIdLnk and BranchId, with the SET clause
                                                    // taken from strRoomDailyMasterLnk2. It affects 0
                                                    // rows when the row is new upstream. The
                                                    // CommandTimeout set just above is in seconds.
                                                    strqry = "UPDATE d1 SET " + strRoomDailyMasterLnk2 + " FROM RoomDailyMasterLnk d1 INNER JOIN Z_Temp_RoomDailyMasterLnk d2 ON d1.RoomDailyIdLnk=d2.RoomDailyIdLnk AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdU.CommandText = strqry;
                                                    // ExecuteNonQuery returns the number of affected
                                                    // rows, and that count goes into countrow.
                                                    countrow += cmdU.ExecuteNonQuery();
                                                    //Save To Main - Insert
                                                    strqry = " INSERT INTO RoomDailyMasterLnk (" + strRoomDailyMasterLnk1 + ")";
                                                    strqry = strqry + " SELECT " + strRoomDailyMasterLnk1;
                                                    // NOT EXISTS restricts the INSERT to staged rows
                                                    // whose RoomDailyIdLnk and BranchId pair is absent
                                                    // from the real table. A row the UPDATE just matched
                                                    // is therefore not inserted a second time, and the
                                                    // two statements together act as an upsert.
                                                    strqry = strqry + " FROM Z_Temp_RoomDailyMasterLnk tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomDailyIdLnk,BranchId FROM RoomDailyMasterLnk tbl WHERE tbl.RoomDailyIdLnk=tb.RoomDailyIdLnk AND tbl.BranchId=tb.BranchId)";
                                                    cmdU.CommandText = strqry;
                                                    // With one staged row, an existing row is counted by
                                                    // the UPDATE and a new one by the INSERT, so
                                                    // countrow reaches at least 1 when both statements
                                                    // succeed.
                                                    countrow += cmdU.ExecuteNonQuery();

                                                    //delete updated data "Z_Temp_RoomDailyMasterLnk"
                                                    strqry = " ;DELETE FROM Z_Temp_RoomDailyMasterLnk WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdU.CommandText = strqry;
                                                    // Removes this branch's staging rows upstream once
                                                    // they have been merged.
                                                    cmdU.ExecuteNonQuery();
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    // Any failure from opening the upload connection
                                                    // through the final DELETE is logged here as step 2.
                                                    // countrow keeps whatever was added before the
                                                    // failure.
                                                    cn.write_Log("RoomDailyMasterLnk", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally { cnnU.Close(); }
                                            }
                                        }

                                        // The row is flagged only when the affected count covers
                                        // the rows read; with one row read, countrow must be at
                                        // least 1. If the upload failed, countrow is 0, so the row
                                        // stays ServerUpdate1=0 and is retried on the next tick.
                                        if (countrow >= ds.Tables[0].Rows.Count)
                                        {
                                            //Updatte Status
                                            using (SqlConnection cnnU1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdU1 = new SqlCommand("", cnnU1))
                                                {
                                                    try
                                                    {
                                                        // This phase works on the source database again and
                                                        // uses its own Z_Temp_RoomDailyMasterLnk table as
                                                        // the key list for the status update.
                                                        cnnU1.Open();

                                                        //delete from source
                                                        cmdU1.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterLnk WHERE BranchId=" + PageBase.BranchId + "";
                                                        // Clearing first leaves only this pass's row for the
                                                        // branch, so the join below flags that row and not
                                                        // leftovers from an earlier pass that failed before
                                                        // its final DELETE.
                                                        cmdU1.ExecuteNonQuery();

                                                        //bulkCopy to source server
                                                        using (SqlBulkCopy sbc = new SqlBulkCopy(cnnU1))
                                                        {
                                                            try
                                                            {
                                                                sbc.BulkCopyTimeout = 60000; //in seconds
                                                                sbc.DestinationTableName = "Z_Temp_RoomDailyMasterLnk";
                                                                // The DataTable read at the start is copied a second
                                                                // time, now into the source-side staging table. If
                                                                // this fails (step 3), the row is absent from the
                                                                // staging table, so the join cannot flag it and it
                                                                // is uploaded again later.
                                                                sbc.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (System.Exception ex)
                                                            {
                                                                cn.write_Log("RoomDailyMasterLnk", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally { sbc.Close(); }
                                                        }

                                                        //update in destination
                                                        cmdU1.CommandTimeout = 60000;
                                                        // The inner join on RoomDailyIdLnk and BranchId sets
                                                        // ServerUpdate1=1 only on source rows present in the
                                                        // staging table, which the DELETE and bulk copy
                                                        // above filled with the uploaded row.
                                                        strqry = "UPDATE d1 SET ServerUpdate1=1 FROM RoomDailyMasterLnk d1 INNER JOIN Z_Temp_RoomDailyMasterLnk d2 ON d1.RoomDailyIdLnk=d2.RoomDailyIdLnk AND d1.BranchId=d2.BranchId;";
                                                        //delete updated data "Z_Temp_RoomDailyMasterLnk"
                                                        strqry = strqry + " ;DELETE FROM Z_Temp_RoomDailyMasterLnk WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdU1.CommandText = strqry;
                                                        // Both statements run in one batch: the flag update
                                                        // first, then removal of this branch's staging rows.
                                                        cmdU1.ExecuteNonQuery();
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // Step 4 covers the status phase. If it fails, the
                                                        // row stays unflagged and is sent again next tick,
                                                        // and there the upstream UPDATE overwrites the
                                                        // existing copy instead of the INSERT adding a
                                                        // second one.
                                                        cn.write_Log("RoomDailyMasterLnk", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { cnnU1.Close(); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached only when nothing escaped the inner catches. Re-enabling the timer here
                // and in the catch below keeps the polling going.
                strqry = null;
                tmrRoomDailyMasterLnk.Enabled = true;
            }
            catch (System.Exception ex)
            { cn.write_Log("RoomDailyMasterLnk", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrRoomDailyMasterLnk.Enabled = true; }
        }
        #endregion

        #region Table_5 RoomDailyMasterLog

        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for RoomDailyMasterLog and keeps the first cell of its first
        /// two result sets: strRoomDailyMasterLog1 is the column list for the Tick's SELECT and
        /// INSERT, and strRoomDailyMasterLog2 is the SET clause of its UPDATE. There is no catch,
        /// so any error reaches the caller. When no result set comes back, both fields keep their
        /// previous values.
        /// </summary>
        private void tmrRoomDailyMasterLog_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Each Get in this file calls the same procedure and differs only in
                            // this table-name literal.
                            string strqry = "EXEC Set_XMLdata1_TypeIUD 'RoomDailyMasterLog'";

                            if (cnn.State == ConnectionState.Open)
                                cnn.Close();
                            cnn.Open();
                            cmd.CommandText = strqry;
                            cmd.Connection = cnn;
                            da.SelectCommand = cmd;
                            // Fill adds one DataTable per result set, in the order the procedure
                            // returns them, so Tables[0] and Tables[1] are its first and second
                            // results.
                            da.Fill(ds);
                            cnn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // Only Tables.Count > 0 is checked. Tables[1] and a first row in
                                // each table must exist; otherwise the indexer throws to the
                                // caller.
                                strRoomDailyMasterLog1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoomDailyMasterLog2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same two-phase upload as the Lnk handler, here for RoomDailyMasterLog keyed by
        /// RoomDailyIdLog and BranchId. It uses the column list and SET clause stored by
        /// tmrRoomDailyMasterLog_Get.
        /// </summary>
        private void tmrRoomDailyMasterLog_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The timer is off for the length of the pass and turned on again at the end or in
                // the outer catch. Passes therefore never overlap, and an error does not end the
                // polling.
                tmrRoomDailyMasterLog.Enabled = false;
                // Collects the upstream UPDATE and INSERT counts that decide whether the row gets
                // flagged.
                int countrow = 0;
                string strqry = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the lowest RoomDailyIdLog among this branch's unsent rows.
                                // With TOP 1, ds holds zero or one row, so the later check needs
                                // countrow to be at least 1.
                                strqry = "SELECT TOP 1 " + strRoomDailyMasterLog1 + " FROM RoomDailyMasterLog WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY RoomDailyIdLog";

                                if (cnn.State == ConnectionState.Open)
                                    cnn.Close();
                                cnn.Open();

                                cmd.CommandText = strqry;
                                cmd.Connection = cnn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                // The read connection is released here; the source is opened again
                                // only for the status phase.
                                cnn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    // An empty result ends the pass with no upload and no flag
                                    // change.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        //upload to source
                                        using (SqlConnection cnnU = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdU = new SqlCommand("", cnnU))
                                            {
                                                try
                                                {
                                                    cnnU.Open();
                                                    // This one parameter serves both the UPDATE and the
                                                    // INSERT text assigned later to cmdU.
                                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Staging rows for this branch are cleared before
                                                    // the copy so the merge below works on this pass's
                                                    // row alone.
                                                    cmdU.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterLog WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdU.ExecuteNonQuery();

                                                    //bulkCopy to source server
                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(cnnU))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000; //in seconds
                                                            sbc.DestinationTableName = "Z_Temp_RoomDailyMasterLog";
                                                            // Columns map by position into
                                                            // Z_Temp_RoomDailyMasterLog. On failure (step 1),
                                                            // the staging table has nothing for the branch, so
                                                            // the merge counts 0 and the row stays unsent.
                                                            sbc.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            cn.write_Log("RoomDailyMasterLog", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { sbc.Close(); }
                                                    }

                                                    //update in destination
                                                    cmdU.CommandTimeout = 60;
                                                    // Joins on RoomDailyIdLog and BranchId and applies
                                                    // the SET clause from strRoomDailyMasterLog2 to rows
                                                    // that already exist upstream.
                                                    strqry = "UPDATE d1 SET " + strRoomDailyMasterLog2 + " FROM RoomDailyMasterLog d1 INNER JOIN Z_Temp_RoomDailyMasterLog d2 ON d1.RoomDailyIdLog=d2.RoomDailyIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdU.CommandText = strqry;
                                                    // Adds the number of rows updated; this is 0 for a
                                                    // row not yet present upstream.
                                                    countrow += cmdU.ExecuteNonQuery();
                                                    //Save To Main - Insert
                                                    strqry = " INSERT INTO RoomDailyMasterLog (" + strRoomDailyMasterLog1 + ")";
                                                    strqry = strqry + " SELECT " + strRoomDailyMasterLog1;
                                                    // Inserts only staged rows missing from
                                                    // RoomDailyMasterLog, keyed by the same
                                                    // RoomDailyIdLog and BranchId pair that the UPDATE
                                                    // used.
                                                    strqry = strqry + " FROM Z_Temp_RoomDailyMasterLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomDailyIdLog,BranchId FROM RoomDailyMasterLog tbl WHERE tbl.RoomDailyIdLog=tb.RoomDailyIdLog AND tbl.BranchId=tb.BranchId)";
                                                    cmdU.CommandText = strqry;
                                                    // After this line, countrow holds the updated rows
                                                    // plus the inserted rows.
                                                    countrow += cmdU.ExecuteNonQuery();

                                                    //delete updated data "Z_Temp_RoomDailyMasterLog"
                                                    strqry = " ;DELETE FROM Z_Temp_RoomDailyMasterLog WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdU.CommandText = strqry;
                                                    // Leaves no staging rows for this branch upstream
                                                    // once the merge is done.
                                                    cmdU.ExecuteNonQuery();
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    // Logged as step 2. Whatever countrow had collected
                                                    // before the failure still decides the check below.
                                                    cn.write_Log("RoomDailyMasterLog", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally { cnnU.Close(); }
                                            }
                                        }

                                        // Worked example: one row read that is new upstream gives
                                        // UPDATE 0 plus INSERT 1, so 1 >= 1 and the row is
                                        // flagged. A failure before the INSERT completes leaves 0
                                        // >= 1 false, and the row waits for the next tick.
                                        if (countrow >= ds.Tables[0].Rows.Count)
                                        {
                                            //Updatte Status
                                            using (SqlConnection cnnU1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdU1 = new SqlCommand("", cnnU1))
                                                {
                                                    try
                                                    {
                                                        // The status phase reopens the source database, the
                                                        // same side the row was read from.
                                                        cnnU1.Open();

                                                        //delete from source
                                                        cmdU1.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterLog WHERE BranchId=" + PageBase.BranchId + "";
                                                        // Empties the source-side staging rows for this
                                                        // branch, so that only this pass's row drives the
                                                        // flag update.
                                                        cmdU1.ExecuteNonQuery();

                                                        //bulkCopy to source server
                                                        using (SqlBulkCopy sbc = new SqlBulkCopy(cnnU1))
                                                        {
                                                            try
                                                            {
                                                                sbc.BulkCopyTimeout = 60000; //in seconds
                                                                sbc.DestinationTableName = "Z_Temp_RoomDailyMasterLog";
                                                                // The staged row is the key list for the UPDATE
                                                                // below. A copy failure (step 3) means the row is
                                                                // not flagged and goes up again later.
                                                                sbc.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (System.Exception ex)
                                                            {
                                                                cn.write_Log("RoomDailyMasterLog", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally { sbc.Close(); }
                                                        }

                                                        //update in destination
                                                        cmdU1.CommandTimeout = 60000;
                                                        // Flags ServerUpdate1=1 on source rows that match a
                                                        // staged row on RoomDailyIdLog and BranchId.
                                                        strqry = "UPDATE d1 SET ServerUpdate1=1 FROM RoomDailyMasterLog d1 INNER JOIN Z_Temp_RoomDailyMasterLog d2 ON d1.RoomDailyIdLog=d2.RoomDailyIdLog AND d1.BranchId=d2.BranchId;";
                                                        //delete updated data "Z_Temp_RoomDailyMasterLog"
                                                        strqry = strqry + " ;DELETE FROM Z_Temp_RoomDailyMasterLog WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdU1.CommandText = strqry;
                                                        // One round trip runs the flag update and then
                                                        // clears the staging rows of this branch.
                                                        cmdU1.ExecuteNonQuery();
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // Step 4. A failed flag update only means a repeat
                                                        // upload, which the upstream UPDATE absorbs without
                                                        // inserting a duplicate.
                                                        cn.write_Log("RoomDailyMasterLog", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { cnnU1.Close(); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strqry = null;
                // Re-enables polling after a pass that finished without escaping to the outer
                // catch.
                tmrRoomDailyMasterLog.Enabled = true;
            }
            catch (System.Exception ex)
            { cn.write_Log("RoomDailyMasterLog", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrRoomDailyMasterLog.Enabled = true; }
        }
        #endregion

        #region Table_5 RoomDailyMasterLog_delete

        /// <summary>
        /// Loads the column list and SET clause for RoomDailyMasterLog_delete into
        /// strRoomDailyMasterLog_delete1 and strRoomDailyMasterLog_delete2. The matching Tick
        /// splices these into its SELECT, INSERT and UPDATE, so this must run first. Errors are not
        /// caught here.
        /// </summary>
        private void tmrRoomDailyMasterLog_delete_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name passed to the procedure is the only difference from
                            // the other Get methods.
                            string strqry = "EXEC Set_XMLdata1_TypeIUD 'RoomDailyMasterLog_delete'";

                            if (cnn.State == ConnectionState.Open)
                                cnn.Close();
                            cnn.Open();
                            cmd.CommandText = strqry;
                            cmd.Connection = cnn;
                            da.SelectCommand = cmd;
                            // Each result set of the procedure becomes a separate DataTable in ds.
                            da.Fill(ds);
                            cnn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // The first cell of result set one is the column list, and the
                                // first cell of result set two is the SET clause. Both result sets
                                // need at least one row, or the indexer throws.
                                strRoomDailyMasterLog_delete1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoomDailyMasterLog_delete2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads RoomDailyMasterLog_delete rows the same way as the handlers above. This table
        /// shares the RoomDailyIdLog key with RoomDailyMasterLog but has its own staging table and
        /// flag column.
        /// </summary>
        private void tmrRoomDailyMasterLog_delete_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Blocks overlapping ticks; both exits below turn the timer back on.
                tmrRoomDailyMasterLog_delete.Enabled = false;
                // Starts at 0 each tick, so a count from an earlier pass never carries over.
                int countrow = 0;
                string strqry = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Ordering by RoomDailyIdLog sends this branch's unsent rows in
                                // ascending key order, one per tick.
                                strqry = "SELECT TOP 1 " + strRoomDailyMasterLog_delete1 + " FROM RoomDailyMasterLog_delete WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY RoomDailyIdLog";

                                if (cnn.State == ConnectionState.Open)
                                    cnn.Close();
                                cnn.Open();

                                cmd.CommandText = strqry;
                                cmd.Connection = cnn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                // ds now holds the row to send, and the source connection is free.
                                cnn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    // Without a pending row, this tick does nothing further.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        //upload to source
                                        using (SqlConnection cnnU = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdU = new SqlCommand("", cnnU))
                                            {
                                                try
                                                {
                                                    cnnU.Open();
                                                    // Bound once here and used by both the UPDATE and
                                                    // the INSERT filters on d2 and tb.
                                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Makes sure the staging table holds only this
                                                    // pass's row for the branch before the bulk copy.
                                                    cmdU.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterLog_delete WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdU.ExecuteNonQuery();

                                                    //bulkCopy to source server
                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(cnnU))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000; //in seconds
                                                            sbc.DestinationTableName = "Z_Temp_RoomDailyMasterLog_delete";
                                                            // Writes the single DataTable row into
                                                            // Z_Temp_RoomDailyMasterLog_delete by column
                                                            // ordinal. Errors are logged as step 1 and leave the
                                                            // merge with nothing to count.
                                                            sbc.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            cn.write_Log("RoomDailyMasterLog_delete", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { sbc.Close(); }
                                                    }

                                                    //update in destination
                                                    cmdU.CommandTimeout = 60;
                                                    // Overwrites the upstream copy of an existing row
                                                    // using the SET clause in
                                                    // strRoomDailyMasterLog_delete2.
                                                    strqry = "UPDATE d1 SET " + strRoomDailyMasterLog_delete2 + " FROM RoomDailyMasterLog_delete d1 INNER JOIN Z_Temp_RoomDailyMasterLog_delete d2 ON d1.RoomDailyIdLog=d2.RoomDailyIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdU.CommandText = strqry;
                                                    // Counts the updated rows toward the flag decision.
                                                    countrow += cmdU.ExecuteNonQuery();
                                                    //Save To Main - Insert
                                                    strqry = " INSERT INTO RoomDailyMasterLog_delete (" + strRoomDailyMasterLog_delete1 + ")";
                                                    strqry = strqry + " SELECT " + strRoomDailyMasterLog_delete1;
                                                    // The NOT EXISTS guard keeps rows already matched by
                                                    // the UPDATE from being inserted twice.
                                                    strqry = strqry + " FROM Z_Temp_RoomDailyMasterLog_delete tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomDailyIdLog,BranchId FROM RoomDailyMasterLog_delete tbl WHERE tbl.RoomDailyIdLog=tb.RoomDailyIdLog AND tbl.BranchId=tb.BranchId)";
                                                    cmdU.CommandText = strqry;
                                                    // Counts the inserted rows; updated plus inserted
                                                    // reaches 1 when the single row went up.
                                                    countrow += cmdU.ExecuteNonQuery();

                                                    //delete updated data "Z_Temp_RoomDailyMasterLog_delete"
                                                    strqry = " ;DELETE FROM Z_Temp_RoomDailyMasterLog_delete WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdU.CommandText = strqry;
                                                    // Clears the merged staging rows of this branch on
                                                    // the upload side.
                                                    cmdU.ExecuteNonQuery();
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    // Step 2 covers the whole upload block, including
                                                    // the connection open.
                                                    cn.write_Log("RoomDailyMasterLog_delete", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally { cnnU.Close(); }
                                            }
                                        }

                                        // Flags the row only when at least as many rows were
                                        // affected upstream as were read, so a failed upload
                                        // leaves it pending for the next tick.
                                        if (countrow >= ds.Tables[0].Rows.Count)
                                        {
                                            //Updatte Status
                                            using (SqlConnection cnnU1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdU1 = new SqlCommand("", cnnU1))
                                                {
                                                    try
                                                    {
                                                        // Back on the source database, the staging table
                                                        // there drives the flag update.
                                                        cnnU1.Open();

                                                        //delete from source
                                                        cmdU1.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterLog_delete WHERE BranchId=" + PageBase.BranchId + "";
                                                        // Clears leftovers for this branch so that the join
                                                        // flags only the row sent in this pass.
                                                        cmdU1.ExecuteNonQuery();

                                                        //bulkCopy to source server
                                                        using (SqlBulkCopy sbc = new SqlBulkCopy(cnnU1))
                                                        {
                                                            try
                                                            {
                                                                sbc.BulkCopyTimeout = 60000; //in seconds
                                                                sbc.DestinationTableName = "Z_Temp_RoomDailyMasterLog_delete";
                                                                // The same single-row DataTable is staged on the
                                                                // source side. A failure here (step 3) keeps the row
                                                                // unflagged.
                                                                sbc.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (System.Exception ex)
                                                            {
                                                                cn.write_Log("RoomDailyMasterLog_delete", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally { sbc.Close(); }
                                                        }

                                                        //update in destination
                                                        cmdU1.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on the
                                                        // RoomDailyMasterLog_delete rows that match the
                                                        // staged key pair.
                                                        strqry = "UPDATE d1 SET ServerUpdate1=1 FROM RoomDailyMasterLog_delete d1 INNER JOIN Z_Temp_RoomDailyMasterLog_delete d2 ON d1.RoomDailyIdLog=d2.RoomDailyIdLog AND d1.BranchId=d2.BranchId;";
                                                        //delete updated data "Z_Temp_RoomDailyMasterLog_delete"
                                                        strqry = strqry + " ;DELETE FROM Z_Temp_RoomDailyMasterLog_delete WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdU1.CommandText = strqry;
                                                        // Runs the flag update and the staging cleanup as
                                                        // one batch.
                                                        cmdU1.ExecuteNonQuery();
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // Step 4. An unflagged row is simply sent again, and
                                                        // the upstream UPDATE path handles the repeat.
                                                        cn.write_Log("RoomDailyMasterLog_delete", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { cnnU1.Close(); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strqry = null;
                // The timer is turned back on so the next pending row is picked up on a later
                // tick.
                tmrRoomDailyMasterLog_delete.Enabled = true;
            }
            catch (System.Exception ex)
            { cn.write_Log("RoomDailyMasterLog_delete", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrRoomDailyMasterLog_delete.Enabled = true; }
        }
        #endregion

        #region Table_5 RoomDailyMasterReservation

        /// <summary>
        /// Fetches, via Set_XMLdata1_TypeIUD, the column list and SET clause used by
        /// tmrRoomDailyMasterReservation_Tick and stores them in strRoomDailyMasterReservation1 and
        /// strRoomDailyMasterReservation2. Any exception goes to the caller.
        /// </summary>
        private void tmrRoomDailyMasterReservation_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Same procedure as the other Get methods, called with the
                            // RoomDailyMasterReservation name.
                            string strqry = "EXEC Set_XMLdata1_TypeIUD 'RoomDailyMasterReservation'";

                            if (cnn.State == ConnectionState.Open)
                                cnn.Close();
                            cnn.Open();
                            cmd.CommandText = strqry;
                            cmd.Connection = cnn;
                            da.SelectCommand = cmd;
                            // Fill places the procedure's result sets in ds, one DataTable each,
                            // in the order they are returned.
                            da.Fill(ds);
                            cnn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // Both result sets must be present with at least one row. The
                                // strings are stored as returned and later spliced straight into
                                // SQL text.
                                strRoomDailyMasterReservation1 = ds.Tables[0].Rows[0][0].ToString();
                                strRoomDailyMasterReservation2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same upload and flag cycle as the other handlers, here for RoomDailyMasterReservation.
        /// Rows are matched on RoomDailyRId and BranchId in every join and existence check.
        /// </summary>
        private void tmrRoomDailyMasterReservation_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Keeps a slow pass from being re-entered by the next tick. It is re-enabled on
                // both exits.
                tmrRoomDailyMasterReservation.Enabled = false;
                // The upstream affected-row total for this tick, compared with the row count read.
                int countrow = 0;
                string strqry = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest RoomDailyRId still unsent for this branch goes first.
                                // A row that fails stays first in line.
                                strqry = "SELECT TOP 1 " + strRoomDailyMasterReservation1 + " FROM RoomDailyMasterReservation WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY RoomDailyRId";

                                if (cnn.State == ConnectionState.Open)
                                    cnn.Close();
                                cnn.Open();

                                cmd.CommandText = strqry;
                                cmd.Connection = cnn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                // Closes the source before the upload, because the second phase
                                // opens its own connection.
                                cnn.Close();

                                if (ds.Tables.Count > 0)
                                {
                                    // No pending reservation row means no upload and no flag
                                    // change.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        //upload to source
                                        using (SqlConnection cnnU = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdU = new SqlCommand("", cnnU))
                                            {
                                                try
                                                {
                                                    cnnU.Open();
                                                    // Shared by the UPDATE and INSERT texts assigned to
                                                    // cmdU below.
                                                    cmdU.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Leaves the staging table empty for this branch
                                                    // before the copy, so the merge sees only this
                                                    // pass's row.
                                                    cmdU.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterReservation WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdU.ExecuteNonQuery();

                                                    //bulkCopy to source server
                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(cnnU))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000; //in seconds
                                                            sbc.DestinationTableName = "Z_Temp_RoomDailyMasterReservation";
                                                            // Maps by ordinal into
                                                            // Z_Temp_RoomDailyMasterReservation. A step 1
                                                            // failure means the merge finds no staged row and
                                                            // countrow stays 0.
                                                            sbc.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            cn.write_Log("RoomDailyMasterReservation", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { sbc.Close(); }
                                                    }

                                                    //update in destination
                                                    cmdU.CommandTimeout = 60;
                                                    // Refreshes an existing upstream reservation row
                                                    // with the SET clause in
                                                    // strRoomDailyMasterReservation2; a new row gives 0
                                                    // here.
                                                    strqry = "UPDATE d1 SET " + strRoomDailyMasterReservation2 + " FROM RoomDailyMasterReservation d1 INNER JOIN Z_Temp_RoomDailyMasterReservation d2 ON d1.RoomDailyRId=d2.RoomDailyRId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdU.CommandText = strqry;
                                                    // The updated-row count is the first part of the
                                                    // total checked before flagging.
                                                    countrow += cmdU.ExecuteNonQuery();
                                                    //Save To Main - Insert
                                                    strqry = " INSERT INTO RoomDailyMasterReservation (" + strRoomDailyMasterReservation1 + ")";
                                                    strqry = strqry + " SELECT " + strRoomDailyMasterReservation1;
                                                    // Adds the staged row only when no
                                                    // RoomDailyMasterReservation row with the same
                                                    // RoomDailyRId and BranchId exists upstream.
                                                    strqry = strqry + " FROM Z_Temp_RoomDailyMasterReservation tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RoomDailyRId,BranchId FROM RoomDailyMasterReservation tbl WHERE tbl.RoomDailyRId=tb.RoomDailyRId AND tbl.BranchId=tb.BranchId)";
                                                    cmdU.CommandText = strqry;
                                                    // Updated plus inserted now covers the row when the
                                                    // upsert succeeded.
                                                    countrow += cmdU.ExecuteNonQuery();

                                                    //delete updated data "Z_Temp_RoomDailyMasterReservation"
                                                    strqry = " ;DELETE FROM Z_Temp_RoomDailyMasterReservation WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdU.CommandText = strqry;
                                                    // Removes the staged rows of this branch upstream
                                                    // after the merge.
                                                    cmdU.ExecuteNonQuery();
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    // Step 2. A failure anywhere in the upload block
                                                    // leaves countrow below the row count whenever no
                                                    // merge statement counted the row.
                                                    cn.write_Log("RoomDailyMasterReservation", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally { cnnU.Close(); }
                                            }
                                        }

                                        // Example: a reservation row already upstream gives UPDATE
                                        // 1 plus INSERT 0, so 1 >= 1 and the row is flagged. A row
                                        // for which both statements count 0 stays pending.
                                        if (countrow >= ds.Tables[0].Rows.Count)
                                        {
                                            //Updatte Status
                                            using (SqlConnection cnnU1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdU1 = new SqlCommand("", cnnU1))
                                                {
                                                    try
                                                    {
                                                        // Opens the source database again for the status
                                                        // update.
                                                        cnnU1.Open();

                                                        //delete from source
                                                        cmdU1.CommandText = "DELETE FROM Z_Temp_RoomDailyMasterReservation WHERE BranchId=" + PageBase.BranchId + "";
                                                        // Clears the source-side staging rows for this
                                                        // branch so that only the uploaded row is flagged.
                                                        cmdU1.ExecuteNonQuery();

                                                        //bulkCopy to source server
                                                        using (SqlBulkCopy sbc = new SqlBulkCopy(cnnU1))
                                                        {
                                                            try
                                                            {
                                                                sbc.BulkCopyTimeout = 60000; //in seconds
                                                                sbc.DestinationTableName = "Z_Temp_RoomDailyMasterReservation";
                                                                // Re-stages the same single row on the source side.
                                                                // A step 3 failure leaves it unflagged, so it will
                                                                // be sent again.
                                                                sbc.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (System.Exception ex)
                                                            {
                                                                cn.write_Log("RoomDailyMasterReservation", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally { sbc.Close(); }
                                                        }

                                                        //update in destination
                                                        cmdU1.CommandTimeout = 60000;
                                                        // Flags ServerUpdate1=1 on source reservation rows
                                                        // that match a staged RoomDailyRId and BranchId
                                                        // pair.
                                                        strqry = "UPDATE d1 SET ServerUpdate1=1 FROM RoomDailyMasterReservation d1 INNER JOIN Z_Temp_RoomDailyMasterReservation d2 ON d1.RoomDailyRId=d2.RoomDailyRId AND d1.BranchId=d2.BranchId;";
                                                        //delete updated data "Z_Temp_RoomDailyMasterReservation"
                                                        strqry = strqry + " ;DELETE FROM Z_Temp_RoomDailyMasterReservation WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdU1.CommandText = strqry;
                                                        // Executes the flag update and the staging cleanup
                                                        // in one batch on the source connection.
                                                        cmdU1.ExecuteNonQuery();
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // Step 4. If flagging fails, the next tick re-sends
                                                        // the row, and the upstream UPDATE overwrites it
                                                        // instead of adding a duplicate.
                                                        cn.write_Log("RoomDailyMasterReservation", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { cnnU1.Close(); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strqry = null;
                // Polling resumes once the pass completes without reaching the outer catch.
                tmrRoomDailyMasterReservation.Enabled = true;
            }
            catch (System.Exception ex)
            { cn.write_Log("RoomDailyMasterReservation", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrRoomDailyMasterReservation.Enabled = true; }
        }
        #endregion

    }
}
