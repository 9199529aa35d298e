/*
 * Copies pending rows of several tables from a local SQL Server database to an upload server, one
 * row per timer tick, and then flags each row as sent in the local database. Each _Get method runs
 * the stored procedure Set_XMLdata1_TypeIUD for one table and keeps two strings: a column list and
 * a SET list, which the matching tick pastes into its SQL. Each tick turns its own timer off,
 * reads the lowest-keyed row for PageBase.BranchId that still has ServerUpdate1=0, and stages that
 * row in a Z_Temp_ table on the upload server. It then updates or inserts the row there and, if
 * enough rows were affected, stages the same row locally to set ServerUpdate1=1. The string fields
 * and the timers are the state these methods share, so a table's _Get has to run before its tick
 * can build valid SQL.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using System.Data;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Web.Mail;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region Master Level 3
        /// <summary>
        /// Handles one upload cycle for MasterLevel3. It uses strMasterLevel31 as the column list
        /// for the SELECT, the bulk copies and the INSERT, and strMasterLevel32 as the SET list for
        /// the server UPDATE. Errors are logged through cn.write_Log with the codes "1" to "5",
        /// depending on which step failed, and the timer is switched back on whatever the outcome.
        /// A row whose upload is not counted stays at ServerUpdate1=0, so the next tick selects the
        /// same row again.
        /// </summary>
        private void tmrMasterLevel3_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off first stops another tick from starting while this one is
                // still waiting on either database. Both the end of the try block and the outer
                // catch switch it back on.
                tmrMasterLevel3.Enabled = false;
                string strSQL = "";
                int countResult = 0;
                strSQL = "";

                // The DataSet filled here lives until the end of the whole cycle, because the same
                // table is bulk-copied twice: once to the upload server and once to the local
                // staging table that drives the flag update.
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet dsData = new DataSet())
                            {
                                // TOP 1 with ORDER BY CommonId2 takes the pending row for this
                                // branch with the smallest CommonId2. Rows therefore go up one per
                                // tick in key order, and a row that keeps failing is picked again
                                // on every tick ahead of the rows behind it.
                                strSQL = "SELECT TOP 1 " + strMasterLevel31 + " FROM MasterLevel3 WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY CommonId2";

                                #region Get

                                // Only Close is conditional. Open runs in every case, and a
                                // connection created just above starts out closed, so in practice
                                // this line just opens it.
                                if (conn.State == ConnectionState.Open) conn.Close(); conn.Open();
                                cmd.CommandText = strSQL;
                                cmd.Connection = conn;
                                adp.SelectCommand = cmd;
                                // The rows come back as the first table of dsData, and their
                                // columns are in the order given by strMasterLevel31.
                                adp.Fill(dsData);
                                // The local connection is closed here because the rest of the
                                // cycle opens separate connections: first to the upload server,
                                // then a new local one for the flag update.
                                conn.Close();
                                #endregion

                                #region Set
                                // When no pending row exists for the branch, both checks fail and
                                // the cycle does nothing more than switch the timer back on.
                                if (dsData.Tables.Count > 0)
                                {
                                    if (dsData.Tables[0].Rows.Count > 0)
                                    {
                                        // The upload side uses the connection string from
                                        // cn.getConnectionServerUpload(), not the local
                                        // cn.getConnection(). All statements until the Close in
                                        // the finally run against that server.
                                        using (SqlConnection connOnLine = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdOnLine = new SqlCommand("", connOnLine))
                                            {
                                                try
                                                {
                                                    connOnLine.Open();
                                                    // @BranchId stays in the command's parameter
                                                    // collection while CommandText is swapped out. The
                                                    // UPDATE and INSERT below use it, while the DELETE
                                                    // statements put PageBase.BranchId straight into
                                                    // their text.
                                                    cmdOnLine.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Emptying this branch's staging rows before the
                                                    // copy means the UPDATE and INSERT only see the row
                                                    // read in this tick, even if an earlier cycle
                                                    // stopped before its closing DELETE.
                                                    cmdOnLine.CommandText = "DELETE FROM Z_Temp_MasterLevel3 WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdOnLine.ExecuteNonQuery();

                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(connOnLine))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is measured in seconds.
                                                            sbc.BulkCopyTimeout = 60000;
                                                            sbc.DestinationTableName = "Z_Temp_MasterLevel3";
                                                            // Without ColumnMappings, SqlBulkCopy matches source
                                                            // columns to Z_Temp_MasterLevel3 by ordinal
                                                            // position. The order of the columns in
                                                            // strMasterLevel31 therefore has to line up with the
                                                            // staging table's column order.
                                                            sbc.WriteToServer(dsData.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failed copy is logged with code "1" and is not
                                                            // rethrown. The UPDATE and INSERT still run, but
                                                            // they find no staged row, so countResult stays at 0
                                                            // and the row is not flagged.
                                                            cn.write_Log("MasterLevel3", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            // Closing in finally releases the bulk copy whether
                                                            // WriteToServer succeeded or not.
                                                            sbc.Close();
                                                        }
                                                    }
                                                    // This 60-second timeout covers only the statements
                                                    // that follow. The first DELETE ran with the
                                                    // command's default timeout of 30 seconds.
                                                    cmdOnLine.CommandTimeout = 60;
                                                    //Update
                                                    strSQL = "UPDATE d1 SET " + strMasterLevel32 + " ";
                                                    strSQL = strSQL + " FROM MasterLevel3 d1 INNER JOIN Z_Temp_MasterLevel3 d2 ON d1.CommonId2=d2.CommonId2 AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    // The UPDATE changes server rows that match a staged
                                                    // row on both CommonId2 and BranchId, limited to
                                                    // this branch. Which columns change, and to what
                                                    // values, is set by the SET list in
                                                    // strMasterLevel32.
                                                    cmdOnLine.CommandText = strSQL;
                                                    // ExecuteNonQuery returns the number of rows
                                                    // affected, and that count is added to countResult
                                                    // for the check after the upload.
                                                    countResult = countResult + cmdOnLine.ExecuteNonQuery();

                                                    //Insert
                                                    strSQL = " INSERT INTO MasterLevel3 (" + strMasterLevel31 + ")";
                                                    strSQL = strSQL + " SELECT " + strMasterLevel31 + "";
                                                    strSQL = strSQL + " FROM Z_Temp_MasterLevel3 tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT CommonId2,BranchId FROM MasterLevel3 tbl WHERE tbl.CommonId2=tb.CommonId2 AND tbl.BranchId=tb.BranchId)";
                                                    // NOT EXISTS skips staged rows whose CommonId2 and
                                                    // BranchId pair is already on the server. Because
                                                    // the UPDATE has run first, a staged row is counted
                                                    // either by the UPDATE or by this INSERT, not by
                                                    // both.
                                                    cmdOnLine.CommandText = strSQL;
                                                    // Worked case with one fetched row: if the server
                                                    // already has that key, the UPDATE returns 1 and the
                                                    // INSERT returns 0, so countResult is 1. If the key
                                                    // is new, the UPDATE returns 0 and the INSERT
                                                    // returns 1, so countResult is again 1. Either way
                                                    // the check 1 >= 1 passes.
                                                    countResult = countResult + cmdOnLine.ExecuteNonQuery();

                                                    // The leading semicolon only ends an empty
                                                    // statement. What this does is clear the branch's
                                                    // staging rows on the server once they have been
                                                    // applied.
                                                    strSQL = " ;DELETE FROM Z_Temp_MasterLevel3 WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdOnLine.CommandText = strSQL;
                                                    cmdOnLine.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Any failure on the server side, including opening
                                                    // the connection, is logged with code "2".
                                                    // countResult keeps whatever had been added before
                                                    // the failure, so an exception raised before the
                                                    // UPDATE leaves it at 0 and the row stays pending.
                                                    cn.write_Log("MasterLevel3", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    // The upload connection is closed before the local
                                                    // flag step starts, so the two connections are never
                                                    // open at the same time.
                                                    connOnLine.Close();
                                                }
                                            }
                                        }

                                        //Server Setting Update
                                        if (countResult >= dsData.Tables[0].Rows.Count)
                                        {
                                            // This block is reached only when countResult is at
                                            // least the number of fetched rows. Using >= means
                                            // extra matches, for example an UPDATE that hits more
                                            // than one server row, still let the row be flagged.
                                            // The flag step runs on a new local connection and
                                            // repeats the staging pattern against the local
                                            // Z_Temp_MasterLevel3 table.
                                            using (SqlConnection conn1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                                {
                                                    try
                                                    {
                                                        conn1.Open();

                                                        // Clearing this branch's local staging rows first
                                                        // means the UPDATE below flags only the row uploaded
                                                        // in this cycle.
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_MasterLevel3 WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sbc = new SqlBulkCopy(conn1))
                                                        {
                                                            try
                                                            {
                                                                sbc.BulkCopyTimeout = 60000;
                                                                sbc.DestinationTableName = "Z_Temp_MasterLevel3";
                                                                // This copies the same DataTable that was sent to
                                                                // the server, so the local join uses exactly the
                                                                // CommonId2 and BranchId values that were uploaded.
                                                                sbc.WriteToServer(dsData.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // If the local copy fails, it is logged with code
                                                                // "3". The UPDATE then finds nothing staged, the row
                                                                // stays at ServerUpdate1=0 and it is uploaded again
                                                                // on a later tick.
                                                                cn.write_Log("MasterLevel3", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sbc.Close();
                                                            }
                                                        }

                                                        // CommandTimeout is in seconds, so the local batch
                                                        // may run for up to 60000 seconds.
                                                        cmd1.CommandTimeout = 60000;

                                                        //Update
                                                        strSQL = "UPDATE d1 SET ServerUpdate1=1 "; 
                                                        strSQL = strSQL + " FROM MasterLevel3 d1 INNER JOIN Z_Temp_MasterLevel3 d2 ON d1.CommonId2=d2.CommonId2 AND d1.BranchId=d2.BranchId;";
                                                        strSQL = strSQL + " ;DELETE FROM Z_Temp_MasterLevel3 WHERE BranchId=" + PageBase.BranchId + "";
                                                        // The UPDATE joins on CommonId2 and BranchId with no
                                                        // further WHERE clause. The UPDATE and the DELETE
                                                        // are sent as one batch, so a single ExecuteNonQuery
                                                        // runs both.
                                                        cmd1.CommandText = strSQL;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failure during the local flag step is logged
                                                        // with code "4". The server already holds the row
                                                        // but it is still flagged 0, so the next tick sends
                                                        // it again, and the server-side UPDATE then matches
                                                        // the existing key.
                                                        cn.write_Log("MasterLevel3", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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
                                #endregion
                            }
                        }
                    }
                }
                strSQL = null;
                // This runs on the normal path, including when there was no pending row. The inner
                // catches handle failures in the upload and flag steps, so those do not prevent it
                // from running.
                tmrMasterLevel3.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code "5" covers anything the inner catches do not, such as a failed local SELECT
                // or an exception from the DataTable indexing. The timer is still switched back
                // on, so the polling continues.
                cn.write_Log("MasterLevel3", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMasterLevel3.Enabled = true;
            }
        }
        #endregion
        #region Master Setting
        /// <summary>
        /// Loads the two SQL fragments that tmrMasterSetting_Tick needs. strMasterSetting1 is the
        /// column list used in the tick's SELECT, bulk copies and INSERT, and strMasterSetting2 is
        /// the SET list for its server UPDATE. Nothing here catches exceptions, so any failure goes
        /// to the caller.
        /// </summary>
        private void tmrMasterSetting_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet dsData = new DataSet())
                        {
                            // The procedure is given the table name, and its result sets are
                            // expected to hold the column list in the first table and the SET list
                            // in the second.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MasterSetting'";

                            // As in the ticks, Open runs whatever the state, and the freshly
                            // created connection is closed at this point.
                            if (conn.State == ConnectionState.Open) conn.Close(); conn.Open();
                            cmd.CommandText = strSQL;
                            cmd.Connection = conn;
                            adp.SelectCommand = cmd;
                            adp.Fill(dsData);
                            conn.Close();

                            // Only the number of tables is checked. Reading Tables[1] and Rows[0]
                            // needs at least two result sets, each with a row, or the indexing
                            // throws.
                            if (dsData.Tables.Count > 0)
                            {
                                // The first cell of each of the first two tables is read as text.
                                // Any further rows or columns are ignored.
                                strMasterSetting1 = dsData.Tables[0].Rows[0][0].ToString();
                                strMasterSetting2 = dsData.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles one upload cycle for MasterSetting, keyed by MSId together with BranchId. It
        /// follows the same steps as the MasterLevel3 tick: read one pending row, stage it and
        /// update or insert it on the upload server, then stage it locally and set ServerUpdate1=1
        /// when the affected-row count covers it. Its log entries are tagged "MasterSetting" with
        /// the codes "1" to "5".
        /// </summary>
        private void tmrMasterSetting_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is switched off for the duration of the cycle and turned back on at
                // the end of the try block or in the catch.
                tmrMasterSetting.Enabled = false;
                string strSQL = "";
                int countResult = 0;
                strSQL = "";

                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet dsData = new DataSet())
                            {
                                // The SELECT needs strMasterSetting1 to have been filled by
                                // tmrMasterSetting_Get beforehand. Ordering by MSId sends the
                                // lowest pending MSId first.
                                strSQL = "SELECT TOP 1 " + strMasterSetting1 + " FROM MasterSetting WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY MSId";

                                #region Get

                                if (conn.State == ConnectionState.Open) conn.Close(); conn.Open();
                                cmd.CommandText = strSQL;
                                cmd.Connection = conn;
                                adp.SelectCommand = cmd;
                                adp.Fill(dsData);
                                conn.Close();
                                #endregion

                                #region Set
                                if (dsData.Tables.Count > 0)
                                {
                                    if (dsData.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection connOnLine = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdOnLine = new SqlCommand("", connOnLine))
                                            {
                                                try
                                                {
                                                    connOnLine.Open();
                                                    cmdOnLine.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The server staging rows for this branch are
                                                    // cleared before the copy, so only this tick's row
                                                    // is joined below.
                                                    cmdOnLine.CommandText = "DELETE FROM Z_Temp_MasterSetting WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdOnLine.ExecuteNonQuery();

                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(connOnLine))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000;
                                                            sbc.DestinationTableName = "Z_Temp_MasterSetting";
                                                            // Columns are matched by position, so
                                                            // strMasterSetting1 has to list them in the order of
                                                            // Z_Temp_MasterSetting.
                                                            sbc.WriteToServer(dsData.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("MasterSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc.Close();
                                                        }
                                                    }
                                                    // The 60-second timeout applies to the UPDATE, the
                                                    // INSERT and the final DELETE.
                                                    cmdOnLine.CommandTimeout = 60;
                                                    //Update
                                                    strSQL = "UPDATE d1 SET " + strMasterSetting2 + " ";
                                                    strSQL = strSQL + " FROM MasterSetting d1 INNER JOIN Z_Temp_MasterSetting d2 ON d1.MSId=d2.MSId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdOnLine.CommandText = strSQL;
                                                    // The UPDATE applies strMasterSetting2 to server
                                                    // rows that match on MSId and BranchId. A match adds
                                                    // its row count to countResult.
                                                    countResult = countResult + cmdOnLine.ExecuteNonQuery();

                                                    //Insert
                                                    strSQL = " INSERT INTO MasterSetting (" + strMasterSetting1 + ")";
                                                    strSQL = strSQL + " SELECT " + strMasterSetting1 + "";
                                                    strSQL = strSQL + " FROM Z_Temp_MasterSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MSId,BranchId FROM MasterSetting tbl WHERE tbl.MSId=tb.MSId AND tbl.BranchId=tb.BranchId)";
                                                    cmdOnLine.CommandText = strSQL;
                                                    // The INSERT adds the staged row only when no server
                                                    // row has the same MSId and BranchId. With one
                                                    // fetched row, either this statement or the UPDATE
                                                    // contributes the 1 needed for the check.
                                                    countResult = countResult + cmdOnLine.ExecuteNonQuery();

                                                    strSQL = " ;DELETE FROM Z_Temp_MasterSetting WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdOnLine.CommandText = strSQL;
                                                    cmdOnLine.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Server-side errors are logged under code "2" and
                                                    // do not reach the outer catch. A row that was not
                                                    // counted stays pending.
                                                    cn.write_Log("MasterSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connOnLine.Close();
                                                }
                                            }
                                        }

                                        //Server Setting Update
                                        if (countResult >= dsData.Tables[0].Rows.Count)
                                        {
                                            // The local flag step runs only when countResult is at
                                            // least the number of fetched rows. It stages the same
                                            // DataTable in the local Z_Temp_MasterSetting and
                                            // marks matching MasterSetting rows with
                                            // ServerUpdate1=1.
                                            using (SqlConnection conn1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                                {
                                                    try
                                                    {
                                                        conn1.Open();

                                                        cmd1.CommandText = "DELETE FROM Z_Temp_MasterSetting WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sbc = new SqlBulkCopy(conn1))
                                                        {
                                                            try
                                                            {
                                                                sbc.BulkCopyTimeout = 60000;
                                                                sbc.DestinationTableName = "Z_Temp_MasterSetting";
                                                                // The local staging table receives the same row,
                                                                // again matched by column position.
                                                                sbc.WriteToServer(dsData.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("MasterSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sbc.Close();
                                                            }
                                                        }

                                                        // This long timeout, in seconds, covers the batch
                                                        // that runs the UPDATE and the DELETE.
                                                        cmd1.CommandTimeout = 60000;

                                                        //Update
                                                        strSQL = "UPDATE d1 SET ServerUpdate1=1 ";
                                                        strSQL = strSQL + " FROM MasterSetting d1 INNER JOIN Z_Temp_MasterSetting d2 ON d1.MSId=d2.MSId AND d1.BranchId=d2.BranchId;";
                                                        strSQL = strSQL + " ;DELETE FROM Z_Temp_MasterSetting WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmd1.CommandText = strSQL;
                                                        // A single call runs both statements: the flag
                                                        // update joined on MSId and BranchId, then the
                                                        // clean-up of this branch's local staging rows.
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("MasterSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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
                                #endregion
                            }
                        }
                    }
                }
                strSQL = null;
                tmrMasterSetting.Enabled = true;
            }
            catch (Exception ex)
            {
                // Unexpected failures are logged with code "5", and the timer is switched back on
                // so the polling carries on.
                cn.write_Log("MasterSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMasterSetting.Enabled = true;
            }
        }
        #endregion

        #region Master Settings
        /// <summary>
        /// Loads strMasterSettings1, the column list, and strMasterSettings2, the SET list, for
        /// tmrMasterSettings_Tick. It follows the same pattern as tmrMasterSetting_Get and has the
        /// same requirement that at least two result sets come back, each with a row.
        /// </summary>
        private void tmrMasterSettings_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet dsData = new DataSet())
                        {
                            // The procedure argument is the table name MasterSettings. The rest of
                            // the logic matches the other _Get methods.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MasterSettings'";

                            if (conn.State == ConnectionState.Open) conn.Close(); conn.Open();
                            cmd.CommandText = strSQL;
                            cmd.Connection = conn;
                            adp.SelectCommand = cmd;
                            adp.Fill(dsData);
                            conn.Close();

                            if (dsData.Tables.Count > 0)
                            {
                                // These two fields are reused on every MasterSettings tick until
                                // this method runs again.
                                strMasterSettings1 = dsData.Tables[0].Rows[0][0].ToString();
                                strMasterSettings2 = dsData.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles one upload cycle for MasterSettings, keyed by MSID together with BranchId. It
        /// follows the same three steps as the other ticks: a local read, the server-side update or
        /// insert through Z_Temp_MasterSettings, and the local flag update. Log entries are tagged
        /// "MasterSettings" with the codes "1" to "5".
        /// </summary>
        private void tmrMasterSettings_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrMasterSettings.Enabled = false;
                string strSQL = "";
                int countResult = 0;
                strSQL = "";

                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet dsData = new DataSet())
                            {
                                // The SELECT takes the pending row for this branch with the
                                // smallest MSID, using the column list that tmrMasterSettings_Get
                                // loaded.
                                strSQL = "SELECT TOP 1 " + strMasterSettings1 + " FROM MasterSettings WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY MSID";

                                #region Get

                                if (conn.State == ConnectionState.Open) conn.Close(); conn.Open();
                                cmd.CommandText = strSQL;
                                cmd.Connection = conn;
                                adp.SelectCommand = cmd;
                                adp.Fill(dsData);
                                conn.Close();
                                #endregion

                                #region Set
                                if (dsData.Tables.Count > 0)
                                {
                                    if (dsData.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection connOnLine = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdOnLine = new SqlCommand("", connOnLine))
                                            {
                                                try
                                                {
                                                    connOnLine.Open();
                                                    cmdOnLine.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clearing this branch's server staging rows keeps
                                                    // the join below limited to the row copied in this
                                                    // tick.
                                                    cmdOnLine.CommandText = "DELETE FROM Z_Temp_MasterSettings WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdOnLine.ExecuteNonQuery();

                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(connOnLine))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000;
                                                            sbc.DestinationTableName = "Z_Temp_MasterSettings";
                                                            // Columns are matched by ordinal, so the order in
                                                            // strMasterSettings1 and the layout of
                                                            // Z_Temp_MasterSettings have to agree.
                                                            sbc.WriteToServer(dsData.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("MasterSettings", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc.Close();
                                                        }
                                                    }
                                                    cmdOnLine.CommandTimeout = 60;
                                                    //Update
                                                    strSQL = "UPDATE d1 SET " + strMasterSettings2 + " ";
                                                    strSQL = strSQL + " FROM MasterSettings d1 INNER JOIN Z_Temp_MasterSettings d2 ON d1.MSID=d2.MSID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdOnLine.CommandText = strSQL;
                                                    // The count from the UPDATE, which matches on MSID
                                                    // and BranchId, is added to countResult.
                                                    countResult = countResult + cmdOnLine.ExecuteNonQuery();

                                                    //Insert
                                                    strSQL = " INSERT INTO MasterSettings (" + strMasterSettings1 + ")";
                                                    strSQL = strSQL + " SELECT " + strMasterSettings1 + "";
                                                    strSQL = strSQL + " FROM Z_Temp_MasterSettings tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MSID,BranchId FROM MasterSettings tbl WHERE tbl.MSID=tb.MSID AND tbl.BranchId=tb.BranchId)";
                                                    cmdOnLine.CommandText = strSQL;
                                                    // Staged rows with no matching MSID and BranchId on
                                                    // the server are inserted. Together with the UPDATE,
                                                    // one fetched row gives countResult = 1 whether or
                                                    // not the key already existed.
                                                    countResult = countResult + cmdOnLine.ExecuteNonQuery();

                                                    strSQL = " ;DELETE FROM Z_Temp_MasterSettings WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdOnLine.CommandText = strSQL;
                                                    cmdOnLine.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Failures on the upload server are logged with code
                                                    // "2". If the failure came before any counted
                                                    // statement, countResult stays at 0 and the flag
                                                    // step is skipped.
                                                    cn.write_Log("MasterSettings", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connOnLine.Close();
                                                }
                                            }
                                        }

                                        //Server Setting Update
                                        if (countResult >= dsData.Tables[0].Rows.Count)
                                        {
                                            // The row is flagged locally only after the server
                                            // side has accounted for every fetched row. The flag
                                            // step uses its own local connection and the local
                                            // Z_Temp_MasterSettings table.
                                            using (SqlConnection conn1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                                {
                                                    try
                                                    {
                                                        conn1.Open();

                                                        cmd1.CommandText = "DELETE FROM Z_Temp_MasterSettings WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sbc = new SqlBulkCopy(conn1))
                                                        {
                                                            try
                                                            {
                                                                sbc.BulkCopyTimeout = 60000;
                                                                sbc.DestinationTableName = "Z_Temp_MasterSettings";
                                                                // The row copied here is the one uploaded in this
                                                                // cycle, so the join below flags exactly that MSID.
                                                                sbc.WriteToServer(dsData.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("MasterSettings", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sbc.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;

                                                        //Update
                                                        strSQL = "UPDATE d1 SET ServerUpdate1=1 ";
                                                        strSQL = strSQL + " FROM MasterSettings d1 INNER JOIN Z_Temp_MasterSettings d2 ON d1.MSID=d2.MSID AND d1.BranchId=d2.BranchId;";
                                                        strSQL = strSQL + " ;DELETE FROM Z_Temp_MasterSettings WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmd1.CommandText = strSQL;
                                                        // The UPDATE sets ServerUpdate1=1 on rows that match
                                                        // on MSID and BranchId, and the DELETE in the same
                                                        // batch empties this branch's local staging rows.
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("MasterSettings", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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
                                #endregion
                            }
                        }
                    }
                }
                strSQL = null;
                tmrMasterSettings.Enabled = true;
            }
            catch (Exception ex)
            {
                cn.write_Log("MasterSettings", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Even after a failure the timer is switched back on, so the same pending row is
                // tried again on the next tick.
                tmrMasterSettings.Enabled = true;
            }
        }
        #endregion

        #region Membership Followup
        /// <summary>
        /// Loads strMembership_Followup1, the column list, and strMembership_Followup2, the SET
        /// list, for tmrMembership_Followup_Tick. Like the other loaders, it needs two result sets
        /// each with a row, and any exception goes to the caller.
        /// </summary>
        private void tmrMembership_Followup_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet dsData = new DataSet())
                        {
                            // The procedure receives the table name Membership_Followup.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'Membership_Followup'";

                            if (conn.State == ConnectionState.Open) conn.Close(); conn.Open();
                            cmd.CommandText = strSQL;
                            cmd.Connection = conn;
                            adp.SelectCommand = cmd;
                            adp.Fill(dsData);
                            conn.Close();

                            if (dsData.Tables.Count > 0)
                            {
                                // Only the first cell of each table is kept. These strings are
                                // pasted straight into the tick's SELECT, INSERT and UPDATE text.
                                strMembership_Followup1 = dsData.Tables[0].Rows[0][0].ToString();
                                strMembership_Followup2 = dsData.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles one upload cycle for Membership_Followup, keyed by Followupid together with
        /// BranchId. It follows the same flow as the other ticks and uses the
        /// Z_Temp_Membership_Followup staging tables on both databases. Log entries are tagged
        /// "Membership_Followup" with the codes "1" to "5".
        /// </summary>
        private void tmrMembership_Followup_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off while the cycle talks to both databases.
                tmrMembership_Followup.Enabled = false;
                string strSQL = "";
                int countResult = 0;
                strSQL = "";

                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet dsData = new DataSet())
                            {
                                // The pending row with the smallest Followupid for this branch is
                                // chosen, and its columns come from strMembership_Followup1.
                                strSQL = "SELECT TOP 1 " + strMembership_Followup1 + " FROM Membership_Followup WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY Followupid";

                                #region Get

                                if (conn.State == ConnectionState.Open) conn.Close(); conn.Open();
                                cmd.CommandText = strSQL;
                                cmd.Connection = conn;
                                adp.SelectCommand = cmd;
                                adp.Fill(dsData);
                                conn.Close();
                                #endregion

                                #region Set
                                if (dsData.Tables.Count > 0)
                                {
                                    if (dsData.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection connOnLine = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdOnLine = new SqlCommand("", connOnLine))
                                            {
                                                try
                                                {
                                                    connOnLine.Open();
                                                    cmdOnLine.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The branch's staging rows on the upload server are
                                                    // removed before the new row is copied in.
                                                    cmdOnLine.CommandText = "DELETE FROM Z_Temp_Membership_Followup WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdOnLine.ExecuteNonQuery();

                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(connOnLine))
                                                    {
                                                        try
                                                        {
                                                            sbc.BulkCopyTimeout = 60000;
                                                            sbc.DestinationTableName = "Z_Temp_Membership_Followup";
                                                            // The copy matches columns by position, so the
                                                            // column list order has to follow the layout of
                                                            // Z_Temp_Membership_Followup.
                                                            sbc.WriteToServer(dsData.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("Membership_Followup", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc.Close();
                                                        }
                                                    }
                                                    cmdOnLine.CommandTimeout = 60;
                                                    //Update
                                                    strSQL = "UPDATE d1 SET " + strMembership_Followup2 + " ";
                                                    // The UPDATE applies strMembership_Followup2 to
                                                    // server rows that match on Followupid and BranchId,
                                                    // within this branch.
                                                    strSQL = strSQL + " FROM Membership_Followup d1 INNER JOIN Z_Temp_Membership_Followup d2 ON d1.Followupid=d2.Followupid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdOnLine.CommandText = strSQL;
                                                    countResult = countResult + cmdOnLine.ExecuteNonQuery();

                                                    //Insert
                                                    strSQL = " INSERT INTO Membership_Followup (" + strMembership_Followup1 + ")";
                                                    strSQL = strSQL + " SELECT " + strMembership_Followup1 + "";
                                                    strSQL = strSQL + " FROM Z_Temp_Membership_Followup tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Followupid,BranchId FROM Membership_Followup tbl WHERE tbl.Followupid=tb.Followupid AND tbl.BranchId=tb.BranchId)";
                                                    cmdOnLine.CommandText = strSQL;
                                                    // The INSERT covers the case where the Followupid
                                                    // and BranchId pair is new on the server. After the
                                                    // UPDATE and the INSERT, countResult is 1 for a
                                                    // single fetched row that was applied either way.
                                                    countResult = countResult + cmdOnLine.ExecuteNonQuery();

                                                    strSQL = " ;DELETE FROM Z_Temp_Membership_Followup WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdOnLine.CommandText = strSQL;
                                                    cmdOnLine.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Errors from the upload server are logged with code
                                                    // "2" instead of being rethrown, so the method goes
                                                    // on to the count check.
                                                    cn.write_Log("Membership_Followup", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connOnLine.Close();
                                                }
                                            }
                                        }

                                        //Server Setting Update
                                        if (countResult >= dsData.Tables[0].Rows.Count)
                                        {
                                            // This step runs only when countResult is at least the
                                            // number of fetched rows. It re-stages the uploaded
                                            // row in the local Z_Temp_Membership_Followup and sets
                                            // ServerUpdate1=1 on matching local rows.
                                            using (SqlConnection conn1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", conn1))
                                                {
                                                    try
                                                    {
                                                        conn1.Open();

                                                        cmd1.CommandText = "DELETE FROM Z_Temp_Membership_Followup WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy sbc = new SqlBulkCopy(conn1))
                                                        {
                                                            try
                                                            {
                                                                sbc.BulkCopyTimeout = 60000;
                                                                sbc.DestinationTableName = "Z_Temp_Membership_Followup";
                                                                // The same DataTable is copied locally, so the flag
                                                                // update matches the Followupid that was uploaded.
                                                                sbc.WriteToServer(dsData.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("Membership_Followup", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sbc.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;

                                                        //Update
                                                        strSQL = "UPDATE d1 SET ServerUpdate1=1 ";
                                                        // The join matches on Followupid and BranchId. The
                                                        // DELETE that follows in the same batch clears this
                                                        // branch's local staging rows.
                                                        strSQL = strSQL + " FROM Membership_Followup d1 INNER JOIN Z_Temp_Membership_Followup d2 ON d1.Followupid=d2.Followupid AND d1.BranchId=d2.BranchId;";
                                                        strSQL = strSQL + " ;DELETE FROM Z_Temp_Membership_Followup WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmd1.CommandText = strSQL;
                                                        cmd1.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("Membership_Followup", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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
                                #endregion
                            }
                        }
                    }
                }

                strSQL = null;
                // The normal path ends by switching the timer back on, so the next pending
                // Membership_Followup row is picked on the following tick.
                tmrMembership_Followup.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any exception not handled by the inner catches is logged with code "5" and the
                // polling continues.
                cn.write_Log("Membership_Followup", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMembership_Followup.Enabled = true;
            }
        }
        #endregion

        #region Membership_Query
        /// <summary>
        /// Loads strMembership_Query1 and strMembership_Query2 in the same way as the other
        /// loaders: the first cell of the first result set and the first cell of the second.
        /// </summary>
        private void tmrMembership_Query_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet dsData = new DataSet())
                        {
                            // The procedure argument is the table name Membership_Query.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'Membership_Query'";

                            if (conn.State == ConnectionState.Open) conn.Close(); conn.Open();
                            cmd.CommandText = strSQL;
                            cmd.Connection = conn;
                            adp.SelectCommand = cmd;
                            adp.Fill(dsData);
                            conn.Close();

                            if (dsData.Tables.Count > 0)
                            {
                                // The same indexing requirement applies: fewer than two result
                                // sets, or a result set without rows, makes this throw to the
                                // caller.
                                strMembership_Query1 = dsData.Tables[0].Rows[0][0].ToString();
                                strMembership_Query2 = dsData.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
