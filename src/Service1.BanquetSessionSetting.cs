/*
 * Moves BanquetSessionSetting rows of the current branch, one per timer tick, from the
 * getConnection database to the getConnectionServerUpload database. tmrBanquetSessionSetting_Get
 * fills two class fields, a column list and a SET clause, which the tick handler builds into its
 * SELECT, INSERT and UPDATE, so Get must run before the first tick. A tick reads the lowest-sid
 * row still at ServerUpdate1=0 and merges it into the target through Z_Temp_BanquetSessionSetting.
 * Only when the merge affected at least as many rows as were read does the tick mark the source
 * row with ServerUpdate1=1 through a second staging pass.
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
        #region tmrBanquetSessionSetting
        /// <summary>
        /// Calls Set_XMLdata1_TypeIUD with this table's name. The first cell of result set 0
        /// becomes strBanquetSessionSetting1, the column list, and the first cell of result set 1
        /// becomes strBanquetSessionSetting2, the UPDATE's SET clause.
        /// </summary>
        private void tmrBanquetSessionSetting_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter objAdap = new SqlDataAdapter())
                    {
                        using (DataSet objDs = new DataSet())
                        {

                            string strCommand = "EXEC Set_XMLdata1_TypeIUD 'BanquetSessionSetting'";
                            if (con.State == ConnectionState.Open) { con.Close(); }
                            con.Open();
                            cmd.CommandText = strCommand;
                            cmd.Connection = con;
                            objAdap.SelectCommand = cmd;
                            // Fill adds one DataTable per result set in the order the procedure
                            // returns them, which is why index 0 and index 1 map to the two
                            // fields.
                            objAdap.Fill(objDs);
                            con.Close();
                            // When the procedure returns no result set, the fields are left as
                            // they were.
                            if (objDs.Tables.Count > 0)
                            {

                                strBanquetSessionSetting1 = objDs.Tables[0].Rows[0][0].ToString();
                                strBanquetSessionSetting2 = objDs.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each pass runs a target upsert followed by a source flag. Every failure is logged under
        /// BanquetSessionSetting with a site number from 1 to 5, and the outer catch stops errors
        /// from leaving the handler.
        /// </summary>
        private void tmrBanquetSessionSetting_Tick(object sender, EventArgs e)
        {

            try
            {
                // Turning the timer off here keeps a second pass from overlapping this one on the
                // shared staging table; it is turned back on at both exits.
                this.tmrBanquetSessionSetting.Enabled = false;
                // Holds the affected-row total of the target UPDATE and INSERT, which is compared
                // with the rows read before flagging.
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
                                // ORDER BY sid with TOP 1 picks the pending row with the lowest
                                // sid, so rows go over one per tick in sid order. The Get column
                                // list shapes objDs.Tables[0].
                                strCheckQuery = "SELECT TOP 1 "+ strBanquetSessionSetting1 + " FROM BanquetSessionSetting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY sid";

                                if (con.State == ConnectionState.Open) { con.Close(); }
                                con.Open();
                                cmd.CommandText = strCheckQuery; cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                objAdap.SelectCommand = cmd;
                                objAdap.Fill(objDs);
                                con.Close();
                                // If nothing is pending, both phases are skipped and only the
                                // timer is re-enabled.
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
                                                // Empties this branch's staging rows on the target
                                                // before copying, so leftovers from an interrupted
                                                // pass are not merged again.
                                                cmdLive.CommandText = "DELETE FROM Z_Temp_BanquetSessionSetting WHERE BranchId=@BranchId";
                                                cmdLive.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conLive))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout counts seconds. A copy failure is
                                                        // logged as site 1 and the pass goes on, so the
                                                        // merge finds no staged row and intCount ends at 0.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_BanquetSessionSetting";
                                                        // No column mappings are set, so columns line up
                                                        // with the staging table by position.
                                                        bulkCopy.WriteToServer(objDs.Tables[0]);
                                                    }
                                                    catch (Exception exbc)
                                                    {
                                                        cn.write_Log("BanquetSessionSetting", "1", "***Error Found******" + exbc.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                // The same cmdLive, with its @BranchId parameter,
                                                // runs each remaining statement of this phase.
                                                cmdLive.CommandTimeout = 60;
                                                strCheckQuery = "UPDATE d1 SET " + strBanquetSessionSetting2 + " FROM BanquetSessionSetting d1 INNER JOIN Z_Temp_BanquetSessionSetting d2 ON d1.sid=d2.sid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdLive.CommandText = strCheckQuery; intCount += cmdLive.ExecuteNonQuery();

                                                // Adds staged rows whose sid and BranchId pair is
                                                // not on the target yet. With one staged row, one of
                                                // UPDATE and INSERT hits it; for example, UPDATE 1
                                                // plus INSERT 0 gives intCount 1.
                                                strCheckQuery = " INSERT INTO BanquetSessionSetting (" + strBanquetSessionSetting1 + ")";
                                                strCheckQuery += " SELECT " + strBanquetSessionSetting1;
                                                strCheckQuery += " FROM Z_Temp_BanquetSessionSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT sid,BranchId FROM BanquetSessionSetting tbl WHERE tbl.sid=tb.sid AND tbl.BranchId=tb.BranchId)";
                                                cmdLive.CommandText = strCheckQuery; intCount += cmdLive.ExecuteNonQuery();

                                                strCheckQuery = " ;DELETE FROM Z_Temp_BanquetSessionSetting WHERE BranchId=@BranchId"; cmdLive.CommandText = strCheckQuery; cmdLive.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure here is logged as site 2; intCount holds
                                                // only the counts gathered before it, such as 0 when
                                                // the UPDATE itself threw.
                                                cn.write_Log("BanquetSessionSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conLive.Close();
                                            }
                                        }
                                    }
                                    // Requires intCount to be at least the number of rows read.
                                    // With one row read, a count of 1 passes and a count of 0
                                    // skips the flag, leaving ServerUpdate1=0 so the row is
                                    // retried next tick.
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
                                                    cmdLive.CommandText = "DELETE FROM Z_Temp_BanquetSessionSetting WHERE BranchId=@BranchId";
                                                    cmdLive.ExecuteNonQuery();

                                                    // Stages the same DataTable in the source's
                                                    // Z_Temp_BanquetSessionSetting so that the flagging
                                                    // UPDATE can join on it.
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conLive))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_BanquetSessionSetting";
                                                            bulkCopy.WriteToServer(objDs.Tables[0]);
                                                        }
                                                        catch (Exception exbc)
                                                        {
                                                            cn.write_Log("BanquetSessionSetting", "3", "***Error Found******" + exbc.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    // Commands in this phase get 60000 seconds, compared
                                                    // with 60 in the target merge.
                                                    cmdLive.CommandTimeout = 60000;
                                                    // Marks every source row that matches a staged row
                                                    // on sid and BranchId with ServerUpdate1=1, which
                                                    // takes it out of the tick's SELECT. The same batch
                                                    // then deletes this branch's staging rows.
                                                    strCheckQuery = "UPDATE d1 SET ServerUpdate1=1 FROM BanquetSessionSetting d1 INNER JOIN Z_Temp_BanquetSessionSetting d2 ON d1.sid=d2.sid AND d1.BranchId=d2.BranchId;";
                                                    strCheckQuery += " ;DELETE FROM Z_Temp_BanquetSessionSetting WHERE BranchId=@BranchId"; cmdLive.CommandText = strCheckQuery; cmdLive.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure here is logged as site 4 and the row
                                                    // remains pending; the next tick resends it, and the
                                                    // target then takes the UPDATE path.
                                                    cn.write_Log("BanquetSessionSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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

                this.tmrBanquetSessionSetting.Enabled = true;
            }
            catch (Exception ex)
            {
                // Covers failures outside the inner handlers, such as one in the source read. It
                // logs them as site 5 and switches the timer back on so later ticks still run.
                cn.write_Log("BanquetSessionSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrBanquetSessionSetting.Enabled = true;
            }
        }
        #endregion
    }
}
