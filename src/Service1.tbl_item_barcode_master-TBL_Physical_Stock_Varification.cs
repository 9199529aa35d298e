/*
 * Uploads pending rows of four branch tables from the local database to an upload server, one row
 * per timer tick. Each tick handler reads the lowest-keyed row for PageBase.BranchId whose
 * ServerUpdate1 flag is 0, bulk-copies it into a server Z_Temp_ staging table, and merges it into
 * the server table: an UPDATE fixes rows that match on key and branch, and an INSERT adds rows
 * that are missing. Only when those two statements touch at least as many rows as were read does
 * the handler stage the same row locally and set its ServerUpdate1 to 1. The column list and the
 * SET clause in that SQL come from string fields; the _Get methods fill them by calling
 * Set_XMLdata1_TypeIUD with the table name, so the fields must hold that text before a tick runs.
 * Each handler turns its timer off while it works, turns it back on afterwards, and logs failures
 * through cn.write_Log with a numbered stage code.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Data;
using System.Data.SqlClient;


namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {

        //******* tbl_item_barcode_master
        private void tmrtbl_item_barcode_master_Tick(object sender, EventArgs e)
        {

            // Any failure that no inner handler catches reaches the outer catch. That catch logs
            // it with code 5 and turns the timer back on, so one bad tick does not stop this
            // table's upload for good.
            try
            {

                // Turns the timer off for the length of the tick, so another tick does not start a
                // second upload of the same pending row. It is turned back on at the end of the
                // try block and again in the outer catch.
                tmrtbl_item_barcode_master.Enabled = false;
                // cnt adds up the rows touched by the server UPDATE and INSERT, and it later
                // decides whether the local row may be flagged as uploaded. It stays 0 if the
                // server step throws before either statement runs.
                int cnt = 0;
                string query = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the single pending row (ServerUpdate1=0) of this branch
                                // that has the lowest StockId, so each tick sends one row and
                                // lower keys go first. strtbl_item_barcode_master1 is pasted into
                                // the SQL as text, so it must hold a comma-separated column list.
                                query = "SELECT TOP 1 " + strtbl_item_barcode_master1 + " FROM tbl_item_barcode_master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY StockId";
                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                cmd.CommandText = query;
                                cmd.Connection = con;
                                // BranchId is bound as a parameter rather than concatenated, and
                                // the same branch value scopes every later statement in this tick.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();
                                // When nothing is pending, the tick skips all server and local
                                // work and only turns the timer back on.
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {

                                    // Opens a second connection, this one to the upload server
                                    // from cn.getConnectionServerUpload(). The local read
                                    // connection has already been closed, and the row now lives
                                    // only in the DataSet.
                                    using (SqlConnection conserver = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdserver = new SqlCommand("", conserver))
                                        {
                                            try
                                            {
                                                conserver.Open();
                                                // The one @BranchId parameter stays attached to
                                                // cmdserver and serves every statement run through
                                                // it below: the staging delete, the UPDATE, the
                                                // INSERT and the cleanup.
                                                cmdserver.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's leftover rows from the server
                                                // staging table before copying. Otherwise rows left
                                                // by an earlier pass that failed partway would be
                                                // merged again together with the new row. Rows of
                                                // other branches in the shared staging table are
                                                // left alone.
                                                cmdserver.CommandText = "DELETE FROM Z_Temp_tbl_item_barcode_master WHERE BranchId=@BranchId";
                                                cmdserver.ExecuteNonQuery();
                                                // SqlBulkCopy writes the DataTable straight into
                                                // Z_Temp_tbl_item_barcode_master. The DataTable's
                                                // columns come from the same column list, so the
                                                // staging table needs columns that can receive them.
                                                using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conserver))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is measured in seconds, so this
                                                        // copy of at most one row may run for up to 60000
                                                        // seconds.
                                                        sqlBulk.BulkCopyTimeout = 60000;
                                                        sqlBulk.DestinationTableName = "Z_Temp_tbl_item_barcode_master";
                                                        sqlBulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed bulk copy is only logged, with code 1.
                                                        // The merge below then runs against an empty staging
                                                        // area and touches no rows, so cnt stays 0 and the
                                                        // local row stays pending for the next tick.
                                                        cn.write_Log("tbl_item_barcode_master" ,"1","***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sqlBulk.Close();
                                                    }
                                                }

                                                // CommandTimeout is in seconds, so each merge and
                                                // cleanup statement below gets 60 seconds.
                                                cmdserver.CommandTimeout = 60;

                                                // Overwrites the server row that has the same
                                                // StockId and BranchId, using the SET clause held in
                                                // strtbl_item_barcode_master2. The d2.BranchId
                                                // filter keeps staged rows of other branches out of
                                                // the join, and the affected row count is added to
                                                // cnt.
                                                query = "UPDATE d1 SET " + strtbl_item_barcode_master2 + " FROM tbl_item_barcode_master d1 INNER JOIN Z_Temp_tbl_item_barcode_master d2 ON d1.StockId=d2.StockId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdserver.CommandText = query;
                                                cnt = cnt + cmdserver.ExecuteNonQuery();

                                                // Inserts a staged row only if the server has no row
                                                // with that StockId and BranchId. Because the UPDATE
                                                // runs first, each staged row is counted once: a row
                                                // already on the server is counted by the UPDATE and
                                                // then skipped here, and a new row is missed by the
                                                // UPDATE and counted here. Example: StockId 42
                                                // already on the server gives 1 + 0, a new StockId
                                                // 43 gives 0 + 1, and either way cnt = 1.
                                                query = " INSERT INTO tbl_item_barcode_master (" + strtbl_item_barcode_master1 + ")";
                                                query = query + " SELECT " + strtbl_item_barcode_master1 + "";
                                                query = query + " FROM Z_Temp_tbl_item_barcode_master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT StockId,BranchId FROM tbl_item_barcode_master tbl WHERE tbl.StockId=tb.StockId AND tbl.BranchId=tb.BranchId)";
                                                cmdserver.CommandText = query;
                                                cnt = cnt + cmdserver.ExecuteNonQuery();

                                                // Empties this branch's staging rows after the
                                                // merge, so the next tick starts from an empty
                                                // staging area.
                                                query = " ;DELETE FROM Z_Temp_tbl_item_barcode_master WHERE BranchId=@BranchId";

                                                cmdserver.CommandText = query;
                                                cmdserver.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2 covers failures in opening the server
                                                // connection or in running the delete, the merge or
                                                // the cleanup. cnt keeps whatever had been counted
                                                // before the failure.
                                                cn.write_Log("tbl_item_barcode_master" ,"2","***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conserver.Close();
                                            }
                                        }
                                    }
                                    // The row is flagged locally only when the server statements
                                    // touched at least as many rows as were read; with TOP 1 that
                                    // means at least one. Otherwise ServerUpdate1 stays 0 and the
                                    // row is picked up again on the next tick. Sending it again is
                                    // absorbed by the keyed UPDATE and the NOT EXISTS check, so
                                    // the server does not gain a duplicate.
                                    if (cnt >= ds.Tables[0].Rows.Count)
                                    {
                                        // Back on the local database, a local staging table with
                                        // the same name is used to pick out exactly which local
                                        // row gets flagged.
                                        using (SqlConnection conLocal = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdLocal = new SqlCommand("", conLocal))
                                            {
                                                try
                                                {
                                                    conLocal.Open();
                                                    cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's local staging leftovers, so
                                                    // only the row just uploaded takes part in the join
                                                    // below.
                                                    cmdLocal.CommandText = "DELETE FROM Z_Temp_tbl_item_barcode_master WHERE BranchId=@BranchId";
                                                    cmdLocal.ExecuteNonQuery();
                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conLocal))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_tbl_item_barcode_master";
                                                            // Copies the same DataTable that went to the server,
                                                            // so the flag set below lands on exactly the
                                                            // uploaded row and no other.
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If this copy fails (code 3), the local staging
                                                            // table stays empty, the UPDATE below marks nothing,
                                                            // and the row is uploaded again on the next tick.
                                                            cn.write_Log("tbl_item_barcode_master" ,"3","***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }
                                                    // Gives the local flag update and cleanup batch up
                                                    // to 60000 seconds.
                                                    cmdLocal.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on each local row that
                                                    // matches a staged StockId and BranchId, which takes
                                                    // the row out of the pending SELECT. The DELETE
                                                    // appended to the same batch then empties this
                                                    // branch's local staging rows.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_item_barcode_master d1 INNER JOIN Z_Temp_tbl_item_barcode_master d2 ON d1.StockId=d2.StockId AND d1.BranchId=d2.BranchId;";
                                                    query = query + " ;DELETE FROM Z_Temp_tbl_item_barcode_master WHERE BranchId=@BranchId";
                                                    cmdLocal.CommandText = query;
                                                    cmdLocal.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4 logs failures in opening the local
                                                    // connection, clearing staging or running the flag
                                                    // batch. The row then stays pending and is sent
                                                    // again.
                                                    cn.write_Log("tbl_item_barcode_master" ,"4","***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conLocal.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                query = null;

                // Turns the timer back on after a normal pass, whether or not a row was uploaded.
                tmrtbl_item_barcode_master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 logs anything that escaped the inner handlers, such as a failed local
                // read, and then restarts the timer so a later tick tries again.
                cn.write_Log("tbl_item_barcode_master" ,"5","***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_item_barcode_master.Enabled = true;
            }

        }

        //******* Tbl_Item_Westage_master
        private void tmrTbl_Item_Westage_master_Get()
        {

            // Loads the two SQL fragments that the wastage tick needs from Set_XMLdata1_TypeIUD,
            // called with the table name. The first cell of the first result set becomes
            // strTbl_Item_Westage_master1, the column list for SELECT and INSERT. The first cell
            // of the second result set becomes strTbl_Item_Westage_master2, the SET clause for the
            // server UPDATE.
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string query = "EXEC Set_XMLdata1_TypeIUD 'Tbl_Item_Westage_master'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            cmd.CommandText = query;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();
                            // When the call returns no result set, both fields keep whatever text
                            // they held before.
                            if ((ds.Tables.Count > 0))
                            {
                                strTbl_Item_Westage_master1 = ds.Tables[0].Rows[0][0].ToString();
                                strTbl_Item_Westage_master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same upload cycle for Tbl_Item_Westage_master, keyed by wid. Each tick sends
        /// one pending row, merges it on the server by wid and BranchId, and flags it locally only
        /// after the server statements count at least one row.
        /// </summary>
        private void tmrTbl_Item_Westage_master_Tick(object sender, EventArgs e)
        {

            try
            {

                // Turns the timer off until this tick finishes, so ticks for this table never
                // overlap on the same row.
                tmrTbl_Item_Westage_master.Enabled = false;
                int cnt = 0;
                string query = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The oldest pending wastage row of this branch, ordered by wid,
                                // is the one uploaded on this tick. The column list must already
                                // have been loaded by tmrTbl_Item_Westage_master_Get.
                                query = "SELECT TOP 1 " + strTbl_Item_Westage_master1 + " FROM Tbl_Item_Westage_master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY wid";
                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                cmd.CommandText = query;
                                cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {

                                    using (SqlConnection conserver = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdserver = new SqlCommand("", conserver))
                                        {
                                            try
                                            {
                                                conserver.Open();
                                                cmdserver.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes only this branch's staging rows on the
                                                // server before the copy, so an earlier aborted pass
                                                // cannot feed stale rows into the merge.
                                                cmdserver.CommandText = "DELETE FROM Z_Temp_Tbl_Item_Westage_master WHERE BranchId=@BranchId";
                                                cmdserver.ExecuteNonQuery();
                                                using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conserver))
                                                {
                                                    try
                                                    {
                                                        sqlBulk.BulkCopyTimeout = 60000;
                                                        sqlBulk.DestinationTableName = "Z_Temp_Tbl_Item_Westage_master";
                                                        sqlBulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("Tbl_Item_Westage_master" ,"1","***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sqlBulk.Close();
                                                    }
                                                }

                                                // The UPDATE, INSERT and cleanup statements each get
                                                // 60 seconds.
                                                cmdserver.CommandTimeout = 60;

                                                // Applies strTbl_Item_Westage_master2 as the SET
                                                // list to the server row that matches on wid and
                                                // BranchId, and adds the number of rows updated to
                                                // cnt.
                                                query = "UPDATE d1 SET " + strTbl_Item_Westage_master2 + " FROM Tbl_Item_Westage_master d1 INNER JOIN Z_Temp_Tbl_Item_Westage_master d2 ON d1.wid=d2.wid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdserver.CommandText = query;
                                                cnt = cnt + cmdserver.ExecuteNonQuery();

                                                query = " INSERT INTO Tbl_Item_Westage_master (" + strTbl_Item_Westage_master1 + ")";
                                                query = query + " SELECT " + strTbl_Item_Westage_master1 + "";
                                                // NOT EXISTS on wid and BranchId lets the INSERT add
                                                // only rows the UPDATE could not reach. A row sent
                                                // twice is therefore updated again rather than
                                                // inserted twice.
                                                query = query + " FROM Z_Temp_Tbl_Item_Westage_master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT wid,BranchId FROM Tbl_Item_Westage_master tbl WHERE tbl.wid=tb.wid AND tbl.BranchId=tb.BranchId)";
                                                cmdserver.CommandText = query;
                                                cnt = cnt + cmdserver.ExecuteNonQuery();

                                                query = " ;DELETE FROM Z_Temp_Tbl_Item_Westage_master WHERE BranchId=@BranchId";

                                                cmdserver.CommandText = query;
                                                cmdserver.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("Tbl_Item_Westage_master" ,"2","***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conserver.Close();
                                            }
                                        }
                                    }
                                    // With one row read, cnt of 1 or more means the server now
                                    // holds the row. A cnt of 0, for example after a failed bulk
                                    // copy, leaves the local flag at 0 so the row is retried.
                                    if (cnt >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection conLocal = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdLocal = new SqlCommand("", conLocal))
                                            {
                                                try
                                                {
                                                    conLocal.Open();
                                                    cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdLocal.CommandText = "DELETE FROM Z_Temp_Tbl_Item_Westage_master WHERE BranchId=@BranchId";
                                                    cmdLocal.ExecuteNonQuery();
                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conLocal))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_Tbl_Item_Westage_master";
                                                            // Stages locally the same DataTable that was
                                                            // uploaded, so the join below flags exactly that
                                                            // wid.
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("Tbl_Item_Westage_master" ,"3","***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }
                                                    cmdLocal.CommandTimeout = 60000;
                                                    // Flags the uploaded row as sent and clears this
                                                    // branch's local staging rows in one batch.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM Tbl_Item_Westage_master d1 INNER JOIN Z_Temp_Tbl_Item_Westage_master d2 ON d1.wid=d2.wid AND d1.BranchId=d2.BranchId;";
                                                    query = query + " ;DELETE FROM Z_Temp_Tbl_Item_Westage_master WHERE BranchId=@BranchId";
                                                    cmdLocal.CommandText = query;
                                                    cmdLocal.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("Tbl_Item_Westage_master" ,"4","***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conLocal.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                query = null;

                tmrTbl_Item_Westage_master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs the failure and restarts the timer, so wastage uploads resume on the next
                // tick.
                cn.write_Log("Tbl_Item_Westage_master" ,"5","***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTbl_Item_Westage_master.Enabled = true;
            }

        }

        //******* tbl_lost_found_item
        private void tmrtbl_lost_found_item_Get()
        {

            // Fills strtbl_lost_found_item1 (the column list) and strtbl_lost_found_item2 (the SET
            // clause) from the first cell of the first two result sets that Set_XMLdata1_TypeIUD
            // returns for this table. The lost-and-found tick splices both fields into its SQL.
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string query = "EXEC Set_XMLdata1_TypeIUD 'tbl_lost_found_item'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            cmd.CommandText = query;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();
                            if ((ds.Tables.Count > 0))
                            {
                                strtbl_lost_found_item1 = ds.Tables[0].Rows[0][0].ToString();
                                strtbl_lost_found_item2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the upload cycle for tbl_lost_found_item, keyed by id and BranchId. Its stage codes
        /// 1 to 5 in the log mean the same steps as in the other handlers.
        /// </summary>
        private void tmrtbl_lost_found_item_Tick(object sender, EventArgs e)
        {

            try
            {

                // The timer stays off from here until the tick ends, whether the tick ends
                // normally or in the outer catch.
                tmrtbl_lost_found_item.Enabled = false;
                int cnt = 0;
                string query = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Sends one row per tick, the pending lost-and-found row with the
                                // lowest id. With many rows pending, a backlog drains at one row
                                // per timer interval.
                                query = "SELECT TOP 1 " + strtbl_lost_found_item1 + " FROM tbl_lost_found_item WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY id";
                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                cmd.CommandText = query;
                                cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {

                                    using (SqlConnection conserver = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdserver = new SqlCommand("", conserver))
                                        {
                                            try
                                            {
                                                conserver.Open();
                                                cmdserver.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing by BranchId before the copy leaves only
                                                // the row being sent in this branch's server staging
                                                // area.
                                                cmdserver.CommandText = "DELETE FROM Z_Temp_tbl_lost_found_item WHERE BranchId=@BranchId";
                                                cmdserver.ExecuteNonQuery();
                                                using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conserver))
                                                {
                                                    try
                                                    {
                                                        sqlBulk.BulkCopyTimeout = 60000;
                                                        sqlBulk.DestinationTableName = "Z_Temp_tbl_lost_found_item";
                                                        sqlBulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("tbl_lost_found_item" ,"1","***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sqlBulk.Close();
                                                    }
                                                }

                                                cmdserver.CommandTimeout = 60;

                                                // The server UPDATE joins on id and BranchId and
                                                // applies strtbl_lost_found_item2. Its row count is
                                                // the first half of cnt.
                                                query = "UPDATE d1 SET " + strtbl_lost_found_item2 + " FROM tbl_lost_found_item d1 INNER JOIN Z_Temp_tbl_lost_found_item d2 ON d1.id=d2.id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdserver.CommandText = query;
                                                cnt = cnt + cmdserver.ExecuteNonQuery();

                                                query = " INSERT INTO tbl_lost_found_item (" + strtbl_lost_found_item1 + ")";
                                                query = query + " SELECT " + strtbl_lost_found_item1 + "";
                                                // The INSERT adds the staged row only when no server
                                                // row has that id and BranchId, and its row count is
                                                // the second half of cnt.
                                                query = query + " FROM Z_Temp_tbl_lost_found_item tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT id,BranchId FROM tbl_lost_found_item tbl WHERE tbl.id=tb.id AND tbl.BranchId=tb.BranchId)";
                                                cmdserver.CommandText = query;
                                                cnt = cnt + cmdserver.ExecuteNonQuery();

                                                query = " ;DELETE FROM Z_Temp_tbl_lost_found_item WHERE BranchId=@BranchId";

                                                cmdserver.CommandText = query;
                                                cmdserver.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("tbl_lost_found_item" ,"2","***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conserver.Close();
                                            }
                                        }
                                    }
                                    // The local flag is set only when cnt has reached the one row
                                    // read, so a server failure leaves the row pending.
                                    if (cnt >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection conLocal = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdLocal = new SqlCommand("", conLocal))
                                            {
                                                try
                                                {
                                                    conLocal.Open();
                                                    cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdLocal.CommandText = "DELETE FROM Z_Temp_tbl_lost_found_item WHERE BranchId=@BranchId";
                                                    cmdLocal.ExecuteNonQuery();
                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conLocal))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_tbl_lost_found_item";
                                                            // Places the uploaded row in the local staging table
                                                            // so the UPDATE can join on id and BranchId.
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("tbl_lost_found_item" ,"3","***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }
                                                    cmdLocal.CommandTimeout = 60000;
                                                    // After this batch the row has ServerUpdate1=1, so
                                                    // the next tick's SELECT moves on to the next
                                                    // pending id.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_lost_found_item d1 INNER JOIN Z_Temp_tbl_lost_found_item d2 ON d1.id=d2.id AND d1.BranchId=d2.BranchId;";
                                                    query = query + " ;DELETE FROM Z_Temp_tbl_lost_found_item WHERE BranchId=@BranchId";
                                                    cmdLocal.CommandText = query;
                                                    cmdLocal.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("tbl_lost_found_item" ,"4","***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conLocal.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                query = null;

                tmrtbl_lost_found_item.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs with code 5 and turns the timer back on, so the next tick can retry.
                cn.write_Log("tbl_lost_found_item" ,"5","***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_lost_found_item.Enabled = true;
            }

        }

        //******* TBL_Physical_Stock_Varification
        private void tmrTBL_Physical_Stock_Varification_Get()
        {

            // Fetches the column list and the SET clause for TBL_Physical_Stock_Varification from
            // Set_XMLdata1_TypeIUD. They go into strTBL_Physical_Stock_Varification1 and
            // strTBL_Physical_Stock_Varification2, which the physical-stock tick concatenates into
            // its SQL.
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string query = "EXEC Set_XMLdata1_TypeIUD 'TBL_Physical_Stock_Varification'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            cmd.CommandText = query;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();
                            if ((ds.Tables.Count > 0))
                            {
                                strTBL_Physical_Stock_Varification1 = ds.Tables[0].Rows[0][0].ToString();
                                strTBL_Physical_Stock_Varification2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the upload cycle for TBL_Physical_Stock_Varification, keyed by StockID and
        /// BranchId.
        /// </summary>
        private void tmrTBL_Physical_Stock_Varification_Tick(object sender, EventArgs e)
        {

            try
            {

                // Turns the timer off so a slow upload is not overlapped by the next tick.
                tmrTBL_Physical_Stock_Varification.Enabled = false;
                int cnt = 0;
                string query = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Reads the pending physical-stock row of this branch that has the
                                // lowest StockID. The row's columns are whatever the loaded column
                                // list names.
                                query = "SELECT TOP 1 " + strTBL_Physical_Stock_Varification1 + " FROM TBL_Physical_Stock_Varification WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY StockID";
                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                cmd.CommandText = query;
                                cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {

                                    using (SqlConnection conserver = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdserver = new SqlCommand("", conserver))
                                        {
                                            try
                                            {
                                                conserver.Open();
                                                cmdserver.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Resets this branch's server staging rows for this
                                                // table before the new row is copied in.
                                                cmdserver.CommandText = "DELETE FROM Z_Temp_TBL_Physical_Stock_Varification WHERE BranchId=@BranchId";
                                                cmdserver.ExecuteNonQuery();
                                                using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conserver))
                                                {
                                                    try
                                                    {
                                                        sqlBulk.BulkCopyTimeout = 60000;
                                                        sqlBulk.DestinationTableName = "Z_Temp_TBL_Physical_Stock_Varification";
                                                        sqlBulk.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("TBL_Physical_Stock_Varification" ,"1","***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        sqlBulk.Close();
                                                    }
                                                }

                                                cmdserver.CommandTimeout = 60;

                                                // Updates the server row that has the same StockID
                                                // and BranchId using the loaded SET clause, and
                                                // counts the rows affected.
                                                query = "UPDATE d1 SET " + strTBL_Physical_Stock_Varification2 + " FROM TBL_Physical_Stock_Varification d1 INNER JOIN Z_Temp_TBL_Physical_Stock_Varification d2 ON d1.StockID=d2.StockID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdserver.CommandText = query;
                                                cnt = cnt + cmdserver.ExecuteNonQuery();

                                                query = " INSERT INTO TBL_Physical_Stock_Varification (" + strTBL_Physical_Stock_Varification1 + ")";
                                                query = query + " SELECT " + strTBL_Physical_Stock_Varification1 + "";
                                                // Inserts the row when the server does not have it
                                                // yet. Together with the UPDATE, exactly one of the
                                                // two counts the row, which gives cnt = 1 for a
                                                // successful one-row upload.
                                                query = query + " FROM Z_Temp_TBL_Physical_Stock_Varification tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT StockID,BranchId FROM TBL_Physical_Stock_Varification tbl WHERE tbl.StockID=tb.StockID AND tbl.BranchId=tb.BranchId)";
                                                cmdserver.CommandText = query;
                                                cnt = cnt + cmdserver.ExecuteNonQuery();

                                                query = " ;DELETE FROM Z_Temp_TBL_Physical_Stock_Varification WHERE BranchId=@BranchId";

                                                cmdserver.CommandText = query;
                                                cmdserver.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("TBL_Physical_Stock_Varification" ,"2","***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conserver.Close();
                                            }
                                        }
                                    }
                                    // The local flag is set only when cnt is at least 1, the
                                    // number of rows read.
                                    if (cnt >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection conLocal = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdLocal = new SqlCommand("", conLocal))
                                            {
                                                try
                                                {
                                                    conLocal.Open();
                                                    cmdLocal.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdLocal.CommandText = "DELETE FROM Z_Temp_TBL_Physical_Stock_Varification WHERE BranchId=@BranchId";
                                                    cmdLocal.ExecuteNonQuery();
                                                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy(conLocal))
                                                    {
                                                        try
                                                        {
                                                            sqlBulk.BulkCopyTimeout = 60000;
                                                            sqlBulk.DestinationTableName = "Z_Temp_TBL_Physical_Stock_Varification";
                                                            // Uses the same DataTable as the upload, so the
                                                            // local flag matches the row the server received.
                                                            sqlBulk.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("TBL_Physical_Stock_Varification" ,"3","***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sqlBulk.Close();
                                                        }
                                                    }
                                                    cmdLocal.CommandTimeout = 60000;
                                                    // Marks the uploaded StockID as sent and clears the
                                                    // local staging rows of this branch.
                                                    query = "UPDATE d1 SET ServerUpdate1=1 FROM TBL_Physical_Stock_Varification d1 INNER JOIN Z_Temp_TBL_Physical_Stock_Varification d2 ON d1.StockID=d2.StockID AND d1.BranchId=d2.BranchId;";
                                                    query = query + " ;DELETE FROM Z_Temp_TBL_Physical_Stock_Varification WHERE BranchId=@BranchId";
                                                    cmdLocal.CommandText = query;
                                                    cmdLocal.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("TBL_Physical_Stock_Varification" ,"4","***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conLocal.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                query = null;

                tmrTBL_Physical_Stock_Varification.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs any remaining failure with code 5 before the timer is turned back on.
                cn.write_Log("TBL_Physical_Stock_Varification" ,"5","***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTBL_Physical_Stock_Varification.Enabled = true;
            }

        }
    }
}
