/*
 * Copies table rows one at a time from the local database (cn.getConnection()) to an upload
 * database (cn.getConnectionServerUpload()), then flags each copied row as sent in the local
 * database. Each _Get method runs Set_XMLdata1_TypeIUD for one table and stores two strings in
 * fields: a column list (the field ending in 1) and an UPDATE SET clause (the field ending in 2).
 * The matching _Tick handler splices those strings into its SQL, so they must be loaded before
 * that tick runs. A tick reads the lowest-id unsent row for PageBase.BranchId and bulk-copies it
 * into a Z_Temp_ staging table on the upload side, where it is merged into the real table and the
 * affected rows are counted. Only when that count reaches the number of rows read is the row
 * staged again locally and given ServerUpdate1=1 through a join; errors go to cn.write_Log with
 * the table name and a stage code from 1 to 5.
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Timers;
using TelvaRio;
using System.Data.SqlClient;
using System.Web.Configuration;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region NightAudit.
        /// <summary>
        /// Runs one upload cycle for NightAudit. The select uses TOP 1, so at most one row moves
        /// per call, and a backlog of n unsent rows needs n ticks.
        /// </summary>
        private void tmrNightAudit_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turns the timer off for the length of the cycle, so it raises no further ticks
                // until this one ends; both the normal exit and the outer catch turn it back on.
                tmrNightAudit.Enabled = false;
                // cnt adds up the rows affected by the remote UPDATE and INSERT. It is compared
                // with the number of rows read to decide whether the row may be flagged as sent.
                int cnt = 0;
                string qrStr = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // strNightAudit1 is a column list spliced into the SQL text. Its
                                // column order must match Z_Temp_NightAudit, because the bulk
                                // copies below set no column mappings and so map columns by
                                // position. ServerUpdate1=0 picks rows not yet confirmed, and
                                // ORDER BY NightAuditId with TOP 1 takes the lowest id.
                                qrStr = "SELECT TOP 1 " + strNightAudit1 + " FROM NightAudit WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY NightAuditId";
                                if (cnn.State == ConnectionState.Open)
                                    cnn.Close();
                                // The connection is opened only around Fill and closed right
                                // after. From then on the row lives only in the DataSet, which
                                // both stages below reuse.
                                cnn.Open();
                                cmd.CommandText = qrStr;
                                // The branch id from PageBase limits the read, every staging
                                // cleanup and the remote merge to the current branch.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cnn;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                cnn.Close();
                                // When the select finds no unsent row, no upload connection is
                                // opened, cnt stays 0 and the cycle just re-enables the timer.
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Stage one runs on the upload server. It clears this
                                        // branch's staging rows, bulk-copies the row read above
                                        // into Z_Temp_NightAudit, and then merges staging into
                                        // NightAudit.
                                        using (SqlConnection cnn1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                            {
                                                try
                                                {
                                                    cnn1.Open();
                                                    // The parameter is added once and stays on cmd1
                                                    // while its CommandText is swapped for each
                                                    // statement below.
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clearing first removes rows left by an earlier
                                                    // cycle that failed before its final delete. The
                                                    // merge then sees only this cycle's row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_NightAudit WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkData = new SqlBulkCopy(cnn1))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is in seconds. A failed copy is
                                                            // logged with code 1 and the method carries on.
                                                            // Because staging was just emptied, the UPDATE and
                                                            // INSERT then affect 0 rows, cnt stays 0 and the row
                                                            // is not flagged.
                                                            bulkData.BulkCopyTimeout = 60000;
                                                            bulkData.DestinationTableName = "Z_Temp_NightAudit";
                                                            bulkData.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("NightAudit", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkData.Close();
                                                        }
                                                    }
                                                    // The remote merge statements get 60 seconds each. A
                                                    // timeout throws into the catch below, which logs it
                                                    // with code 2.
                                                    cmd1.CommandTimeout = 60;
                                                    // strNightAudit2 is the SET clause. This statement
                                                    // overwrites a server row whose NightAuditId and
                                                    // BranchId match the staged row, so a row uploaded
                                                    // before adds 1 to cnt here.
                                                    qrStr = "UPDATE d1 SET " + strNightAudit2 + " FROM NightAudit d1 INNER JOIN Z_Temp_NightAudit d2 ON d1.NightAuditId=d2.NightAuditId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = qrStr;
                                                    cnt = cnt + cmd1.ExecuteNonQuery();
                                                    // The INSERT copies only staged rows whose
                                                    // NightAuditId and BranchId pair is not in
                                                    // NightAudit yet. Because the UPDATE ran first, a
                                                    // single staged row is counted by exactly one of the
                                                    // two statements. A new row gives UPDATE 0 plus
                                                    // INSERT 1, and a resent row gives 1 plus 0, so cnt
                                                    // is 1 either way.
                                                    qrStr = " INSERT INTO NightAudit (" + strNightAudit1 + ")";
                                                    qrStr = qrStr + " SELECT " + strNightAudit1;
                                                    qrStr = qrStr + " FROM Z_Temp_NightAudit tb WHERE NOT EXISTS (SELECT NightAuditId,BranchId FROM NightAudit tbl WHERE tbl.NightAuditId=tb.NightAuditId AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                    cmd1.CommandText = qrStr;
                                                    cnt = cnt + cmd1.ExecuteNonQuery();
                                                    // Empties this branch's staging rows after the
                                                    // merge, so the next cycle starts from an empty
                                                    // staging table.
                                                    qrStr = " ;DELETE FROM Z_Temp_NightAudit WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = qrStr;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Any failure in stage one is logged with code 2 and
                                                    // swallowed. cnt keeps whatever the UPDATE or INSERT
                                                    // had already added before the failure.
                                                    cn.write_Log("NightAudit", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnn1.Close();
                                                }
                                            }
                                        }
                                        // Flagging happens only when cnt reaches the number of
                                        // rows read, which is 1 with TOP 1. With cnt 0 the row
                                        // keeps ServerUpdate1=0 and is picked again on the next
                                        // tick.
                                        if (cnt >= ds.Tables[0].Rows.Count)
                                        {
                                            // Stage two runs on the local database. The same
                                            // DataSet row is staged into the local
                                            // Z_Temp_NightAudit so the joined UPDATE below can
                                            // find it.
                                            using (SqlConnection cnn2 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd2 = new SqlCommand("", cnn2))
                                                {
                                                    try
                                                    {
                                                        cnn2.Open();
                                                        cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // As on the upload side, clearing first means only
                                                        // this cycle's row takes part in the join.
                                                        cmd2.CommandText = "DELETE FROM Z_Temp_NightAudit WHERE BranchId=@BranchId";
                                                        cmd2.ExecuteNonQuery();
                                                        using (SqlBulkCopy bulkData1 = new SqlBulkCopy(cnn2))
                                                        {
                                                            try
                                                            {
                                                                bulkData1.BulkCopyTimeout = 60000;
                                                                bulkData1.DestinationTableName = "Z_Temp_NightAudit";
                                                                // A failure here is logged with code 3. Local
                                                                // staging is then empty, so the UPDATE below flags
                                                                // nothing and the row is uploaded again on a later
                                                                // tick, this time through the UPDATE path.
                                                                bulkData1.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("NightAudit", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkData1.Close();
                                                            }
                                                        }
                                                        // This timeout is 60000 seconds, against 60 for the
                                                        // remote merge statements.
                                                        cmd2.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on local rows that match a
                                                        // staged row by NightAuditId and BranchId, which
                                                        // takes them out of the unsent select. The delete in
                                                        // the same batch then clears this branch's staging
                                                        // rows.
                                                        qrStr = "UPDATE d1 SET ServerUpdate1=1 FROM NightAudit d1 INNER JOIN Z_Temp_NightAudit d2 ON d1.NightAuditId=d2.NightAuditId AND d1.BranchId=d2.BranchId;";
                                                        qrStr = qrStr + " ;DELETE FROM Z_Temp_NightAudit WHERE BranchId=@BranchId";
                                                        cmd2.CommandText = qrStr;
                                                        cmd2.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Failures in stage two are logged with code 4. The
                                                        // row stays unflagged, and the next tick resends it,
                                                        // where the remote UPDATE simply overwrites it.
                                                        cn.write_Log("NightAudit", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cnn2.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qrStr = null;

                // Because the timer is re-enabled only here and in the catch below, a new cycle
                // can start only after the current one has finished.
                tmrNightAudit.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches errors outside the inner try blocks, such as a failure opening the local
                // connection or running the first select, and logs them with code 5. The timer is
                // still re-enabled, so uploading resumes on the next interval.
                cn.write_Log("NightAudit", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrNightAudit.Enabled = true;
            }
        }
        #endregion
        #region NightAuditCancel
        /// <summary>
        /// Loads the two SQL fragments used by tmrNightAuditCancel_Tick. The first cell of the
        /// first result set from Set_XMLdata1_TypeIUD 'NightAuditCancel' becomes the column list,
        /// and the first cell of the second result set becomes the UPDATE SET clause.
        /// </summary>
        private void tmrNightAuditCancel_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQry = "EXEC Set_XMLdata1_TypeIUD 'NightAuditCancel'";

                            if (cnn.State == ConnectionState.Open)
                                cnn.Close();
                            // The procedure takes no branch parameter, so the same fragments serve
                            // every branch.
                            cnn.Open();

                            cmd.CommandText = strQry;
                            cmd.Connection = cnn;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            cnn.Close();
                            // Only the table count is checked, so the procedure must return at
                            // least two result sets, each with a row. Otherwise the indexing
                            // throws, and with no catch here the exception reaches the caller. If
                            // only the second set is missing, strNightAuditCancel1 has already
                            // been replaced while strNightAuditCancel2 keeps its old value.
                            if (ds.Tables.Count > 0)
                            {
                                strNightAuditCancel1 = ds.Tables[0].Rows[0][0].ToString();
                                strNightAuditCancel2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same two-stage cycle as tmrNightAudit_Tick for NightAuditCancel, keyed on
        /// NightAuditCancelId and BranchId. It uses the strings loaded by tmrNightAuditCancel_Get,
        /// and log codes 1 to 5 mark the same stages.
        /// </summary>
        private void tmrNightAuditCancel_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off here and on again at both exits keeps cycles from
                // overlapping.
                tmrNightAuditCancel.Enabled = false;
                int cnt = 0;
                string qrStr = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The column order of strNightAuditCancel1 must match
                                // Z_Temp_NightAuditCancel, because the bulk copies map columns by
                                // position. TOP 1 with ORDER BY NightAuditCancelId takes the
                                // lowest unsent id for the branch.
                                qrStr = "SELECT TOP 1 " + strNightAuditCancel1 + " FROM NightAuditCancel WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY NightAuditCancelId";
                                if (cnn.State == ConnectionState.Open)
                                    cnn.Close();
                                cnn.Open();
                                cmd.CommandText = qrStr;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cnn;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                cnn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // With no unsent row, nothing is opened on the upload side and
                                    // cnt stays 0.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection cnn1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                            {
                                                try
                                                {
                                                    cnn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears leftover staging rows for this branch on
                                                    // the upload server before the copy, so the merge
                                                    // works only on this cycle's row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_NightAuditCancel WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkData = new SqlBulkCopy(cnn1))
                                                    {
                                                        try
                                                        {
                                                            bulkData.BulkCopyTimeout = 60000;
                                                            bulkData.DestinationTableName = "Z_Temp_NightAuditCancel";
                                                            // A failed copy is logged with code 1. Staging is
                                                            // then empty, so the merge below counts 0 and the
                                                            // row is not flagged.
                                                            bulkData.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("NightAuditCancel", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkData.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60;
                                                    // Overwrites an existing server row that matches the
                                                    // staged row, using the SET clause from
                                                    // strNightAuditCancel2. A row sent before adds 1 to
                                                    // cnt here.
                                                    qrStr = "UPDATE d1 SET " + strNightAuditCancel2 + " FROM NightAuditCancel d1 INNER JOIN Z_Temp_NightAuditCancel d2 ON d1.NightAuditCancelId=d2.NightAuditCancelId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = qrStr;
                                                    cnt = cnt + cmd1.ExecuteNonQuery();
                                                    qrStr = " INSERT INTO NightAuditCancel (" + strNightAuditCancel1 + ")";
                                                    qrStr = qrStr + " SELECT " + strNightAuditCancel1;
                                                    // Here the branch filter comes before NOT EXISTS,
                                                    // which selects the same rows as the NightAudit
                                                    // insert. A new row adds 1 to cnt here instead of in
                                                    // the UPDATE.
                                                    qrStr = qrStr + " FROM Z_Temp_NightAuditCancel tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT NightAuditCancelId,BranchId FROM NightAuditCancel tbl WHERE tbl.NightAuditCancelId=tb.NightAuditCancelId AND tbl.BranchId=tb.BranchId)";

                                                    cmd1.CommandText = qrStr;
                                                    cnt = cnt + cmd1.ExecuteNonQuery();
                                                    // Clears the upload-side staging rows for this
                                                    // branch once the merge is done.
                                                    qrStr = " ;DELETE FROM Z_Temp_NightAuditCancel WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = qrStr;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage-one failures are logged with code 2 and
                                                    // swallowed. Any count already added stays in cnt.
                                                    cn.write_Log("NightAuditCancel", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnn1.Close();
                                                }
                                            }
                                        }
                                        // With one row read, either merge statement touching it
                                        // gives cnt 1 and allows the local flagging. With cnt 0
                                        // the row is retried next tick.
                                        if (cnt >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection cnn2 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd2 = new SqlCommand("", cnn2))
                                                {
                                                    try
                                                    {
                                                        cnn2.Open();
                                                        cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Stage two stages the same row in the local
                                                        // Z_Temp_NightAuditCancel, after clearing leftovers
                                                        // for this branch.
                                                        cmd2.CommandText = "DELETE FROM Z_Temp_NightAuditCancel WHERE BranchId=@BranchId";
                                                        cmd2.ExecuteNonQuery();
                                                        using (SqlBulkCopy bulkData1 = new SqlBulkCopy(cnn2))
                                                        {
                                                            try
                                                            {
                                                                bulkData1.BulkCopyTimeout = 60000;
                                                                bulkData1.DestinationTableName = "Z_Temp_NightAuditCancel";
                                                                bulkData1.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // If this copy fails, logged with code 3, the join
                                                                // below matches nothing and the row stays unsent.
                                                                cn.write_Log("NightAuditCancel", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkData1.Close();
                                                            }
                                                        }
                                                        cmd2.CommandTimeout = 60000;
                                                        // Flags the matching local rows with
                                                        // ServerUpdate1=1, then clears local staging in the
                                                        // same batch.
                                                        qrStr = "UPDATE d1 SET ServerUpdate1=1 FROM NightAuditCancel d1 INNER JOIN Z_Temp_NightAuditCancel d2 ON d1.NightAuditCancelId=d2.NightAuditCancelId AND d1.BranchId=d2.BranchId;";
                                                        qrStr = qrStr + " ;DELETE FROM Z_Temp_NightAuditCancel WHERE BranchId=@BranchId";
                                                        cmd2.CommandText = qrStr;
                                                        cmd2.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A stage-two failure, logged with code 4, leaves
                                                        // the row unflagged, so it is uploaded again later.
                                                        cn.write_Log("NightAuditCancel", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cnn2.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qrStr = null;

                tmrNightAuditCancel.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches errors from the initial read or from outside the inner blocks, logs them
                // with code 5, and still restarts the timer.
                cn.write_Log("NightAuditCancel", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrNightAuditCancel.Enabled = true;
            }
        }
        #endregion
        #region OrderMaster
        /// <summary>
        /// Loads strOrderMaster1, the column list, and strOrderMaster2, the SET clause, for
        /// tmrOrderMaster_Tick from the first cell of the two result sets of Set_XMLdata1_TypeIUD
        /// 'OrderMaster'.
        /// </summary>
        private void tmrOrderMaster_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQry = "EXEC Set_XMLdata1_TypeIUD 'OrderMaster'";

                            if (cnn.State == ConnectionState.Open)
                                cnn.Close();
                            cnn.Open();

                            cmd.CommandText = strQry;
                            cmd.Connection = cnn;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            cnn.Close();
                            // Expects at least two result sets with a row each. Otherwise the
                            // indexing throws to the caller, possibly after strOrderMaster1 has
                            // already changed.
                            if (ds.Tables.Count > 0)
                            {
                                strOrderMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strOrderMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same two-stage upload cycle for OrderMaster, keyed on OMId and BranchId, one
        /// lowest-id unsent row per tick.
        /// </summary>
        private void tmrOrderMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrOrderMaster.Enabled = false;
                int cnt = 0;
                string qrStr = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // strOrderMaster1 must list columns in the order of
                                // Z_Temp_OrderMaster, because the bulk copies map columns by
                                // position.
                                qrStr = "SELECT TOP 1 " + strOrderMaster1 + " FROM OrderMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OMId";
                                if (cnn.State == ConnectionState.Open)
                                    cnn.Close();
                                cnn.Open();
                                cmd.CommandText = qrStr;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cnn;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                cnn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // An empty result skips both stages, and the timer is simply
                                    // restarted.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection cnn1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                            {
                                                try
                                                {
                                                    cnn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's upload-side staging rows
                                                    // before the copy, so only this cycle's row is
                                                    // merged.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_OrderMaster WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkData = new SqlBulkCopy(cnn1))
                                                    {

                                                        try
                                                        {
                                                            bulkData.BulkCopyTimeout = 60000;
                                                            bulkData.DestinationTableName = "Z_Temp_OrderMaster";
                                                            bulkData.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failed copy is logged with code 1, leaving
                                                            // staging empty, so cnt stays 0 and the row is not
                                                            // flagged.
                                                            cn.write_Log("OrderMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkData.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60;
                                                    // Updates an already uploaded OrderMaster row
                                                    // through strOrderMaster2. For a resent row this
                                                    // contributes 1 to cnt.
                                                    qrStr = "UPDATE d1 SET " + strOrderMaster2 + " FROM OrderMaster d1 INNER JOIN Z_Temp_OrderMaster d2 ON d1.OMId=d2.OMId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = qrStr;
                                                    cnt = cnt + cmd1.ExecuteNonQuery();
                                                    qrStr = " INSERT INTO OrderMaster (" + strOrderMaster1 + ")";
                                                    qrStr = qrStr + " SELECT " + strOrderMaster1;
                                                    // Inserts the staged row only when its OMId and
                                                    // BranchId pair is absent. A new row therefore
                                                    // counts here, and a resent one counts in the
                                                    // UPDATE.
                                                    qrStr = qrStr + " FROM Z_Temp_OrderMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OMId,BranchId FROM OrderMaster tbl WHERE tbl.OMId=tb.OMId AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = qrStr;
                                                    cnt = cnt + cmd1.ExecuteNonQuery();
                                                    qrStr = " ;DELETE FROM Z_Temp_OrderMaster WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = qrStr;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged with code 2. Any partial count already in
                                                    // cnt remains and still feeds the check below.
                                                    cn.write_Log("OrderMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnn1.Close();
                                                }
                                            }
                                        }
                                        // Flags the row only when cnt reaches the one row read.
                                        // Otherwise it keeps ServerUpdate1=0 and is retried next
                                        // tick.
                                        if (cnt >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection cnn2 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd2 = new SqlCommand("", cnn2))
                                                {
                                                    try
                                                    {
                                                        cnn2.Open();
                                                        cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Local staging is cleared and reloaded with the
                                                        // same row so the flagging join can find it.
                                                        cmd2.CommandText = "DELETE FROM Z_Temp_OrderMaster WHERE BranchId=@BranchId";
                                                        cmd2.ExecuteNonQuery();
                                                        using (SqlBulkCopy bulkData1 = new SqlBulkCopy(cnn2))
                                                        {

                                                            try
                                                            {
                                                                bulkData1.BulkCopyTimeout = 60000;
                                                                bulkData1.DestinationTableName = "Z_Temp_OrderMaster";
                                                                bulkData1.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // A failed local copy, logged with code 3, means the
                                                                // join flags nothing and the row is sent again
                                                                // later.
                                                                cn.write_Log("OrderMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkData1.Close();
                                                            }
                                                        }
                                                        cmd2.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on local OrderMaster rows
                                                        // matching the staged OMId and BranchId, then clears
                                                        // local staging.
                                                        qrStr = "UPDATE d1 SET ServerUpdate1=1 FROM OrderMaster d1 INNER JOIN Z_Temp_OrderMaster d2 ON d1.OMId=d2.OMId AND d1.BranchId=d2.BranchId;";
                                                        qrStr = qrStr + " ;DELETE FROM Z_Temp_OrderMaster WHERE BranchId=@BranchId";
                                                        cmd2.CommandText = qrStr;
                                                        cmd2.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged with code 4. The row stays unsent, and the
                                                        // next tick's remote UPDATE overwrites the server
                                                        // copy.
                                                        cn.write_Log("OrderMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cnn2.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qrStr = null;

                tmrOrderMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catch-all for the cycle, logged with code 5. Re-enabling the timer keeps
                // uploading running after a failure.
                cn.write_Log("OrderMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOrderMaster.Enabled = true;
            }
        }
        #endregion
        #region OrderMasterBill
        /// <summary>
        /// Loads strOrderMasterBill1 and strOrderMasterBill2 for tmrOrderMasterBill_Tick from the
        /// two result sets of Set_XMLdata1_TypeIUD 'OrderMasterBill'.
        /// </summary>
        private void tmrOrderMasterBill_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQry = "EXEC Set_XMLdata1_TypeIUD 'OrderMasterBill'";

                            if (cnn.State == ConnectionState.Open)
                                cnn.Close();
                            cnn.Open();

                            cmd.CommandText = strQry;
                            cmd.Connection = cnn;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            cnn.Close();
                            // Needs two result sets with a row each. Otherwise the indexing throws
                            // to the caller, and the first field may already have been replaced.
                            if (ds.Tables.Count > 0)
                            {
                                strOrderMasterBill1 = ds.Tables[0].Rows[0][0].ToString();
                                strOrderMasterBill2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same two-stage upload cycle for OrderMasterBill, keyed on OMIdBill and
        /// BranchId.
        /// </summary>
        private void tmrOrderMasterBill_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrOrderMasterBill.Enabled = false;
                int cnt = 0;
                string qrStr = "";
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The column order of strOrderMasterBill1 must match
                                // Z_Temp_OrderMasterBill for the positional bulk copies. The
                                // lowest unsent OMIdBill for the branch is taken.
                                qrStr = "SELECT TOP 1 " + strOrderMasterBill1 + " FROM OrderMasterBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OMIdBill";
                                if (cnn.State == ConnectionState.Open)
                                    cnn.Close();
                                cnn.Open();
                                cmd.CommandText = qrStr;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cnn;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                cnn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection cnn1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cnn1))
                                            {
                                                try
                                                {
                                                    cnn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears leftover upload-side staging rows for the
                                                    // branch before copying this cycle's row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_OrderMasterBill WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkData = new SqlBulkCopy(cnn1))
                                                    {

                                                        try
                                                        {
                                                            bulkData.BulkCopyTimeout = 60000;
                                                            bulkData.DestinationTableName = "Z_Temp_OrderMasterBill";
                                                            bulkData.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 1. An empty staging table after a failed copy
                                                            // leaves cnt at 0, so no flagging happens.
                                                            cn.write_Log("OrderMasterBill", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkData.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60;
                                                    // Overwrites a matching server row using
                                                    // strOrderMasterBill2, counting 1 for a row that was
                                                    // uploaded before.
                                                    qrStr = "UPDATE d1 SET " + strOrderMasterBill2 + " FROM OrderMasterBill d1 INNER JOIN Z_Temp_OrderMasterBill d2 ON d1.OMIdBill=d2.OMIdBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = qrStr;
                                                    cnt = cnt + cmd1.ExecuteNonQuery();
                                                    qrStr = " INSERT INTO OrderMasterBill (" + strOrderMasterBill1 + ")";
                                                    qrStr = qrStr + " SELECT " + strOrderMasterBill1;
                                                    // Inserts only when no server row has the same
                                                    // OMIdBill and BranchId, counting 1 for a new row.
                                                    qrStr = qrStr + " FROM Z_Temp_OrderMasterBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OMIdBill,BranchId FROM OrderMasterBill tbl WHERE tbl.OMIdBill=tb.OMIdBill AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = qrStr;
                                                    cnt = cnt + cmd1.ExecuteNonQuery();
                                                    qrStr = " ;DELETE FROM Z_Temp_OrderMasterBill WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = qrStr;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 2. Failures are swallowed, and cnt keeps what
                                                    // was counted before the error.
                                                    cn.write_Log("OrderMasterBill", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnn1.Close();
                                                }
                                            }
                                        }
                                        // One row read means cnt must be at least 1 before the
                                        // local row is flagged.
                                        if (cnt >= ds.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection cnn2 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd2 = new SqlCommand("", cnn2))
                                                {
                                                    try
                                                    {
                                                        cnn2.Open();
                                                        cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears local staging for the branch and reloads it
                                                        // with the same row before the joined UPDATE.
                                                        cmd2.CommandText = "DELETE FROM Z_Temp_OrderMasterBill WHERE BranchId=@BranchId";
                                                        cmd2.ExecuteNonQuery();
                                                        using (SqlBulkCopy bulkData1 = new SqlBulkCopy(cnn2))
                                                        {

                                                            try
                                                            {
                                                                bulkData1.BulkCopyTimeout = 60000;
                                                                bulkData1.DestinationTableName = "Z_Temp_OrderMasterBill";
                                                                bulkData1.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Code 3. The join then finds no staged row, and the
                                                                // row is uploaded again later.
                                                                cn.write_Log("OrderMasterBill", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkData1.Close();
                                                            }
                                                        }
                                                        cmd2.CommandTimeout = 60000;
                                                        // Flags matched local OrderMasterBill rows with
                                                        // ServerUpdate1=1 and clears local staging in one
                                                        // batch.
                                                        qrStr = "UPDATE d1 SET ServerUpdate1=1 FROM OrderMasterBill d1 INNER JOIN Z_Temp_OrderMasterBill d2 ON d1.OMIdBill=d2.OMIdBill AND d1.BranchId=d2.BranchId;";
                                                        qrStr = qrStr + " ;DELETE FROM Z_Temp_OrderMasterBill WHERE BranchId=@BranchId";
                                                        cmd2.CommandText = qrStr;
                                                        cmd2.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 4. The unflagged row is retried on the next
                                                        // tick.
                                                        cn.write_Log("OrderMasterBill", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cnn2.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qrStr = null;

                tmrOrderMasterBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 for errors outside the inner blocks. The timer is restarted so later
                // ticks still run.
                cn.write_Log("OrderMasterBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOrderMasterBill.Enabled = true;
            }
        }
        #endregion
        #region OrderMasterLog
        /// <summary>
        /// Loads strOrderMasterLog1, the column list, and strOrderMasterLog2, the SET clause, from
        /// the first cell of the two result sets of Set_XMLdata1_TypeIUD 'OrderMasterLog', in the
        /// same way as the other _Get methods.
        /// </summary>
        private void tmrOrderMasterLog_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQry = "EXEC Set_XMLdata1_TypeIUD 'OrderMasterLog'";

                            if (cnn.State == ConnectionState.Open)
                                cnn.Close();
                            cnn.Open();

                            cmd.CommandText = strQry;
                            cmd.Connection = cnn;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            cnn.Close();
                            // Only the table count is checked. Fewer than two result sets, or an
                            // empty one, makes the indexing throw to the caller, after
                            // strOrderMasterLog1 may already have been replaced.
                            if (ds.Tables.Count > 0)
                            {
                                strOrderMasterLog1 = ds.Tables[0].Rows[0][0].ToString();
                                strOrderMasterLog2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
