/*
 * Uploads the branch's pending WorkExcelSheet rows from the local database to the upload server,
 * then flags them as uploaded locally, one timer tick at a time. Each tick reads the lowest-WorkId
 * row still marked ServerUpdate1=0 and bulk-copies it into the server's Z_Temp_WorkExcelSheet
 * staging table. It then updates matching server rows, inserts missing ones and counts the rows
 * affected. Only when that count reaches the number of rows read does a second pass stage the same
 * rows locally and set ServerUpdate1=1 on the local matches. Otherwise the row stays pending and
 * is retried on a later tick.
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
        /***** Work Excel Sheet ******/
        /// <summary>
        /// Handles the Tick event of the tmrWorkExcelSheet control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void tmrWorkExcelSheet_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabling the timer first keeps a slow upload from overlapping with the next
                // tick; every exit path below turns it back on.
                tmrWorkExcelSheet.Enabled = false;
                // Sum of rows updated plus rows inserted on the server; it is compared with the
                // rows read to decide whether the local rows may be flagged.
                int i = 0;
                string strsql = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter sda = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY WorkId means each tick moves at most one
                                // row, oldest first; strWorkExcelSheet1 is the column list reused
                                // for the server INSERT, so the staged columns line up.
                                strsql = "SELECT TOP 1 " + strWorkExcelSheet1 + " FROM WorkExcelSheet WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY WorkId";
                                if (con.State == ConnectionState.Open) { con.Close(); }

                                con.Open(); cmd.CommandText = strsql; cmd.Connection = con;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // Closes the local connection before the server work so it is not
                                // held open during the upload.
                                sda.SelectCommand = cmd; sda.Fill(ds); con.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // With no pending row nothing else runs and the timer is
                                    // simply re-enabled.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {

                                        using (SqlConnection conServer = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdServer = new SqlCommand("", conServer))
                                            {
                                                try
                                                {
                                                    conServer.Open();
                                                    // The same @BranchId parameter serves every command
                                                    // text assigned to cmdServer below.
                                                    cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clearing this branch's staging rows first keeps
                                                    // leftovers from an earlier failed tick out of the
                                                    // update and insert.
                                                    cmdServer.CommandText = "DELETE FROM Z_Temp_WorkExcelSheet WHERE BranchId=@BranchId";
                                                    cmdServer.ExecuteNonQuery();

                                                    using (SqlBulkCopy sbc = new SqlBulkCopy(conServer))
                                                    {
                                                        try
                                                        {
                                                            // BulkCopyTimeout is in seconds. With no column
                                                            // mappings, SqlBulkCopy maps by column ordinal, so
                                                            // the staging table's columns must follow the order
                                                            // of strWorkExcelSheet1.
                                                            sbc.BulkCopyTimeout = 60000;
                                                            sbc.DestinationTableName = "Z_Temp_WorkExcelSheet";
                                                            sbc.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failed bulk copy is logged and not rethrown; the
                                                            // staging table was just cleared, so the update and
                                                            // insert below affect zero rows, i stays 0 and the
                                                            // local row is not flagged.
                                                            cn.write_Log("WorkExcelSheet", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            sbc.Close();
                                                        }

                                                    }
                                                    cmdServer.CommandTimeout = 60;

                                                    // Updates server rows that already hold the same
                                                    // WorkId and BranchId, using the SET assignments in
                                                    // strWorkExcelSheet2.
                                                    strsql = "UPDATE d1 SET " + strWorkExcelSheet2 + " FROM WorkExcelSheet d1 INNER JOIN Z_Temp_WorkExcelSheet d2 ON d1.WorkId=d2.WorkId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdServer.CommandText = strsql;
                                                    i += cmdServer.ExecuteNonQuery();
                                                    strsql = " INSERT INTO WorkExcelSheet (" + strWorkExcelSheet1 + ")";
                                                    strsql += " SELECT " + strWorkExcelSheet1;
                                                    // NOT EXISTS inserts only staged rows missing on the
                                                    // server, so a row counts once, either as updated or
                                                    // as inserted; for one row read, i ends at 1 on
                                                    // success.
                                                    strsql += " FROM Z_Temp_WorkExcelSheet tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT WorkId,BranchId FROM WorkExcelSheet tbl WHERE tbl.WorkId=tb.WorkId AND tbl.BranchId=tb.BranchId)";
                                                    cmdServer.CommandText = strsql;
                                                    i += cmdServer.ExecuteNonQuery();
                                                    strsql = " ;DELETE FROM Z_Temp_WorkExcelSheet WHERE BranchId=@BranchId";
                                                    cmdServer.CommandText = strsql;
                                                    // Empties the staging rows again so they do not
                                                    // linger on the server until the next tick.
                                                    cmdServer.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Server errors are logged and swallowed; if one
                                                    // strikes before the update and insert finish, i
                                                    // stays below the row count and flagging is skipped.
                                                    cn.write_Log("WorkExcelSheet", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conServer.Close();
                                                }
                                            }
                                        }

                                        // Equivalent to i >= row count. Example: one row read, the
                                        // update matches it, i = 1 + 0 = 1, so the row is flagged;
                                        // if the server pass failed, i = 0 and the row is read
                                        // again next tick.
                                        if (!(i < ds.Tables[0].Rows.Count))
                                        {
                                            // cn.getConnection() is the local connection the row
                                            // was read from, so this pass stages and flags rows in
                                            // the local database, not on the server.
                                            using (SqlConnection conServer = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdServer = new SqlCommand("", conServer))
                                                {
                                                    try
                                                    {
                                                        conServer.Open();
                                                        cmdServer.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmdServer.CommandText = "DELETE FROM Z_Temp_WorkExcelSheet WHERE BranchId=@BranchId";
                                                        cmdServer.ExecuteNonQuery();

                                                        using (SqlBulkCopy sbc = new SqlBulkCopy(conServer))
                                                        {
                                                            try
                                                            {
                                                                sbc.BulkCopyTimeout = 60000;
                                                                sbc.DestinationTableName = "Z_Temp_WorkExcelSheet";
                                                                sbc.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("WorkExcelSheet", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                sbc.Close();
                                                            }
                                                        }
                                                        cmdServer.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on local rows matching the
                                                        // staged ones, which removes them from the next
                                                        // tick's SELECT.
                                                        strsql = "UPDATE d1 SET ServerUpdate1=1 FROM WorkExcelSheet d1 INNER JOIN Z_Temp_WorkExcelSheet d2 ON d1.WorkId=d2.WorkId AND d1.BranchId=d2.BranchId;";
                                                        strsql += " ;DELETE FROM Z_Temp_WorkExcelSheet WHERE BranchId=@BranchId";
                                                        cmdServer.CommandText = strsql;
                                                        cmdServer.ExecuteNonQuery();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failure here leaves the row unflagged, so it is
                                                        // uploaded again on a later tick; the server-side
                                                        // NOT EXISTS keeps that from inserting a duplicate.
                                                        cn.write_Log("WorkExcelSheet", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        conServer.Close();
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
                strsql = null;
                // Re-enabled here on success and in the catch below on failure, so polling
                // continues after any error.
                tmrWorkExcelSheet.Enabled = true;
            }
            catch (Exception ex)
            {
                // Log codes 1 to 5 tell which stage failed; this outer catch covers the local read
                // and anything outside the inner handlers.
                cn.write_Log("WorkExcelSheet", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrWorkExcelSheet.Enabled = true;
            }
        }

        /// <summary>
        /// Releases the components container only when called from Dispose() rather than a
        /// finalizer, then defers to ServiceBase.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
