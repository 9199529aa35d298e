/*
 * Copies rows from three local tables to an upload server, one row per timer tick, and marks each
 * row locally once the server holds it. For each table a Get method runs the stored procedure
 * Set_XMLdata1_TypeIUD with the table name and keeps two SQL fragments in fields: a column list
 * (field name ending in 1) and the SET clause of an UPDATE (ending in 2). A fourth Get fills the
 * same pair of fields for tbl_recipe_items_master_log. Each Tick handler reads the lowest-keyed
 * local row for PageBase.BranchId with ServerUpdate1=0 and bulk-copies it into a Z_Temp_ staging
 * table on the server. It merges the row there by an update and then an insert, and if enough rows
 * were affected it stages the row again in the local database to set ServerUpdate1=1. The handlers
 * use the fragments their Get left in the fields, turn their own timer off during the run, and log
 * errors through write_Log with the table name and a stage code from 1 to 5.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Data.SqlClient;
using TelvaRio;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Reads the two SQL fragments for tbl_primaryGroup_heads from the local database. The
        /// first cell of the first result set becomes the column list used by the tick's SELECT and
        /// INSERT, and the first cell of the second result set becomes the SET clause of its
        /// UPDATE. With no result sets the fields keep their values. With only one, the first field
        /// is set and then indexing Tables[1] throws out of this method, which has no catch.
        /// </summary>
        private void tmrtbl_primaryGroup_heads_Get()
        {
            // The local variable cn hides the field cn, so the helper that supplies connection
            // strings and logging is reached as this.cn; getConnection gives the local database.
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string query;
                            query = "EXEC Set_XMLdata1_TypeIUD 'tbl_primaryGroup_heads'";

                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = query;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            // Fill adds one DataTable per result set in the order the procedure
                            // returns them, so Tables[0] and Tables[1] match its first and second
                            // SELECT.
                            da.Fill(ds);
                            cn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Only row 0, column 0 of each result set is read; any further
                                // rows or columns the procedure returns are ignored.
                                this.strtbl_primaryGroup_heads1 = ds.Tables[0].Rows[0][0].ToString();
                                this.strtbl_primaryGroup_heads2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads at most one pending tbl_primaryGroup_heads row per tick and flags it locally
        /// once the server has it. It relies on strtbl_primaryGroup_heads1 and
        /// strtbl_primaryGroup_heads2 holding what tmrtbl_primaryGroup_heads_Get last stored; that
        /// method is not called here.
        /// </summary>
        private void tmrtbl_primaryGroup_heads_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off first keeps it from starting this handler again while the
                // run is still in progress; the normal path and the outer catch both turn it back
                // on.
                tmrtbl_primaryGroup_heads.Enabled = false;
                // Sums the rows affected by the server-side UPDATE and INSERT; the sum decides
                // whether the local row is flagged.
                int i = 0;
                string strRemote = "";

                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY head_id takes only the lowest pending key
                                // for this branch. The selected columns come from the stored
                                // column list, and SqlBulkCopy without column mappings maps by
                                // position. That list must therefore line up with the columns of
                                // Z_Temp_tbl_primaryGroup_heads on both databases.
                                strRemote = "SELECT TOP 1 " + this.strtbl_primaryGroup_heads1 + " FROM tbl_primaryGroup_heads WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY head_id";
                                if (cn.State == ConnectionState.Open) cn.Close();
                                cn.Open();
                                cmd.CommandText = strRemote;
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();

                                // No pending row means nothing is sent, and the handler only turns
                                // its timer back on.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // The merge runs against the upload server, reached through
                                    // getConnectionServerUpload, not against the local database
                                    // the row came from.
                                    using (SqlConnection Cn = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand CmdTemp = new SqlCommand("", Cn))
                                        {
                                            try
                                            {
                                                Cn.Open();
                                                // The parameter stays attached to CmdTemp each time
                                                // CommandText is replaced below, so the UPDATE and
                                                // INSERT can use @BranchId, while the DELETE
                                                // statements put the branch value into the text.
                                                CmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Clears this branch's staging rows on the server so
                                                // that the merge below sees only the row just read.
                                                CmdTemp.CommandText = "DELETE FROM Z_Temp_tbl_primaryGroup_heads WHERE BranchId=" + PageBase.BranchId;
                                                CmdTemp.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(Cn))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout and CommandTimeout are both in
                                                        // seconds, so the copy may take up to 60000 seconds
                                                        // while each merge statement gets 60.
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_tbl_primaryGroup_heads";
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // The error is logged as stage 1 and not rethrown,
                                                        // so the merge still runs. With this branch's
                                                        // staging already cleared, the UPDATE and INSERT
                                                        // then affect 0 rows, i stays 0, and the local row
                                                        // keeps ServerUpdate1=0 for the next tick.
                                                        this.cn.write_Log("tbl_primaryGroup_heads", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }
                                                CmdTemp.CommandTimeout = 60;
                                                // Overwrites the server row that has the staged
                                                // head_id and BranchId, using the SET clause from
                                                // the Get method. ExecuteNonQuery returns the number
                                                // of affected rows, which is added to i.
                                                strRemote = "UPDATE d1 SET " + strtbl_primaryGroup_heads2 + " FROM tbl_primaryGroup_heads d1 INNER JOIN Z_Temp_tbl_primaryGroup_heads d2 ON d1.head_id=d2.head_id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                CmdTemp.CommandText = strRemote;
                                                i = i + CmdTemp.ExecuteNonQuery();

                                                // Inserts the staged row only when the server has no
                                                // row with its head_id and BranchId. Worked case: a
                                                // key already on the server gives UPDATE 1 and
                                                // INSERT 0; a new key gives 0 and then 1. Either way
                                                // i ends at 1.
                                                strRemote = " INSERT INTO tbl_primaryGroup_heads (" + this.strtbl_primaryGroup_heads1 + ")";
                                                strRemote += " SELECT " + this.strtbl_primaryGroup_heads1;
                                                strRemote += " FROM Z_Temp_tbl_primaryGroup_heads tb WHERE NOT EXISTS (SELECT head_id,BranchId FROM tbl_primaryGroup_heads tbl WHERE tbl.head_id=tb.head_id AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                CmdTemp.CommandText = strRemote;
                                                i = i + CmdTemp.ExecuteNonQuery();

                                                // Empties this branch's staging on the server after
                                                // the merge; the leading semicolon only ends an
                                                // empty statement.
                                                strRemote = " ;DELETE FROM Z_Temp_tbl_primaryGroup_heads WHERE BranchId=" + PageBase.BranchId;
                                                CmdTemp.CommandText = strRemote;
                                                CmdTemp.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Stage 2 covers opening the server connection, the
                                                // staging delete and the merge. i keeps whatever was
                                                // counted before the failure, so if the UPDATE
                                                // returned 1 and the INSERT then threw, the local
                                                // row is still flagged below.
                                                this.cn.write_Log("tbl_primaryGroup_heads", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                Cn.Close();
                                            }
                                        }
                                    }
                                    // Because of TOP 1, Rows.Count is 1 here. One affected server
                                    // row is enough to flag the local row, and 0 leaves it pending
                                    // so the next tick sends it again.
                                    if (i >= ds.Tables[0].Rows.Count)
                                    {
                                        // Flagging happens on the local database. It has its own
                                        // Z_Temp_tbl_primaryGroup_heads, and the same DataTable is
                                        // staged there so the flag can be set through a join on
                                        // the key.
                                        using (SqlConnection Cn = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand CmdTemp = new SqlCommand("", Cn))
                                            {
                                                try
                                                {
                                                    Cn.Open();

                                                    // Clears this branch's local staging first so the
                                                    // join below flags only the row just uploaded.
                                                    CmdTemp.CommandText = "DELETE FROM Z_Temp_tbl_primaryGroup_heads WHERE BranchId=" + PageBase.BranchId;
                                                    CmdTemp.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(Cn))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_tbl_primaryGroup_heads";
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If the local copy fails (stage 3), the UPDATE
                                                            // below finds nothing to join, so the row stays at
                                                            // ServerUpdate1=0 and is uploaded and merged again
                                                            // on a later tick.
                                                            this.cn.write_Log("tbl_primaryGroup_heads", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }
                                                    // The flagging statement gets 60000 seconds, unlike
                                                    // the 60 seconds the server merge statements got.
                                                    CmdTemp.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on local rows whose head_id
                                                    // and BranchId match staging, then clears this
                                                    // branch's staging in the same batch. This CmdTemp
                                                    // has no parameters, so the SQL must not refer to
                                                    // @BranchId.
                                                    strRemote = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_primaryGroup_heads d1 INNER JOIN Z_Temp_tbl_primaryGroup_heads d2 ON d1.head_id=d2.head_id AND d1.BranchId=d2.BranchId;";
                                                    strRemote += " ;DELETE FROM Z_Temp_tbl_primaryGroup_heads WHERE BranchId=" + PageBase.BranchId;
                                                    CmdTemp.CommandText = strRemote;
                                                    CmdTemp.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage 4 means the row may be on the server but
                                                    // still unflagged locally; it will be selected and
                                                    // merged again on the next tick.
                                                    this.cn.write_Log("tbl_primaryGroup_heads", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    Cn.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Both timer exits sit outside the using blocks, so connections and the DataSet
                // are disposed before the next tick can start.
                strRemote = null;
                // Turning the timer back on lets the next tick take the next lowest pending
                // head_id, so a backlog drains at one row per timer interval.
                tmrtbl_primaryGroup_heads.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 catches what the inner handlers do not, such as failure of the local
                // SELECT. The timer is still turned back on so polling continues after the error.
                this.cn.write_Log("tbl_primaryGroup_heads", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_primaryGroup_heads.Enabled = true;
            }
        }



        /// <summary>
        /// Fills strTBL_Recipe_Consumption1 (the column list) and strTBL_Recipe_Consumption2 (the
        /// UPDATE SET clause) from the first cells of the procedure's first two result sets. As
        /// with the other Get methods, a missing second result set makes the indexing throw after
        /// the first field is set.
        /// </summary>
        private void tmrTBL_Recipe_Consumption_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string query;
                            // The table name passed to the procedure selects which pair of
                            // fragments comes back.
                            query = "EXEC Set_XMLdata1_TypeIUD 'TBL_Recipe_Consumption'";

                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = query;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();
                            // Only a completely empty DataSet is guarded; an empty first table
                            // still throws at Rows[0].
                            if (ds.Tables.Count > 0)
                            {
                                this.strTBL_Recipe_Consumption1 = ds.Tables[0].Rows[0][0].ToString();
                                this.strTBL_Recipe_Consumption2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same cycle for TBL_Recipe_Consumption keyed on TRCId: read one pending row,
        /// merge it on the upload server, then set ServerUpdate1 locally. Log messages carry the
        /// table name and stage codes 1 to 5.
        /// </summary>
        private void tmrTBL_Recipe_Consumption_Tick(object sender, EventArgs e)
        {
            try
            {
                // Off for the duration of the run and turned back on at both exits, so runs of
                // this handler do not overlap.
                tmrTBL_Recipe_Consumption.Enabled = false;
                int i = 0;
                string strRemote = "";

                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Lowest pending TRCId for this branch. The column list from the
                                // Get method defines the DataTable's column order, which the bulk
                                // copies map by position.
                                strRemote = "SELECT TOP 1 " + this.strTBL_Recipe_Consumption1 + " FROM TBL_Recipe_Consumption WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY TRCId";
                                if (cn.State == ConnectionState.Open) cn.Close();
                                cn.Open();
                                cmd.CommandText = strRemote;
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();

                                // Nothing pending for this branch means no connection to the
                                // upload server is opened on this tick.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection Cn = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand CmdTemp = new SqlCommand("", Cn))
                                        {
                                            try
                                            {
                                                Cn.Open();
                                                // Added once; the later CommandText changes keep it,
                                                // and only the UPDATE and INSERT refer to it.
                                                CmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Staging is cleared per branch, so rows staged by
                                                // other branches stay in the shared table.
                                                CmdTemp.CommandText = "DELETE FROM Z_Temp_TBL_Recipe_Consumption WHERE BranchId=" + PageBase.BranchId;
                                                CmdTemp.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(Cn))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_TBL_Recipe_Consumption";
                                                        // Copies the single selected row into server
                                                        // staging.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // After a logged stage 1 failure the merge finds no
                                                        // staged row for this branch, i stays 0, and the row
                                                        // is retried next tick.
                                                        this.cn.write_Log("TBL_Recipe_Consumption", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }
                                                CmdTemp.CommandTimeout = 60;
                                                // Matches on TRCId and BranchId. The SET clause
                                                // comes from strTBL_Recipe_Consumption2, and the
                                                // affected count goes into i.
                                                strRemote = "UPDATE d1 SET " + strTBL_Recipe_Consumption2 + " FROM TBL_Recipe_Consumption d1 INNER JOIN Z_Temp_TBL_Recipe_Consumption d2 ON d1.TRCId=d2.TRCId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                CmdTemp.CommandText = strRemote;
                                                i = i + CmdTemp.ExecuteNonQuery();

                                                strRemote = " INSERT INTO TBL_Recipe_Consumption (" + this.strTBL_Recipe_Consumption1 + ")";
                                                strRemote += " SELECT " + this.strTBL_Recipe_Consumption1;
                                                // NOT EXISTS on the same key pair keeps the insert
                                                // from adding a second server row for a key the
                                                // UPDATE has already handled.
                                                strRemote += " FROM Z_Temp_TBL_Recipe_Consumption tb WHERE NOT EXISTS (SELECT TRCId,BranchId FROM TBL_Recipe_Consumption tbl WHERE tbl.TRCId=tb.TRCId AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                CmdTemp.CommandText = strRemote;
                                                i = i + CmdTemp.ExecuteNonQuery();

                                                // Clears this branch's staging once the merge has
                                                // run.
                                                strRemote = " ;DELETE FROM Z_Temp_TBL_Recipe_Consumption WHERE BranchId=" + PageBase.BranchId;
                                                CmdTemp.CommandText = strRemote;
                                                CmdTemp.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // On a stage 2 failure i holds only the counts from
                                                // statements that finished, which decides the
                                                // flagging below.
                                                this.cn.write_Log("TBL_Recipe_Consumption", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                Cn.Close();
                                            }
                                        }
                                    }
                                    // Worked case: one row read, so any i of 1 or more flags it; i
                                    // of 0 leaves it pending.
                                    if (i >= ds.Tables[0].Rows.Count)
                                    {
                                        // Local connection again; the row is restaged into the
                                        // local Z_Temp_TBL_Recipe_Consumption so that it can be
                                        // flagged by a join.
                                        using (SqlConnection Cn = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand CmdTemp = new SqlCommand("", Cn))
                                            {
                                                try
                                                {
                                                    Cn.Open();

                                                    // Removes this branch's local staging leftovers so
                                                    // only the uploaded row is flagged.
                                                    CmdTemp.CommandText = "DELETE FROM Z_Temp_TBL_Recipe_Consumption WHERE BranchId=" + PageBase.BranchId;
                                                    CmdTemp.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(Cn))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_TBL_Recipe_Consumption";
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // On a stage 3 failure nothing is staged locally,
                                                            // the UPDATE joins nothing, and the row is sent
                                                            // again later.
                                                            this.cn.write_Log("TBL_Recipe_Consumption", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }
                                                    CmdTemp.CommandTimeout = 60000;
                                                    // Marks the local TRCId and BranchId match as
                                                    // uploaded, then clears this branch's local staging
                                                    // in one batch.
                                                    strRemote = "UPDATE d1 SET ServerUpdate1=1 FROM TBL_Recipe_Consumption d1 INNER JOIN Z_Temp_TBL_Recipe_Consumption d2 ON d1.TRCId=d2.TRCId AND d1.BranchId=d2.BranchId;";
                                                    strRemote += " ;DELETE FROM Z_Temp_TBL_Recipe_Consumption WHERE BranchId=" + PageBase.BranchId;
                                                    CmdTemp.CommandText = strRemote;
                                                    CmdTemp.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A stage 4 failure after a successful merge leaves
                                                    // the row unflagged, so the server merge repeats for
                                                    // it on the next tick.
                                                    this.cn.write_Log("TBL_Recipe_Consumption", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    Cn.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached only when no exception escaped to the outer catch; that catch turns the
                // timer back on itself.
                strRemote = null;
                tmrTBL_Recipe_Consumption.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 covers errors outside the inner try blocks, including opening the local
                // connection and the SELECT.
                this.cn.write_Log("TBL_Recipe_Consumption", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTBL_Recipe_Consumption.Enabled = true;
            }
        }


        /// <summary>
        /// Stores the column list and SET clause for tbl_recipe_items_master in
        /// strtbl_recipe_items_master1 and strtbl_recipe_items_master2. Its tick handler reads
        /// these fields and does not call this method.
        /// </summary>
        private void tmrtbl_recipe_items_master_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string query;
                            // Same procedure, different table name; the result depends on the
                            // procedure's handling of this name.
                            query = "EXEC Set_XMLdata1_TypeIUD 'tbl_recipe_items_master'";

                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = query;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();
                            // Like the other Get methods, it reads the second result set on the
                            // strength of the first being present.
                            if (ds.Tables.Count > 0)
                            {
                                this.strtbl_recipe_items_master1 = ds.Tables[0].Rows[0][0].ToString();
                                this.strtbl_recipe_items_master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same upload cycle for tbl_recipe_items_master keyed on Tid, one row per tick, with
        /// stage-coded logging.
        /// </summary>
        private void tmrtbl_recipe_items_master_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops the timer while this run works and turns it on again at the end or in the
                // outer catch.
                tmrtbl_recipe_items_master.Enabled = false;
                int i = 0;
                string strRemote = "";

                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the lowest Tid for this branch still at ServerUpdate1=0.
                                strRemote = "SELECT TOP 1 " + this.strtbl_recipe_items_master1 + " FROM tbl_recipe_items_master WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY Tid";
                                if (cn.State == ConnectionState.Open) cn.Close();
                                cn.Open();
                                cmd.CommandText = strRemote;
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();

                                // Without a pending row there is nothing to stage and the handler
                                // ends.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection Cn = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand CmdTemp = new SqlCommand("", Cn))
                                        {
                                            try
                                            {
                                                Cn.Open();
                                                // Used by the UPDATE and INSERT below; the DELETE
                                                // statements embed the branch in the text instead.
                                                CmdTemp.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Per-branch clear of server staging before the
                                                // copy.
                                                CmdTemp.CommandText = "DELETE FROM Z_Temp_tbl_recipe_items_master WHERE BranchId=" + PageBase.BranchId;
                                                CmdTemp.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(Cn))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_tbl_recipe_items_master";
                                                        // Bulk copy maps columns by position, so the
                                                        // selected column list must match the staging
                                                        // table's columns.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // On a stage 1 failure the merge affects nothing, so
                                                        // i stays 0 and the local row stays pending.
                                                        this.cn.write_Log("tbl_recipe_items_master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }
                                                CmdTemp.CommandTimeout = 60;
                                                // Updates the server row with the same Tid and
                                                // BranchId using the stored SET clause, and adds the
                                                // affected count to i.
                                                strRemote = "UPDATE d1 SET " + strtbl_recipe_items_master2 + " FROM tbl_recipe_items_master d1 INNER JOIN Z_Temp_tbl_recipe_items_master d2 ON d1.Tid=d2.Tid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                CmdTemp.CommandText = strRemote;
                                                i = i + CmdTemp.ExecuteNonQuery();

                                                strRemote = " INSERT INTO tbl_recipe_items_master (" + this.strtbl_recipe_items_master1 + ")";
                                                strRemote += " SELECT " + this.strtbl_recipe_items_master1;
                                                // Inserts only when the key pair is absent on the
                                                // server. Worked case: an existing Tid gives 1 and
                                                // then 0, a new Tid 0 and then 1, so i is 1 either
                                                // way.
                                                strRemote += " FROM Z_Temp_tbl_recipe_items_master tb WHERE NOT EXISTS (SELECT Tid,BranchId FROM tbl_recipe_items_master tbl WHERE tbl.Tid=tb.Tid AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                CmdTemp.CommandText = strRemote;
                                                i = i + CmdTemp.ExecuteNonQuery();

                                                // Leaves no staged row for this branch on the server
                                                // after the merge.
                                                strRemote = " ;DELETE FROM Z_Temp_tbl_recipe_items_master WHERE BranchId=" + PageBase.BranchId;
                                                CmdTemp.CommandText = strRemote;
                                                CmdTemp.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Stage 2; whatever i reached before the throw still
                                                // decides the flagging.
                                                this.cn.write_Log("tbl_recipe_items_master", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                Cn.Close();
                                            }
                                        }
                                    }
                                    // Rows.Count is at most 1 because of TOP 1, so this checks
                                    // that the server took at least one row change.
                                    if (i >= ds.Tables[0].Rows.Count)
                                    {
                                        // Flags on the local database by staging the same row
                                        // locally and joining on Tid and BranchId.
                                        using (SqlConnection Cn = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand CmdTemp = new SqlCommand("", Cn))
                                            {
                                                try
                                                {
                                                    Cn.Open();

                                                    // Clears local staging for this branch before the
                                                    // copy.
                                                    CmdTemp.CommandText = "DELETE FROM Z_Temp_tbl_recipe_items_master WHERE BranchId=" + PageBase.BranchId;
                                                    CmdTemp.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(Cn))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_tbl_recipe_items_master";
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Stage 3; without a locally staged row the UPDATE
                                                            // marks nothing and the row is retried later.
                                                            this.cn.write_Log("tbl_recipe_items_master", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }
                                                    CmdTemp.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the matching local row and
                                                    // clears this branch's local staging in one batch;
                                                    // this command has no @BranchId parameter.
                                                    strRemote = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_recipe_items_master d1 INNER JOIN Z_Temp_tbl_recipe_items_master d2 ON d1.Tid=d2.Tid AND d1.BranchId=d2.BranchId;";
                                                    strRemote += " ;DELETE FROM Z_Temp_tbl_recipe_items_master WHERE BranchId=" + PageBase.BranchId;
                                                    CmdTemp.CommandText = strRemote;
                                                    CmdTemp.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage 4; the server may hold the row while the
                                                    // local flag is still 0.
                                                    this.cn.write_Log("tbl_recipe_items_master", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    Cn.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Normal exit; turning the timer back on lets the next pending Tid be sent on the
                // next tick.
                strRemote = null;
                tmrtbl_recipe_items_master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 logs any error the inner try blocks did not catch and keeps the timer
                // running.
                this.cn.write_Log("tbl_recipe_items_master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrtbl_recipe_items_master.Enabled = true;
            }
        }
        /// <summary>
        /// Stores the column list and SET clause for tbl_recipe_items_master_log in
        /// strtbl_recipe_items_master_log1 and strtbl_recipe_items_master_log2, with the same
        /// reliance on two result sets each holding a row.
        /// </summary>
        private void tmrtbl_recipe_items_master_log_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string query;
                            // The table name given to the procedure selects which fragments it
                            // returns.
                            query = "EXEC Set_XMLdata1_TypeIUD 'tbl_recipe_items_master_log'";

                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = query;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();
                            // An empty DataSet leaves both fields unchanged; a lone result set
                            // sets the first field and then throws at Tables[1].
                            if (ds.Tables.Count > 0)
                            {
                                this.strtbl_recipe_items_master_log1 = ds.Tables[0].Rows[0][0].ToString();
                                this.strtbl_recipe_items_master_log2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
    }
}
