/*
 * Copies rows from four local tables to an upload server one row per timer tick, then flags each
 * copied row as sent in the local database. For each table a _Get method runs Set_XMLdata1_TypeIUD
 * with the table name and stores two SQL fragments in class fields: a column list and an UPDATE
 * SET clause. The matching _Tick handler splices these fragments into its statements, so _Get must
 * have filled them before the timer fires. Each tick picks the lowest-key row for this branch with
 * ServerUpdate1=0, bulk copies it into a Z_Temp_ staging table on the server, updates or inserts
 * the real table from staging, and then clears staging. Only when the server reports at least as
 * many affected rows as were picked is the row staged locally and set to ServerUpdate1=1, so a row
 * that fails stays unsent and is picked again on a later tick. The tick handlers write errors
 * through cn.write_Log with a stage code from 1 to 5 instead of throwing them.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

using System.ServiceProcess;
using System.Timers;
using System.Data;


namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region "tbl_Room_inventory"
        /// <summary>
        /// Loads the two SQL fragments that the tick handler needs for tbl_Room_inventory by
        /// running Set_XMLdata1_TypeIUD with the table name. The first cell of the first result set
        /// becomes the column list, which is used both as the SELECT list and as the INSERT column
        /// list. The first cell of the second result set becomes the text placed after UPDATE d1
        /// SET. There is no try block here, so errors reach the caller.
        /// </summary>
        private void tmrtbl_Room_inventory_Get()
        {
            using (SqlConnection objCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objCmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'tbl_Room_inventory'";
                            if (objCon.State == ConnectionState.Open) { objCon.Close(); }
                            objCon.Open();
                            objCmd.CommandText = strSQL;
                            objCmd.Connection = objCon;
                            da.SelectCommand = objCmd;
                            // The connection was opened explicitly, so Fill leaves it open
                            // afterwards; that is why the next line closes it.
                            da.Fill(ds);
                            objCon.Close();
                            // If the procedure returns no result set, both fields keep whatever
                            // values they had before.
                            if (ds.Tables.Count > 0)
                            {
                                // These class fields are shared with tmrtbl_Room_inventory_Tick,
                                // which reads them again on every tick.
                                strtbl_Room_inventory1 = ds.Tables[0].Rows[0][0].ToString();
                                strtbl_Room_inventory2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Pushes at most one unsent tbl_Room_inventory row per tick to the upload server and, once
        /// the server has taken it, flags that row as sent in the local database.
        /// </summary>
        private void tmrtbl_Room_inventory_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops the timer while this tick runs, so a second tick cannot pick the same
                // unsent row and push it at the same time. Both exit paths below turn the timer
                // back on.
                tmrtbl_Room_inventory.Enabled = false;
                // Adds up the rows affected by the server UPDATE and INSERT. The total is compared
                // with the number of rows picked to decide whether they can be flagged as sent.
                int iCnt = 0;
                string strSQL = "";

                using (SqlConnection objCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY cid means each tick handles only the unsent
                                // row with the lowest cid for this branch. The selected columns
                                // come from strtbl_Room_inventory1, so the DataTable has exactly
                                // those columns, in that order.
                                strSQL = "SELECT TOP 1 " + strtbl_Room_inventory1 + " FROM tbl_Room_inventory WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY cid";
                                if (objCon.State == ConnectionState.Open) { objCon.Close(); }
                                objCon.Open();
                                objCmd.CommandText = strSQL; objCmd.Connection = objCon; da.SelectCommand = objCmd; da.Fill(ds); objCon.Close();
                                // When there is no unsent row, nothing else happens this tick and
                                // the timer is simply re-enabled.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region "Create Temp Table & Update XMLSND"
                                    // Server phase: every statement from here to the matching
                                    // catch runs on the upload connection returned by
                                    // cn.getConnectionServerUpload.
                                    using (SqlConnection objConServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand objCmdServer = new SqlCommand("", objConServer))
                                        {
                                            try
                                            {
                                                objConServer.Open();
                                                // @BranchId is added once and reused by both the
                                                // UPDATE and the INSERT that follow on this same
                                                // command.
                                                objCmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes this branch's leftover staging rows first,
                                                // so the UPDATE and INSERT below see only the row
                                                // copied in next.
                                                objCmdServer.CommandText = "DELETE FROM Z_Temp_tbl_Room_inventory WHERE BranchId=" + PageBase.BranchId; objCmdServer.ExecuteNonQuery();
                                                using (SqlBulkCopy BC = new SqlBulkCopy(objConServer))
                                                {
                                                    // Without ColumnMappings, SqlBulkCopy matches
                                                    // DataTable columns to Z_Temp_tbl_Room_inventory by
                                                    // position, so the order in strtbl_Room_inventory1
                                                    // must match the staging table. A failure is logged
                                                    // with code 1 and swallowed, so the statements below
                                                    // still run but find nothing staged and affect 0
                                                    // rows.
                                                    try
                                                    { BC.BulkCopyTimeout = 60000; BC.DestinationTableName = "Z_Temp_tbl_Room_inventory"; BC.WriteToServer(ds.Tables[0]); }
                                                    catch (Exception ex) { cn.write_Log("tbl_Room_inventory", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { BC.Close(); }
                                                }
                                                // This timeout, in seconds, applies to the UPDATE
                                                // and INSERT that follow.
                                                objCmdServer.CommandTimeout = 60;
                                                // Overwrites server rows that have the same cid and
                                                // BranchId as a staged row, using the assignments in
                                                // strtbl_Room_inventory2. The number of affected
                                                // rows is added to iCnt.
                                                strSQL = "UPDATE d1 SET " + strtbl_Room_inventory2 + " FROM tbl_Room_inventory d1 INNER JOIN Z_Temp_tbl_Room_inventory d2 ON d1.cid=d2.cid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                objCmdServer.CommandText = strSQL; iCnt = iCnt + objCmdServer.ExecuteNonQuery();
                                                // Inserts staged rows whose cid and BranchId pair is
                                                // not yet on the server, so each staged row is
                                                // counted once across the two statements. For
                                                // example, a row that already exists gives UPDATE 1
                                                // + INSERT 0 = 1, and a new row gives 0 + 1 = 1.
                                                strSQL = " INSERT INTO tbl_Room_inventory (" + strtbl_Room_inventory1 + ")";
                                                strSQL = strSQL + " SELECT " + strtbl_Room_inventory1;
                                                strSQL += " FROM Z_Temp_tbl_Room_inventory tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT cid,BranchId FROM tbl_Room_inventory tbl WHERE tbl.cid=tb.cid AND tbl.BranchId=tb.BranchId)";
                                                objCmdServer.CommandText = strSQL; iCnt = iCnt + objCmdServer.ExecuteNonQuery();
                                                // Empties this branch's server staging rows so the
                                                // next tick starts clean there. The leading
                                                // semicolon only ends a statement and changes
                                                // nothing.
                                                strSQL = " ;DELETE FROM Z_Temp_tbl_Room_inventory WHERE BranchId=" + PageBase.BranchId; objCmdServer.CommandText = strSQL; objCmdServer.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("tbl_Room_inventory", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { objConServer.Close(); }
                                        }
                                    }
                                    #endregion

                                    #region "Create Temp Table & Update XMLRCV"
                                    // Flags the row only if the server affected at least as many
                                    // rows as were picked. With one picked row, an iCnt of 1
                                    // passes. If the bulk copy or the server phase failed first,
                                    // iCnt stays 0, the row keeps ServerUpdate1=0, and the next
                                    // tick picks it again.
                                    if (iCnt >= ds.Tables[0].Rows.Count)
                                    {
                                        // Local phase: it runs against the same local database the
                                        // row was read from.
                                        using (SqlConnection objCon1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand objCmd1 = new SqlCommand("", objCon1))
                                            {
                                                try
                                                {
                                                    objCon1.Open();
                                                    // Clears this branch's rows from local staging
                                                    // before restaging the same DataTable, so the join
                                                    // below matches only the row that was just sent.
                                                    objCmd1.CommandText = "DELETE FROM Z_Temp_tbl_Room_inventory WHERE BranchId=" + PageBase.BranchId; objCmd1.ExecuteNonQuery();

                                                    // If this local bulk copy fails, code 3 is logged
                                                    // and the join below has nothing to match, so no row
                                                    // is flagged and the row is sent again on a later
                                                    // tick.
                                                    using (SqlBulkCopy BC1 = new SqlBulkCopy(objCon1))
                                                    {
                                                        try
                                                        { BC1.BulkCopyTimeout = 60000; BC1.DestinationTableName = "Z_Temp_tbl_Room_inventory"; BC1.WriteToServer(ds.Tables[0]); }
                                                        catch (Exception ex) { cn.write_Log("tbl_Room_inventory", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { BC1.Close(); }
                                                    }
                                                    objCmd1.CommandTimeout = 60000;

                                                    // Sets ServerUpdate1=1 on local rows joined to
                                                    // staging by cid and BranchId, which keeps them out
                                                    // of the next tick's SELECT. The DELETE is appended
                                                    // to the same batch, so one ExecuteNonQuery both
                                                    // flags the row and clears staging.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_Room_inventory d1 INNER JOIN Z_Temp_tbl_Room_inventory d2 ON d1.cid=d2.cid AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_tbl_Room_inventory WHERE BranchId=" + PageBase.BranchId;
                                                    objCmd1.CommandText = strSQL; objCmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("tbl_Room_inventory", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { objCon1.Close(); }
                                            }
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }

                strSQL = null;
                // This runs after every connection above has been disposed. Re-enabling the timer
                // lets the following tick take the next unsent row.
                tmrtbl_Room_inventory.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 covers failures outside the inner try blocks, such as the local SELECT
                // failing or the column-list fields not yet being filled. The timer is still
                // re-enabled here so syncing continues.
                cn.write_Log("tbl_Room_inventory", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_Room_inventory.Enabled = true;
            }
        }
        #endregion
        #region "Tbl_StatusAll"
        /// <summary>
        /// Fills strTbl_StatusAll1 (the column list) and strTbl_StatusAll2 (the UPDATE SET text)
        /// from the first cell of the two result sets that Set_XMLdata1_TypeIUD returns for
        /// Tbl_StatusAll. Exceptions are not caught and go to the caller.
        /// </summary>
        private void tmrTbl_StatusAll_Get()
        {
            using (SqlConnection objCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objCmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'Tbl_StatusAll'";
                            if (objCon.State == ConnectionState.Open) { objCon.Close(); }
                            objCon.Open();
                            objCmd.CommandText = strSQL;
                            objCmd.Connection = objCon;
                            da.SelectCommand = objCmd;
                            // Fill keeps the connection open because it was already open when Fill
                            // was called; it is closed explicitly right after.
                            da.Fill(ds);
                            objCon.Close();
                            // With no result set, the two fields keep their earlier values.
                            if (ds.Tables.Count > 0)
                            {
                                strTbl_StatusAll1 = ds.Tables[0].Rows[0][0].ToString();
                                strTbl_StatusAll2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends the Tbl_StatusAll row with the lowest TSAId still marked ServerUpdate1=0 for this
        /// branch, then flags it locally if the server took it; at most one row is handled per
        /// tick.
        /// </summary>
        private void tmrTbl_StatusAll_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled first so an overlapping tick cannot push the same row twice; it is
                // turned back on at the end of both the normal path and the catch path.
                tmrTbl_StatusAll.Enabled = false;
                int iCnt = 0;
                string strSQL = "";

                using (SqlConnection objCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The column list comes from strTbl_StatusAll1, so it must already
                                // have been loaded by tmrTbl_StatusAll_Get. Ordering by TSAId
                                // makes the rows go out in ascending key order, one per tick.
                                strSQL = "SELECT TOP 1 " + strTbl_StatusAll1 + " FROM Tbl_StatusAll WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY TSAId";
                                if (objCon.State == ConnectionState.Open) { objCon.Close(); }
                                objCon.Open();
                                objCmd.CommandText = strSQL; objCmd.Connection = objCon; da.SelectCommand = objCmd; da.Fill(ds); objCon.Close();
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region "Create Temp Table & Update XMLSND"
                                    // Server phase on the upload connection: clear staging, bulk
                                    // copy the row, update or insert the real table, then clear
                                    // staging again.
                                    using (SqlConnection objConServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand objCmdServer = new SqlCommand("", objConServer))
                                        {
                                            try
                                            {
                                                objConServer.Open();
                                                // The parameter is shared by the UPDATE and INSERT
                                                // below, because they reuse this command object.
                                                objCmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Starts from empty staging for this branch, so only
                                                // the row just read is merged.
                                                objCmdServer.CommandText = "DELETE FROM Z_Temp_Tbl_StatusAll WHERE BranchId=" + PageBase.BranchId; objCmdServer.ExecuteNonQuery();
                                                using (SqlBulkCopy BC = new SqlBulkCopy(objConServer))
                                                {
                                                    // The bulk copy maps columns by position into
                                                    // Z_Temp_Tbl_StatusAll. A failure is logged as code
                                                    // 1 and execution continues, leaving the merge with
                                                    // no staged rows.
                                                    try
                                                    { BC.BulkCopyTimeout = 60000; BC.DestinationTableName = "Z_Temp_Tbl_StatusAll"; BC.WriteToServer(ds.Tables[0]); }
                                                    catch (Exception ex) { cn.write_Log("Tbl_StatusAll", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { BC.Close(); }
                                                }

                                                objCmdServer.CommandTimeout = 60;
                                                // Updates server rows whose TSAId and BranchId match
                                                // a staged row, using the SET text in
                                                // strTbl_StatusAll2, and counts the affected rows
                                                // into iCnt.
                                                strSQL = "UPDATE d1 SET " + strTbl_StatusAll2 + " FROM Tbl_StatusAll d1 INNER JOIN Z_Temp_Tbl_StatusAll d2 ON d1.TSAId=d2.TSAId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                objCmdServer.CommandText = strSQL; iCnt = iCnt + objCmdServer.ExecuteNonQuery();
                                                // Inserts only the staged rows whose TSAId and
                                                // BranchId pair is missing on the server. A row is
                                                // either updated or inserted, so one picked row
                                                // normally brings iCnt to 1.
                                                strSQL = " INSERT INTO Tbl_StatusAll (" + strTbl_StatusAll1 + ")";
                                                strSQL = strSQL + " SELECT " + strTbl_StatusAll1;
                                                strSQL += " FROM Z_Temp_Tbl_StatusAll tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TSAId,BranchId FROM Tbl_StatusAll tbl WHERE tbl.TSAId=tb.TSAId AND tbl.BranchId=tb.BranchId)";
                                                objCmdServer.CommandText = strSQL; iCnt = iCnt + objCmdServer.ExecuteNonQuery();
                                                // Leaves no staging rows behind for this branch on
                                                // the server.
                                                strSQL = " ;DELETE FROM Z_Temp_Tbl_StatusAll WHERE BranchId=" + PageBase.BranchId; objCmdServer.CommandText = strSQL; objCmdServer.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("Tbl_StatusAll", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { objConServer.Close(); }
                                        }
                                    }
                                    #endregion

                                    #region "Create Temp Table & Update XMLRCV"
                                    // The row is flagged only when iCnt reached the picked row
                                    // count. For example, 1 >= 1 after a successful merge, but 0
                                    // >= 1 fails after a logged error, and the row is retried on a
                                    // later tick.
                                    if (iCnt >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection objCon1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand objCmd1 = new SqlCommand("", objCon1))
                                            {
                                                try
                                                {
                                                    objCon1.Open();
                                                    // Local staging is cleared for this branch before
                                                    // the same DataTable is copied in, so the flagging
                                                    // join sees only this row.
                                                    objCmd1.CommandText = "DELETE FROM Z_Temp_Tbl_StatusAll WHERE BranchId=" + PageBase.BranchId; objCmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy BC1 = new SqlBulkCopy(objCon1))
                                                    {
                                                        // A failure here logs code 3, and the row stays
                                                        // unsent because nothing is staged for the join.
                                                        try
                                                        { BC1.BulkCopyTimeout = 60000; BC1.DestinationTableName = "Z_Temp_Tbl_StatusAll"; BC1.WriteToServer(ds.Tables[0]); }
                                                        catch (Exception ex) { cn.write_Log("Tbl_StatusAll", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { BC1.Close(); }
                                                    }
                                                    objCmd1.CommandTimeout = 60000;
                                                    // Joins on TSAId and BranchId to set
                                                    // ServerUpdate1=1, then clears local staging in the
                                                    // same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM Tbl_StatusAll d1 INNER JOIN Z_Temp_Tbl_StatusAll d2 ON d1.TSAId=d2.TSAId AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_Tbl_StatusAll WHERE BranchId=" + PageBase.BranchId;
                                                    objCmd1.CommandText = strSQL; objCmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("Tbl_StatusAll", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { objCon1.Close(); }
                                            }
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }

                strSQL = null;
                // Lets the following tick pick the next unsent Tbl_StatusAll row.
                tmrTbl_StatusAll.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 is any failure outside the inner try blocks. The timer is re-enabled here
                // as well, so one bad tick does not stop syncing.
                cn.write_Log("Tbl_StatusAll", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTbl_StatusAll.Enabled = true;
            }
        }
        #endregion
        #region "tbl_User_Editing_Rights"
        /// <summary>
        /// Reads the column list and the UPDATE SET text for tbl_User_Editing_Rights from the first
        /// cell of each result set returned by Set_XMLdata1_TypeIUD, and stores them for
        /// tmrtbl_User_Editing_Rights_Tick.
        /// </summary>
        private void tmrtbl_User_Editing_Rights_Get()
        {
            using (SqlConnection objCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objCmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'tbl_User_Editing_Rights'";
                            if (objCon.State == ConnectionState.Open) { objCon.Close(); }
                            objCon.Open();
                            objCmd.CommandText = strSQL;
                            objCmd.Connection = objCon;
                            da.SelectCommand = objCmd;
                            da.Fill(ds);
                            objCon.Close();
                            // If no result set comes back, both fields are left as they were.
                            if (ds.Tables.Count > 0)
                            {
                                strtbl_User_Editing_Rights1 = ds.Tables[0].Rows[0][0].ToString();
                                strtbl_User_Editing_Rights2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Pushes one unsent tbl_User_Editing_Rights row, picked by lowest RID, per tick and flags
        /// it as sent locally only when the server merge succeeded.
        /// </summary>
        private void tmrtbl_User_Editing_Rights_Tick(object sender, EventArgs e)
        {
            try
            {
                // Prevents re-entry while a row is in flight; the timer is enabled again on both
                // exit paths.
                tmrtbl_User_Editing_Rights.Enabled = false;
                int iCnt = 0;
                string strSQL = "";

                using (SqlConnection objCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the unsent row with the lowest RID for this branch, using
                                // the column list from strtbl_User_Editing_Rights1. If that field
                                // has not been filled, this SELECT fails and the outer catch logs
                                // code 5.
                                strSQL = "SELECT TOP 1 " + strtbl_User_Editing_Rights1 + " FROM tbl_User_Editing_Rights WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY RID";
                                if (objCon.State == ConnectionState.Open) { objCon.Close(); }
                                objCon.Open();
                                objCmd.CommandText = strSQL; objCmd.Connection = objCon; da.SelectCommand = objCmd; da.Fill(ds); objCon.Close();
                                // Nothing further is done when every row for this branch is
                                // already sent.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region "Create Temp Table & Update XMLSND"
                                    using (SqlConnection objConServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand objCmdServer = new SqlCommand("", objConServer))
                                        {
                                            try
                                            {
                                                objConServer.Open();
                                                objCmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch from
                                                // Z_Temp_tbl_User_Editing_Rights on the server, so
                                                // the merge below sees only the row about to be bulk
                                                // copied.
                                                objCmdServer.CommandText = "DELETE FROM Z_Temp_tbl_User_Editing_Rights WHERE BranchId=" + PageBase.BranchId; objCmdServer.ExecuteNonQuery();

                                                using (SqlBulkCopy BC = new SqlBulkCopy(objConServer))
                                                {
                                                    // Column order in the DataTable must match the
                                                    // staging table, because no column mappings are set.
                                                    // A logged failure here (code 1) makes the merge
                                                    // affect 0 rows.
                                                    try
                                                    { BC.BulkCopyTimeout = 60000; BC.DestinationTableName = "Z_Temp_tbl_User_Editing_Rights"; BC.WriteToServer(ds.Tables[0]); }
                                                    catch (Exception ex) { cn.write_Log("tbl_User_Editing_Rights", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { BC.Close(); }
                                                }
                                                objCmdServer.CommandTimeout = 60;
                                                // Merge step one: server rows with a matching RID
                                                // and BranchId take the assignments from
                                                // strtbl_User_Editing_Rights2, and the affected
                                                // count goes into iCnt.
                                                strSQL = "UPDATE d1 SET " + strtbl_User_Editing_Rights2 + " FROM tbl_User_Editing_Rights d1 INNER JOIN Z_Temp_tbl_User_Editing_Rights d2 ON d1.RID=d2.RID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                objCmdServer.CommandText = strSQL; iCnt = iCnt + objCmdServer.ExecuteNonQuery();
                                                // Merge step two: staged rows with no server row of
                                                // the same RID and BranchId are inserted, so iCnt
                                                // ends at 1 for a single picked row in either case.
                                                strSQL = " INSERT INTO tbl_User_Editing_Rights (" + strtbl_User_Editing_Rights1 + ")";
                                                strSQL = strSQL + " SELECT " + strtbl_User_Editing_Rights1;
                                                strSQL += " FROM Z_Temp_tbl_User_Editing_Rights tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT RID,BranchId FROM tbl_User_Editing_Rights tbl WHERE tbl.RID=tb.RID AND tbl.BranchId=tb.BranchId)";
                                                objCmdServer.CommandText = strSQL; iCnt = iCnt + objCmdServer.ExecuteNonQuery();
                                                // Clears this branch's server staging after the
                                                // merge.
                                                strSQL = " ;DELETE FROM Z_Temp_tbl_User_Editing_Rights WHERE BranchId=" + PageBase.BranchId; objCmdServer.CommandText = strSQL; objCmdServer.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("tbl_User_Editing_Rights", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { objConServer.Close(); }
                                        }
                                    }
                                    #endregion

                                    #region "Create Temp Table & Update XMLRCV"
                                    // An iCnt below the picked count, for example 0 after a server
                                    // error, leaves the row unflagged so a later tick resends it.
                                    if (iCnt >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection objCon1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand objCmd1 = new SqlCommand("", objCon1))
                                            {
                                                try
                                                {
                                                    objCon1.Open();
                                                    // Restages the same row in the local staging table
                                                    // after clearing this branch's earlier rows.
                                                    objCmd1.CommandText = "DELETE FROM Z_Temp_tbl_User_Editing_Rights WHERE BranchId=" + PageBase.BranchId; objCmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy BC1 = new SqlBulkCopy(objCon1))
                                                    {
                                                        try
                                                        { BC1.BulkCopyTimeout = 60000; BC1.DestinationTableName = "Z_Temp_tbl_User_Editing_Rights"; BC1.WriteToServer(ds.Tables[0]); }
                                                        catch (Exception ex) { cn.write_Log("tbl_User_Editing_Rights", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { BC1.Close(); }
                                                    }
                                                    objCmd1.CommandTimeout = 60000;

                                                    // Flags the matching local row with ServerUpdate1=1
                                                    // by RID and BranchId, then clears local staging,
                                                    // all in one batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_User_Editing_Rights d1 INNER JOIN Z_Temp_tbl_User_Editing_Rights d2 ON d1.RID=d2.RID AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_tbl_User_Editing_Rights WHERE BranchId=" + PageBase.BranchId;
                                                    objCmd1.CommandText = strSQL; objCmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("tbl_User_Editing_Rights", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { objCon1.Close(); }
                                            }
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }

                strSQL = null;
                // Normal end of the tick: the timer resumes and the next tick takes the next RID.
                tmrtbl_User_Editing_Rights.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs stage 5 for errors outside the inner blocks and still restarts the timer.
                cn.write_Log("tbl_User_Editing_Rights", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_User_Editing_Rights.Enabled = true;
            }
        }
        #endregion
        #region "TBL_Void_Reason_Master"
        /// <summary>
        /// Loads strTBL_Void_Reason_Master1 (the column list) and strTBL_Void_Reason_Master2 (the
        /// UPDATE SET text) from Set_XMLdata1_TypeIUD for TBL_Void_Reason_Master. The tick handler
        /// depends on both fields.
        /// </summary>
        private void tmrTBL_Void_Reason_Master_Get()
        {
            using (SqlConnection objCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand objCmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'TBL_Void_Reason_Master'";
                            if (objCon.State == ConnectionState.Open) { objCon.Close(); }
                            objCon.Open();
                            objCmd.CommandText = strSQL;
                            objCmd.Connection = objCon;
                            da.SelectCommand = objCmd;
                            da.Fill(ds);
                            objCon.Close();
                            // Without a result set, the previously stored fragments stay in place.
                            if (ds.Tables.Count > 0)
                            {
                                strTBL_Void_Reason_Master1 = ds.Tables[0].Rows[0][0].ToString();
                                strTBL_Void_Reason_Master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves the TBL_Void_Reason_Master row with the lowest unsent ReasonID for this branch to
        /// the server, then marks it ServerUpdate1=1 locally when the merge succeeded.
        /// </summary>
        private void tmrTBL_Void_Reason_Master_Tick(object sender, EventArgs e)
        {
            try
            {
                // Holds off further ticks until this one finishes, so the same ReasonID is not
                // sent twice at once.
                tmrTBL_Void_Reason_Master.Enabled = false;
                int iCnt = 0;
                string strSQL = "";

                using (SqlConnection objCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Orders by ReasonID, so rows leave in ascending key order, one
                                // per tick.
                                strSQL = "SELECT TOP 1 " + strTBL_Void_Reason_Master1 + " FROM TBL_Void_Reason_Master WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY ReasonID";
                                if (objCon.State == ConnectionState.Open) { objCon.Close(); }
                                objCon.Open();
                                objCmd.CommandText = strSQL; objCmd.Connection = objCon; da.SelectCommand = objCmd; da.Fill(ds); objCon.Close();
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    #region "Create Temp Table & Update XMLSND"
                                    using (SqlConnection objConServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand objCmdServer = new SqlCommand("", objConServer))
                                        {
                                            try
                                            {
                                                objConServer.Open();
                                                objCmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Empties this branch's server staging before the
                                                // single row is copied in.
                                                objCmdServer.CommandText = "DELETE FROM Z_Temp_TBL_Void_Reason_Master WHERE BranchId=" + PageBase.BranchId; objCmdServer.ExecuteNonQuery();

                                                using (SqlBulkCopy BC = new SqlBulkCopy(objConServer))
                                                {
                                                    // Positional bulk copy into
                                                    // Z_Temp_TBL_Void_Reason_Master. An error is logged
                                                    // as code 1, and the merge then changes nothing, so
                                                    // iCnt stays 0.
                                                    try
                                                    { BC.BulkCopyTimeout = 60000; BC.DestinationTableName = "Z_Temp_TBL_Void_Reason_Master"; BC.WriteToServer(ds.Tables[0]); }
                                                    catch (Exception ex) { cn.write_Log("TBL_Void_Reason_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { BC.Close(); }
                                                }
                                                objCmdServer.CommandTimeout = 60;
                                                // Updates the server copy that shares ReasonID and
                                                // BranchId with the staged row, and adds the
                                                // affected count to iCnt.
                                                strSQL = "UPDATE d1 SET " + strTBL_Void_Reason_Master2 + " FROM TBL_Void_Reason_Master d1 INNER JOIN Z_Temp_TBL_Void_Reason_Master d2 ON d1.ReasonID=d2.ReasonID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                objCmdServer.CommandText = strSQL; iCnt = iCnt + objCmdServer.ExecuteNonQuery();
                                                // Inserts the staged row only when no server row has
                                                // the same ReasonID and BranchId, so for one row
                                                // either this statement or the UPDATE contributes 1.
                                                strSQL = " INSERT INTO TBL_Void_Reason_Master (" + strTBL_Void_Reason_Master1 + ")";
                                                strSQL = strSQL + " SELECT " + strTBL_Void_Reason_Master1;
                                                strSQL += " FROM Z_Temp_TBL_Void_Reason_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ReasonID,BranchId FROM TBL_Void_Reason_Master tbl WHERE tbl.ReasonID=tb.ReasonID AND tbl.BranchId=tb.BranchId)";
                                                objCmdServer.CommandText = strSQL; iCnt = iCnt + objCmdServer.ExecuteNonQuery();
                                                // Clears server staging for this branch once the
                                                // merge is done.
                                                strSQL = " ;DELETE FROM Z_Temp_TBL_Void_Reason_Master WHERE BranchId=" + PageBase.BranchId; objCmdServer.CommandText = strSQL; objCmdServer.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("TBL_Void_Reason_Master", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { objConServer.Close(); }
                                        }
                                    }
                                    #endregion

                                    #region "Create Temp Table & Update XMLRCV"
                                    // Local flagging happens only if iCnt reached the picked
                                    // count; otherwise the row stays at ServerUpdate1=0 and is
                                    // picked again.
                                    if (iCnt >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection objCon1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand objCmd1 = new SqlCommand("", objCon1))
                                            {
                                                try
                                                {
                                                    objCon1.Open();
                                                    // Clears local staging for this branch so the join
                                                    // flags only the row that was just sent.
                                                    objCmd1.CommandText = "DELETE FROM Z_Temp_TBL_Void_Reason_Master WHERE BranchId=" + PageBase.BranchId; objCmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy BC1 = new SqlBulkCopy(objCon1))
                                                    {
                                                        try
                                                        { BC1.BulkCopyTimeout = 60000; BC1.DestinationTableName = "Z_Temp_TBL_Void_Reason_Master"; BC1.WriteToServer(ds.Tables[0]); }
                                                        catch (Exception ex) { cn.write_Log("TBL_Void_Reason_Master", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { BC1.Close(); }
                                                    }
                                                    objCmd1.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the local row joined by
                                                    // ReasonID and BranchId, then deletes the staging
                                                    // rows in the same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM TBL_Void_Reason_Master d1 INNER JOIN Z_Temp_TBL_Void_Reason_Master d2 ON d1.ReasonID=d2.ReasonID AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_TBL_Void_Reason_Master WHERE BranchId=" + PageBase.BranchId;
                                                    objCmd1.CommandText = strSQL; objCmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("TBL_Void_Reason_Master", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { objCon1.Close(); }
                                            }
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }

                strSQL = null;
                // Re-enabled only after all work and disposal, so ticks never overlap.
                tmrTBL_Void_Reason_Master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs code 5 for failures outside the inner try blocks and restarts the timer, so
                // later ticks retry the row.
                cn.write_Log("TBL_Void_Reason_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTBL_Void_Reason_Master.Enabled = true;
            }
        }
        #endregion
    }
}
