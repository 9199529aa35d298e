/*
 * Sends Banquet_TransactionLog rows of the current branch, one per timer tick, from the
 * getConnection database to the getConnectionServerUpload database. tmrBanquet_TransactionLog_Get
 * loads a column list and a SET clause into two class fields that the tick handler concatenates
 * into its SQL, so it must run before any tick. A tick stages the lowest-LogId row still at
 * ServerUpdate1=0 in Z_Temp_Banquet_TransactionLog on the target and merges it by LogId and
 * BranchId. If the merge affected at least as many rows as were read, the tick stages the row on
 * the source as well and sets ServerUpdate1=1 there.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Web.Mail;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region tmrBanquet_TransactionLog
        /// <summary>
        /// Calls Set_XMLdata1_TypeIUD with Banquet_TransactionLog and saves the first cell of
        /// result set 0 as the column list and the first cell of result set 1 as the UPDATE's SET
        /// clause.
        /// </summary>
        private void tmrBanquet_TransactionLog_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter objAdap = new SqlDataAdapter())
                    {
                        using (DataSet objDs = new DataSet())
                        {

                            string strCommand = "EXEC Set_XMLdata1_TypeIUD 'Banquet_TransactionLog'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            cmd.CommandText = strCommand;
                            cmd.Connection = con;
                            objAdap.SelectCommand = cmd;
                            // Fill creates a DataTable for each result set in returned order, so
                            // the two indexes line up with the two fields.
                            objAdap.Fill(objDs);
                            con.Close();
                            // Without any result set, the previously stored fields stay unchanged.
                            if (objDs.Tables.Count > 0)
                            {

                                strBanquet_TransactionLog1 = objDs.Tables[0].Rows[0][0].ToString();
                                strBanquet_TransactionLog2 = objDs.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each pass performs a target upsert and then a source flag. Failures are logged under
        /// Banquet_TransactionLog with a site number from 1 to 5, and the outer catch keeps them
        /// from leaving the handler.
        /// </summary>
        private void tmrBanquet_TransactionLog_Tick(object sender, EventArgs e)
        {

            try
            {
                // Disables the timer so no second pass runs while this one uses the staging table;
                // both exit paths enable it again.
                this.tmrBanquet_TransactionLog.Enabled = false;
                // Totals the rows affected by the target UPDATE and INSERT; the total is compared
                // with the rows read before the source row is flagged.
                int intCount = 0;

                string strCheckQuery = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter objAdap = new SqlDataAdapter())
                        {
                            using (DataSet objDs = new DataSet())
                            {
                                // TOP 1 with ORDER BY LogId takes the pending row with the lowest
                                // LogId, so rows are sent in LogId order, one per tick. The column
                                // list from Get shapes objDs.Tables[0].
                                strCheckQuery = "SELECT TOP 1 "+ strBanquet_TransactionLog1 + " FROM Banquet_TransactionLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY LogId";

                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                cmd.CommandText = strCheckQuery; cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                objAdap.SelectCommand = cmd;
                                objAdap.Fill(objDs);
                                con.Close();
                                // If no row is pending, nothing is copied and the timer is
                                // re-enabled.
                                if (objDs.Tables.Count > 0 && objDs.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection conLive = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdLive = new SqlCommand("", conLive))
                                        {
                                            try
                                            {
                                                conLive.Open();
                                                cmdLive.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes this branch's staging rows on the target
                                                // first, so rows stranded by a pass that failed
                                                // before its closing DELETE are not merged.
                                                cmdLive.CommandText = "DELETE FROM Z_Temp_Banquet_TransactionLog WHERE BranchId=@BranchId";
                                                cmdLive.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conLive))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is given in seconds. A failed copy
                                                        // is just logged as site 1; the merge then sees no
                                                        // staged row and intCount remains 0.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_Banquet_TransactionLog";
                                                        // Since no column mappings are set, columns reach
                                                        // the staging table by position.
                                                        bulkCopy.WriteToServer(objDs.Tables[0]);
                                                    }
                                                    catch (Exception exbc)
                                                    {
                                                        cn.write_Log("Banquet_TransactionLog", "1", "***Error Found******" + exbc.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                // All later statements reuse cmdLive together with
                                                // its @BranchId parameter.
                                                cmdLive.CommandTimeout = 60;
                                                strCheckQuery = "UPDATE d1 SET " + strBanquet_TransactionLog2 + " FROM Banquet_TransactionLog d1 INNER JOIN Z_Temp_Banquet_TransactionLog d2 ON d1.LogId=d2.LogId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdLive.CommandText = strCheckQuery; intCount += cmdLive.ExecuteNonQuery();

                                                // Inserts staged rows with no LogId and BranchId
                                                // match on the target; the branch filter here comes
                                                // after NOT EXISTS but selects the same rows. With
                                                // one staged row, UPDATE 0 plus INSERT 1 gives
                                                // intCount 1.
                                                strCheckQuery = " INSERT INTO Banquet_TransactionLog (" + strBanquet_TransactionLog1 + ")";
                                                strCheckQuery += " SELECT " + strBanquet_TransactionLog1;
                                                strCheckQuery += " FROM Z_Temp_Banquet_TransactionLog tb WHERE NOT EXISTS (SELECT LogId,BranchId FROM Banquet_TransactionLog tbl WHERE tbl.LogId=tb.LogId AND tbl.BranchId=tb.BranchId) AND tb.BranchId=@BranchId";
                                                cmdLive.CommandText = strCheckQuery; intCount += cmdLive.ExecuteNonQuery();

                                                strCheckQuery = " ;DELETE FROM Z_Temp_Banquet_TransactionLog WHERE BranchId=@BranchId"; cmdLive.CommandText = strCheckQuery; cmdLive.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure here is logged as site 2, and intCount
                                                // keeps only earlier counts; for example, it is 0
                                                // when the UPDATE failed.
                                                cn.write_Log("Banquet_TransactionLog", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conLive.Close();
                                            }
                                        }
                                    }
                                    // Continues only if intCount is at least the number of rows
                                    // read. One row with intCount 1 passes; intCount 0 leaves
                                    // ServerUpdate1=0, so the next tick retries the row.
                                    if (!(intCount < objDs.Tables[0].Rows.Count))
                                    {
                                        using (SqlConnection conLive = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdLive = new SqlCommand("", conLive))
                                            {
                                                try
                                                {
                                                    conLive.Open();
                                                    cmdLive.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdLive.CommandText = "DELETE FROM Z_Temp_Banquet_TransactionLog WHERE BranchId=@BranchId";
                                                    cmdLive.ExecuteNonQuery();

                                                    // Copies the same DataTable into the source's
                                                    // Z_Temp_Banquet_TransactionLog so the UPDATE below
                                                    // can reach rows by join.
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conLive))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Banquet_TransactionLog";
                                                            bulkCopy.WriteToServer(objDs.Tables[0]);
                                                        }
                                                        catch (Exception exbc)
                                                        {
                                                            cn.write_Log("Banquet_TransactionLog", "3", "***Error Found******" + exbc.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    // Commands in this phase have 60000 seconds,
                                                    // compared with 60 in the target merge.
                                                    cmdLive.CommandTimeout = 60000;
                                                    // Marks source rows matching a staged row on LogId
                                                    // and BranchId with ServerUpdate1=1, which keeps
                                                    // them out of later SELECTs. The same batch then
                                                    // removes this branch's staging rows.
                                                    strCheckQuery = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_TransactionLog d1 INNER JOIN Z_Temp_Banquet_TransactionLog d2 ON d1.LogId=d2.LogId AND d1.BranchId=d2.BranchId;";
                                                    strCheckQuery += " ;DELETE FROM Z_Temp_Banquet_TransactionLog WHERE BranchId=@BranchId"; cmdLive.CommandText = strCheckQuery; cmdLive.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure here is logged as site 4 and the row
                                                    // stays pending; on the next tick it is resent and
                                                    // updated on the target.
                                                    cn.write_Log("Banquet_TransactionLog", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conLive.Close();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                strCheckQuery = null;

                this.tmrBanquet_TransactionLog.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner handlers, such as one in the source read. It
                // logs them as site 5 and re-enables the timer so later ticks still happen.
                cn.write_Log("Banquet_TransactionLog", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrBanquet_TransactionLog.Enabled = true;
            }
        }
        #endregion
    }
}
