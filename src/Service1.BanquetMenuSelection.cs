/*
 * Copies BanquetMenuSelection rows of the current branch from the getConnection database to the
 * getConnectionServerUpload database, one row per timer tick. tmrBanquetMenuSelection_Get must run
 * first, because it stores a column list and a SET clause in two class fields that the tick
 * handler splices into its SQL. Each tick stages the lowest-MId row with ServerUpdate1=0 in
 * Z_Temp_BanquetMenuSelection on the target and merges it there by MId and BranchId. If the merge
 * reports enough affected rows, the tick stages the row again on the source and sets
 * ServerUpdate1=1.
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
        #region tmrBanquetMenuSelection
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for this table and keeps the first cell of its first two
        /// result sets. The first field becomes the column list of the tick's SELECT and INSERT,
        /// and the second becomes the SET clause of its UPDATE.
        /// </summary>
        private void tmrBanquetMenuSelection_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter objAdap = new SqlDataAdapter())
                    {
                        using (DataSet objDs = new DataSet())
                        {

                            string strCommand = "EXEC Set_XMLdata1_TypeIUD 'BanquetMenuSelection'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            cmd.CommandText = strCommand;
                            cmd.Connection = con;
                            objAdap.SelectCommand = cmd;
                            // Fill makes one DataTable per result set, so Tables[0] and Tables[1]
                            // follow the order in which the procedure returns them.
                            objAdap.Fill(objDs);
                            con.Close();
                            // With no result set at all, both fields keep their earlier values.
                            if (objDs.Tables.Count > 0)
                            {

                                strBanquetMenuSelection1 = objDs.Tables[0].Rows[0][0].ToString();
                                strBanquetMenuSelection2 = objDs.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works in two phases: an upsert on the target, then a flag on the source. Errors are
        /// logged under this table's name with a site number from 1 to 5, and the outer catch keeps
        /// them inside the handler.
        /// </summary>
        private void tmrBanquetMenuSelection_Tick(object sender, EventArgs e)
        {

            try
            {
                // Stops ticks while this pass runs, so a second pass cannot stage rows for the
                // same branch at the same time; both exits below turn the timer back on.
                this.tmrBanquetMenuSelection.Enabled = false;
                // Sums the rows affected by the target UPDATE and INSERT; this total decides
                // whether the source row gets flagged.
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
                                // TOP 1 with ORDER BY MId takes the pending row with the smallest
                                // MId, so rows go over in MId order, one per tick. The column list
                                // from Get sets the columns of objDs.Tables[0].
                                strCheckQuery = "SELECT TOP 1 "+ strBanquetMenuSelection1 + " FROM BanquetMenuSelection WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY MId";

                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                cmd.CommandText = strCheckQuery; cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                objAdap.SelectCommand = cmd;
                                objAdap.Fill(objDs);
                                con.Close();
                                // With no pending row, the pass does nothing but re-enable the
                                // timer.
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
                                                // Clears this branch's staging rows on the target
                                                // first, so rows left by a pass that failed before
                                                // its final DELETE don't join into the merge.
                                                cmdLive.CommandText = "DELETE FROM Z_Temp_BanquetMenuSelection WHERE BranchId=@BranchId";
                                                cmdLive.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conLive))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds. A failed copy is
                                                        // only logged as site 1, so the UPDATE and INSERT
                                                        // then find nothing staged and intCount stays 0.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_BanquetMenuSelection";
                                                        // Without column mappings, the DataTable's columns
                                                        // are matched to the staging table by position.
                                                        bulkCopy.WriteToServer(objDs.Tables[0]);
                                                    }
                                                    catch (Exception exbc)
                                                    {
                                                        cn.write_Log("BanquetMenuSelection", "1", "***Error Found******" + exbc.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                // cmdLive is reused, so the @BranchId parameter
                                                // added above applies to every statement that
                                                // follows.
                                                cmdLive.CommandTimeout = 60;
                                                strCheckQuery = "UPDATE d1 SET " + strBanquetMenuSelection2 + " FROM BanquetMenuSelection d1 INNER JOIN Z_Temp_BanquetMenuSelection d2 ON d1.MId=d2.MId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdLive.CommandText = strCheckQuery; intCount += cmdLive.ExecuteNonQuery();

                                                // Inserts staged rows whose MId and BranchId pair is
                                                // missing on the target. For one staged row, either
                                                // the UPDATE or this INSERT matches it; for example,
                                                // UPDATE 0 plus INSERT 1 gives intCount 1.
                                                strCheckQuery = " INSERT INTO BanquetMenuSelection (" + strBanquetMenuSelection1 + ")";
                                                strCheckQuery += " SELECT " + strBanquetMenuSelection1;
                                                strCheckQuery += " FROM Z_Temp_BanquetMenuSelection tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MId,BranchId FROM BanquetMenuSelection tbl WHERE tbl.MId=tb.MId AND tbl.BranchId=tb.BranchId)";
                                                cmdLive.CommandText = strCheckQuery; intCount += cmdLive.ExecuteNonQuery();

                                                strCheckQuery = " ;DELETE FROM Z_Temp_BanquetMenuSelection WHERE BranchId=@BranchId"; cmdLive.CommandText = strCheckQuery; cmdLive.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure here is logged as site 2, and intCount
                                                // keeps only what was counted before it; for
                                                // example, it stays 0 if the UPDATE threw.
                                                cn.write_Log("BanquetMenuSelection", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conLive.Close();
                                            }
                                        }
                                    }
                                    // Flags the row only when the affected rows are at least the
                                    // rows read. One row read and one affected passes; zero
                                    // affected leaves ServerUpdate1=0, and the same row is sent
                                    // again on the next tick.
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
                                                    cmdLive.CommandText = "DELETE FROM Z_Temp_BanquetMenuSelection WHERE BranchId=@BranchId";
                                                    cmdLive.ExecuteNonQuery();

                                                    // The same DataTable is staged in the source's
                                                    // Z_Temp_BanquetMenuSelection so the UPDATE below
                                                    // can find the rows to flag by join.
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conLive))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_BanquetMenuSelection";
                                                            bulkCopy.WriteToServer(objDs.Tables[0]);
                                                        }
                                                        catch (Exception exbc)
                                                        {
                                                            cn.write_Log("BanquetMenuSelection", "3", "***Error Found******" + exbc.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    // This phase allows 60000 seconds per command,
                                                    // compared with 60 for the target merge.
                                                    cmdLive.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on source rows that match a
                                                    // staged row on MId and BranchId, which drops them
                                                    // from the tick's SELECT. The same batch then clears
                                                    // the branch's staging rows.
                                                    strCheckQuery = "UPDATE d1 SET ServerUpdate1=1 FROM BanquetMenuSelection d1 INNER JOIN Z_Temp_BanquetMenuSelection d2 ON d1.MId=d2.MId AND d1.BranchId=d2.BranchId;";
                                                    strCheckQuery += " ;DELETE FROM Z_Temp_BanquetMenuSelection WHERE BranchId=@BranchId"; cmdLive.CommandText = strCheckQuery; cmdLive.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure here is logged as site 4 and the row
                                                    // stays pending, so on the next tick it reaches the
                                                    // target's UPDATE path.
                                                    cn.write_Log("BanquetMenuSelection", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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

                this.tmrBanquetMenuSelection.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner handlers, such as one in the source SELECT.
                // It logs them as site 5 and re-enables the timer so syncing carries on.
                cn.write_Log("BanquetMenuSelection", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrBanquetMenuSelection.Enabled = true;
            }
        }
        #endregion
    }
}
