/*
 * Copies pending rows of several branch tables from the local database to a second database
 * reached through cn.getConnectionServerUpload. Each timer pass sends one row, then flags it
 * locally so it is not sent again. Each table has a _Get method that runs the stored procedure
 * Set_XMLdata1_TypeIUD with the table name and keeps two SQL fragments in class fields, and a
 * _Tick handler that splices those fragments into its SELECT, UPDATE and INSERT text, so the
 * fields must be filled before the matching tick builds its SQL. A tick reads the lowest-keyed
 * unsent row for PageBase.BranchId, bulk-copies it into a Z_Temp_ staging table on the server,
 * updates or inserts it into the real table there, and sets ServerUpdate1=1 locally only when the
 * affected-row count covers the rows read. Failures are passed to cn.write_Log with the table name
 * and a stage code from "1" to "5" instead of being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;
using System.Timers;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region tmrItemLedgerHeadLinking

        /// <summary>
        /// Runs one upload pass for ItemLedgerHeadLinking, keyed on ItemID plus BranchId. A row
        /// that fails anywhere before the local flag is set keeps ServerUpdate1=0, so a later tick
        /// selects and sends it again.
        /// </summary>
        private void tmrItemLedgerHeadLinking_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off for the whole pass and is switched back on both at the end
                // and in the outer catch, so a slow upload cannot let a second tick start work on
                // the same staging tables while this one is still running.
                tmrItemLedgerHeadLinking.Enabled = false;

                // i adds up the rows affected by the server UPDATE and INSERT and is compared with
                // the number of rows read to decide whether the local row may be flagged.
                int i = 0;
                string SQL = "";

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmm = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet dts = new DataSet())
                            {
                                // The column list comes from the field strItemLedgerHeadLinking1
                                // and is concatenated into the text. TOP 1 with ORDER BY ItemID
                                // sends the lowest-ItemID unsent row of this branch, so a backlog
                                // of N rows takes N ticks.
                                SQL = "SELECT TOP 1 " + strItemLedgerHeadLinking1 + " FROM ItemLedgerHeadLinking WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ItemID";

                                if (cnn.State == ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                cmm.CommandText = SQL;
                                cmm.Connection = cnn;
                                cmm.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adp.SelectCommand = cmm;
                                // The local connection is closed right after Fill, so the server
                                // stage below works only from the rows held in dts, which are
                                // reused later for the local flagging stage.
                                adp.Fill(dts);
                                cnn.Close();


                                // When no unsent row exists, the pass does nothing more than
                                // re-enable the timer.
                                if (dts.Tables.Count > 0 && dts.Tables[0].Rows.Count > 0)
                                {

                                    // The upsert runs on the connection from
                                    // cn.getConnectionServerUpload, while the read above and the
                                    // flagging stage below use cn.getConnection.
                                    using (SqlConnection cnnS = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmmS = new SqlCommand("", cnnS))
                                        {
                                            try
                                            {
                                                cnnS.Open();
                                                // The single @BranchId parameter is added once and
                                                // reused by every statement this command runs,
                                                // because only CommandText changes between
                                                // executions.
                                                cmmS.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // This branch's staging rows are cleared before the
                                                // copy, so leftovers from an earlier failed pass are
                                                // not joined into the UPDATE or INSERT below. Rows
                                                // of other branches in the same staging table are
                                                // left alone.
                                                cmmS.CommandText = "DELETE FROM Z_Temp_ItemLedgerHeadLinking WHERE BranchId=@BranchId"; cmmS.ExecuteNonQuery();
                                                // With no column mappings set, SqlBulkCopy matches
                                                // DataTable columns to Z_Temp_ItemLedgerHeadLinking
                                                // by ordinal position, so the order of columns in
                                                // strItemLedgerHeadLinking1 has to follow the
                                                // staging table's column order.
                                                using (SqlBulkCopy bc = new SqlBulkCopy(cnnS))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds, so 60000 allows
                                                        // about 16.7 hours, against the 60 seconds given to
                                                        // the statements that follow.
                                                        bc.BulkCopyTimeout = 60000;
                                                        bc.DestinationTableName = "Z_Temp_ItemLedgerHeadLinking";
                                                        bc.WriteToServer(dts.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A copy failure is logged as stage "1" and the
                                                        // statements below still run. Because this branch's
                                                        // staging rows were just deleted, they find nothing
                                                        // to join or insert, i stays 0 and the local row
                                                        // stays unflagged for a later tick.
                                                        cn.write_Log("ItemLedgerHeadLinking", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { bc.Close(); }
                                                }
                                                cmmS.CommandTimeout = 60;
                                                // strItemLedgerHeadLinking2 is spliced in after SET
                                                // as the assignment list. The join on ItemID and
                                                // BranchId limits the update to server rows that
                                                // already have a staged counterpart, so for one
                                                // staged row that already exists on the server this
                                                // adds 1 to i.
                                                SQL = "UPDATE d1 SET " + strItemLedgerHeadLinking2 + " FROM ItemLedgerHeadLinking d1 INNER JOIN Z_Temp_ItemLedgerHeadLinking d2 ON d1.ItemID=d2.ItemID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmmS.CommandText = SQL; i = i + cmmS.ExecuteNonQuery();

                                                SQL = " INSERT INTO ItemLedgerHeadLinking (" + strItemLedgerHeadLinking1 + ")";
                                                SQL = SQL + " SELECT " + strItemLedgerHeadLinking1;
                                                // NOT EXISTS keeps out staged rows whose ItemID and
                                                // BranchId are already present, which are the ones
                                                // the UPDATE matched, so one staged row is counted
                                                // once. An existing row gives 1 from UPDATE and 0
                                                // from INSERT, a new row gives 0 and 1, and i ends
                                                // at 1 either way.
                                                SQL = SQL + " FROM Z_Temp_ItemLedgerHeadLinking tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ItemID,BranchId FROM ItemLedgerHeadLinking tbl WHERE tbl.ItemID=tb.ItemID AND tbl.BranchId=tb.BranchId)";
                                                cmmS.CommandText = SQL; i = i + cmmS.ExecuteNonQuery();

                                                // Removing the staged rows after the upsert leaves
                                                // the server staging table empty for this branch
                                                // between passes. This delete is not added to i.
                                                SQL = " ;DELETE FROM Z_Temp_ItemLedgerHeadLinking WHERE BranchId=@BranchId";
                                                cmmS.CommandText = SQL; cmmS.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure in any server statement is logged as
                                                // stage "2". i keeps whatever was added before the
                                                // failure, so if the UPDATE succeeded and a later
                                                // statement threw, the row can still be flagged
                                                // below.
                                                cn.write_Log("ItemLedgerHeadLinking", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally { cnnS.Close(); }
                                        }
                                    }

                                    // TOP 1 makes Rows.Count 1 here, so the row is flagged
                                    // whenever the server UPDATE or INSERT touched at least one
                                    // row. With i at 0 the local row is left for the next tick.
                                    if (i >= dts.Tables[0].Rows.Count)
                                    {
                                        // The flagging stage goes back to the local database
                                        // through cn.getConnection and uses the local
                                        // Z_Temp_ItemLedgerHeadLinking table to carry the key of
                                        // the uploaded row into a join.
                                        using (SqlConnection cnn1S = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmm1S = new SqlCommand("", cnn1S))
                                            {
                                                try
                                                {
                                                    cnn1S.Open();
                                                    cmm1S.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The steps run in the same order as on the server:
                                                    // clear this branch's staging rows, copy the row in,
                                                    // then join on it. That way the join does not see a
                                                    // stale row of this branch from an earlier pass.
                                                    cmm1S.CommandText = "DELETE FROM Z_Temp_ItemLedgerHeadLinking WHERE BranchId=@BranchId"; cmm1S.ExecuteNonQuery();
                                                    using (SqlBulkCopy bc = new SqlBulkCopy(cnn1S))
                                                    {
                                                        try
                                                        {
                                                            bc.BulkCopyTimeout = 60000;
                                                            bc.DestinationTableName = "Z_Temp_ItemLedgerHeadLinking";
                                                            // The same DataTable is written a second time, so by
                                                            // ordinal mapping the local staging table needs the
                                                            // same column order as the server one.
                                                            bc.WriteToServer(dts.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If this copy fails (stage "3"), the UPDATE below
                                                            // has no staged row of this branch to join,
                                                            // ServerUpdate1 stays 0, and the row is sent again
                                                            // on a later tick. There the server UPDATE branch
                                                            // absorbs the repeat instead of inserting a second
                                                            // copy.
                                                            cn.write_Log("ItemLedgerHeadLinking", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { bc.Close(); }
                                                    }
                                                    // 60000 seconds for the flagging batch, compared
                                                    // with 60 for each server statement.
                                                    cmm1S.CommandTimeout = 60000;
                                                    // Setting ServerUpdate1=1 drops the row from the
                                                    // ServerUpdate1=0 selection, so the next tick moves
                                                    // on to the following ItemID. The UPDATE and the
                                                    // staging cleanup go to the server as one batch in a
                                                    // single ExecuteNonQuery.
                                                    SQL = "UPDATE d1 SET ServerUpdate1=1 FROM ItemLedgerHeadLinking d1 INNER JOIN Z_Temp_ItemLedgerHeadLinking d2 ON d1.ItemID=d2.ItemID AND d1.BranchId=d2.BranchId;";
                                                    SQL = SQL + " ;DELETE FROM Z_Temp_ItemLedgerHeadLinking WHERE BranchId=@BranchId";
                                                    cmm1S.CommandText = SQL; cmm1S.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure while flagging is logged as stage "4".
                                                    // The server already holds the row, so the repeated
                                                    // upload on a later tick goes through the UPDATE
                                                    // path.
                                                    cn.write_Log("ItemLedgerHeadLinking", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally { cnn1S.Close(); }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                SQL = null;

                // Re-enabling here and in the catch below keeps the timer firing after any logged
                // error.
                tmrItemLedgerHeadLinking.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage "5" covers failures outside the inner try blocks, such as opening the
                // local connection or filling the DataSet for the first SELECT.
                cn.write_Log("ItemLedgerHeadLinking", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrItemLedgerHeadLinking.Enabled = true;
            }

        }

        #endregion tmrItemLedgerHeadLinking

        #region tmrItemManualConsumtion

        /// <summary>
        /// Asks Set_XMLdata1_TypeIUD for the ItemManualConsumtion fragments. The first cell of the
        /// first result set goes to strItemManualConsumtion1, which the tick uses as the column
        /// list of its SELECT and INSERT, and the first cell of the second result set goes to
        /// strItemManualConsumtion2, the SET list of the server UPDATE. Nothing is caught here, so
        /// exceptions reach the caller.
        /// </summary>
        private void tmrItemManualConsumtion_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmm = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet dts = new DataSet())
                        {
                            // The table name is a literal in the command text, so this command
                            // needs no parameters.
                            string SQL = "EXEC Set_XMLdata1_TypeIUD 'ItemManualConsumtion'";

                            if (cnn.State == ConnectionState.Open) cnn.Close();
                            cnn.Open();
                            cmm.CommandText = SQL;
                            cmm.Connection = cnn;
                            adp.SelectCommand = cmm;
                            adp.Fill(dts);
                            cnn.Close();

                            // Two result sets are read by position: index 0 for the column list,
                            // index 1 for the assignment list.
                            if (dts.Tables.Count > 0)
                            {
                                strItemManualConsumtion1 = dts.Tables[0].Rows[0][0].ToString();
                                strItemManualConsumtion2 = dts.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same one-row upload pass for ItemManualConsumtion, keyed on IMCId plus
        /// BranchId, relying on the fields filled by tmrItemManualConsumtion_Get.
        /// </summary>
        private void tmrItemManualConsumtion_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled until the pass ends, so ticks for this table never overlap.
                tmrItemManualConsumtion.Enabled = false;

                int i = 0;
                string SQL = "";

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmm = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet dts = new DataSet())
                            {
                                // Sends the lowest unsent IMCId of this branch, one row per tick.
                                // The SELECT columns come from strItemManualConsumtion1.
                                SQL = "SELECT TOP 1 " + strItemManualConsumtion1 + " FROM ItemManualConsumtion WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY IMCId";

                                if (cnn.State == ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                cmm.CommandText = SQL;
                                cmm.Connection = cnn;
                                cmm.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adp.SelectCommand = cmm;
                                adp.Fill(dts);
                                cnn.Close();


                                // An empty result leaves both stages out and only re-enables the
                                // timer.
                                if (dts.Tables.Count > 0 && dts.Tables[0].Rows.Count > 0)
                                {

                                    // Server stage: stage codes "1" and "2" in the log belong to
                                    // this connection.
                                    using (SqlConnection cnnS = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmmS = new SqlCommand("", cnnS))
                                        {
                                            try
                                            {
                                                cnnS.Open();
                                                cmmS.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Clears this branch's server staging rows first, so
                                                // only the row just read can take part in the join
                                                // below.
                                                cmmS.CommandText = "DELETE FROM Z_Temp_ItemManualConsumtion WHERE BranchId=@BranchId"; cmmS.ExecuteNonQuery();
                                                // Columns map by ordinal, so
                                                // strItemManualConsumtion1 must list them in the
                                                // column order of Z_Temp_ItemManualConsumtion.
                                                using (SqlBulkCopy bc = new SqlBulkCopy(cnnS))
                                                {
                                                    try
                                                    {
                                                        bc.BulkCopyTimeout = 60000;
                                                        bc.DestinationTableName = "Z_Temp_ItemManualConsumtion";
                                                        bc.WriteToServer(dts.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // After a failed copy the following statements match
                                                        // nothing for this branch, so i stays 0 and the row
                                                        // is retried.
                                                        cn.write_Log("ItemManualConsumtion", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { bc.Close(); }
                                                }
                                                // Sixty seconds for each of the three server
                                                // statements.
                                                cmmS.CommandTimeout = 60;
                                                // Updates the server row with the same IMCId and
                                                // BranchId using strItemManualConsumtion2. For one
                                                // row already on the server this adds 1 to i, and
                                                // for a new row it adds 0.
                                                SQL = "UPDATE d1 SET " + strItemManualConsumtion2 + " FROM ItemManualConsumtion d1 INNER JOIN Z_Temp_ItemManualConsumtion d2 ON d1.IMCId=d2.IMCId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmmS.CommandText = SQL; i = i + cmmS.ExecuteNonQuery();

                                                SQL = " INSERT INTO ItemManualConsumtion (" + strItemManualConsumtion1 + ")";
                                                SQL = SQL + " SELECT " + strItemManualConsumtion1;
                                                // Inserts only staged rows the UPDATE could not
                                                // match, so for the single staged row i ends at 1
                                                // whichever statement applied.
                                                SQL = SQL + " FROM Z_Temp_ItemManualConsumtion tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT IMCId,BranchId FROM ItemManualConsumtion tbl WHERE tbl.IMCId=tb.IMCId AND tbl.BranchId=tb.BranchId)";
                                                cmmS.CommandText = SQL; i = i + cmmS.ExecuteNonQuery();

                                                SQL = " ;DELETE FROM Z_Temp_ItemManualConsumtion WHERE BranchId=@BranchId";
                                                cmmS.CommandText = SQL; cmmS.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Counts added before the failure stay in i and
                                                // still decide the flagging step below.
                                                cn.write_Log("ItemManualConsumtion", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally { cnnS.Close(); }
                                        }
                                    }

                                    // With one row read, i of 1 or more lets the row be flagged,
                                    // and 0 leaves it for a later tick.
                                    if (i >= dts.Tables[0].Rows.Count)
                                    {
                                        // The flagging stage runs on the local database, where the
                                        // staging table carries the IMCId to flag.
                                        using (SqlConnection cnn1S = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmm1S = new SqlCommand("", cnn1S))
                                            {
                                                try
                                                {
                                                    cnn1S.Open();
                                                    cmm1S.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's local staging rows so the
                                                    // join sees only the row just uploaded.
                                                    cmm1S.CommandText = "DELETE FROM Z_Temp_ItemManualConsumtion WHERE BranchId=@BranchId"; cmm1S.ExecuteNonQuery();
                                                    using (SqlBulkCopy bc = new SqlBulkCopy(cnn1S))
                                                    {
                                                        try
                                                        {
                                                            bc.BulkCopyTimeout = 60000;
                                                            bc.DestinationTableName = "Z_Temp_ItemManualConsumtion";
                                                            bc.WriteToServer(dts.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If the local copy fails, nothing is joined, the
                                                            // row stays at ServerUpdate1=0 and is uploaded again
                                                            // later.
                                                            cn.write_Log("ItemManualConsumtion", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { bc.Close(); }
                                                    }
                                                    cmm1S.CommandTimeout = 60000;
                                                    // Setting ServerUpdate1=1 removes the row from the
                                                    // next tick's selection. The staging cleanup runs in
                                                    // the same batch.
                                                    SQL = "UPDATE d1 SET ServerUpdate1=1 FROM ItemManualConsumtion d1 INNER JOIN Z_Temp_ItemManualConsumtion d2 ON d1.IMCId=d2.IMCId AND d1.BranchId=d2.BranchId;";
                                                    SQL = SQL + " ;DELETE FROM Z_Temp_ItemManualConsumtion WHERE BranchId=@BranchId";
                                                    cmm1S.CommandText = SQL; cmm1S.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage "4": the row is already on the server, so a
                                                    // repeat upload updates it there.
                                                    cn.write_Log("ItemManualConsumtion", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally { cnn1S.Close(); }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                SQL = null;

                tmrItemManualConsumtion.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage "5" is any failure outside the inner handlers, such as the local read; the
                // timer is still turned back on.
                cn.write_Log("ItemManualConsumtion", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrItemManualConsumtion.Enabled = true;
            }

        }

        #endregion tmrItemManualConsumtion

        #region tmrItemPrepareSale_Receving

        /// <summary>
        /// Asks Set_XMLdata1_TypeIUD for the ItemPrepareSale_Receving fragments. Result set 0
        /// supplies the column list used by the tick's SELECT and INSERT, and result set 1 supplies
        /// the SET list for its server UPDATE.
        /// </summary>
        private void tmrItemPrepareSale_Receving_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmm = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet dts = new DataSet())
                        {
                            string SQL = "EXEC Set_XMLdata1_TypeIUD 'ItemPrepareSale_Receving'";

                            if (cnn.State == ConnectionState.Open) cnn.Close();
                            cnn.Open();
                            cmm.CommandText = SQL;
                            cmm.Connection = cnn;
                            adp.SelectCommand = cmm;
                            adp.Fill(dts);
                            cnn.Close();

                            // Reads row 0 of result sets 0 and 1 into the two fields the tick
                            // splices into its SQL.
                            if (dts.Tables.Count > 0)
                            {
                                strItemPrepareSale_Receving1 = dts.Tables[0].Rows[0][0].ToString();
                                strItemPrepareSale_Receving2 = dts.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the one-row upload pass for ItemPrepareSale_Receving, keyed on TransID plus
        /// BranchId, using the fragments stored by tmrItemPrepareSale_Receving_Get.
        /// </summary>
        private void tmrItemPrepareSale_Receving_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrItemPrepareSale_Receving.Enabled = false;

                int i = 0;
                string SQL = "";

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmm = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet dts = new DataSet())
                            {
                                // The lowest unsent TransID of this branch is chosen, so rows
                                // leave in TransID order, one per tick.
                                SQL = "SELECT TOP 1 " + strItemPrepareSale_Receving1 + " FROM ItemPrepareSale_Receving WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TransID";

                                if (cnn.State == ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                cmm.CommandText = SQL;
                                cmm.Connection = cnn;
                                cmm.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adp.SelectCommand = cmm;
                                adp.Fill(dts);
                                cnn.Close();


                                // The server and flagging stages run only when a row was found.
                                if (dts.Tables.Count > 0 && dts.Tables[0].Rows.Count > 0)
                                {

                                    using (SqlConnection cnnS = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmmS = new SqlCommand("", cnnS))
                                        {
                                            try
                                            {
                                                cnnS.Open();
                                                cmmS.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Deleting this branch's staging rows before the
                                                // copy keeps an earlier pass's leftover from being
                                                // upserted again.
                                                cmmS.CommandText = "DELETE FROM Z_Temp_ItemPrepareSale_Receving WHERE BranchId=@BranchId"; cmmS.ExecuteNonQuery();
                                                // Without column mappings, SqlBulkCopy pairs columns
                                                // by position, so the select list order has to match
                                                // Z_Temp_ItemPrepareSale_Receving.
                                                using (SqlBulkCopy bc = new SqlBulkCopy(cnnS))
                                                {
                                                    try
                                                    {
                                                        bc.BulkCopyTimeout = 60000;
                                                        bc.DestinationTableName = "Z_Temp_ItemPrepareSale_Receving";
                                                        bc.WriteToServer(dts.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("ItemPrepareSale_Receving", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { bc.Close(); }
                                                }
                                                cmmS.CommandTimeout = 60;
                                                // Matches on TransID and BranchId. A staged row
                                                // already on the server adds 1 to i here and 0 in
                                                // the INSERT below.
                                                SQL = "UPDATE d1 SET " + strItemPrepareSale_Receving2 + " FROM ItemPrepareSale_Receving d1 INNER JOIN Z_Temp_ItemPrepareSale_Receving d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmmS.CommandText = SQL; i = i + cmmS.ExecuteNonQuery();

                                                SQL = " INSERT INTO ItemPrepareSale_Receving (" + strItemPrepareSale_Receving1 + ")";
                                                SQL = SQL + " SELECT " + strItemPrepareSale_Receving1;
                                                // A new TransID adds 0 in the UPDATE and 1 here, so
                                                // a successful upsert of the one row always leaves i
                                                // at 1.
                                                SQL = SQL + " FROM Z_Temp_ItemPrepareSale_Receving tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransID,BranchId FROM ItemPrepareSale_Receving tbl WHERE tbl.TransID=tb.TransID AND tbl.BranchId=tb.BranchId)";
                                                cmmS.CommandText = SQL; i = i + cmmS.ExecuteNonQuery();

                                                SQL = " ;DELETE FROM Z_Temp_ItemPrepareSale_Receving WHERE BranchId=@BranchId";
                                                cmmS.CommandText = SQL; cmmS.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Logged as stage "2". Partial counts in i still
                                                // decide whether the flagging stage runs.
                                                cn.write_Log("ItemPrepareSale_Receving", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally { cnnS.Close(); }
                                        }
                                    }

                                    // The flag is set only if the server statements affected at
                                    // least as many rows as were read, here 1.
                                    if (i >= dts.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cnn1S = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmm1S = new SqlCommand("", cnn1S))
                                            {
                                                try
                                                {
                                                    cnn1S.Open();
                                                    cmm1S.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Local staging is cleared and refilled with the
                                                    // same row, which lets the UPDATE below find it by
                                                    // join.
                                                    cmm1S.CommandText = "DELETE FROM Z_Temp_ItemPrepareSale_Receving WHERE BranchId=@BranchId"; cmm1S.ExecuteNonQuery();
                                                    using (SqlBulkCopy bc = new SqlBulkCopy(cnn1S))
                                                    {
                                                        try
                                                        {
                                                            bc.BulkCopyTimeout = 60000;
                                                            bc.DestinationTableName = "Z_Temp_ItemPrepareSale_Receving";
                                                            bc.WriteToServer(dts.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failed local copy leaves nothing to join, so the
                                                            // row is sent again on a later tick.
                                                            cn.write_Log("ItemPrepareSale_Receving", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { bc.Close(); }
                                                    }
                                                    cmm1S.CommandTimeout = 60000;
                                                    // Flagging the row moves the next tick on to the
                                                    // following TransID. The staging cleanup is part of
                                                    // the same batch.
                                                    SQL = "UPDATE d1 SET ServerUpdate1=1 FROM ItemPrepareSale_Receving d1 INNER JOIN Z_Temp_ItemPrepareSale_Receving d2 ON d1.TransID=d2.TransID AND d1.BranchId=d2.BranchId;";
                                                    SQL = SQL + " ;DELETE FROM Z_Temp_ItemPrepareSale_Receving WHERE BranchId=@BranchId";
                                                    cmm1S.CommandText = SQL; cmm1S.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage "4" failures leave the row unflagged, and
                                                    // the server UPDATE path handles the repeat.
                                                    cn.write_Log("ItemPrepareSale_Receving", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally { cnn1S.Close(); }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                SQL = null;

                tmrItemPrepareSale_Receving.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage "5" covers failures outside the inner blocks; the timer is re-enabled so
                // later ticks can retry.
                cn.write_Log("ItemPrepareSale_Receving", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrItemPrepareSale_Receving.Enabled = true;
            }

        }

        #endregion tmrItemPrepareSale_Receving

        #region tmrKotPrinterSetting

        /// <summary>
        /// Asks Set_XMLdata1_TypeIUD for the KotPrinterSetting fragments: the column list from
        /// result set 0 into strKotPrinterSetting1, and the UPDATE assignment list from result set
        /// 1 into strKotPrinterSetting2.
        /// </summary>
        private void tmrKotPrinterSetting_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmm = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet dts = new DataSet())
                        {
                            string SQL = "EXEC Set_XMLdata1_TypeIUD 'KotPrinterSetting'";

                            if (cnn.State == ConnectionState.Open) cnn.Close();
                            cnn.Open();
                            cmm.CommandText = SQL;
                            cmm.Connection = cnn;
                            adp.SelectCommand = cmm;
                            adp.Fill(dts);
                            cnn.Close();

                            if (dts.Tables.Count > 0)
                            {
                                strKotPrinterSetting1 = dts.Tables[0].Rows[0][0].ToString();
                                strKotPrinterSetting2 = dts.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the one-row upload pass for KotPrinterSetting, keyed on ID plus BranchId, with the
        /// same stages and log codes as the other tick handlers in this class.
        /// </summary>
        private void tmrKotPrinterSetting_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrKotPrinterSetting.Enabled = false;

                int i = 0;
                string SQL = "";

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmm = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet dts = new DataSet())
                            {
                                // The lowest unsent ID of this branch is chosen, so a backlog
                                // drains one row per tick in ID order.
                                SQL = "SELECT TOP 1 " + strKotPrinterSetting1 + " FROM KotPrinterSetting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";

                                if (cnn.State == ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                cmm.CommandText = SQL;
                                cmm.Connection = cnn;
                                cmm.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adp.SelectCommand = cmm;
                                adp.Fill(dts);
                                cnn.Close();


                                if (dts.Tables.Count > 0 && dts.Tables[0].Rows.Count > 0)
                                {

                                    using (SqlConnection cnnS = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmmS = new SqlCommand("", cnnS))
                                        {
                                            try
                                            {
                                                cnnS.Open();
                                                cmmS.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                // Removes this branch's server staging rows so the
                                                // join sees only the row being sent.
                                                cmmS.CommandText = "DELETE FROM Z_Temp_KotPrinterSetting WHERE BranchId=@BranchId"; cmmS.ExecuteNonQuery();
                                                using (SqlBulkCopy bc = new SqlBulkCopy(cnnS))
                                                {
                                                    // Columns are copied by ordinal position into
                                                    // Z_Temp_KotPrinterSetting.
                                                    try
                                                    {
                                                        bc.BulkCopyTimeout = 60000;
                                                        bc.DestinationTableName = "Z_Temp_KotPrinterSetting";
                                                        bc.WriteToServer(dts.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        cn.write_Log("KotPrinterSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { bc.Close(); }
                                                }
                                                cmmS.CommandTimeout = 60;
                                                // Uses strKotPrinterSetting2 after SET and joins on
                                                // ID and BranchId, adding 1 to i when the row
                                                // already exists on the server.
                                                SQL = "UPDATE d1 SET " + strKotPrinterSetting2 + " FROM KotPrinterSetting d1 INNER JOIN Z_Temp_KotPrinterSetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmmS.CommandText = SQL; i = i + cmmS.ExecuteNonQuery();

                                                SQL = " INSERT INTO KotPrinterSetting (" + strKotPrinterSetting1 + ")";
                                                SQL = SQL + " SELECT " + strKotPrinterSetting1;
                                                // NOT EXISTS on ID and BranchId inserts the row only
                                                // when the UPDATE found no match, keeping i at 1 for
                                                // a single row either way.
                                                SQL = SQL + " FROM Z_Temp_KotPrinterSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM KotPrinterSetting tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                cmmS.CommandText = SQL; i = i + cmmS.ExecuteNonQuery();

                                                SQL = " ;DELETE FROM Z_Temp_KotPrinterSetting WHERE BranchId=@BranchId";
                                                cmmS.CommandText = SQL; cmmS.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Whatever was added to i before the failure still
                                                // counts toward the check below.
                                                cn.write_Log("KotPrinterSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally { cnnS.Close(); }
                                        }
                                    }

                                    // Example: one row read and an UPDATE that affected 1 row
                                    // gives i=1 ≥ 1, so the local row is flagged.
                                    if (i >= dts.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cnn1S = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmm1S = new SqlCommand("", cnn1S))
                                            {
                                                try
                                                {
                                                    cnn1S.Open();
                                                    cmm1S.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears and refills this branch's local staging row
                                                    // before the flagging join.
                                                    cmm1S.CommandText = "DELETE FROM Z_Temp_KotPrinterSetting WHERE BranchId=@BranchId"; cmm1S.ExecuteNonQuery();
                                                    using (SqlBulkCopy bc = new SqlBulkCopy(cnn1S))
                                                    {
                                                        try
                                                        {
                                                            bc.BulkCopyTimeout = 60000;
                                                            bc.DestinationTableName = "Z_Temp_KotPrinterSetting";
                                                            bc.WriteToServer(dts.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If the local copy fails, the row remains unflagged
                                                            // and is uploaded again later.
                                                            cn.write_Log("KotPrinterSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { bc.Close(); }
                                                    }
                                                    cmm1S.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the local rows matching
                                                    // the staged ID and BranchId, then clears the
                                                    // staging rows in the same batch.
                                                    SQL = "UPDATE d1 SET ServerUpdate1=1 FROM KotPrinterSetting d1 INNER JOIN Z_Temp_KotPrinterSetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    SQL = SQL + " ;DELETE FROM Z_Temp_KotPrinterSetting WHERE BranchId=@BranchId";
                                                    cmm1S.CommandText = SQL; cmm1S.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged as stage "4". The row is already on the
                                                    // server, so a repeat upload goes through the UPDATE
                                                    // path.
                                                    cn.write_Log("KotPrinterSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally { cnn1S.Close(); }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                SQL = null;

                tmrKotPrinterSetting.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage "5": the timer is switched back on even after an outer failure, so the
                // next tick retries.
                cn.write_Log("KotPrinterSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrKotPrinterSetting.Enabled = true;
            }

        }

        #endregion tmrKotPrinterSetting

        #region tmrLogInlog

        /// <summary>
        /// Asks Set_XMLdata1_TypeIUD for the LogInlog fragments and stores the first cell of result
        /// set 0 in strLogInlog1 and the first cell of result set 1 in strLogInlog2. Exceptions are
        /// not caught and reach the caller.
        /// </summary>
        private void tmrLogInlog_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmm = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet dts = new DataSet())
                        {
                            string SQL = "EXEC Set_XMLdata1_TypeIUD 'LogInlog'";

                            if (cnn.State == ConnectionState.Open) cnn.Close();
                            cnn.Open();
                            cmm.CommandText = SQL;
                            cmm.Connection = cnn;
                            adp.SelectCommand = cmm;
                            adp.Fill(dts);
                            cnn.Close();

                            if (dts.Tables.Count > 0)
                            {
                                strLogInlog1 = dts.Tables[0].Rows[0][0].ToString();
                                strLogInlog2 = dts.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        #endregion tmrLogInlog

    }
}
