/*
 * Copies rows, one per timer tick, from tables in the database reached through getConnection to
 * the same tables in the database reached through getConnectionServerUpload, then marks each
 * copied row as sent at the source. The _Get methods run Set_XMLdata1_TypeIUD with a table name
 * and store two strings in fields: a column list and an UPDATE SET clause. The _Tick methods read
 * fields of this kind to build their SELECT, UPDATE and INSERT. A tick picks the lowest-keyed row
 * of the current branch with ServerUpdate1=0, stages it in a Z_Temp_ table on the target and
 * updates or inserts it there; only if the affected count covers the rows read does it stage the
 * row again at the source and set ServerUpdate1=1. Each tick disables its timer while working,
 * re-enables it when done, and passes errors to write_Log with a stage code instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Timers;

namespace TelvaRio
{       
    public partial class Service1 : ServiceBase
    {
        #region UpdateLogMaster
        /// <summary>
        /// Sends at most one unsent UpdateLogMaster row per call, matched on the pair UpdateID and
        /// BranchId. The row goes through two phases: an upsert on the target, then a flag at the
        /// source. The second phase runs only when the first reports enough affected rows.
        /// </summary>
        private void tmrUpdateLogMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabling the timer first keeps a second tick from starting while this one still
                // holds the row. Both exits turn it back on: the end of the try block and the
                // outer catch.
                tmrUpdateLogMaster.Enabled = false;
                // Sums the counts returned by the target UPDATE and INSERT. If the target phase
                // throws before either count is added, it stays 0, and the row then stays
                // unflagged.
                int recordsAffected = 0;
                string strQuery = "";
                using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter cmd_Adapter1 = new SqlDataAdapter())
                        {
                            using (DataSet Ds1 = new DataSet())
                            {
                                // strUpdateLogMaster1 is used as a column list here and again in
                                // the INSERT below. TOP 1 with ORDER BY UpdateID takes the lowest
                                // unsent UpdateID of this branch. A row that keeps failing is
                                // therefore picked again on every tick.
                                strQuery = "SELECT TOP 1 " + strUpdateLogMaster1 + " FROM UpdateLogMaster WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY UpdateID";

                                if (Cn.State == ConnectionState.Open) { Cn.Close(); }
                                // The source connection is closed right after Fill, so it is not
                                // held open during the target work. Ds1 keeps the row in memory
                                // for both bulk copies below.
                                Cn.Open(); cmd.CommandText = strQuery; cmd.Connection = Cn; cmd_Adapter1.SelectCommand = cmd; cmd_Adapter1.Fill(Ds1); Cn.Close();
                                if (Ds1.Tables.Count > 0)
                                {
                                    // With no unsent row, all target and source work is skipped
                                    // and the tick only re-enables its timer.
                                    if (Ds1.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection CnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdServer = new SqlCommand("", CnServer))
                                            {
                                                try
                                                {
                                                    CnServer.Open();
                                                    // The parameter is added once and stays on cmdServer
                                                    // while its CommandText changes, so both the UPDATE
                                                    // and the INSERT below can bind @BranchId.
                                                    cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clearing this branch's staging rows first removes
                                                    // any row left by an earlier tick that failed before
                                                    // its closing delete. Without it, the joins below
                                                    // would also pick up that stale row.
                                                    cmdServer.CommandText = "DELETE FROM Z_Temp_UpdateLogMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdServer.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkInsert = new SqlBulkCopy(CnServer))
                                                    {
                                                        // A bulk copy failure is logged with code 1 and
                                                        // swallowed. The UPDATE and INSERT still run, but
                                                        // with nothing staged they affect 0 rows, so the
                                                        // count check below holds back the source flag.
                                                        try
                                                        {
                                                            bulkInsert.BulkCopyTimeout = 60000;
                                                            bulkInsert.DestinationTableName = "Z_Temp_UpdateLogMaster";
                                                            // With no ColumnMappings set, SqlBulkCopy maps
                                                            // columns by position. The column order produced by
                                                            // strUpdateLogMaster1 has to line up with the column
                                                            // order of Z_Temp_UpdateLogMaster.
                                                            bulkInsert.WriteToServer(Ds1.Tables[0]);
                                                        }
                                                        catch (Exception Ex)
                                                        {
                                                            cn.write_Log("UpdateLogMaster", "1", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { bulkInsert.Close(); }
                                                    }
                                                    // This timeout applies to the UPDATE, INSERT and
                                                    // DELETE that follow. The first DELETE above ran
                                                    // with the command's default timeout.
                                                    cmdServer.CommandTimeout = 60;
                                                    // strUpdateLogMaster2 supplies the SET clause, and
                                                    // the join changes a target row only if its key pair
                                                    // already exists. The UPDATE must run before the
                                                    // INSERT: afterwards, a newly inserted row would
                                                    // also match this join and be counted twice.
                                                    strQuery = "UPDATE d1 SET " + strUpdateLogMaster2 + " FROM UpdateLogMaster d1 INNER JOIN Z_Temp_UpdateLogMaster d2 ON d1.UpdateID=d2.UpdateID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdServer.CommandText = strQuery;
                                                    recordsAffected += cmdServer.ExecuteNonQuery();
                                                    // The NOT EXISTS test inserts only staged rows whose
                                                    // key pair is absent on the target, so each staged
                                                    // row is counted once. An existing row gives UPDATE
                                                    // 1 + INSERT 0; a new row gives UPDATE 0 + INSERT 1.
                                                    strQuery = " INSERT INTO UpdateLogMaster (" + strUpdateLogMaster1 + ")";
                                                    strQuery += " SELECT " + strUpdateLogMaster1;
                                                    strQuery += " FROM Z_Temp_UpdateLogMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT UpdateID,BranchId FROM UpdateLogMaster tbl WHERE tbl.UpdateID=tb.UpdateID AND tbl.BranchId=tb.BranchId)";
                                                    cmdServer.CommandText = strQuery;
                                                    recordsAffected += cmdServer.ExecuteNonQuery();
                                                    // Removes this branch's staged rows once the upsert
                                                    // is done, leaving the staging table empty for the
                                                    // next tick.
                                                    strQuery = " ;DELETE FROM Z_Temp_UpdateLogMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdServer.CommandText = strQuery;
                                                    cmdServer.ExecuteNonQuery();
                                                }
                                                catch (Exception Ex)
                                                {
                                                    // Code 2 covers failures while opening the target,
                                                    // clearing staging, updating, inserting or clearing
                                                    // again. Whatever counts were added before the
                                                    // failure stay in recordsAffected.
                                                    cn.write_Log("UpdateLogMaster", "2", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                }
                                                finally { CnServer.Close(); }
                                            }
                                        }
                                        // Example: one row read, so Rows.Count is 1. If the target
                                        // UPDATE matched it, 1 + 0 >= 1 and the source row is
                                        // flagged. If the target phase threw before any count was
                                        // added, 0 >= 1 fails and the row keeps ServerUpdate1=0
                                        // for the next tick.
                                        if (recordsAffected >= Ds1.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection CnClient = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdClient = new SqlCommand("", CnClient))
                                                {
                                                    try
                                                    {
                                                        CnClient.Open();
                                                        // The same rows are staged in the source's own
                                                        // Z_Temp_UpdateLogMaster. This lets the flag UPDATE
                                                        // join on UpdateID and BranchId; clearing the table
                                                        // first drops rows left by an earlier failed tick.
                                                        cmdClient.CommandText = "DELETE FROM Z_Temp_UpdateLogMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdClient.ExecuteNonQuery();
                                                        using (SqlBulkCopy bulkInsert = new SqlBulkCopy(CnClient))
                                                        {
                                                            try
                                                            {
                                                                bulkInsert.BulkCopyTimeout = 60000;
                                                                bulkInsert.DestinationTableName = "Z_Temp_UpdateLogMaster";
                                                                bulkInsert.WriteToServer(Ds1.Tables[0]);
                                                            }
                                                            catch (Exception Ex)
                                                            {
                                                                // Code 3: if this bulk copy fails, nothing is
                                                                // staged, the flag UPDATE matches no row, and the
                                                                // row is sent again next tick. On the target it then
                                                                // matches as an existing row and is updated rather
                                                                // than inserted.
                                                                cn.write_Log("UpdateLogMaster", "3", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                            }
                                                            finally { bulkInsert.Close(); }
                                                        }
                                                        cmdClient.CommandTimeout = 60000;
                                                        // Setting ServerUpdate1=1 takes the row out of the
                                                        // next tick's TOP 1 query. The flag update and the
                                                        // staging delete go to the source as one batch on
                                                        // the same command.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM UpdateLogMaster d1 INNER JOIN Z_Temp_UpdateLogMaster d2 ON d1.UpdateID=d2.UpdateID AND d1.BranchId=d2.BranchId;";
                                                        strQuery += " ;DELETE FROM Z_Temp_UpdateLogMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdClient.CommandText = strQuery;
                                                        cmdClient.ExecuteNonQuery();
                                                    }
                                                    catch (Exception Ex)
                                                    {
                                                        // Code 4 covers failures while opening the source
                                                        // again, clearing staging, or running the
                                                        // flag-and-delete batch.
                                                        cn.write_Log("UpdateLogMaster", "4", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { CnClient.Close(); }
                                                }
                                            }
                                        }
                                    }                                    
                                }
                            }
                            
                        }
                    } 
                }
                strQuery = null;
                // Also reached when there was no unsent row, so the timer resumes in every case
                // that ends without an exception.
                tmrUpdateLogMaster.Enabled = true;
            }
            catch (Exception Ex)
            {
                // Code 5 catches what the inner blocks do not, such as failing to open the source
                // connection or Fill. The timer is still re-enabled, so the same row is tried on
                // the next tick.
                cn.write_Log("UpdateLogMaster", "5", "***Error Found******" + Ex.ToString() + "******Error Found***");
                tmrUpdateLogMaster.Enabled = true;
            }
        }
        #endregion UpdateLogMaster

        #region UpdateLogTransactionMaster
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'UpdateLogTransactionMaster' and stores two values: the
        /// first cell of the first result set as the column list, and the first cell of the second
        /// result set as the UPDATE SET clause. The tick builds its queries from these fields, so
        /// they need to be set first. There is no try/catch here, so any exception reaches the
        /// caller.
        /// </summary>
        private void tmrUpdateLogTransactionMaster_Get()
        {
            using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter cmd_Adapter1 = new SqlDataAdapter())
                    {
                        using (DataSet Ds1 = new DataSet())
                        {
                            string str = "EXEC Set_XMLdata1_TypeIUD 'UpdateLogTransactionMaster'";

                            if (Cn.State == ConnectionState.Open) { Cn.Close(); }
                            Cn.Open(); cmd.CommandText = str; cmd.Connection = Cn; cmd_Adapter1.SelectCommand = cmd; cmd_Adapter1.Fill(Ds1); Cn.Close();
                            // When the procedure returns no result set, both fields keep their
                            // earlier values.
                            if (Ds1.Tables.Count > 0)
                            {
                                this.strUpdateLogTransactionMaster1 = Ds1.Tables[0].Rows[0][0].ToString();
                                this.strUpdateLogTransactionMaster2 = Ds1.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same flow as tmrUpdateLogMaster_Tick. The table is
        /// UpdateLogTransactionMaster, the key is TransactionID with BranchId, and
        /// "UpdateLogTransactionMaster" is the write_Log source.
        /// </summary>
        private void tmrUpdateLogTransactionMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Blocks overlapping ticks until one of the two re-enable points below is reached.
                tmrUpdateLogTransactionMaster.Enabled = false;
                int recordsAffected = 0;
                string strQuery = "";
                using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter cmd_Adapter1 = new SqlDataAdapter())
                        {
                            using (DataSet Ds1 = new DataSet())
                            {
                                // Picks the lowest unsent TransactionID of this branch, one row
                                // per tick. The columns come from strUpdateLogTransactionMaster1,
                                // filled by tmrUpdateLogTransactionMaster_Get.
                                strQuery = "SELECT TOP 1 " + strUpdateLogTransactionMaster1 + " FROM UpdateLogTransactionMaster WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY TransactionID";

                                if (Cn.State == ConnectionState.Open) { Cn.Close(); }
                                Cn.Open(); cmd.CommandText = strQuery; cmd.Connection = Cn; cmd_Adapter1.SelectCommand = cmd; cmd_Adapter1.Fill(Ds1); Cn.Close();
                                if (Ds1.Tables.Count > 0)
                                {
                                    if (Ds1.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection CnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdServer = new SqlCommand("", CnServer))
                                            {
                                                try
                                                {
                                                    CnServer.Open();
                                                    // Added once; both later statements that use
                                                    // @BranchId bind this value.
                                                    cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears leftover staging rows of this branch so the
                                                    // joins below see only this tick's row.
                                                    cmdServer.CommandText = "DELETE FROM Z_Temp_UpdateLogTransactionMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdServer.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkInsert = new SqlBulkCopy(CnServer))
                                                    {
                                                        try
                                                        {
                                                            bulkInsert.BulkCopyTimeout = 60000;
                                                            bulkInsert.DestinationTableName = "Z_Temp_UpdateLogTransactionMaster";
                                                            // Columns are copied by position, so the order of
                                                            // strUpdateLogTransactionMaster1 must match the
                                                            // staging table's column order.
                                                            bulkInsert.WriteToServer(Ds1.Tables[0]);
                                                        }
                                                        catch (Exception Ex)
                                                        {
                                                            // Swallowed; with nothing staged, the upsert counts
                                                            // 0 and the source row stays unsent.
                                                            cn.write_Log("UpdateLogTransactionMaster", "1", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { bulkInsert.Close(); }
                                                    }
                                                    cmdServer.CommandTimeout = 60;
                                                    // Updates the target row only if its TransactionID
                                                    // and BranchId pair already exists. Placing this
                                                    // before the INSERT keeps an inserted row from being
                                                    // counted a second time.
                                                    strQuery = "UPDATE d1 SET " + strUpdateLogTransactionMaster2 + " FROM UpdateLogTransactionMaster d1 INNER JOIN Z_Temp_UpdateLogTransactionMaster d2 ON d1.TransactionID=d2.TransactionID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdServer.CommandText = strQuery;
                                                    recordsAffected += cmdServer.ExecuteNonQuery();
                                                    strQuery = " INSERT INTO UpdateLogTransactionMaster (" + strUpdateLogTransactionMaster1 + ")";
                                                    strQuery += " SELECT " + strUpdateLogTransactionMaster1;
                                                    // Inserts only staged rows with no matching key pair
                                                    // on the target. One staged row therefore adds
                                                    // exactly 1 to recordsAffected, whether it was
                                                    // updated or inserted.
                                                    strQuery += " FROM Z_Temp_UpdateLogTransactionMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TransactionID,BranchId FROM UpdateLogTransactionMaster tbl WHERE tbl.TransactionID=tb.TransactionID AND tbl.BranchId=tb.BranchId)";
                                                    cmdServer.CommandText = strQuery;
                                                    recordsAffected += cmdServer.ExecuteNonQuery();
                                                    strQuery = " ;DELETE FROM Z_Temp_UpdateLogTransactionMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdServer.CommandText = strQuery;
                                                    cmdServer.ExecuteNonQuery();
                                                }
                                                catch (Exception Ex)
                                                {
                                                    // Counts added before the failure remain and still
                                                    // feed the check below.
                                                    cn.write_Log("UpdateLogTransactionMaster", "2", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                }
                                                finally { CnServer.Close(); }
                                            }
                                        }
                                        // With TOP 1, Rows.Count is 1, so one updated or inserted
                                        // target row is enough to flag the source. A count of 0
                                        // leaves the row queued.
                                        if (recordsAffected >= Ds1.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection CnClient = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdClient = new SqlCommand("", CnClient))
                                                {
                                                    try
                                                    {
                                                        CnClient.Open();
                                                        // Stages the same row locally so the flag UPDATE can
                                                        // join on TransactionID and BranchId.
                                                        cmdClient.CommandText = "DELETE FROM Z_Temp_UpdateLogTransactionMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdClient.ExecuteNonQuery();
                                                        using (SqlBulkCopy bulkInsert = new SqlBulkCopy(CnClient))
                                                        {
                                                            try
                                                            {
                                                                bulkInsert.BulkCopyTimeout = 60000;
                                                                bulkInsert.DestinationTableName = "Z_Temp_UpdateLogTransactionMaster";
                                                                bulkInsert.WriteToServer(Ds1.Tables[0]);
                                                            }
                                                            catch (Exception Ex)
                                                            {
                                                                // If staging fails here, the flag UPDATE matches
                                                                // nothing and the row is resent on a later tick.
                                                                cn.write_Log("UpdateLogTransactionMaster", "3", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                            }
                                                            finally { bulkInsert.Close(); }
                                                        }
                                                        cmdClient.CommandTimeout = 60000;
                                                        // Marks the staged rows as sent and clears staging
                                                        // in one batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM UpdateLogTransactionMaster d1 INNER JOIN Z_Temp_UpdateLogTransactionMaster d2 ON d1.TransactionID=d2.TransactionID AND d1.BranchId=d2.BranchId;";
                                                        strQuery += " ;DELETE FROM Z_Temp_UpdateLogTransactionMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdClient.CommandText = strQuery;
                                                        cmdClient.ExecuteNonQuery();
                                                    }
                                                    catch (Exception Ex)
                                                    {
                                                        // Code 4 failures leave the target already updated
                                                        // while the source row stays unsent. The next tick's
                                                        // resend then takes the UPDATE path on the target.
                                                        cn.write_Log("UpdateLogTransactionMaster", "4", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { CnClient.Close(); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strQuery = null;
                // Reached whether or not a row was found.
                tmrUpdateLogTransactionMaster.Enabled = true;
            }
            catch (Exception Ex)
            {
                // Covers failures outside the inner blocks, such as the source query, and still
                // restarts the timer.
                cn.write_Log("UpdateLogTransactionMaster", "5", "***Error Found******" + Ex.ToString() + "******Error Found***");
                tmrUpdateLogTransactionMaster.Enabled = true;
            }
        }
        #endregion UpdateLogTransactionMaster

        #region UserForm
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'UserForm' and stores two values: the first cell of the
        /// first result set in strUserForm1 as the column list, and the first cell of the second in
        /// strUserForm2 as the SET clause. tmrUserForm_Tick builds its SELECT, UPDATE and INSERT
        /// from these fields.
        /// </summary>
        private void tmrUserForm_Get()
        {
            using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter cmd_Adapter1 = new SqlDataAdapter())
                    {
                        using (DataSet Ds1 = new DataSet())
                        {
                            string str = "EXEC Set_XMLdata1_TypeIUD 'UserForm'";

                            if (Cn.State == ConnectionState.Open) { Cn.Close(); }
                            Cn.Open(); cmd.CommandText = str; cmd.Connection = Cn; cmd_Adapter1.SelectCommand = cmd; cmd_Adapter1.Fill(Ds1); Cn.Close();
                            // When no result set comes back, strUserForm1 and strUserForm2 keep
                            // their earlier values.
                            if (Ds1.Tables.Count > 0)
                            {
                                this.strUserForm1 = Ds1.Tables[0].Rows[0][0].ToString();
                                this.strUserForm2 = Ds1.Tables[1].Rows[0][0].ToString();
                                                                               
                            }
                        }
                    }
                }

                

            }
        }
        /// <summary>
        /// Same two-phase transfer as tmrUpdateLogMaster_Tick for the UserForm table, keyed by
        /// UFormId with BranchId. Failures are passed to write_Log as "UserForm" with codes 1 to 5.
        /// </summary>
        private void tmrUserForm_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops further ticks until this one finishes or fails.
                tmrUserForm.Enabled = false;
                int recordsAffected = 0;
                string strQuery = "";
                using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter cmd_Adapter1 = new SqlDataAdapter())
                        {
                            using (DataSet Ds1 = new DataSet())
                            {
                                // Takes the lowest unsent UFormId for this branch; a row that
                                // keeps failing stays first in line.
                                strQuery = "SELECT TOP 1 " + strUserForm1 + " FROM UserForm WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY UFormId";

                                if (Cn.State == ConnectionState.Open) { Cn.Close(); }
                                Cn.Open(); cmd.CommandText = strQuery; cmd.Connection = Cn; cmd_Adapter1.SelectCommand = cmd; cmd_Adapter1.Fill(Ds1); Cn.Close();
                                if (Ds1.Tables.Count > 0)
                                {
                                    if (Ds1.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection CnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdServer = new SqlCommand("", CnServer))
                                            {
                                                try
                                                {
                                                    CnServer.Open();
                                                    // Bound by the UPDATE and INSERT; the DELETE
                                                    // statements put BranchId into the text instead.
                                                    cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clearing first means rows left by a failed earlier
                                                    // tick cannot be upserted a second time.
                                                    cmdServer.CommandText = "DELETE FROM Z_Temp_UserForm WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdServer.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkInsert = new SqlBulkCopy(CnServer))
                                                    {
                                                        try
                                                        {
                                                            bulkInsert.BulkCopyTimeout = 60000;
                                                            bulkInsert.DestinationTableName = "Z_Temp_UserForm";
                                                            // Positional column copy: strUserForm1's order must
                                                            // fit Z_Temp_UserForm.
                                                            bulkInsert.WriteToServer(Ds1.Tables[0]);
                                                        }
                                                        catch (Exception Ex)
                                                        {
                                                            cn.write_Log("UserForm", "1", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { bulkInsert.Close(); }
                                                    }
                                                    cmdServer.CommandTimeout = 60;
                                                    // strUserForm2 is the SET clause. Running the UPDATE
                                                    // before the INSERT keeps one row from being counted
                                                    // by both statements.
                                                    strQuery = "UPDATE d1 SET " + strUserForm2 + " FROM UserForm d1 INNER JOIN Z_Temp_UserForm d2 ON d1.UFormId=d2.UFormId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdServer.CommandText = strQuery;
                                                    recordsAffected += cmdServer.ExecuteNonQuery();
                                                    strQuery = " INSERT INTO UserForm (" + strUserForm1 + ")";
                                                    strQuery += " SELECT " + strUserForm1;
                                                    // Adds only staged rows whose UFormId and BranchId
                                                    // pair is missing on the target.
                                                    strQuery += " FROM Z_Temp_UserForm tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT UFormId,BranchId FROM UserForm tbl WHERE tbl.UFormId=tb.UFormId AND tbl.BranchId=tb.BranchId)";
                                                    cmdServer.CommandText = strQuery;
                                                    recordsAffected += cmdServer.ExecuteNonQuery();
                                                    strQuery = " ;DELETE FROM Z_Temp_UserForm WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdServer.CommandText = strQuery;
                                                    cmdServer.ExecuteNonQuery();
                                                }
                                                catch (Exception Ex)
                                                {
                                                    cn.write_Log("UserForm", "2", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                }
                                                finally { CnServer.Close(); }
                                            }
                                        }
                                        // Example: an existing target row gives 1 + 0, a new one
                                        // gives 0 + 1, and either way 1 >= Rows.Count of 1. A
                                        // failed target phase gives 0, and the row waits for the
                                        // next tick.
                                        if (recordsAffected >= Ds1.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection CnClient = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdClient = new SqlCommand("", CnClient))
                                                {
                                                    try
                                                    {
                                                        CnClient.Open();
                                                        // Clears this branch's local staging rows before the
                                                        // same row is bulk copied there for the flag join.
                                                        cmdClient.CommandText = "DELETE FROM Z_Temp_UserForm WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdClient.ExecuteNonQuery();
                                                        using (SqlBulkCopy bulkInsert = new SqlBulkCopy(CnClient))
                                                        {
                                                            try
                                                            {
                                                                bulkInsert.BulkCopyTimeout = 60000;
                                                                bulkInsert.DestinationTableName = "Z_Temp_UserForm";
                                                                bulkInsert.WriteToServer(Ds1.Tables[0]);
                                                            }
                                                            catch (Exception Ex)
                                                            {
                                                                cn.write_Log("UserForm", "3", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                            }
                                                            finally { bulkInsert.Close(); }
                                                        }
                                                        cmdClient.CommandTimeout = 60000;
                                                        // Flags the staged rows as sent and empties staging
                                                        // in one batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM UserForm d1 INNER JOIN Z_Temp_UserForm d2 ON d1.UFormId=d2.UFormId AND d1.BranchId=d2.BranchId;";
                                                        strQuery += " ;DELETE FROM Z_Temp_UserForm WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdClient.CommandText = strQuery;
                                                        cmdClient.ExecuteNonQuery();
                                                    }
                                                    catch (Exception Ex)
                                                    {
                                                        // If flagging fails, the row is still unsent locally
                                                        // and is sent again later. The target's UPDATE path
                                                        // absorbs the repeat.
                                                        cn.write_Log("UserForm", "4", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { CnClient.Close(); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strQuery = null;
                // Re-enabled also when no row was waiting.
                tmrUserForm.Enabled = true;
            }
            catch (Exception Ex)
            {
                // Code 5 failures still restart the timer, so the same row is retried next tick.
                cn.write_Log("UserForm", "5", "***Error Found******" + Ex.ToString() + "******Error Found***");
                tmrUserForm.Enabled = true;
            }
        }
        #endregion UserForm

        #region UserLogMaster
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'UserLogMaster' and keeps the column list in
        /// strUserLogMaster1 and the SET clause in strUserLogMaster2. tmrUserLogMaster_Tick reads
        /// both fields. Exceptions are not caught here.
        /// </summary>
        private void tmrUserLogMaster_Get()
        {
            using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter cmd_Adapter1 = new SqlDataAdapter())
                    {
                        using (DataSet Ds1 = new DataSet())
                        {
                            string str = "EXEC Set_XMLdata1_TypeIUD 'UserLogMaster'";

                            if (Cn.State == ConnectionState.Open) { Cn.Close(); }
                            Cn.Open(); cmd.CommandText = str; cmd.Connection = Cn; cmd_Adapter1.SelectCommand = cmd; cmd_Adapter1.Fill(Ds1); Cn.Close();
                            // When no result set comes back, both fields keep their earlier
                            // values.
                            if (Ds1.Tables.Count > 0)
                            {
                                this.strUserLogMaster1 = Ds1.Tables[0].Rows[0][0].ToString();
                                this.strUserLogMaster2 = Ds1.Tables[1].Rows[0][0].ToString(); 
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same two-phase transfer as the other ticks, for UserLogMaster keyed by UserLogId with
        /// BranchId. Failures are passed to write_Log as "UserLogMaster" with stage codes 1 to 5.
        /// </summary>
        private void tmrUserLogMaster_Tick(object sender, EventArgs e)
        {
            try { 
                // Held off until the tick finishes or lands in the outer catch, both of which
                // switch it back on.
                tmrUserLogMaster.Enabled = false;
                int recordsAffected = 0;
                string strQuery = "";
                using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter cmd_Adapter1 = new SqlDataAdapter())
                        {
                            using (DataSet Ds1 = new DataSet())
                            {
                                // One row per tick: the lowest UserLogId of this branch that still
                                // has ServerUpdate1=0.
                                strQuery = "SELECT TOP 1 " + strUserLogMaster1 + " FROM UserLogMaster WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY UserLogId";

                                if (Cn.State == ConnectionState.Open) { Cn.Close(); }
                                Cn.Open(); cmd.CommandText = strQuery; cmd.Connection = Cn; cmd_Adapter1.SelectCommand = cmd; cmd_Adapter1.Fill(Ds1); Cn.Close();
                                if (Ds1.Tables.Count > 0)
                                {
                                    if (Ds1.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection CnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdServer = new SqlCommand("", CnServer))
                                            {
                                                try
                                                {
                                                    CnServer.Open();
                                                    // Bound by the UPDATE and INSERT below through
                                                    // @BranchId.
                                                    cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Removes staging rows left by an earlier failed
                                                    // tick so they do not join into this tick's upsert.
                                                    cmdServer.CommandText = "DELETE FROM Z_Temp_UserLogMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdServer.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkInsert = new SqlBulkCopy(CnServer))
                                                    {
                                                        try
                                                        {
                                                            bulkInsert.BulkCopyTimeout = 60000;
                                                            bulkInsert.DestinationTableName = "Z_Temp_UserLogMaster";
                                                            // SqlBulkCopy without mappings copies by column
                                                            // position, so strUserLogMaster1 has to list columns
                                                            // in the staging table's order.
                                                            bulkInsert.WriteToServer(Ds1.Tables[0]);
                                                        }
                                                        catch (Exception Ex)
                                                        {
                                                            // Logged and swallowed; an empty staging set makes
                                                            // the upsert count 0, which keeps the source row
                                                            // unflagged.
                                                            cn.write_Log("UserLogMaster", "1", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                        }
                                                        finally { bulkInsert.Close(); }
                                                    }
                                                    cmdServer.CommandTimeout = 60;
                                                    // Updates existing target rows with the
                                                    // strUserLogMaster2 SET clause. Doing this before
                                                    // the INSERT avoids counting a freshly inserted row
                                                    // again.
                                                    strQuery = "UPDATE d1 SET " + strUserLogMaster2 + " FROM UserLogMaster d1 INNER JOIN Z_Temp_UserLogMaster d2 ON d1.UserLogId=d2.UserLogId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdServer.CommandText = strQuery;
                                                    recordsAffected += cmdServer.ExecuteNonQuery();
                                                    // Together with the NOT EXISTS test below, this
                                                    // inserts only rows the target lacks, so each staged
                                                    // row adds 1 to the count.
                                                    strQuery = " INSERT INTO UserLogMaster (" + strUserLogMaster1 + ")";
                                                    strQuery += " SELECT " + strUserLogMaster1;
                                                    strQuery += " FROM Z_Temp_UserLogMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT UserLogId,BranchId FROM UserLogMaster tbl WHERE tbl.UserLogId=tb.UserLogId AND tbl.BranchId=tb.BranchId)";
                                                    cmdServer.CommandText = strQuery;
                                                    recordsAffected += cmdServer.ExecuteNonQuery();
                                                    strQuery = " ;DELETE FROM Z_Temp_UserLogMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                    cmdServer.CommandText = strQuery;
                                                    cmdServer.ExecuteNonQuery();
                                                }
                                                catch (Exception Ex)
                                                {
                                                    cn.write_Log("UserLogMaster", "2", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                }
                                                finally { CnServer.Close(); }
                                            }
                                        }
                                        // With one row read, a count of at least 1 lets the source
                                        // row be flagged; 0 leaves it for the next tick.
                                        if (recordsAffected >= Ds1.Tables[0].Rows.Count)
                                        {
                                            using (SqlConnection CnClient = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdClient = new SqlCommand("", CnClient))
                                                {
                                                    try
                                                    {
                                                        CnClient.Open();
                                                        // Empties this branch's local staging before the row
                                                        // is copied in for the flag join.
                                                        cmdClient.CommandText = "DELETE FROM Z_Temp_UserLogMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdClient.ExecuteNonQuery();
                                                        using (SqlBulkCopy bulkInsert = new SqlBulkCopy(CnClient))
                                                        {
                                                            try
                                                            {
                                                                bulkInsert.BulkCopyTimeout = 60000;
                                                                bulkInsert.DestinationTableName = "Z_Temp_UserLogMaster";
                                                                bulkInsert.WriteToServer(Ds1.Tables[0]);
                                                            }
                                                            catch (Exception Ex)
                                                            {
                                                                cn.write_Log("UserLogMaster", "3", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                            }
                                                            finally { bulkInsert.Close(); }
                                                        }
                                                        cmdClient.CommandTimeout = 60000;
                                                        // Joining on UserLogId and BranchId sets
                                                        // ServerUpdate1=1 only on the staged row, then
                                                        // clears staging in the same batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM UserLogMaster d1 INNER JOIN Z_Temp_UserLogMaster d2 ON d1.UserLogId=d2.UserLogId AND d1.BranchId=d2.BranchId;";
                                                        strQuery += " ;DELETE FROM Z_Temp_UserLogMaster WHERE BranchId=" + PageBase.BranchId + "";
                                                        cmdClient.CommandText = strQuery;
                                                        cmdClient.ExecuteNonQuery();
                                                    }
                                                    catch (Exception Ex)
                                                    {
                                                        // The target already holds the row, so the resend on
                                                        // the next tick is handled by the target UPDATE.
                                                        cn.write_Log("UserLogMaster", "4", "***Error Found******" + Ex.ToString() + "******Error Found***");
                                                    }
                                                    finally { CnClient.Close(); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }                            
                        }
                    }
                }
                strQuery = null;
                tmrUserLogMaster.Enabled = true;
            }
            catch (Exception Ex)
            {
                // Logs outer failures such as the source query and restarts the timer for a retry.
                cn.write_Log("UserLogMaster", "5", "***Error Found******" + Ex.ToString() + "******Error Found***");
                tmrUserLogMaster.Enabled = true;
            }
        }
        #endregion UserLogMaster

        #region UserMenu
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'UserMenu' and stores two values: the first cell of the
        /// first result set in strUserMenu1 and the first cell of the second in strUserMenu2. This
        /// follows the same pattern as the other _Get methods. Exceptions reach the caller.
        /// </summary>
        private void tmrUserMenu_Get()
        {
            using (SqlConnection Cn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter cmd_Adapter1 = new SqlDataAdapter())
                    {
                        using (DataSet Ds1 = new DataSet())
                        {
                            string str = "EXEC Set_XMLdata1_TypeIUD 'UserMenu'";

                            if (Cn.State == ConnectionState.Open) { Cn.Close(); }
                            Cn.Open(); cmd.CommandText = str; cmd.Connection = Cn; cmd_Adapter1.SelectCommand = cmd; cmd_Adapter1.Fill(Ds1); Cn.Close();
                            // When the procedure returns no result set, strUserMenu1 and
                            // strUserMenu2 keep their earlier values.
                            if (Ds1.Tables.Count > 0)
                            {
                                this.strUserMenu1 = Ds1.Tables[0].Rows[0][0].ToString();
                                this.strUserMenu2 = Ds1.Tables[1].Rows[0][0].ToString(); 
                            }
                        }
                    }
                }
            }
        }        
        #endregion UserMenu
    }
}
