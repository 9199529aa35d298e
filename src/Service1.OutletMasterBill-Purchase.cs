/*
 * Pushes locally changed rows of several branch tables up to an upload server, one row per timer
 * tick, and marks each row as sent locally once the server has taken it. For each table a _Get
 * method runs Set_XMLdata1_TypeIUD to fill two string fields: a column list used in SELECT and
 * INSERT, and a SET list used in the server UPDATE. These fields must be filled before the
 * matching tick handler runs, because the handler splices them into its SQL. Each tick handler
 * reads the lowest-keyed row for PageBase.BranchId whose ServerUpdate1 is 0, stages it on the
 * server with SqlBulkCopy, merges it into the server table and clears the staging rows. Only when
 * the server reports enough changed rows does it stage the row again locally and set
 * ServerUpdate1=1, so a failed upload leaves the row to be retried later. Errors are written
 * through cn.write_Log with a stage code from 1 to 5, and the timer is re-enabled on both the
 * normal path and the error path.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Web;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region OutletMasterBill

        /// <summary>
        /// Moves at most one pending OutletMasterBill row per tick. Worked case: one row with OMBId
        /// 7 is read, and the server has no such row, so the UPDATE touches 0 rows, the INSERT adds
        /// 1 and id1 ends at 1. Since 1 &gt;= 1, the local row is then marked as sent. Had the
        /// server already held OMBId 7, the UPDATE would give 1 and the INSERT 0, which is the same
        /// total.
        /// </summary>
        private void tmrOutletMasterBill_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off while this run works, so ticks do not start new runs on top
                // of it. It is switched back on at the end of the try and again in the outer
                // catch.
                tmrOutletMasterBill.Enabled = false;

                // id1 adds up the rows the server UPDATE and INSERT affect, and it decides below
                // whether the local row may be marked. It stays 0 if the server step fails before
                // either statement runs.
                int id1 = 0;
                string sql = "";

                // This first connection reads from the local database given by cn.getConnection().
                // The upload target is opened separately further down.
                using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlDtA = new SqlDataAdapter())
                        {
                            using (DataSet SqlDs = new DataSet())
                            {
                                // TOP 1 with ORDER BY OMBId picks the lowest-keyed unsent row of
                                // this branch, so rows leave in key order, one per tick.
                                // strOutletMasterBill1 must already hold the column list, because
                                // it is spliced in as text; BranchId goes in as a parameter.
                                sql = "SELECT TOP 1 " + strOutletMasterBill1 + " FROM OutletMasterBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY OMBId";

                                // The Close runs only if the connection is already open, but Open
                                // sits outside the if and runs every time. A freshly created
                                // connection is closed, so here this simply opens it.
                                if (SqlCon.State == ConnectionState.Open) SqlCon.Close(); SqlCon.Open();
                                SqlCmd.CommandText = sql;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                SqlCmd.Connection = SqlCon;
                                SqlDtA.SelectCommand = SqlCmd;
                                // Fill leaves an already open connection open, which is why the
                                // connection is closed explicitly right after. From here on the
                                // row is held in memory in SqlDs and is reused for both the server
                                // copy and the local copy.
                                SqlDtA.Fill(SqlDs);
                                SqlCon.Close();
                                // With no unsent row, nothing further happens and the method only
                                // re-enables the timer.
                                if (SqlDs.Tables.Count > 0 && SqlDs.Tables[0].Rows.Count > 0)
                                {
                                    // All server statements below share SqlCmd2 and its single
                                    // @BranchId parameter. The parameter stays attached while
                                    // CommandText is swapped between statements.
                                    using (SqlConnection SqlCon2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand SqlCmd2 = new SqlCommand("", SqlCon2))
                                        {
                                            try
                                            {
                                                SqlCon2.Open();
                                                SqlCmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's staging rows first. Leftovers
                                                // from a run that stopped midway would otherwise be
                                                // merged a second time and counted in id1.
                                                SqlCmd2.CommandText = "DELETE FROM Z_Temp_OutletMasterBill WHERE BranchId=@BranchId";
                                                SqlCmd2.ExecuteNonQuery();

                                                // Without column mappings, SqlBulkCopy matches
                                                // columns by position. Z_Temp_OutletMasterBill
                                                // therefore has to hold its columns in the same
                                                // order as strOutletMasterBill1.
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(SqlCon2))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds. A copy failure is
                                                        // only logged, with code 1; the staging table then
                                                        // stays empty, the UPDATE and INSERT touch 0 rows,
                                                        // id1 stays 0 and the row is left unsent for a later
                                                        // tick.
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_OutletMasterBill";
                                                        objbulk.WriteToServer(SqlDs.Tables[0]);
                                                    }
                                                    catch (Exception ex1) { cn.write_Log("OutletMasterBill", "1", "***Error Found******" + ex1.ToString() + "******Error Found***"); }
                                                    finally { objbulk.Close(); }
                                                }
                                                // CommandTimeout is in seconds and applies to the
                                                // UPDATE, INSERT and DELETE that follow on this
                                                // command.
                                                SqlCmd2.CommandTimeout = 60;
                                                // Overwrites the server row that has the same OMBId
                                                // and BranchId, using the SET list in
                                                // strOutletMasterBill2. ExecuteNonQuery returns the
                                                // number of rows changed, and that number is added
                                                // to id1.
                                                sql = "UPDATE d1 SET " + strOutletMasterBill2 + " FROM OutletMasterBill d1 INNER JOIN Z_Temp_OutletMasterBill d2 ON d1.OMBId=d2.OMBId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                SqlCmd2.CommandText = sql;
                                                id1 += SqlCmd2.ExecuteNonQuery();
                                                // Inserts the staged row only where the server has
                                                // no row with that OMBId and BranchId. Because the
                                                // UPDATE ran first, the single staged row is either
                                                // updated or inserted, never both.
                                                sql = " INSERT INTO OutletMasterBill (" + strOutletMasterBill1 + ")";
                                                sql = sql + " SELECT " + strOutletMasterBill1;
                                                sql = sql + " FROM Z_Temp_OutletMasterBill tb WHERE NOT EXISTS (SELECT OMBId,BranchId FROM OutletMasterBill tbl WHERE tbl.OMBId=tb.OMBId AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                SqlCmd2.CommandText = sql;
                                                id1 += SqlCmd2.ExecuteNonQuery();
                                                // Empties this branch's staging rows after the
                                                // merge; this row count is not added to id1.
                                                sql = " ;DELETE FROM Z_Temp_OutletMasterBill WHERE BranchId=@BranchId";
                                                SqlCmd2.CommandText = sql;
                                                SqlCmd2.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("OutletMasterBill", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { SqlCon2.Close(); }
                                        }
                                    }

                                    // Marking happens only when the server reported at least as
                                    // many changed rows as were read. Example: one row was read
                                    // and the server step threw before the UPDATE, so id1 is 0 and
                                    // 0 >= 1 fails. The row keeps ServerUpdate1=0 and is picked
                                    // again on the next tick.
                                    if (id1 >= SqlDs.Tables[0].Rows.Count)
                                    {
                                        // This block works on the local database, the same one the
                                        // row was read from. It uses the local
                                        // Z_Temp_OutletMasterBill table to name the rows to mark.
                                        using (SqlConnection SqlCon2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand SqlCmd2 = new SqlCommand("", SqlCon2))
                                            {
                                                try
                                                {
                                                    SqlCon2.Open();
                                                    SqlCmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's local staging rows, so only
                                                    // the row just uploaded is joined below.
                                                    SqlCmd2.CommandText = "DELETE FROM Z_Temp_OutletMasterBill WHERE BranchId=@BranchId";
                                                    SqlCmd2.ExecuteNonQuery();
                                                    // Copies the same in-memory row into the local
                                                    // staging table. If this copy fails it is logged
                                                    // with code 3, the join below finds nothing, and the
                                                    // row stays unsent and is uploaded again later.
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(SqlCon2))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_OutletMasterBill";
                                                            objbulk.WriteToServer(SqlDs.Tables[0]);
                                                        }
                                                        catch (Exception ex1) { cn.write_Log("OutletMasterBill", "3", "***Error Found******" + ex1.ToString() + "******Error Found***"); }
                                                        finally { objbulk.Close(); }
                                                    }
                                                    // Timeout in seconds for the combined UPDATE and
                                                    // DELETE batch that follows.
                                                    SqlCmd2.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on local rows that match a
                                                    // staged row by OMBId and BranchId, then clears this
                                                    // branch's staging rows in the same batch. Of the
                                                    // two statements, only the DELETE uses @BranchId.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM OutletMasterBill d1 INNER JOIN Z_Temp_OutletMasterBill d2 ON d1.OMBId=d2.OMBId AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_OutletMasterBill WHERE BranchId=@BranchId";
                                                    SqlCmd2.CommandText = sql;
                                                    SqlCmd2.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("OutletMasterBill", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { SqlCon2.Close(); }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Normal exit: turning the timer back on lets the next unsent row go on a later
                // tick.
                tmrOutletMasterBill.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("OutletMasterBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrOutletMasterBill.Enabled = true; }
        }

        #endregion

        #region Po_Instruction_Details
        /// <summary>
        /// Fills strPo_Instruction_Details1 with the first cell of the first result set of
        /// Set_XMLdata1_TypeIUD, and strPo_Instruction_Details2 with the first cell of the second
        /// set. The tick handler uses the first as its column list and the second as its UPDATE SET
        /// list, so this must run before the handler. It has no catch, so a failure passes to the
        /// caller.
        /// </summary>
        private void tmrPo_Instruction_Details_Get()
        {
            using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand SqlCmd = new SqlCommand())
                {
                    using (SqlDataAdapter SqlDtA = new SqlDataAdapter())
                    {
                        using (DataSet SqlDs = new DataSet())
                        {
                            // The table name is a fixed literal inside the EXEC text, and no
                            // parameters are sent.
                            string s = "EXEC Set_XMLdata1_TypeIUD 'Po_Instruction_Details'";

                            // Open runs unconditionally; the state check can only close a
                            // connection that is already open.
                            if (SqlCon.State == ConnectionState.Open) SqlCon.Close(); SqlCon.Open();
                            SqlCmd.CommandText = s;
                            SqlCmd.Connection = SqlCon;
                            SqlDtA.SelectCommand = SqlCmd;
                            SqlDtA.Fill(SqlDs);
                            // Closed explicitly because Fill leaves an already open connection
                            // open.
                            SqlCon.Close();
                            // Only the first column of the first row of each result set is read;
                            // any other rows or columns are ignored.
                            if (SqlDs.Tables.Count > 0)
                            {
                                strPo_Instruction_Details1 = SqlDs.Tables[0].Rows[0][0].ToString();
                                strPo_Instruction_Details2 = SqlDs.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same one-row upload as for OutletMasterBill, keyed on InsID and BranchId, with its
        /// errors logged under Po_Instruction_Details. Example: the server already holds InsID 12
        /// for this branch, so the UPDATE gives 1 and the INSERT 0, id1 is 1 and the local row is
        /// marked as sent.
        /// </summary>
        private void tmrPo_Instruction_Details_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is off for the duration of the run and is switched back on at both
                // exits.
                tmrPo_Instruction_Details.Enabled = false;

                // Running total of server rows updated or inserted; it gates the local marking
                // step.
                int id1 = 0;
                string sql = "";

                using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlDtA = new SqlDataAdapter())
                        {
                            using (DataSet SqlDs = new DataSet())
                            {
                                // Picks the lowest InsID among this branch's unsent rows. Since
                                // only one row leaves per tick, a backlog of 5 rows needs 5 ticks.
                                sql = "SELECT TOP 1 " + strPo_Instruction_Details1 + " FROM Po_Instruction_Details WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY InsID";

                                if (SqlCon.State == ConnectionState.Open) SqlCon.Close(); SqlCon.Open();
                                SqlCmd.CommandText = sql;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                SqlCmd.Connection = SqlCon;
                                SqlDtA.SelectCommand = SqlCmd;
                                SqlDtA.Fill(SqlDs);
                                SqlCon.Close();
                                // The server and local work only runs when a row was found.
                                if (SqlDs.Tables.Count > 0 && SqlDs.Tables[0].Rows.Count > 0)
                                {
                                    // Opens the upload server connection. Its commands share one
                                    // @BranchId parameter that is reused across the statements.
                                    using (SqlConnection SqlCon2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand SqlCmd2 = new SqlCommand("", SqlCon2))
                                        {
                                            try
                                            {
                                                SqlCon2.Open();
                                                SqlCmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears stale staging rows for this branch before
                                                // the copy, so only the current row is merged and
                                                // counted.
                                                SqlCmd2.CommandText = "DELETE FROM Z_Temp_Po_Instruction_Details WHERE BranchId=@BranchId";
                                                SqlCmd2.ExecuteNonQuery();

                                                // Columns are matched by position, so
                                                // Z_Temp_Po_Instruction_Details must follow the
                                                // order of strPo_Instruction_Details1. A failure is
                                                // logged as code 1 and leaves id1 at 0.
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(SqlCon2))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_Po_Instruction_Details";
                                                        objbulk.WriteToServer(SqlDs.Tables[0]);
                                                    }
                                                    catch (Exception ex1) { cn.write_Log("Po_Instruction_Details", "1", "***Error Found******" + ex1.ToString() + "******Error Found***"); }
                                                    finally { objbulk.Close(); }
                                                }
                                                SqlCmd2.CommandTimeout = 60;
                                                // Updates the server row with the same InsID and
                                                // BranchId through the SET list in
                                                // strPo_Instruction_Details2; the row count goes
                                                // into id1.
                                                sql = "UPDATE d1 SET " + strPo_Instruction_Details2 + " FROM Po_Instruction_Details d1 INNER JOIN Z_Temp_Po_Instruction_Details d2 ON d1.InsID=d2.InsID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                SqlCmd2.CommandText = sql;
                                                id1 += SqlCmd2.ExecuteNonQuery();
                                                // Adds the staged row only if the server lacks its
                                                // InsID and BranchId, so one staged row yields
                                                // exactly one update or one insert.
                                                sql = " INSERT INTO Po_Instruction_Details (" + strPo_Instruction_Details1 + ")";
                                                sql = sql + " SELECT " + strPo_Instruction_Details1;
                                                sql = sql + " FROM Z_Temp_Po_Instruction_Details tb WHERE NOT EXISTS (SELECT InsID,BranchId FROM Po_Instruction_Details tbl WHERE tbl.InsID=tb.InsID AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                SqlCmd2.CommandText = sql;
                                                id1 += SqlCmd2.ExecuteNonQuery();
                                                // Clears the branch's staging rows after the merge;
                                                // this count is not added to id1.
                                                sql = " ;DELETE FROM Z_Temp_Po_Instruction_Details WHERE BranchId=@BranchId";
                                                SqlCmd2.CommandText = sql;
                                                SqlCmd2.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("Po_Instruction_Details", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { SqlCon2.Close(); }
                                        }
                                    }

                                    // With one row read, id1 must be at least 1. A server failure
                                    // leaves it at 0, so the row stays unsent and is sent again.
                                    if (id1 >= SqlDs.Tables[0].Rows.Count)
                                    {
                                        // This marking block runs against the local database.
                                        using (SqlConnection SqlCon2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand SqlCmd2 = new SqlCommand("", SqlCon2))
                                            {
                                                try
                                                {
                                                    SqlCon2.Open();
                                                    SqlCmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    SqlCmd2.CommandText = "DELETE FROM Z_Temp_Po_Instruction_Details WHERE BranchId=@BranchId";
                                                    SqlCmd2.ExecuteNonQuery();
                                                    // Stages the in-memory row locally to drive the
                                                    // join. A failure is logged as code 3, and then no
                                                    // row is marked.
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(SqlCon2))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_Po_Instruction_Details";
                                                            objbulk.WriteToServer(SqlDs.Tables[0]);
                                                        }
                                                        catch (Exception ex1) { cn.write_Log("Po_Instruction_Details", "3", "***Error Found******" + ex1.ToString() + "******Error Found***"); }
                                                        finally { objbulk.Close(); }
                                                    }
                                                    SqlCmd2.CommandTimeout = 60000;
                                                    // Flags matching local rows with ServerUpdate1=1 so
                                                    // the next SELECT skips them, then clears the local
                                                    // staging rows for the branch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM Po_Instruction_Details d1 INNER JOIN Z_Temp_Po_Instruction_Details d2 ON d1.InsID=d2.InsID AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_Po_Instruction_Details WHERE BranchId=@BranchId";
                                                    SqlCmd2.CommandText = sql;
                                                    SqlCmd2.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("Po_Instruction_Details", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { SqlCon2.Close(); }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Re-enabled so the next pending InsID is handled on a later tick.
                tmrPo_Instruction_Details.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("Po_Instruction_Details", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrPo_Instruction_Details.Enabled = true; }
        }

        #endregion

        #region PrinterBSK
        /// <summary>
        /// Loads strPrinterBSK1 (the column list) and strPrinterBSK2 (the UPDATE SET list) from the
        /// first cells of the two result sets of Set_XMLdata1_TypeIUD 'PrinterBSK'. The PrinterBSK
        /// tick handler needs both before it runs. Exceptions are not caught here.
        /// </summary>
        private void tmrPrinterBSK_Get()
        {
            using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand SqlCmd = new SqlCommand())
                {
                    using (SqlDataAdapter SqlDtA = new SqlDataAdapter())
                    {
                        using (DataSet SqlDs = new DataSet())
                        {
                            string s = "EXEC Set_XMLdata1_TypeIUD 'PrinterBSK'";

                            // Open always runs; the preceding check only closes a connection that
                            // is already open.
                            if (SqlCon.State == ConnectionState.Open) SqlCon.Close(); SqlCon.Open();
                            SqlCmd.CommandText = s;
                            SqlCmd.Connection = SqlCon;
                            SqlDtA.SelectCommand = SqlCmd;
                            SqlDtA.Fill(SqlDs);
                            SqlCon.Close();
                            // Reads the first cell of the first and second result sets and ignores
                            // the rest.
                            if (SqlDs.Tables.Count > 0)
                            {
                                strPrinterBSK1 = SqlDs.Tables[0].Rows[0][0].ToString();
                                strPrinterBSK2 = SqlDs.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-row upload of PrinterBSK keyed on PrinterId and BranchId, with stage codes 1 to 5
        /// logged under PrinterBSK. Example: PrinterId 3 is new to the server, so the UPDATE gives
        /// 0, the INSERT gives 1, id1 = 1 reaches the one row read, and the local row is marked.
        /// </summary>
        private void tmrPrinterBSK_Tick(object sender, EventArgs e)
        {
            try
            {
                // Kept off during the run and restored at both exits.
                tmrPrinterBSK.Enabled = false;

                int id1 = 0;
                string sql = "";

                using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlDtA = new SqlDataAdapter())
                        {
                            using (DataSet SqlDs = new DataSet())
                            {
                                // Lowest unsent PrinterId for this branch; at most one row per
                                // tick.
                                sql = "SELECT TOP 1 " + strPrinterBSK1 + " FROM PrinterBSK WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY PrinterId";

                                if (SqlCon.State == ConnectionState.Open) SqlCon.Close(); SqlCon.Open();
                                SqlCmd.CommandText = sql;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                SqlCmd.Connection = SqlCon;
                                SqlDtA.SelectCommand = SqlCmd;
                                SqlDtA.Fill(SqlDs);
                                SqlCon.Close();
                                if (SqlDs.Tables.Count > 0 && SqlDs.Tables[0].Rows.Count > 0)
                                {
                                    // Server side: clear staging, bulk copy, update, insert, clear
                                    // staging, all on one command that carries @BranchId.
                                    using (SqlConnection SqlCon2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand SqlCmd2 = new SqlCommand("", SqlCon2))
                                        {
                                            try
                                            {
                                                SqlCon2.Open();
                                                SqlCmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes leftover staging rows so that they are not
                                                // merged and counted again.
                                                SqlCmd2.CommandText = "DELETE FROM Z_Temp_PrinterBSK WHERE BranchId=@BranchId";
                                                SqlCmd2.ExecuteNonQuery();

                                                // Positional column match: the column order of
                                                // Z_Temp_PrinterBSK must equal that of
                                                // strPrinterBSK1. A copy failure is logged as code 1
                                                // and leaves id1 at 0.
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(SqlCon2))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_PrinterBSK";
                                                        objbulk.WriteToServer(SqlDs.Tables[0]);
                                                    }
                                                    catch (Exception ex1) { cn.write_Log("PrinterBSK", "1", "***Error Found******" + ex1.ToString() + "******Error Found***"); }
                                                    finally { objbulk.Close(); }
                                                }
                                                SqlCmd2.CommandTimeout = 60;
                                                // Existing server rows with the same PrinterId and
                                                // BranchId take the staged values through
                                                // strPrinterBSK2; the affected count is added to
                                                // id1.
                                                sql = "UPDATE d1 SET " + strPrinterBSK2 + " FROM PrinterBSK d1 INNER JOIN Z_Temp_PrinterBSK d2 ON d1.PrinterId=d2.PrinterId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                SqlCmd2.CommandText = sql;
                                                id1 += SqlCmd2.ExecuteNonQuery();
                                                // Inserts only PrinterId and BranchId pairs the
                                                // server does not hold, so the UPDATE and INSERT
                                                // together count the staged row once.
                                                sql = " INSERT INTO PrinterBSK (" + strPrinterBSK1 + ")";
                                                sql = sql + " SELECT " + strPrinterBSK1;
                                                sql = sql + " FROM Z_Temp_PrinterBSK tb WHERE NOT EXISTS (SELECT PrinterId,BranchId FROM PrinterBSK tbl WHERE tbl.PrinterId=tb.PrinterId AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                SqlCmd2.CommandText = sql;
                                                id1 += SqlCmd2.ExecuteNonQuery();
                                                sql = " ;DELETE FROM Z_Temp_PrinterBSK WHERE BranchId=@BranchId";
                                                SqlCmd2.CommandText = sql;
                                                SqlCmd2.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("PrinterBSK", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { SqlCon2.Close(); }
                                        }
                                    }

                                    // Marks locally only when the server accounted for every row
                                    // read. Any server error before the UPDATE leaves id1 below
                                    // the row count, and the row is retried.
                                    if (id1 >= SqlDs.Tables[0].Rows.Count)
                                    {
                                        // Local marking step, run on the database the row came
                                        // from.
                                        using (SqlConnection SqlCon2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand SqlCmd2 = new SqlCommand("", SqlCon2))
                                            {
                                                try
                                                {
                                                    SqlCon2.Open();
                                                    SqlCmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    SqlCmd2.CommandText = "DELETE FROM Z_Temp_PrinterBSK WHERE BranchId=@BranchId";
                                                    SqlCmd2.ExecuteNonQuery();
                                                    // Local staging copy; if it fails it is logged as
                                                    // code 3 and nothing is marked.
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(SqlCon2))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_PrinterBSK";
                                                            objbulk.WriteToServer(SqlDs.Tables[0]);
                                                        }
                                                        catch (Exception ex1) { cn.write_Log("PrinterBSK", "3", "***Error Found******" + ex1.ToString() + "******Error Found***"); }
                                                        finally { objbulk.Close(); }
                                                    }
                                                    SqlCmd2.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 for local rows matching the
                                                    // staged PrinterId and BranchId, then empties the
                                                    // branch's staging rows in the same batch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM PrinterBSK d1 INNER JOIN Z_Temp_PrinterBSK d2 ON d1.PrinterId=d2.PrinterId AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_PrinterBSK WHERE BranchId=@BranchId";
                                                    SqlCmd2.CommandText = sql;
                                                    SqlCmd2.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("PrinterBSK", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { SqlCon2.Close(); }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Restores the timer after a normal run.
                tmrPrinterBSK.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("PrinterBSK", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrPrinterBSK.Enabled = true; }
        }

        #endregion

        #region PrinterMaster
        /// <summary>
        /// Sets strPrinterMaster1 (the column list for SELECT and INSERT) and strPrinterMaster2
        /// (the SET list for the server UPDATE) from Set_XMLdata1_TypeIUD 'PrinterMaster'. These
        /// must be set before tmrPrinterMaster_Tick builds its SQL. Exceptions pass to the caller.
        /// </summary>
        private void tmrPrinterMaster_Get()
        {
            using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand SqlCmd = new SqlCommand())
                {
                    using (SqlDataAdapter SqlDtA = new SqlDataAdapter())
                    {
                        using (DataSet SqlDs = new DataSet())
                        {
                            string s = "EXEC Set_XMLdata1_TypeIUD 'PrinterMaster'";

                            // Open runs every time; Close runs only if the connection was already
                            // open.
                            if (SqlCon.State == ConnectionState.Open) SqlCon.Close(); SqlCon.Open();
                            SqlCmd.CommandText = s;
                            SqlCmd.Connection = SqlCon;
                            SqlDtA.SelectCommand = SqlCmd;
                            SqlDtA.Fill(SqlDs);
                            SqlCon.Close();
                            // Only the first column of the first row in each of the two result
                            // sets is used.
                            if (SqlDs.Tables.Count > 0)
                            {
                                strPrinterMaster1 = SqlDs.Tables[0].Rows[0][0].ToString();
                                strPrinterMaster2 = SqlDs.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-row upload of PrinterMaster keyed on Id and BranchId, with errors logged under
        /// PrinterMaster. Example: a row with Id 4 already on the server gives UPDATE 1 and INSERT
        /// 0, id1 = 1, and the local row is flagged as sent.
        /// </summary>
        private void tmrPrinterMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Switched off for the run and switched on again at both exits.
                tmrPrinterMaster.Enabled = false;

                int id1 = 0;
                string sql = "";

                using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand SqlCmd = new SqlCommand())
                    {
                        using (SqlDataAdapter SqlDtA = new SqlDataAdapter())
                        {
                            using (DataSet SqlDs = new DataSet())
                            {
                                // Lowest Id among this branch's unsent rows; the backlog drains
                                // one row per tick in Id order.
                                sql = "SELECT TOP 1 " + strPrinterMaster1 + " FROM PrinterMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";

                                if (SqlCon.State == ConnectionState.Open) SqlCon.Close(); SqlCon.Open();
                                SqlCmd.CommandText = sql;
                                SqlCmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                SqlCmd.Connection = SqlCon;
                                SqlDtA.SelectCommand = SqlCmd;
                                SqlDtA.Fill(SqlDs);
                                SqlCon.Close();
                                if (SqlDs.Tables.Count > 0 && SqlDs.Tables[0].Rows.Count > 0)
                                {
                                    // The upload server connection; one command with @BranchId
                                    // serves every statement in this block.
                                    using (SqlConnection SqlCon2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand SqlCmd2 = new SqlCommand("", SqlCon2))
                                        {
                                            try
                                            {
                                                SqlCon2.Open();
                                                SqlCmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears the branch's stale staging rows so that
                                                // only the current row is merged.
                                                SqlCmd2.CommandText = "DELETE FROM Z_Temp_PrinterMaster WHERE BranchId=@BranchId";
                                                SqlCmd2.ExecuteNonQuery();

                                                // Columns are copied by position into
                                                // Z_Temp_PrinterMaster, which must follow the order
                                                // of strPrinterMaster1. A failure is logged as code
                                                // 1 and id1 stays 0.
                                                using (SqlBulkCopy objbulk = new SqlBulkCopy(SqlCon2))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_PrinterMaster";
                                                        objbulk.WriteToServer(SqlDs.Tables[0]);
                                                    }
                                                    catch (Exception ex1) { cn.write_Log("PrinterMaster", "1", "***Error Found******" + ex1.ToString() + "******Error Found***"); }
                                                    finally { objbulk.Close(); }
                                                }
                                                SqlCmd2.CommandTimeout = 60;
                                                // Updates the server row with matching Id and
                                                // BranchId through strPrinterMaster2 and adds the
                                                // count to id1.
                                                sql = "UPDATE d1 SET " + strPrinterMaster2 + " FROM PrinterMaster d1 INNER JOIN Z_Temp_PrinterMaster d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                SqlCmd2.CommandText = sql;
                                                id1 += SqlCmd2.ExecuteNonQuery();
                                                // Inserts the staged row only when no server row has
                                                // its Id and BranchId, so the row is counted exactly
                                                // once across the UPDATE and INSERT.
                                                sql = " INSERT INTO PrinterMaster (" + strPrinterMaster1 + ")";
                                                sql = sql + " SELECT " + strPrinterMaster1;
                                                sql = sql + " FROM Z_Temp_PrinterMaster tb WHERE NOT EXISTS (SELECT Id,BranchId FROM PrinterMaster tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                SqlCmd2.CommandText = sql;
                                                id1 += SqlCmd2.ExecuteNonQuery();
                                                // Clears staging after the merge; not counted in
                                                // id1.
                                                sql = " ;DELETE FROM Z_Temp_PrinterMaster WHERE BranchId=@BranchId";
                                                SqlCmd2.CommandText = sql;
                                                SqlCmd2.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("PrinterMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { SqlCon2.Close(); }
                                        }
                                    }

                                    // Marking needs id1 to reach the rows read, which is 1 here.
                                    // When it falls short, the row stays at ServerUpdate1=0 and is
                                    // retried.
                                    if (id1 >= SqlDs.Tables[0].Rows.Count)
                                    {
                                        // Local marking block on the database the row was read
                                        // from.
                                        using (SqlConnection SqlCon2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand SqlCmd2 = new SqlCommand("", SqlCon2))
                                            {
                                                try
                                                {
                                                    SqlCon2.Open();
                                                    SqlCmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    SqlCmd2.CommandText = "DELETE FROM Z_Temp_PrinterMaster WHERE BranchId=@BranchId";
                                                    SqlCmd2.ExecuteNonQuery();
                                                    // Stages the in-memory row locally for the join. A
                                                    // failure is logged as code 3 and nothing gets
                                                    // marked.
                                                    using (SqlBulkCopy objbulk = new SqlBulkCopy(SqlCon2))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_PrinterMaster";
                                                            objbulk.WriteToServer(SqlDs.Tables[0]);
                                                        }
                                                        catch (Exception ex1) { cn.write_Log("PrinterMaster", "3", "***Error Found******" + ex1.ToString() + "******Error Found***"); }
                                                        finally { objbulk.Close(); }
                                                    }
                                                    SqlCmd2.CommandTimeout = 60000;
                                                    // Flags local rows matching the staged Id and
                                                    // BranchId with ServerUpdate1=1, then clears the
                                                    // branch's local staging rows in one batch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM PrinterMaster d1 INNER JOIN Z_Temp_PrinterMaster d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_PrinterMaster WHERE BranchId=@BranchId";
                                                    SqlCmd2.CommandText = sql;
                                                    SqlCmd2.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("PrinterMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { SqlCon2.Close(); }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Restores the timer after a normal run.
                tmrPrinterMaster.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("PrinterMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrPrinterMaster.Enabled = true; }
        }

        #endregion

        #region Purchase
        /// <summary>
        /// Loads strPurchase1 from the first cell of the first result set of Set_XMLdata1_TypeIUD
        /// 'Purchase', and strPurchase2 from the first cell of the second set, in the same way as
        /// the other _Get methods. There is no catch, so errors pass to the caller.
        /// </summary>
        private void tmrPurchase_Get()
        {
            using (SqlConnection SqlCon = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand SqlCmd = new SqlCommand())
                {
                    using (SqlDataAdapter SqlDtA = new SqlDataAdapter())
                    {
                        using (DataSet SqlDs = new DataSet())
                        {
                            string s = "EXEC Set_XMLdata1_TypeIUD 'Purchase'";

                            // Open is unconditional; the check before it only closes a connection
                            // that is already open.
                            if (SqlCon.State == ConnectionState.Open) SqlCon.Close(); SqlCon.Open();
                            SqlCmd.CommandText = s;
                            SqlCmd.Connection = SqlCon;
                            SqlDtA.SelectCommand = SqlCmd;
                            SqlDtA.Fill(SqlDs);
                            SqlCon.Close();
                            // Reads just the first cell of each of the two result sets.
                            if (SqlDs.Tables.Count > 0)
                            {
                                strPurchase1 = SqlDs.Tables[0].Rows[0][0].ToString();
                                strPurchase2 = SqlDs.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
