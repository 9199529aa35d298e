/*
 * Transfers BanquetVendorRate rows for the current branch, one per timer tick, from the
 * getConnection database to the getConnectionServerUpload database. tmrBanquetVendorRate_Get
 * supplies the two SQL fragments the tick handler needs, a column list and a SET clause, and keeps
 * them in class fields, so it has to run first. Each tick takes the lowest-VRId row with
 * ServerUpdate1=0, stages it in Z_Temp_BanquetVendorRate on the target and updates or inserts it
 * by VRId and BranchId. After a merge whose affected count reaches the rows read, the tick stages
 * the row on the source and sets ServerUpdate1=1.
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
        #region tmrBanquetVendorRate
        /// <summary>
        /// Executes Set_XMLdata1_TypeIUD for BanquetVendorRate and stores the first cell of its
        /// first result set as the column list and the first cell of its second as the SET clause
        /// used by the tick's UPDATE.
        /// </summary>
        private void tmrBanquetVendorRate_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter objAdap = new SqlDataAdapter())
                    {
                        using (DataSet objDs = new DataSet())
                        {

                            string strCommand = "EXEC Set_XMLdata1_TypeIUD 'BanquetVendorRate'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            cmd.CommandText = strCommand;
                            cmd.Connection = con;
                            objAdap.SelectCommand = cmd;
                            // Fill creates one DataTable per result set, in the order returned, so
                            // Tables[0] and Tables[1] match the two fields.
                            objAdap.Fill(objDs);
                            con.Close();
                            // If no result set comes back, the fields are not touched.
                            if (objDs.Tables.Count > 0)
                            {

                                strBanquetVendorRate1 = objDs.Tables[0].Rows[0][0].ToString();
                                strBanquetVendorRate2 = objDs.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs an upsert on the target, then a flag on the source. Errors are logged under
        /// BanquetVendorRate with site numbers 1 to 5, and the outer catch keeps them within the
        /// handler.
        /// </summary>
        private void tmrBanquetVendorRate_Tick(object sender, EventArgs e)
        {

            try
            {
                // Switching the timer off stops another pass from starting while this one uses the
                // staging table; the timer is re-enabled on both exit paths.
                this.tmrBanquetVendorRate.Enabled = false;
                // Accumulates the rows affected by the target UPDATE and INSERT; that total gates
                // the source flag.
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
                                // TOP 1 ordered by VRId selects the pending row with the lowest
                                // VRId, so rows leave one per tick in VRId order. The column list
                                // from Get determines the columns of objDs.Tables[0].
                                strCheckQuery = "SELECT TOP 1 "+ strBanquetVendorRate1 + " FROM BanquetVendorRate WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY VRId";

                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                cmd.CommandText = strCheckQuery; cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                objAdap.SelectCommand = cmd;
                                objAdap.Fill(objDs);
                                con.Close();
                                // When no row is pending, both phases are skipped.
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
                                                // Deletes this branch's staging rows on the target
                                                // before the copy, so rows stranded by an earlier
                                                // failed pass don't get merged.
                                                cmdLive.CommandText = "DELETE FROM Z_Temp_BanquetVendorRate WHERE BranchId=@BranchId";
                                                cmdLive.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conLive))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds. If the copy fails
                                                        // it is logged as site 1, the merge then finds no
                                                        // staged row, and intCount stays 0.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_BanquetVendorRate";
                                                        // With no column mappings, the DataTable's columns
                                                        // go to the staging table by position.
                                                        bulkCopy.WriteToServer(objDs.Tables[0]);
                                                    }
                                                    catch (Exception exbc)
                                                    {
                                                        cn.write_Log("BanquetVendorRate", "1", "***Error Found******" + exbc.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                // cmdLive keeps its @BranchId parameter, so each
                                                // following statement can use it.
                                                cmdLive.CommandTimeout = 60;
                                                strCheckQuery = "UPDATE d1 SET " + strBanquetVendorRate2 + " FROM BanquetVendorRate d1 INNER JOIN Z_Temp_BanquetVendorRate d2 ON d1.VRId=d2.VRId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdLive.CommandText = strCheckQuery; intCount += cmdLive.ExecuteNonQuery();

                                                // Inserts staged rows whose VRId and BranchId are
                                                // absent on the target. One staged row is counted by
                                                // either the UPDATE or this INSERT; for example,
                                                // UPDATE 0 plus INSERT 1 gives intCount 1.
                                                strCheckQuery = " INSERT INTO BanquetVendorRate (" + strBanquetVendorRate1 + ")";
                                                strCheckQuery += " SELECT " + strBanquetVendorRate1;
                                                strCheckQuery += " FROM Z_Temp_BanquetVendorRate tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT VRId,BranchId FROM BanquetVendorRate tbl WHERE tbl.VRId=tb.VRId AND tbl.BranchId=tb.BranchId)";
                                                cmdLive.CommandText = strCheckQuery; intCount += cmdLive.ExecuteNonQuery();

                                                strCheckQuery = " ;DELETE FROM Z_Temp_BanquetVendorRate WHERE BranchId=@BranchId"; cmdLive.CommandText = strCheckQuery; cmdLive.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure here is logged as site 2, and intCount
                                                // retains only the counts gathered so far; for
                                                // example, it stays 0 if the UPDATE raised.
                                                cn.write_Log("BanquetVendorRate", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conLive.Close();
                                            }
                                        }
                                    }
                                    // Proceeds only when intCount is no smaller than the row count
                                    // read. With one row, intCount 1 passes and 0 fails, which
                                    // keeps ServerUpdate1=0 so the row is sent again next tick.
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
                                                    cmdLive.CommandText = "DELETE FROM Z_Temp_BanquetVendorRate WHERE BranchId=@BranchId";
                                                    cmdLive.ExecuteNonQuery();

                                                    // Stages the same DataTable into the source's
                                                    // Z_Temp_BanquetVendorRate so the flagging UPDATE
                                                    // can join against it.
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conLive))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_BanquetVendorRate";
                                                            bulkCopy.WriteToServer(objDs.Tables[0]);
                                                        }
                                                        catch (Exception exbc)
                                                        {
                                                            cn.write_Log("BanquetVendorRate", "3", "***Error Found******" + exbc.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    // This phase allows 60000 seconds per command,
                                                    // compared with 60 in the target merge.
                                                    cmdLive.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on source rows that match
                                                    // staged rows on VRId and BranchId, which removes
                                                    // them from the tick's SELECT. The same batch then
                                                    // clears the branch's staging rows.
                                                    strCheckQuery = "UPDATE d1 SET ServerUpdate1=1 FROM BanquetVendorRate d1 INNER JOIN Z_Temp_BanquetVendorRate d2 ON d1.VRId=d2.VRId AND d1.BranchId=d2.BranchId;";
                                                    strCheckQuery += " ;DELETE FROM Z_Temp_BanquetVendorRate WHERE BranchId=@BranchId"; cmdLive.CommandText = strCheckQuery; cmdLive.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged as site 4. The row stays pending, so the
                                                    // next tick resends it and the target's UPDATE path
                                                    // applies it.
                                                    cn.write_Log("BanquetVendorRate", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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

                this.tmrBanquetVendorRate.Enabled = true;
            }
            catch (Exception ex)
            {
                // Handles failures outside the inner handlers, such as one in the source SELECT.
                // It logs them as site 5 and re-enables the timer so syncing continues.
                cn.write_Log("BanquetVendorRate", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrBanquetVendorRate.Enabled = true;
            }
        }
        #endregion
    }
}
