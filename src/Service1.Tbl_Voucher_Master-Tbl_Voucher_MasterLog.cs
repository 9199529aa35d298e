/*
 * Copies voucher master rows and their Delete and DeleteSp companion rows from the getConnection
 * database to the getConnectionServerUpload database, one unsent row per timer tick, and marks
 * each row as sent once the upload side has accepted it. For each table, including the log table,
 * a _Get method runs Set_XMLdata1_TypeIUD with the table name and stores two strings in Service1
 * fields. The first string is spliced into SELECT and INSERT column lists and the second into an
 * UPDATE SET clause, so _Get must fill them before the matching Tick runs. A Tick reads the first
 * row with ServerUpdate1=0 for PageBase.BranchId, bulk-copies it into a Z_Temp_ staging table on
 * the upload connection, and merges it from there. If the affected-row count covers the row, the
 * Tick stages it again on the source connection to set ServerUpdate1=1. Failures go to write_Log
 * with the table name and a step code from 1 to 5, and the timer is switched back on in both the
 * success and the catch paths.
 */
namespace TelvaRio
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.ServiceProcess;
    using System.Timers;
    
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {
        #region Tbl_Voucher_Master queries
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'Tbl_Voucher_Master'. It keeps the first cell of the first
        /// result set in strTbl_Voucher_Master1 and the first cell of the second result set in
        /// strTbl_Voucher_Master2, which the tick then splices into its SQL text. There is no try
        /// block here, so any database or indexing error goes to the caller.
        /// </summary>
        private void tmrTbl_Voucher_Master_Get()
        {
            using (SqlConnection SqlConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand SqlCmdD = new SqlCommand())
                {
                    using (SqlDataAdapter SqlDataAdapterD = new SqlDataAdapter())
                    {
                        using (DataSet DataSetD = new DataSet())
                        {
                            string SqlSC = "EXEC Set_XMLdata1_TypeIUD 'Tbl_Voucher_Master'";

                            if (SqlConn.State == ConnectionState.Open) { SqlConn.Close(); }
                            SqlConn.Open();

                            SqlCmdD.CommandText = SqlSC;
                            SqlCmdD.Connection = SqlConn;

                            SqlDataAdapterD.SelectCommand = SqlCmdD;
                            // Fill creates one DataTable per result set the procedure returns, so
                            // Tables[0] and Tables[1] hold its first and second SELECT.
                            SqlDataAdapterD.Fill(DataSetD);
                            // Closing right after Fill releases the connection before the strings
                            // are read; the using block would dispose it as well.
                            SqlConn.Close();

                            // Only the table count is checked. With zero result sets the fields
                            // keep their previous values. With a single result set Tables[1]
                            // throws, and an empty first result set makes Rows[0] throw.
                            if (DataSetD.Tables.Count > 0)
                            {
                                // This text must read as a column list, because the tick places it
                                // both after SELECT TOP 1 and inside INSERT INTO
                                // Tbl_Voucher_Master (...) SELECT ....
                                strTbl_Voucher_Master1 = DataSetD.Tables[0].Rows[0][0].ToString();
                                // This text must read as assignments, because the tick places it
                                // after UPDATE d1 SET, where d1 is the upload-side
                                // Tbl_Voucher_Master and d2 is the staging row.
                                strTbl_Voucher_Master2 = DataSetD.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends at most one unsent voucher row per tick. It reads the row from the source, upserts
        /// it on the upload connection through staging, and then flags it ServerUpdate1=1 at the
        /// source if the upsert touched at least as many rows as were read. A row left unflagged is
        /// picked again on a later tick, because the SELECT takes the lowest Voucherid still at
        /// ServerUpdate1=0.
        /// </summary>
        private void tmrTbl_Voucher_Master_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turns the timer off so that no new tick starts while this one's database work is
                // still running; both exit paths turn it back on.
                tmrTbl_Voucher_Master.Enabled = false;
                // Holds the sum of rows changed by the upload UPDATE and INSERT. It is compared
                // later with the number of rows read to decide whether to flag the row as sent.
                int intRowCount = 0;
                string strQry = "";
                using (SqlConnection SqlConnStatus = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlDataAdap = new SqlDataAdapter())
                        {
                            using (DataSet DataSt = new DataSet())
                            {

                                // Reads only unflagged rows for this branch, lowest Voucherid
                                // first, and TOP 1 limits each tick to one row. The column list
                                // comes from strTbl_Voucher_Master1, so tmrTbl_Voucher_Master_Get
                                // has to run first. If the field is null, the text becomes SELECT
                                // TOP 1  FROM ..., which fails and is logged with code 5.
                                strQry = "SELECT TOP 1 " + strTbl_Voucher_Master1 + " FROM Tbl_Voucher_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Voucherid";

                                if (SqlConnStatus.State == ConnectionState.Open) { SqlConnStatus.Close(); }
                                SqlConnStatus.Open();


                                SqlCmd.CommandText = strQry;
                                SqlCmd.Connection = SqlConnStatus;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                SqlDataAdap.SelectCommand = SqlCmd;
                                // Fill leaves an already open connection open, so the explicit
                                // Close that follows is what releases it.
                                SqlDataAdap.Fill(DataSt);
                                // The read connection is closed before the upload connection
                                // opens, so the tick holds only one connection at a time.
                                SqlConnStatus.Close();
                                #region insert
                                // With no unsent row, the tick does nothing beyond the read and
                                // goes straight to re-enabling the timer.
                                if (DataSt.Tables.Count > 0)
                                {
                                    if (DataSt.Tables[0].Rows.Count > 0)
                                    {
                                        #region Insert_1


                                        // All upload-side statements share one SqlCommand. The
                                        // @BranchId parameter added once therefore applies to
                                        // every CommandText set below, and each statement must use
                                        // that exact name.
                                        using (SqlConnection SqlConnection1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd = new SqlCommand("", SqlConnection1))
                                            {
                                                try
                                                {
                                                    SqlConnection1.Open();
                                                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Clears this branch's staging rows first, so that
                                                    // the UPDATE and INSERT below join only against the
                                                    // row about to be copied.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_Tbl_Voucher_Master WHERE BranchId=@BranchId";
                                                    cmd.ExecuteNonQuery();

                                                    // Copies the DataTable into
                                                    // Z_Temp_Tbl_Voucher_Master. No column mappings are
                                                    // set, so SqlBulkCopy maps columns by position, and
                                                    // the staging table's columns must follow the order
                                                    // of strTbl_Voucher_Master1.
                                                    using (SqlBulkCopy s = new SqlBulkCopy(SqlConnection1))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is in seconds, so 60000 allows
                                                            // about 16.7 hours.
                                                            s.BulkCopyTimeout = 60000;
                                                            s.DestinationTableName = "Z_Temp_Tbl_Voucher_Master";
                                                            // Sends every row of Tables[0], which under TOP 1 is
                                                            // a single row.
                                                            s.WriteToServer(DataSt.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 1 marks a failed first bulk copy. The error
                                                            // is only logged and the method carries on. Because
                                                            // this branch's staging rows were just deleted, the
                                                            // join below then normally finds nothing, the count
                                                            // stays 0, and the row is not flagged.
                                                            cn.write_Log("Tbl_Voucher_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            s.Close();
                                                        }
                                                    }


                                                    // CommandTimeout is in seconds and applies to the
                                                    // UPDATE, INSERT and DELETE that follow on this
                                                    // command.
                                                    cmd.CommandTimeout = 60;
                                                    // Overwrites the upload row that matches the staged
                                                    // row on Voucherid and BranchId, using the SET text
                                                    // from strTbl_Voucher_Master2. ExecuteNonQuery
                                                    // returns the rows changed, for example 1 when the
                                                    // voucher already exists there and 0 when it does
                                                    // not.
                                                    strQry = "UPDATE d1 SET " + strTbl_Voucher_Master2 + " FROM Tbl_Voucher_Master d1 INNER JOIN Z_Temp_Tbl_Voucher_Master d2 ON d1.Voucherid=d2.Voucherid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd.CommandText = strQry;
                                                    intRowCount = intRowCount + cmd.ExecuteNonQuery();

                                                    // Inserts the staged row only if no upload row has
                                                    // the same Voucherid and BranchId. Together with the
                                                    // UPDATE, each staged row is counted once: an
                                                    // existing voucher gives 1 + 0 and a new one gives 0
                                                    // + 1.
                                                    strQry = " INSERT INTO Tbl_Voucher_Master (" + strTbl_Voucher_Master1 + ")";
                                                    strQry = strQry + " SELECT " + strTbl_Voucher_Master1;
                                                    strQry = strQry + " FROM Z_Temp_Tbl_Voucher_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Voucherid,BranchId FROM Tbl_Voucher_Master tbl WHERE tbl.Voucherid=tb.Voucherid AND tbl.BranchId=tb.BranchId)";
                                                    cmd.CommandText = strQry;
                                                    intRowCount = intRowCount + cmd.ExecuteNonQuery();
                                                    // Empties this branch's staging rows again after the
                                                    // merge; its row count is not added to intRowCount.
                                                    strQry = " ;DELETE FROM Z_Temp_Tbl_Voucher_Master WHERE BranchId=@BranchId";
                                                    cmd.CommandText = strQry;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 2 covers opening the upload connection and
                                                    // the DELETE, UPDATE and INSERT statements. A
                                                    // failure partway leaves intRowCount at whatever the
                                                    // earlier steps added.
                                                    cn.write_Log("Tbl_Voucher_Master", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    SqlConnection1.Close();
                                                }
                                            }
                                        }

                                        #endregion

                                        // Example: one row is read and already exists on the
                                        // upload side, so UPDATE returns 1 and INSERT returns 0; 1
                                        // >= 1 holds and the row is flagged. If the upload failed
                                        // before any count was added, 0 >= 1 is false, the row
                                        // stays at ServerUpdate1=0, and a later tick sends it
                                        // again.
                                        if (intRowCount >= DataSt.Tables[0].Rows.Count)
                                        {

                                            // Flagging runs on the source connection, which needs
                                            // its own Z_Temp_Tbl_Voucher_Master table because the
                                            // row is staged again there and joined back to
                                            // Tbl_Voucher_Master.
                                            using (SqlConnection SqlConnection1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd = new SqlCommand("", SqlConnection1))
                                                {
                                                    try
                                                    {
                                                        SqlConnection1.Open();
                                                        cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        // Clearing this branch's leftover staging rows first
                                                        // means the flagging join, for this branch, matches
                                                        // only the row just read.
                                                        cmd.CommandText = "DELETE FROM Z_Temp_Tbl_Voucher_Master WHERE BranchId=@BranchId";
                                                        cmd.ExecuteNonQuery();


                                                        using (SqlBulkCopy s = new SqlBulkCopy(SqlConnection1))
                                                        {
                                                            try
                                                            {
                                                                // The staging copy limit is again 60000 seconds.
                                                                s.BulkCopyTimeout = 60000;
                                                                s.DestinationTableName = "Z_Temp_Tbl_Voucher_Master";
                                                                s.WriteToServer(DataSt.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Code 3 marks a failed second bulk copy. The UPDATE
                                                                // below then has nothing staged for this branch to
                                                                // join, so the row keeps ServerUpdate1=0 and is
                                                                // retried, which sends it to the upload side once
                                                                // more.
                                                                cn.write_Log("Tbl_Voucher_Master", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                s.Close();
                                                            }
                                                        }


                                                        // Allows 60000 seconds for the combined flag and
                                                        // cleanup batch, against 60 seconds for each
                                                        // upload-side statement.
                                                        cmd.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on every source row whose
                                                        // Voucherid and BranchId match a staging row; the
                                                        // branch is enforced only through the BranchId join
                                                        // condition.
                                                        strQry = "UPDATE d1 SET ServerUpdate1=1 FROM Tbl_Voucher_Master d1 INNER JOIN Z_Temp_Tbl_Voucher_Master d2 ON d1.Voucherid=d2.Voucherid AND d1.BranchId=d2.BranchId;";
                                                        // Appended to the same text, so one ExecuteNonQuery
                                                        // runs the flag and the staging cleanup as a single
                                                        // batch; its return value is not used.
                                                        strQry = strQry + " ;DELETE FROM Z_Temp_Tbl_Voucher_Master WHERE BranchId=@BranchId";
                                                        cmd.CommandText = strQry;
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 4 covers the source-side open, clear, flag
                                                        // and cleanup. If it fires before the UPDATE runs,
                                                        // the row stays unflagged and is sent again later.
                                                        cn.write_Log("Tbl_Voucher_Master", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        // Closed before leaving the nested blocks, as on the
                                                        // upload side, so no connection outlives the tick.
                                                        SqlConnection1.Close();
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
                strQry = null;
                // Reached when the nested blocks finish without an uncaught exception; re-enabling
                // the timer here lets the next tick pick the next unsent row.
                tmrTbl_Voucher_Master.Enabled = true;
                return;
            }
            catch (Exception ex)
            {
                // Code 5 catches anything not handled inside, such as the initial read or a null
                // column list. The timer is still turned back on, so one failed tick does not stop
                // later ones.
                cn.write_Log("Tbl_Voucher_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTbl_Voucher_Master.Enabled = true;
                return;
            }
        }
        #endregion

        #region Tbl_Voucher_MasterDeletequeries
        /// <summary>
        /// Uses the same lookup as tmrTbl_Voucher_Master_Get, run for 'Tbl_Voucher_MasterDelete'.
        /// It fills strTbl_Voucher_MasterDelete1 with the column list and
        /// strTbl_Voucher_MasterDelete2 with the SET text that tmrTbl_Voucher_MasterDelete_Tick
        /// splices into its SQL.
        /// </summary>
        private void tmrTbl_Voucher_MasterDelete_Get()
        {
            using (SqlConnection SqlConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand SqlCmdD = new SqlCommand())
                {
                    using (SqlDataAdapter SqlDataAdapterD = new SqlDataAdapter())
                    {
                        using (DataSet DataSetD = new DataSet())
                        {
                            string SqlSC = "EXEC Set_XMLdata1_TypeIUD 'Tbl_Voucher_MasterDelete'";

                            if (SqlConn.State == ConnectionState.Open) { SqlConn.Close(); }
                            SqlConn.Open();

                            SqlCmdD.CommandText = SqlSC;
                            SqlCmdD.Connection = SqlConn;

                            SqlDataAdapterD.SelectCommand = SqlCmdD;
                            SqlDataAdapterD.Fill(DataSetD);
                            SqlConn.Close();

                            if (DataSetD.Tables.Count > 0)
                            {
                                // Both reads require the procedure's first two result sets to hold
                                // a row each; the indexing throws otherwise.
                                strTbl_Voucher_MasterDelete1 = DataSetD.Tables[0].Rows[0][0].ToString();
                                strTbl_Voucher_MasterDelete2 = DataSetD.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same read, upsert and flag sequence as the voucher master tick, but for
        /// Tbl_Voucher_MasterDelete, whose rows are matched on FinancialYearID and BranchId instead
        /// of Voucherid. Log codes 1 to 5 name the same steps.
        /// </summary>
        private void tmrTbl_Voucher_MasterDelete_Tick(object sender, EventArgs e)
        {
            try
            {
                // Prevents overlapping ticks of this timer while the sync runs; both exits
                // re-enable it.
                tmrTbl_Voucher_MasterDelete.Enabled = false;
                int intRowCount = 0;
                string strQry = "";
                using (SqlConnection SqlConnStatus = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlDataAdap = new SqlDataAdapter())
                        {
                            using (DataSet DataSt = new DataSet())
                            {

                                // Takes the unsent row with the lowest FinancialYearID for the
                                // branch, using the column list from strTbl_Voucher_MasterDelete1,
                                // which must be filled first.
                                strQry = "SELECT TOP 1 " + strTbl_Voucher_MasterDelete1 + " FROM Tbl_Voucher_MasterDelete WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY FinancialYearID";

                                if (SqlConnStatus.State == ConnectionState.Open) { SqlConnStatus.Close(); }
                                SqlConnStatus.Open();


                                SqlCmd.CommandText = strQry;
                                SqlCmd.Connection = SqlConnStatus;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                SqlDataAdap.SelectCommand = SqlCmd;
                                SqlDataAdap.Fill(DataSt);
                                // The read connection is released before the upload connection
                                // opens.
                                SqlConnStatus.Close();
                                #region insert
                                if (DataSt.Tables.Count > 0)
                                {
                                    if (DataSt.Tables[0].Rows.Count > 0)
                                    {
                                        #region Insert_1


                                        // Upload side, using the same single-command pattern, so
                                        // @BranchId is shared by every statement below.
                                        using (SqlConnection SqlConnection1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd = new SqlCommand("", SqlConnection1))
                                            {
                                                try
                                                {
                                                    SqlConnection1.Open();
                                                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    // Clearing first keeps earlier leftovers for this
                                                    // branch out of the join with the staged row.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_Tbl_Voucher_MasterDelete WHERE BranchId=@BranchId";
                                                    cmd.ExecuteNonQuery();

                                                    using (SqlBulkCopy s = new SqlBulkCopy(SqlConnection1))
                                                    {
                                                        try
                                                        {
                                                            s.BulkCopyTimeout = 60000;
                                                            s.DestinationTableName = "Z_Temp_Tbl_Voucher_MasterDelete";
                                                            // Copies by column position into
                                                            // Z_Temp_Tbl_Voucher_MasterDelete, so that table's
                                                            // columns must follow strTbl_Voucher_MasterDelete1.
                                                            s.WriteToServer(DataSt.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 1 means the staging copy failed. Execution
                                                            // continues, and with staging just emptied the
                                                            // counts normally come back 0.
                                                            cn.write_Log("Tbl_Voucher_MasterDelete", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            s.Close();
                                                        }
                                                    }


                                                    cmd.CommandTimeout = 60;
                                                    // Matches on FinancialYearID and BranchId. If
                                                    // several upload rows share that pair, the UPDATE
                                                    // returns more than 1, which still satisfies the >=
                                                    // check below.
                                                    strQry = "UPDATE d1 SET " + strTbl_Voucher_MasterDelete2 + " FROM Tbl_Voucher_MasterDelete d1 INNER JOIN Z_Temp_Tbl_Voucher_MasterDelete d2 ON d1.FinancialYearID=d2.FinancialYearID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd.CommandText = strQry;
                                                    intRowCount = intRowCount + cmd.ExecuteNonQuery();

                                                    // Adds the staged row only when no upload row has
                                                    // its FinancialYearID and BranchId, so together with
                                                    // the UPDATE a single row counts 1 + 0 or 0 + 1.
                                                    strQry = " INSERT INTO Tbl_Voucher_MasterDelete (" + strTbl_Voucher_MasterDelete1 + ")";
                                                    strQry = strQry + " SELECT " + strTbl_Voucher_MasterDelete1;
                                                    strQry = strQry + " FROM Z_Temp_Tbl_Voucher_MasterDelete tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT FinancialYearID,BranchId FROM Tbl_Voucher_MasterDelete tbl WHERE tbl.FinancialYearID=tb.FinancialYearID AND tbl.BranchId=tb.BranchId)";
                                                    cmd.CommandText = strQry;
                                                    intRowCount = intRowCount + cmd.ExecuteNonQuery();
                                                    strQry = " ;DELETE FROM Z_Temp_Tbl_Voucher_MasterDelete WHERE BranchId=@BranchId";
                                                    cmd.CommandText = strQry;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 2 means an upload-side failure; intRowCount
                                                    // keeps only what succeeded before it.
                                                    cn.write_Log("Tbl_Voucher_MasterDelete", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    SqlConnection1.Close();
                                                }
                                            }
                                        }

                                        #endregion

                                        // Flags only when the upload side reported at least one
                                        // changed row per row read, which under TOP 1 means at
                                        // least 1.
                                        if (intRowCount >= DataSt.Tables[0].Rows.Count)
                                        {

                                            // Stages the row again on the source connection in
                                            // Z_Temp_Tbl_Voucher_MasterDelete so it can be joined
                                            // back for flagging.
                                            using (SqlConnection SqlConnection1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd = new SqlCommand("", SqlConnection1))
                                                {
                                                    try
                                                    {
                                                        SqlConnection1.Open();
                                                        cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        cmd.CommandText = "DELETE FROM Z_Temp_Tbl_Voucher_MasterDelete WHERE BranchId=@BranchId";
                                                        cmd.ExecuteNonQuery();


                                                        using (SqlBulkCopy s = new SqlBulkCopy(SqlConnection1))
                                                        {
                                                            try
                                                            {
                                                                s.BulkCopyTimeout = 60000;
                                                                s.DestinationTableName = "Z_Temp_Tbl_Voucher_MasterDelete";
                                                                s.WriteToServer(DataSt.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Code 3 means the second staging copy failed, so
                                                                // nothing is flagged and the row is picked again on
                                                                // a later tick.
                                                                cn.write_Log("Tbl_Voucher_MasterDelete", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                s.Close();
                                                            }
                                                        }


                                                        cmd.CommandTimeout = 60000;
                                                        // Flags matching source rows by FinancialYearID and
                                                        // BranchId and clears staging in the same batch.
                                                        strQry = "UPDATE d1 SET ServerUpdate1=1 FROM Tbl_Voucher_MasterDelete d1 INNER JOIN Z_Temp_Tbl_Voucher_MasterDelete d2 ON d1.FinancialYearID=d2.FinancialYearID AND d1.BranchId=d2.BranchId;";
                                                        strQry = strQry + " ;DELETE FROM Z_Temp_Tbl_Voucher_MasterDelete WHERE BranchId=@BranchId";
                                                        cmd.CommandText = strQry;
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 4 covers the source-side flag step; an error
                                                        // before the UPDATE leaves the row pending.
                                                        cn.write_Log("Tbl_Voucher_MasterDelete", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        SqlConnection1.Close();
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
                strQry = null;
                // Re-enabled after a normal finish; the catch below does the same after logging
                // code 5.
                tmrTbl_Voucher_MasterDelete.Enabled = true;
                return;
            }
            catch (Exception ex)
            {
                // Logs errors not caught by the inner blocks, such as a failed first read, then
                // restarts the timer.
                cn.write_Log("Tbl_Voucher_MasterDelete", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTbl_Voucher_MasterDelete.Enabled = true;
                return;
            }
        }
        #endregion

        #region Tbl_Voucher_MasterDeleteSpqueries
        /// <summary>
        /// Loads strTbl_Voucher_MasterDeleteSp1 and strTbl_Voucher_MasterDeleteSp2 from
        /// Set_XMLdata1_TypeIUD for 'Tbl_Voucher_MasterDeleteSp'. It must run before
        /// tmrTbl_Voucher_MasterDeleteSp_Tick uses them.
        /// </summary>
        private void tmrTbl_Voucher_MasterDeleteSp_Get()
        {
            using (SqlConnection SqlConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand SqlCmdD = new SqlCommand())
                {
                    using (SqlDataAdapter SqlDataAdapterD = new SqlDataAdapter())
                    {
                        using (DataSet DataSetD = new DataSet())
                        {
                            string SqlSC = "EXEC Set_XMLdata1_TypeIUD 'Tbl_Voucher_MasterDeleteSp'";

                            if (SqlConn.State == ConnectionState.Open) { SqlConn.Close(); }
                            SqlConn.Open();

                            SqlCmdD.CommandText = SqlSC;
                            SqlCmdD.Connection = SqlConn;

                            SqlDataAdapterD.SelectCommand = SqlCmdD;
                            SqlDataAdapterD.Fill(DataSetD);
                            SqlConn.Close();

                            // With zero result sets the previous field values stay. With fewer
                            // than two result sets, or an empty first set, the indexing throws to
                            // the caller.
                            if (DataSetD.Tables.Count > 0)
                            {
                                strTbl_Voucher_MasterDeleteSp1 = DataSetD.Tables[0].Rows[0][0].ToString();
                                strTbl_Voucher_MasterDeleteSp2 = DataSetD.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same one-row sync for Tbl_Voucher_MasterDeleteSp and its Z_Temp_ staging table,
        /// keyed on FinancialYearID and BranchId, with the same log codes.
        /// </summary>
        private void tmrTbl_Voucher_MasterDeleteSp_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops this timer while the sync runs; it is restarted on both exits.
                tmrTbl_Voucher_MasterDeleteSp.Enabled = false;
                int intRowCount = 0;
                string strQry = "";
                using (SqlConnection SqlConnStatus = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlDataAdap = new SqlDataAdapter())
                        {
                            using (DataSet DataSt = new DataSet())
                            {

                                // Uses the column list from strTbl_Voucher_MasterDeleteSp1 and
                                // reads only unsent rows for this branch, lowest FinancialYearID
                                // first, one per tick.
                                strQry = "SELECT TOP 1 " + strTbl_Voucher_MasterDeleteSp1 + " FROM Tbl_Voucher_MasterDeleteSp WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY FinancialYearID";

                                if (SqlConnStatus.State == ConnectionState.Open) { SqlConnStatus.Close(); }
                                SqlConnStatus.Open();


                                SqlCmd.CommandText = strQry;
                                SqlCmd.Connection = SqlConnStatus;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                SqlDataAdap.SelectCommand = SqlCmd;
                                SqlDataAdap.Fill(DataSt);
                                SqlConnStatus.Close();
                                #region insert
                                if (DataSt.Tables.Count > 0)
                                {
                                    if (DataSt.Tables[0].Rows.Count > 0)
                                    {
                                        #region Insert_1


                                        // On the upload connection, one command carries the
                                        // staging clear, the merge and the final clear, all bound
                                        // to the same @BranchId.
                                        using (SqlConnection SqlConnection1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd = new SqlCommand("", SqlConnection1))
                                            {
                                                try
                                                {
                                                    SqlConnection1.Open();
                                                    cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                    cmd.CommandText = "DELETE FROM Z_Temp_Tbl_Voucher_MasterDeleteSp WHERE BranchId=@BranchId";
                                                    cmd.ExecuteNonQuery();

                                                    using (SqlBulkCopy s = new SqlBulkCopy(SqlConnection1))
                                                    {
                                                        try
                                                        {
                                                            s.BulkCopyTimeout = 60000;
                                                            s.DestinationTableName = "Z_Temp_Tbl_Voucher_MasterDeleteSp";
                                                            // Maps columns by position into
                                                            // Z_Temp_Tbl_Voucher_MasterDeleteSp, under the same
                                                            // 60000-second limit as the other tables.
                                                            s.WriteToServer(DataSt.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 1 means the first staging copy failed; the
                                                            // merge that follows normally finds no staged row.
                                                            cn.write_Log("Tbl_Voucher_MasterDeleteSp", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            s.Close();
                                                        }
                                                    }


                                                    // The merge statements get 60 seconds each, while
                                                    // the flagging batch on the source side gets 60000.
                                                    cmd.CommandTimeout = 60;
                                                    // Applies the SET text from
                                                    // strTbl_Voucher_MasterDeleteSp2 to upload rows
                                                    // joined on FinancialYearID and BranchId.
                                                    strQry = "UPDATE d1 SET " + strTbl_Voucher_MasterDeleteSp2 + " FROM Tbl_Voucher_MasterDeleteSp d1 INNER JOIN Z_Temp_Tbl_Voucher_MasterDeleteSp d2 ON d1.FinancialYearID=d2.FinancialYearID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd.CommandText = strQry;
                                                    intRowCount = intRowCount + cmd.ExecuteNonQuery();

                                                    // Inserts only staged rows with no upload
                                                    // counterpart, so a new row adds 1 and an existing
                                                    // one adds 0.
                                                    strQry = " INSERT INTO Tbl_Voucher_MasterDeleteSp (" + strTbl_Voucher_MasterDeleteSp1 + ")";
                                                    strQry = strQry + " SELECT " + strTbl_Voucher_MasterDeleteSp1;
                                                    strQry = strQry + " FROM Z_Temp_Tbl_Voucher_MasterDeleteSp tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT FinancialYearID,BranchId FROM Tbl_Voucher_MasterDeleteSp tbl WHERE tbl.FinancialYearID=tb.FinancialYearID AND tbl.BranchId=tb.BranchId)";
                                                    cmd.CommandText = strQry;
                                                    intRowCount = intRowCount + cmd.ExecuteNonQuery();
                                                    strQry = " ;DELETE FROM Z_Temp_Tbl_Voucher_MasterDeleteSp WHERE BranchId=@BranchId";
                                                    cmd.CommandText = strQry;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 2 means an upload-side failure; intRowCount
                                                    // keeps only the counts from the steps that had
                                                    // already run.
                                                    cn.write_Log("Tbl_Voucher_MasterDeleteSp", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    SqlConnection1.Close();
                                                }
                                            }
                                        }

                                        #endregion

                                        // Example: for a row new to the upload side, UPDATE
                                        // returns 0 and INSERT returns 1, giving 1 >= 1, so the
                                        // source row is flagged. An exception before either count
                                        // leaves 0, and the row stays pending.
                                        if (intRowCount >= DataSt.Tables[0].Rows.Count)
                                        {

                                            // The flagging path runs on the source database
                                            // through its own staging copy.
                                            using (SqlConnection SqlConnection1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd = new SqlCommand("", SqlConnection1))
                                                {
                                                    try
                                                    {
                                                        SqlConnection1.Open();
                                                        cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                                        cmd.CommandText = "DELETE FROM Z_Temp_Tbl_Voucher_MasterDeleteSp WHERE BranchId=@BranchId";
                                                        cmd.ExecuteNonQuery();


                                                        using (SqlBulkCopy s = new SqlBulkCopy(SqlConnection1))
                                                        {
                                                            try
                                                            {
                                                                s.BulkCopyTimeout = 60000;
                                                                s.DestinationTableName = "Z_Temp_Tbl_Voucher_MasterDeleteSp";
                                                                s.WriteToServer(DataSt.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Code 3 means the second staging copy failed, so
                                                                // the flag below has nothing to match and the row is
                                                                // retried later.
                                                                cn.write_Log("Tbl_Voucher_MasterDeleteSp", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                s.Close();
                                                            }
                                                        }


                                                        cmd.CommandTimeout = 60000;
                                                        // Marks source rows that match the staged row again,
                                                        // then clears staging, in one batch.
                                                        strQry = "UPDATE d1 SET ServerUpdate1=1 FROM Tbl_Voucher_MasterDeleteSp d1 INNER JOIN Z_Temp_Tbl_Voucher_MasterDeleteSp d2 ON d1.FinancialYearID=d2.FinancialYearID AND d1.BranchId=d2.BranchId;";
                                                        strQry = strQry + " ;DELETE FROM Z_Temp_Tbl_Voucher_MasterDeleteSp WHERE BranchId=@BranchId";
                                                        cmd.CommandText = strQry;
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 4 covers the source-side flag and cleanup.
                                                        cn.write_Log("Tbl_Voucher_MasterDeleteSp", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        SqlConnection1.Close();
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
                strQry = null;
                // A normal exit turns the timer back on for the next unsent row.
                tmrTbl_Voucher_MasterDeleteSp.Enabled = true;
                return;
            }
            catch (Exception ex)
            {
                // Catch-all for this tick; it logs code 5 and restarts the timer.
                cn.write_Log("Tbl_Voucher_MasterDeleteSp", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrTbl_Voucher_MasterDeleteSp.Enabled = true;
                return;
            }
        }
        #endregion

        #region Tbl_Voucher_MasterLogqueries
        /// <summary>
        /// Loads strTbl_Voucher_MasterLog1 and strTbl_Voucher_MasterLog2 from Set_XMLdata1_TypeIUD
        /// for 'Tbl_Voucher_MasterLog', under the same rules as the other _Get methods: it reads
        /// one cell from each of the first two result sets and catches nothing.
        /// </summary>
        private void tmrTbl_Voucher_MasterLog_Get()
        {
            using (SqlConnection SqlConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand SqlCmdD = new SqlCommand())
                {
                    using (SqlDataAdapter SqlDataAdapterD = new SqlDataAdapter())
                    {
                        using (DataSet DataSetD = new DataSet())
                        {
                            string SqlSC = "EXEC Set_XMLdata1_TypeIUD 'Tbl_Voucher_MasterLog'";

                            if (SqlConn.State == ConnectionState.Open) { SqlConn.Close(); }
                            SqlConn.Open();

                            SqlCmdD.CommandText = SqlSC;
                            SqlCmdD.Connection = SqlConn;

                            SqlDataAdapterD.SelectCommand = SqlCmdD;
                            SqlDataAdapterD.Fill(DataSetD);
                            SqlConn.Close();

                            // With no result sets, the two log fields keep their previous values.
                            if (DataSetD.Tables.Count > 0)
                            {
                                strTbl_Voucher_MasterLog1 = DataSetD.Tables[0].Rows[0][0].ToString();
                                strTbl_Voucher_MasterLog2 = DataSetD.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
