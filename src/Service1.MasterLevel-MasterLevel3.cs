/*
 * Copies pending rows of the MasterLevel tables from the local database to an upload server, one
 * row per timer tick, and then flags each sent row locally. The *_Get methods run the
 * Set_XMLdata1_TypeIUD procedure for one table and store two SQL text fragments in fields: a
 * column list and the assignments for an UPDATE SET clause. Each *_Tick handler works in three
 * stages. It reads the first row with ServerUpdate1=0 for PageBase.BranchId, then merges that row
 * into the server table through a Z_Temp_ staging table, then, if enough rows were affected,
 * stages the row locally and sets ServerUpdate1=1. A tick needs its two fragment fields filled
 * before it runs, because they are pasted straight into the query text. Each tick turns its own
 * timer off while it works, turns it back on at the end, and logs failures through cn.write_Log
 * with a numeric stage code.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Data.SqlClient;
using System.Data;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Handles one tick for the MasterLevel table. It sends at most one pending row to the
        /// upload server and, when the server reports enough affected rows, marks that row as sent
        /// locally. If any step fails, the error is logged and the row keeps ServerUpdate1=0, so
        /// the lowest pending CommonId is picked again on a later tick.
        /// </summary>
        private void tmrMasterLevel_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops further ticks while this pass runs, so two passes cannot stage and flag
                // rows at the same time. Both the normal end and the outer catch switch the timer
                // back on.
                tmrMasterLevel.Enabled = false;
                // Running total of the rows that the server UPDATE and INSERT report as affected.
                // This total alone decides whether the local row is flagged as sent in the third
                // stage.
                int i = 0;
                string strQuery = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // strMasterLevel1 is pasted in as the column list. TOP 1 with
                                // ORDER BY CommonId takes the lowest pending CommonId for this
                                // branch, so one row moves per tick. For example, pending
                                // CommonIds 7 and 9 send row 7 now and row 9 on the next tick,
                                // once 7 is flagged.
                                strQuery = "SELECT TOP 1 " + strMasterLevel1 + " FROM MasterLevel WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY CommonId";
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                if (conn.State == ConnectionState.Open) conn.Close();
                                conn.Open();
                                cmd.CommandText = strQuery;
                                cmd.Connection = conn;
                                da.SelectCommand = cmd;
                                // Fill copies the result into ds, so the local connection can
                                // close before the upload server is contacted. ds.Tables[0] is
                                // then reused by both later stages.
                                da.Fill(ds);
                                conn.Close();
                                // With no pending row, all server work is skipped and control goes
                                // straight to re-enabling the timer.
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Second stage, on the upload server connection. The row
                                        // passes through the staging table Z_Temp_MasterLevel so
                                        // that it can be merged with set-based UPDATE and INSERT
                                        // statements.
                                        using (SqlConnection cont = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdt = new SqlCommand("", cont))
                                            {
                                                try
                                                {
                                                    cont.Open();
                                                    // The parameter is added once and stays on cmdt.
                                                    // Every later CommandText on this command that names
                                                    // @BranchId therefore gets the same value.
                                                    cmdt.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears the staging rows left for this branch, so
                                                    // the join below sees only the row copied now.
                                                    // Staging rows of other branches are not touched.
                                                    cmdt.CommandText = "DELETE FROM Z_Temp_MasterLevel WHERE BranchId=@BranchId";
                                                    cmdt.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cont))
                                                    {
                                                        try
                                                        {

                                                            // BulkCopyTimeout is in seconds, so 60000 allows
                                                            // roughly 16.7 hours.
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_MasterLevel";
                                                            // Without column mappings, SqlBulkCopy matches
                                                            // DataTable columns to the destination by position.
                                                            // The column order produced by strMasterLevel1
                                                            // therefore has to line up with the layout of
                                                            // Z_Temp_MasterLevel.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failed copy is logged with code 1 and not
                                                            // rethrown, so the UPDATE and INSERT below still
                                                            // run. With nothing staged they affect 0 rows, i
                                                            // stays 0, and the row is not flagged.
                                                            cn.write_Log("MasterLevel", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // CommandTimeout is in seconds and applies to the
                                                    // UPDATE, INSERT and DELETE that follow on cmdt.
                                                    cmdt.CommandTimeout = 60;
                                                    // strMasterLevel2 supplies the SET assignments. The
                                                    // join on CommonId and BranchId limits the update to
                                                    // server rows that already exist for the staged row,
                                                    // and its row count is the first part of i.
                                                    strQuery = "UPDATE d1 SET " + strMasterLevel2 + " FROM MasterLevel d1 INNER JOIN Z_Temp_MasterLevel d2 ON d1.CommonId=d2.CommonId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdt.CommandText = strQuery;
                                                    i += cmdt.ExecuteNonQuery();


                                                    // Inserts only staged rows that have no server row
                                                    // with the same CommonId and BranchId, so a row the
                                                    // UPDATE matched is not counted again. For example,
                                                    // a row already on the server gives UPDATE 1, INSERT
                                                    // 0, i = 1; a new row gives UPDATE 0, INSERT 1, i =
                                                    // 1.
                                                    strQuery = " INSERT INTO MasterLevel (" + strMasterLevel1 + ")";
                                                    strQuery += " SELECT " + strMasterLevel1;

                                                    strQuery += " FROM Z_Temp_MasterLevel tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT CommonId,BranchId FROM MasterLevel tbl WHERE tbl.CommonId=tb.CommonId AND tbl.BranchId=tb.BranchId)";
                                                    cmdt.CommandText = strQuery;
                                                    i += cmdt.ExecuteNonQuery();

                                                    // Empties this branch's staging rows on the server
                                                    // once the merge is done. Its row count is not added
                                                    // to i.
                                                    strQuery = " ;DELETE FROM Z_Temp_MasterLevel WHERE BranchId=@BranchId";
                                                    cmdt.CommandText = strQuery;
                                                    cmdt.ExecuteNonQuery();

                                                }
                                                catch (Exception ex)
                                                {
                                                    // Any failure in the server stage is logged with
                                                    // code 2. i keeps whatever was counted before the
                                                    // failure, and the check below tests that value.
                                                    cn.write_Log("MasterLevel", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cont.Close();
                                                }
                                            }
                                        }
                                        // The third stage runs only when the server reported at
                                        // least as many affected rows as were read. With TOP 1
                                        // this means i >= 1, so a row that the server neither
                                        // updated nor inserted stays at ServerUpdate1=0.
                                        if (i >= ds.Tables[0].Rows.Count)
                                        {
                                            // Goes back to the local database, not the upload
                                            // server, and uses a local Z_Temp_MasterLevel table
                                            // the same way to identify the rows to flag.
                                            using (SqlConnection cont = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdt = new SqlCommand("", cont))
                                                {
                                                    try
                                                    {
                                                        cont.Open();
                                                        cmdt.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        // Clears this branch's local staging rows, so the
                                                        // flag update joins only with the row sent in this
                                                        // tick.
                                                        cmdt.CommandText = "DELETE FROM Z_Temp_MasterLevel WHERE BranchId=@BranchId";
                                                        cmdt.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cont))
                                                        {
                                                            try
                                                            {

                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_MasterLevel";
                                                                // Copies the same in-memory row that was sent to the
                                                                // server, so the join below matches exactly the row
                                                                // read at the start of the tick.
                                                                bulkCopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Logged with code 3. The flagging batch below still
                                                                // runs; with no staged row it flags nothing, and the
                                                                // row is sent again on a later tick.
                                                                cn.write_Log("MasterLevel", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }
                                                        // 60000 seconds, the same span as the bulk copy
                                                        // timeout.
                                                        cmdt.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on each MasterLevel row that
                                                        // matches a staged row by CommonId and BranchId. The
                                                        // DELETE is appended to the same text, so both
                                                        // statements run as one batch in a single round
                                                        // trip.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM MasterLevel d1 INNER JOIN Z_Temp_MasterLevel d2 ON d1.CommonId=d2.CommonId AND d1.BranchId=d2.BranchId;";

                                                        strQuery += " ;DELETE FROM Z_Temp_MasterLevel WHERE BranchId=@BranchId";
                                                        cmdt.CommandText = strQuery;
                                                        cmdt.ExecuteNonQuery();

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged with code 4. If the flag was not set, the
                                                        // row stays pending and is uploaded again, and the
                                                        // server stage takes a repeat through its UPDATE
                                                        // path because the row now exists there.
                                                        cn.write_Log("MasterLevel", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cont.Close();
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
                strQuery = null;

                // Re-enabled only after all stages have finished, so the next interval is counted
                // from the end of this pass.
                tmrMasterLevel.Enabled = true;
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner stages, such as the local SELECT or opening a
                // connection. It logs them with code 5 and turns the timer back on so polling
                // continues.
                cn.write_Log("MasterLevel", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMasterLevel.Enabled = true;
            }
        }

        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'MasterLevel0' and keeps the first cell of its first two
        /// result sets. strMasterLevel01 becomes the column list for the SELECT and INSERT in
        /// tmrMasterLevel0_Tick, and strMasterLevel02 becomes the SET clause of its UPDATE. There
        /// is no try/catch here, so errors reach the caller.
        /// </summary>
        void tmrMasterLevel0_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is a fixed literal, so the command carries no
                            // parameters.
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'MasterLevel0'";

                            if (conn.State == ConnectionState.Open) conn.Close();
                            conn.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = conn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            conn.Close();

                            // Only the table count is checked here, yet the second result set is
                            // read too. Both result sets must exist and hold at least one row, or
                            // the indexing below throws.
                            if (ds.Tables.Count > 0)
                            {
                                strMasterLevel01 = ds.Tables[0].Rows[0][0].ToString();
                                strMasterLevel02 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same three stages as tmrMasterLevel_Tick, applied to MasterLevel0, its staging table
        /// Z_Temp_MasterLevel0 and the fragments strMasterLevel01 and strMasterLevel02. Log entries
        /// carry 'MasterLevel0' with the same stage codes 1 to 5.
        /// </summary>
        private void tmrMasterLevel0_Tick(object sender, EventArgs e)
        {
            try
            {
                // Keeps this timer from starting another pass until the current one finishes.
                tmrMasterLevel0.Enabled = false;
                int i = 0;
                string strQuery = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the pending MasterLevel0 row with the lowest CommonId for
                                // this branch, using the column list loaded by
                                // tmrMasterLevel0_Get.
                                strQuery = "SELECT TOP 1 " + strMasterLevel01 + " FROM MasterLevel0 WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY CommonId";
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                if (conn.State == ConnectionState.Open) conn.Close();
                                conn.Open();
                                cmd.CommandText = strQuery;
                                cmd.Connection = conn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                conn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // When no row is pending, no upload server connection is
                                    // opened on this tick.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection cont = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdt = new SqlCommand("", cont))
                                            {
                                                try
                                                {
                                                    cont.Open();
                                                    // @BranchId stays bound to cmdt for the DELETE,
                                                    // UPDATE, INSERT and final DELETE below.
                                                    cmdt.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdt.CommandText = "DELETE FROM Z_Temp_MasterLevel0 WHERE BranchId=@BranchId";
                                                    cmdt.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cont))
                                                    {
                                                        try
                                                        {

                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_MasterLevel0";
                                                            // Columns map by position here as well, so the
                                                            // column order of strMasterLevel01 has to match
                                                            // Z_Temp_MasterLevel0.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Logged as stage 1. The merge still runs against
                                                            // whatever this branch has staged.
                                                            cn.write_Log("MasterLevel0", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmdt.CommandTimeout = 60;
                                                    // Updates existing server rows matched by CommonId
                                                    // and BranchId, and adds the affected count to i.
                                                    strQuery = "UPDATE d1 SET " + strMasterLevel02 + " FROM MasterLevel0 d1 INNER JOIN Z_Temp_MasterLevel0 d2 ON d1.CommonId=d2.CommonId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdt.CommandText = strQuery;
                                                    i += cmdt.ExecuteNonQuery();


                                                    // NOT EXISTS keeps this INSERT away from rows the
                                                    // UPDATE already matched, so a staged row is counted
                                                    // by one of the two statements and never by both.
                                                    strQuery = " INSERT INTO MasterLevel0 (" + strMasterLevel01 + ")";
                                                    strQuery += " SELECT " + strMasterLevel01;
                                                    strQuery += " FROM Z_Temp_MasterLevel0 tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT CommonId,BranchId FROM MasterLevel0 tbl WHERE tbl.CommonId=tb.CommonId AND tbl.BranchId=tb.BranchId)";
                                                    cmdt.CommandText = strQuery;
                                                    i += cmdt.ExecuteNonQuery();

                                                    // Clears this branch's server staging rows after the
                                                    // merge.
                                                    strQuery = " ;DELETE FROM Z_Temp_MasterLevel0 WHERE BranchId=@BranchId";
                                                    cmdt.CommandText = strQuery;
                                                    cmdt.ExecuteNonQuery();

                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage 2 failures are logged here, and the
                                                    // connection is still closed in the finally block.
                                                    cn.write_Log("MasterLevel0", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cont.Close();
                                                }
                                            }
                                        }
                                        // Flags the row locally only if i reached the number of
                                        // rows read, which is 1 here.
                                        if (i >= ds.Tables[0].Rows.Count)
                                        {
                                            // The flagging stage runs against the local database
                                            // through its own Z_Temp_MasterLevel0 table.
                                            using (SqlConnection cont = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdt = new SqlCommand("", cont))
                                                {
                                                    try
                                                    {
                                                        cont.Open();
                                                        cmdt.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmdt.CommandText = "DELETE FROM Z_Temp_MasterLevel0 WHERE BranchId=@BranchId";
                                                        cmdt.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cont))
                                                        {
                                                            try
                                                            {

                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_MasterLevel0";
                                                                // Restages the same row from ds, so the join below
                                                                // targets exactly the row that was uploaded.
                                                                bulkCopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("MasterLevel0", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }
                                                        // Timeout of 60000 seconds for the combined
                                                        // flag-and-clear batch.
                                                        cmdt.CommandTimeout = 60000;

                                                        // Marks the matched local MasterLevel0 rows as sent,
                                                        // then clears this branch's local staging rows in
                                                        // the same batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM MasterLevel0 d1 INNER JOIN Z_Temp_MasterLevel0 d2 ON d1.CommonId=d2.CommonId AND d1.BranchId=d2.BranchId;";


                                                        strQuery += " ;DELETE FROM Z_Temp_MasterLevel0 WHERE BranchId=@BranchId";
                                                        cmdt.CommandText = strQuery;
                                                        cmdt.ExecuteNonQuery();

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage 4 failure leaves the row pending, and it is
                                                        // sent again on a later tick.
                                                        cn.write_Log("MasterLevel0", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cont.Close();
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
                strQuery = null;

                // Polling resumes only after the whole pass has finished.
                tmrMasterLevel0.Enabled = true;
            }
            catch (Exception ex)
            {
                // Outer failures are logged as stage 5, and the timer is still turned back on.
                cn.write_Log("MasterLevel0", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMasterLevel0.Enabled = true;
            }
        }

        /// <summary>
        /// Loads strMasterLevel11 and strMasterLevel12 for tmrMasterLevel1_Tick from the
        /// 'MasterLevel1' result of Set_XMLdata1_TypeIUD, in the same way as tmrMasterLevel0_Get.
        /// </summary>
        void tmrMasterLevel1_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'MasterLevel1'";

                            if (conn.State == ConnectionState.Open) conn.Close();
                            conn.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = conn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            conn.Close();

                            // Both result sets are indexed, so each must return at least one row
                            // whenever any table comes back.
                            if (ds.Tables.Count > 0)
                            {
                                strMasterLevel11 = ds.Tables[0].Rows[0][0].ToString();
                                strMasterLevel12 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same flow for MasterLevel1, using Z_Temp_MasterLevel1, strMasterLevel11 and
        /// strMasterLevel12, with log entries tagged 'MasterLevel1'.
        /// </summary>
        private void tmrMasterLevel1_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled first so that overlapping ticks cannot stage the same branch at once.
                tmrMasterLevel1.Enabled = false;
                int i = 0;
                string strQuery = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest pending CommonId for this branch is taken, one row
                                // per tick.
                                strQuery = "SELECT TOP 1 " + strMasterLevel11 + " FROM MasterLevel1 WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY CommonId";
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);


                                if (conn.State == ConnectionState.Open) conn.Close();
                                conn.Open();
                                cmd.CommandText = strQuery;
                                cmd.Connection = conn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                conn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // No pending row means nothing to send, and control falls
                                    // through to re-enabling the timer.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection cont = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdt = new SqlCommand("", cont))
                                            {
                                                try
                                                {
                                                    cont.Open();
                                                    // The single parameter serves every statement issued
                                                    // on cmdt in this stage.
                                                    cmdt.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdt.CommandText = "DELETE FROM Z_Temp_MasterLevel1 WHERE BranchId=@BranchId";
                                                    cmdt.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cont))
                                                    {
                                                        try
                                                        {

                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_MasterLevel1";
                                                            // Position-based copy: the column order of
                                                            // strMasterLevel11 must match Z_Temp_MasterLevel1.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Copy errors are logged as stage 1 without stopping
                                                            // the merge statements.
                                                            cn.write_Log("MasterLevel1", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmdt.CommandTimeout = 60;
                                                    // strMasterLevel12 provides the SET assignments for
                                                    // the matched server row, and the affected count
                                                    // goes into i.
                                                    strQuery = "UPDATE d1 SET " + strMasterLevel12 + " FROM MasterLevel1 d1 INNER JOIN Z_Temp_MasterLevel1 d2 ON d1.CommonId=d2.CommonId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdt.CommandText = strQuery;
                                                    i += cmdt.ExecuteNonQuery();


                                                    // Only rows missing on the server are inserted, and
                                                    // each one adds to i.
                                                    strQuery = " INSERT INTO MasterLevel1 (" + strMasterLevel11 + ")";
                                                    strQuery += " SELECT " + strMasterLevel11;

                                                    strQuery += " FROM Z_Temp_MasterLevel1 tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT CommonId,BranchId FROM MasterLevel1 tbl WHERE tbl.CommonId=tb.CommonId AND tbl.BranchId=tb.BranchId)";
                                                    cmdt.CommandText = strQuery;
                                                    i += cmdt.ExecuteNonQuery();

                                                    // Leaves no staging rows for this branch on the
                                                    // server.
                                                    strQuery = " ;DELETE FROM Z_Temp_MasterLevel1 WHERE BranchId=@BranchId";
                                                    cmdt.CommandText = strQuery;
                                                    cmdt.ExecuteNonQuery();

                                                }
                                                catch (Exception ex)
                                                {
                                                    // Merge errors are logged as stage 2. The check
                                                    // below then decides from the partial count in i.
                                                    cn.write_Log("MasterLevel1", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cont.Close();
                                                }
                                            }
                                        }
                                        // Requires the server to have reported at least one
                                        // affected row per row read before flagging.
                                        if (i >= ds.Tables[0].Rows.Count)
                                        {
                                            // Local flagging stage, mirroring the server staging
                                            // steps on the local Z_Temp_MasterLevel1.
                                            using (SqlConnection cont = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdt = new SqlCommand("", cont))
                                                {
                                                    try
                                                    {
                                                        cont.Open();
                                                        cmdt.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmdt.CommandText = "DELETE FROM Z_Temp_MasterLevel1 WHERE BranchId=@BranchId";
                                                        cmdt.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cont))
                                                        {
                                                            try
                                                            {

                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_MasterLevel1";
                                                                // Stages the same in-memory row locally.
                                                                bulkCopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Local copy errors are logged as stage 3, and the
                                                                // flag update then finds no staged row to match.
                                                                cn.write_Log("MasterLevel1", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }
                                                        // 60000 seconds for the flag-and-clear batch.
                                                        cmdt.CommandTimeout = 60000;

                                                        // Flags matched MasterLevel1 rows with
                                                        // ServerUpdate1=1, and the appended DELETE clears
                                                        // local staging in the same round trip.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM MasterLevel1 d1 INNER JOIN Z_Temp_MasterLevel1 d2 ON d1.CommonId=d2.CommonId AND d1.BranchId=d2.BranchId;";

                                                        strQuery += " ;DELETE FROM Z_Temp_MasterLevel1 WHERE BranchId=@BranchId";
                                                        cmdt.CommandText = strQuery;
                                                        cmdt.ExecuteNonQuery();

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage 4 errors leave the row unflagged, so it is
                                                        // retried on a later tick.
                                                        cn.write_Log("MasterLevel1", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cont.Close();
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
                strQuery = null;

                // Turns the timer back on after a completed pass.
                tmrMasterLevel1.Enabled = true;
            }
            catch (Exception ex)
            {
                // Logs outer failures as stage 5 and resumes polling.
                cn.write_Log("MasterLevel1", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMasterLevel1.Enabled = true;
            }
        }

        /// <summary>
        /// Loads strMasterLevel21 and strMasterLevel22 for tmrMasterLevel2_Tick from the
        /// 'MasterLevel2' result of Set_XMLdata1_TypeIUD.
        /// </summary>
        void tmrMasterLevel2_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'MasterLevel2'";

                            if (conn.State == ConnectionState.Open) conn.Close();
                            conn.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = conn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            conn.Close();

                            // The same precondition applies: both result sets need at least one
                            // row.
                            if (ds.Tables.Count > 0)
                            {
                                strMasterLevel21 = ds.Tables[0].Rows[0][0].ToString();
                                strMasterLevel22 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same three-stage upload for MasterLevel2, except that this table's rows are keyed by
        /// CommonId1 and BranchId. The ordering, both joins and the NOT EXISTS test all use
        /// CommonId1.
        /// </summary>
        private void tmrMasterLevel2_Tick(object sender, EventArgs e)
        {
            try
            {
                // Holds off further ticks of this timer during the pass.
                tmrMasterLevel2.Enabled = false;
                int i = 0;
                string strQuery = "";
                using (SqlConnection conn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the pending row with the lowest CommonId1 for this branch.
                                strQuery = "SELECT TOP 1 " + strMasterLevel21 + " FROM MasterLevel2 WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY CommonId1";
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);

                                if (conn.State == ConnectionState.Open) conn.Close();
                                conn.Open();
                                cmd.CommandText = strQuery;
                                cmd.Connection = conn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                conn.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // Server work happens only when a pending row was found.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        using (SqlConnection cont = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmdt = new SqlCommand("", cont))
                                            {
                                                try
                                                {
                                                    cont.Open();
                                                    // One binding of @BranchId covers all the statements
                                                    // below.
                                                    cmdt.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdt.CommandText = "DELETE FROM Z_Temp_MasterLevel2 WHERE BranchId=@BranchId";
                                                    cmdt.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cont))
                                                    {
                                                        try
                                                        {

                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_MasterLevel2";
                                                            // Positional copy: the column order of
                                                            // strMasterLevel21 has to fit Z_Temp_MasterLevel2.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Copy failures are logged as stage 1, and the merge
                                                            // continues.
                                                            cn.write_Log("MasterLevel2", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmdt.CommandTimeout = 60;
                                                    // Matches the staged row to the server row on
                                                    // CommonId1 and BranchId, applies the
                                                    // strMasterLevel22 assignments, and counts into i.
                                                    strQuery = "UPDATE d1 SET " + strMasterLevel22 + " FROM MasterLevel2 d1 INNER JOIN Z_Temp_MasterLevel2 d2 ON d1.CommonId1=d2.CommonId1 AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmdt.CommandText = strQuery;
                                                    i += cmdt.ExecuteNonQuery();


                                                    strQuery = " INSERT INTO MasterLevel2 (" + strMasterLevel21 + ")";
                                                    strQuery += " SELECT " + strMasterLevel21;

                                                    // Inserts staged rows whose CommonId1 and BranchId
                                                    // pair is absent on the server, adding to i.
                                                    strQuery += " FROM Z_Temp_MasterLevel2 tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT CommonId1,BranchId FROM MasterLevel2 tbl WHERE tbl.CommonId1=tb.CommonId1 AND tbl.BranchId=tb.BranchId)";
                                                    cmdt.CommandText = strQuery;
                                                    i += cmdt.ExecuteNonQuery();

                                                    // Clears server staging for this branch.
                                                    strQuery = " ;DELETE FROM Z_Temp_MasterLevel2 WHERE BranchId=@BranchId";
                                                    cmdt.CommandText = strQuery;
                                                    cmdt.ExecuteNonQuery();

                                                }
                                                catch (Exception ex)
                                                {
                                                    // Stage 2 failures are logged, and i may stay 0,
                                                    // which skips flagging.
                                                    cn.write_Log("MasterLevel2", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cont.Close();
                                                }
                                            }
                                        }
                                        // With one row read, flagging needs i >= 1.
                                        if (i >= ds.Tables[0].Rows.Count)
                                        {
                                            // Local flagging stage using Z_Temp_MasterLevel2.
                                            using (SqlConnection cont = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmdt = new SqlCommand("", cont))
                                                {
                                                    try
                                                    {
                                                        cont.Open();
                                                        cmdt.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmdt.CommandText = "DELETE FROM Z_Temp_MasterLevel2 WHERE BranchId=@BranchId";
                                                        cmdt.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)cont))
                                                        {
                                                            try
                                                            {

                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_MasterLevel2";
                                                                // Restages the uploaded row locally, so the join
                                                                // picks exactly that CommonId1.
                                                                bulkCopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Stage 3 failures mean nothing is staged, so
                                                                // nothing is flagged.
                                                                cn.write_Log("MasterLevel2", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }
                                                        // 60000 seconds for the final batch.
                                                        cmdt.CommandTimeout = 60000;

                                                        // Flags the local row matched on CommonId1 and
                                                        // BranchId, then clears local staging for the branch
                                                        // in the same batch.
                                                        strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM MasterLevel2 d1 INNER JOIN Z_Temp_MasterLevel2 d2 ON d1.CommonId1=d2.CommonId1 AND d1.BranchId=d2.BranchId;";

                                                        strQuery += " ;DELETE FROM Z_Temp_MasterLevel2 WHERE BranchId=@BranchId";
                                                        cmdt.CommandText = strQuery;
                                                        cmdt.ExecuteNonQuery();

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Stage 4 errors leave the row pending for a later
                                                        // retry.
                                                        cn.write_Log("MasterLevel2", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        cont.Close();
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
                strQuery = null;

                // Re-enables the timer once the pass completes.
                tmrMasterLevel2.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage 5 covers the local read and other outer failures, and the timer is still
                // re-enabled.
                cn.write_Log("MasterLevel2", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrMasterLevel2.Enabled = true;
            }
        }

        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'MasterLevel3' and stores the first cell of its first
        /// result set in strMasterLevel31 and of its second in strMasterLevel32. These are the same
        /// column-list and SET-clause fragments that the other _Get methods load.
        /// </summary>
        void tmrMasterLevel3_Get()
        {
            using (SqlConnection conn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "EXEC Set_XMLdata1_TypeIUD 'MasterLevel3'";

                            if (conn.State == ConnectionState.Open) conn.Close();
                            conn.Open();
                            cmd.CommandText = strQuery;
                            cmd.Connection = conn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            conn.Close();

                            // Both result sets are read whenever any table comes back, so each
                            // must hold at least one row.
                            if (ds.Tables.Count > 0)
                            {
                                strMasterLevel31 = ds.Tables[0].Rows[0][0].ToString();
                                strMasterLevel32 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
    }
}
