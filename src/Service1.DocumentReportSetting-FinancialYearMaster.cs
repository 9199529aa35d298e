/*
 * Copies pending rows of DocumentReportSetting, Email_MSG, Email_MSG_Log and EmailSettingMaster
 * from the local database to a server database, and loads the SQL fragments that drive the copy,
 * including those for FinancialYearMaster. Each table has a _Get method that runs
 * Set_XMLdata1_TypeIUD with the table name and stores two strings in fields of this partial class:
 * a column list and the text that follows SET in an UPDATE. Each _Tick handler reads the lowest-Id
 * row with ServerUpdate1=0 for the current branch and bulk-copies it into a Z_Temp_ staging table
 * on the upload connection. It then merges the row into the server table with an UPDATE plus an
 * INSERT of missing keys and, if the merge affected at least as many rows as were read, stages the
 * row locally and sets its ServerUpdate1 to 1. A table's _Get must run before its ticks, because
 * the handlers paste those strings into their SQL, and each handler logs failures by stage number
 * and re-enables its timer instead of throwing.
 */
using System;
using System.Data;
using System.Linq;
using System.Timers;
using System.Net.Mail;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web;
using System.ServiceProcess;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
/// <summary>
/// Loads the DocumentReportSetting fragments. The stored procedure must return at least two result
/// sets, each holding its fragment in the first column of the first row. Nothing here catches
/// exceptions, so a query failure, or a missing table or row, propagates to whoever calls this
/// method.
/// </summary>
void tmrDocumentReportSetting_Get()
        {
            // Uses the same local database that tmrDocumentReportSetting_Tick later reads from and
            // marks.
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {

                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strsql = "EXEC Set_XMLdata1_TypeIUD 'DocumentReportSetting'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = strsql;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            // Fill adds one DataTable per result set in the order the procedure
                            // returns them, so index 0 and index 1 below follow that order.
                            da.Fill(ds);
                            con.Close();
                            // Only the existence of the first table is tested; Tables[1] and
                            // Rows[0] in each table must also exist, or the indexing below throws.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list pasted verbatim after SELECT and into the INSERT, so
                                // it must name valid columns of both DocumentReportSetting and
                                // Z_Temp_DocumentReportSetting, in the staging table's column
                                // order.
                                strDocumentReportSetting1 = ds.Tables[0].Rows[0][0].ToString();
                                // Assignment text pasted after "UPDATE d1 SET", where d1 is the
                                // server DocumentReportSetting and d2 is
                                // Z_Temp_DocumentReportSetting, so its expressions can refer to
                                // either alias.
                                strDocumentReportSetting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends at most one pending DocumentReportSetting row per tick, in two phases. Phase one
        /// merges the row into the server table. Phase two sets ServerUpdate1 to 1 on the local
        /// row, but only if phase one's row count shows that the merge applied it. Each stage
        /// catches and logs its own errors with a code from 1 to 5, so a failure stops only that
        /// stage and leaves the row for a later tick.
        /// </summary>
        void tmrDocumentReportSetting_Tick(Object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off first keeps it from raising another tick while this one is
                // still working with two databases. Both the normal end of the try and the outer
                // catch turn it back on.
                tmrDocumentReportSetting.Enabled = false;
                // Running total of rows affected by the server UPDATE and INSERT. It is compared
                // against the number of rows read to decide whether the local row may be marked as
                // sent.
                int count = 0;
                string strsql = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {

                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY Id picks the oldest unsent row for this
                                // branch. If strDocumentReportSetting1 is null or empty, the text
                                // becomes "SELECT TOP 1  FROM", which is invalid SQL; Fill then
                                // throws and the outer catch logs it as code 5.
                                strsql = "SELECT TOP 1 " + strDocumentReportSetting1 + " FROM DocumentReportSetting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                // BranchId travels as a parameter; only the column list is
                                // concatenated into the command text.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.CommandText = strsql;
                                cmd.Connection = con;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                // Releases the local connection before the server work starts; the
                                // row read stays in ds for both phases.
                                con.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    // With no pending row the tick does nothing except re-enable
                                    // the timer.
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Phase one runs on the connection string from
                                        // cn.getConnectionServerUpload(), not the local one the
                                        // row was read from.
                                        using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    // Added once and reused by every later command text
                                                    // assigned to cmd1, because changing CommandText
                                                    // leaves the Parameters collection in place.
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's staging rows first, so the
                                                    // UPDATE and INSERT below act only on the row copied
                                                    // next and not on leftovers from an earlier tick
                                                    // that stopped partway.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_DocumentReportSetting WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            // Both BulkCopyTimeout and CommandTimeout are
                                                            // measured in seconds.
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_DocumentReportSetting";
                                                            // No ColumnMappings are set, so SqlBulkCopy matches
                                                            // columns by position. The order of
                                                            // strDocumentReportSetting1 must therefore line up
                                                            // with the column order of
                                                            // Z_Temp_DocumentReportSetting.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A copy failure is logged as code 1 and the merge
                                                            // still runs. If nothing reached the staging table,
                                                            // both statements below affect 0 rows, count stays 0
                                                            // and the row is not marked, so a later tick retries
                                                            // it.
                                                            cn.write_Log("DocumentReportSetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    // The server merge gets 60 seconds, much less than
                                                    // the local marking step below.
                                                    cmd1.CommandTimeout = 60;
                                                    // Refreshes the server row that already has the
                                                    // staged Id and BranchId. It affects 1 row in that
                                                    // case and 0 when the row is new to the server.
                                                    strsql = "UPDATE d1 SET " + strDocumentReportSetting2 + " FROM DocumentReportSetting d1 INNER JOIN Z_Temp_DocumentReportSetting d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strsql;
                                                    count = count + cmd1.ExecuteNonQuery();

                                                    // Inserts the staged row only when the server has no
                                                    // row with the same Id and BranchId. It therefore
                                                    // skips exactly the keys the UPDATE above matched,
                                                    // so for one staged row count normally ends at 1
                                                    // whichever statement applies it.
                                                    strsql = " INSERT INTO DocumentReportSetting (" + strDocumentReportSetting1 + ")";
                                                    strsql = strsql + " SELECT " + strDocumentReportSetting1;
                                                    strsql = strsql + " FROM Z_Temp_DocumentReportSetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM DocumentReportSetting tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strsql;
                                                    count = count + cmd1.ExecuteNonQuery();

                                                    // After a successful merge, leaves the server
                                                    // staging table holding no rows for this branch.
                                                    strsql = " ;DELETE FROM Z_Temp_DocumentReportSetting WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strsql;
                                                    cmd1.ExecuteNonQuery();

                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 2 covers failures while opening the
                                                    // connection, in the clearing DELETE, the UPDATE or
                                                    // the INSERT. count keeps whatever the statements
                                                    // that finished had already added.
                                                    cn.write_Log("DocumentReportSetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con1.Close();
                                                }
                                            }
                                        }

                                        // Worked case with one row read: if the server already had
                                        // the row, the UPDATE adds 1 and the INSERT 0; if not, the
                                        // UPDATE adds 0 and the INSERT 1. Either way count is 1, 1
                                        // >= 1 holds and the row is marked. If the merge failed
                                        // before either statement counted, 0 >= 1 is false and the
                                        // row keeps ServerUpdate1=0.
                                        if (count >= ds.Tables[0].Rows.Count)
                                        {
                                            // Phase two goes back to the local database, the
                                            // source of the row, and stages the row again in the
                                            // local Z_Temp_DocumentReportSetting to identify what
                                            // to mark.
                                            using (SqlConnection con1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", con1))
                                                {
                                                    try
                                                    {
                                                        con1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_DocumentReportSetting WHERE BranchId=@BranchId";
                                                        // Same clear-then-copy sequence as on the server, so
                                                        // the join below sees only the row just sent.
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con1))
                                                        {
                                                            try
                                                            {
                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_DocumentReportSetting";
                                                                bulkCopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Logged as code 3. If the copy failed, the UPDATE
                                                                // below finds no staged row to join and nothing is
                                                                // marked.
                                                                cn.write_Log("DocumentReportSetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }

                                                        // The local marking gets 60000 seconds, far longer
                                                        // than the 60 seconds given to the server merge.
                                                        cmd1.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on the local row whose Id and
                                                        // BranchId match the staged row, which removes it
                                                        // from the next tick's SELECT. The DELETE in the
                                                        // same batch then clears this branch's staging rows,
                                                        // using the @BranchId added above.
                                                        strsql = "UPDATE d1 SET ServerUpdate1=1 FROM DocumentReportSetting d1 INNER JOIN Z_Temp_DocumentReportSetting d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                                        strsql = strsql + " ;DELETE FROM Z_Temp_DocumentReportSetting WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strsql;
                                                        cmd1.ExecuteNonQuery();

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 4. The server already has the row but it
                                                        // stays unsent locally, so a later tick sends it
                                                        // again; the UPDATE path then refreshes it rather
                                                        // than inserting a second copy.
                                                        cn.write_Log("DocumentReportSetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        con1.Close();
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
                // Reached after inner failures as well, because the inner catches log without
                // rethrowing.
                tmrDocumentReportSetting.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 catches anything outside the inner blocks, such as a failure reading the
                // local row. The timer is still re-enabled, so syncing resumes on the next
                // interval.
                cn.write_Log("DocumentReportSetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrDocumentReportSetting.Enabled = true;
            }
        }



        /// <summary>
        /// Loads strEmail_MSG1 and strEmail_MSG2 from the two result sets that Set_XMLdata1_TypeIUD
        /// returns for 'Email_MSG'. tmrEmail_MSG_Tick builds its SQL from them, so this must run
        /// before that handler can send anything.
        /// </summary>
        void tmrEmail_MSG_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {

                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strsql = "EXEC Set_XMLdata1_TypeIUD 'Email_MSG'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = strsql;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();
                            // Only the table count is checked; a second table and a first row in
                            // each are also needed, or an exception reaches the caller.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list used in the SELECT, the INSERT's column list and the
                                // INSERT's SELECT for Email_MSG.
                                strEmail_MSG1 = ds.Tables[0].Rows[0][0].ToString();
                                // Text placed after SET in the server UPDATE, with d1 as Email_MSG
                                // and d2 as Z_Temp_Email_MSG.
                                strEmail_MSG2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves the oldest unsent Email_MSG row of this branch to the server and marks it locally.
        /// It uses the same two phases, count check and log codes 1 to 5 as the
        /// DocumentReportSetting handler.
        /// </summary>
        void tmrEmail_MSG_Tick(Object sender, EventArgs e)
        {
            try
            {
                // Stays off for the whole tick and is switched back on both at the end of the try
                // and in its catch.
                tmrEmail_MSG.Enabled = false;
                int count = 0;
                string strsql = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {

                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Reads one row per tick, so a backlog of n unsent rows needs at
                                // least n ticks to clear.
                                strsql = "SELECT TOP 1 " + strEmail_MSG1 + " FROM Email_MSG WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.CommandText = strsql;
                                cmd.Connection = con;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // The merge targets the server through the upload
                                        // connection string.
                                        using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Email_MSG WHERE BranchId=@BranchId";
                                                    // Starts from an empty set of this branch's rows in
                                                    // the server staging table.
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Email_MSG";
                                                            // Columns are copied by position, so the order of
                                                            // strEmail_MSG1 must match the column order of
                                                            // Z_Temp_Email_MSG.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // On a copy failure the merge below finds no staged
                                                            // row for this branch, leaves count at 0 and the row
                                                            // unmarked.
                                                            cn.write_Log("Email_MSG", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60;
                                                    strsql = "UPDATE d1 SET " + strEmail_MSG2 + " FROM Email_MSG d1 INNER JOIN Z_Temp_Email_MSG d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strsql;
                                                    // Adds 1 when the server already holds a row with
                                                    // the same Id and BranchId.
                                                    count = count + cmd1.ExecuteNonQuery();

                                                    strsql = " INSERT INTO Email_MSG (" + strEmail_MSG1 + ")";
                                                    strsql = strsql + " SELECT " + strEmail_MSG1;
                                                    strsql = strsql + " FROM Z_Temp_Email_MSG tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM Email_MSG tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strsql;
                                                    // Adds 1 only when it did not, since NOT EXISTS
                                                    // skips the keys the UPDATE matched.
                                                    count = count + cmd1.ExecuteNonQuery();

                                                    strsql = " ;DELETE FROM Z_Temp_Email_MSG WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strsql;
                                                    // Leaves no staging rows for this branch on the
                                                    // server once the merge succeeds.
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    cn.write_Log("Email_MSG", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con1.Close();
                                                }
                                            }
                                        }

                                        // With one row read, count 0 means the merge did not apply
                                        // it, so marking is skipped and the row is sent again on a
                                        // later tick.
                                        if (count >= ds.Tables[0].Rows.Count)
                                        {
                                            // Marking runs against the local database, where the
                                            // row came from.
                                            using (SqlConnection con1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", con1))
                                                {
                                                    try
                                                    {
                                                        con1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_Email_MSG WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con1))
                                                        {
                                                            try
                                                            {
                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_Email_MSG";
                                                                // Restages the same DataTable locally so the UPDATE
                                                                // below can join on it.
                                                                bulkCopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("Email_MSG", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;
                                                        // Marks as sent every local Email_MSG row that joins
                                                        // to the staging table on Id and BranchId, then
                                                        // empties this branch's staging rows in the same
                                                        // batch.
                                                        strsql = "UPDATE d1 SET ServerUpdate1=1 FROM Email_MSG d1 INNER JOIN Z_Temp_Email_MSG d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                                        strsql = strsql + " ;DELETE FROM Z_Temp_Email_MSG WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strsql;
                                                        cmd1.ExecuteNonQuery();

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 4: the server holds the row but it is still
                                                        // unsent locally, so it is merged again later; the
                                                        // UPDATE path absorbs the repeat.
                                                        cn.write_Log("Email_MSG", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        con1.Close();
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
                tmrEmail_MSG.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 covers failures outside the inner blocks; the timer is re-enabled either
                // way.
                cn.write_Log("Email_MSG", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrEmail_MSG.Enabled = true;
            }
        }



        /// <summary>
        /// Loads strEmail_MSG_Log1 and strEmail_MSG_Log2 from the 'Email_MSG_Log' result sets of
        /// Set_XMLdata1_TypeIUD. tmrEmail_MSG_Log_Tick depends on both, and any failure here
        /// propagates to the caller.
        /// </summary>
        void tmrEmail_MSG_Log_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {

                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strsql = "EXEC Set_XMLdata1_TypeIUD 'Email_MSG_Log'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = strsql;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Column list shared by the SELECT that reads the pending row and
                                // by the server INSERT.
                                strEmail_MSG_Log1 = ds.Tables[0].Rows[0][0].ToString();
                                // Assignments placed after SET d1, where d1 is the server
                                // Email_MSG_Log and d2 is its staging copy.
                                strEmail_MSG_Log2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends one pending Email_MSG_Log row per tick to the server and marks it locally once the
        /// merge row count covers the rows read. Stage failures are logged under codes 1 to 5 with
        /// the table name as the log key.
        /// </summary>
        void tmrEmail_MSG_Log_Tick(Object sender, EventArgs e)
        {
            try
            {
                tmrEmail_MSG_Log.Enabled = false;
                int count = 0;
                string strsql = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {

                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The oldest unsent row for the current branch, by Id; nothing
                                // else is read in this tick.
                                strsql = "SELECT TOP 1 " + strEmail_MSG_Log1 + " FROM Email_MSG_Log WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.CommandText = strsql;
                                cmd.Connection = con;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Phase one: stage and merge on the server through the
                                        // upload connection string.
                                        using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears stale staging rows for this branch so only
                                                    // the row about to be copied is merged.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Email_MSG_Log WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Email_MSG_Log";
                                                            // Positional copy: Z_Temp_Email_MSG_Log must have
                                                            // its columns in the same order as
                                                            // strEmail_MSG_Log1.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("Email_MSG_Log", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60;
                                                    strsql = "UPDATE d1 SET " + strEmail_MSG_Log2 + " FROM Email_MSG_Log d1 INNER JOIN Z_Temp_Email_MSG_Log d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strsql;
                                                    // Counts 1 for a row the server already had under
                                                    // this Id and BranchId, 0 otherwise.
                                                    count = count + cmd1.ExecuteNonQuery();

                                                    strsql = " INSERT INTO Email_MSG_Log (" + strEmail_MSG_Log1 + ")";
                                                    strsql = strsql + " SELECT " + strEmail_MSG_Log1;
                                                    strsql = strsql + " FROM Z_Temp_Email_MSG_Log tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM Email_MSG_Log tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strsql;
                                                    // Counts 1 for a row the server lacked; together
                                                    // with the UPDATE, one staged row normally yields
                                                    // count 1.
                                                    count = count + cmd1.ExecuteNonQuery();

                                                    strsql = " ;DELETE FROM Z_Temp_Email_MSG_Log WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strsql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 2; any increments already made to count are
                                                    // kept and still decide the check below.
                                                    cn.write_Log("Email_MSG_Log", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con1.Close();
                                                }
                                            }
                                        }

                                        // For example, if the UPDATE added 1 and the INSERT then
                                        // failed, count is 1, 1 >= 1 holds and the row is marked.
                                        if (count >= ds.Tables[0].Rows.Count)
                                        {
                                            // Phase two: stage the row in the local database and
                                            // mark it there.
                                            using (SqlConnection con1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", con1))
                                                {
                                                    try
                                                    {
                                                        con1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_Email_MSG_Log WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con1))
                                                        {
                                                            try
                                                            {
                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_Email_MSG_Log";
                                                                bulkCopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("Email_MSG_Log", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;
                                                        // Flags the matched local row as sent and clears
                                                        // this branch's local staging rows in one batch.
                                                        strsql = "UPDATE d1 SET ServerUpdate1=1 FROM Email_MSG_Log d1 INNER JOIN Z_Temp_Email_MSG_Log d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                                        strsql = strsql + " ;DELETE FROM Z_Temp_Email_MSG_Log WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strsql;
                                                        cmd1.ExecuteNonQuery();

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 4: marking failed, so the row is picked up
                                                        // again by a later tick.
                                                        cn.write_Log("Email_MSG_Log", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        con1.Close();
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
                tmrEmail_MSG_Log.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5; reached for errors outside the inner try blocks, after which ticking
                // continues.
                cn.write_Log("Email_MSG_Log", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrEmail_MSG_Log.Enabled = true;
            }
        }



        /// <summary>
        /// Loads strEmailSettingMaster1 and strEmailSettingMaster2 from the 'EmailSettingMaster'
        /// result sets of Set_XMLdata1_TypeIUD for use by tmrEmailSettingMaster_Tick. The procedure
        /// has to return two tables with a row each.
        /// </summary>
        void tmrEmailSettingMaster_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {

                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strsql = "EXEC Set_XMLdata1_TypeIUD 'EmailSettingMaster'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = strsql;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Column list; the staging joins use ID and BranchId, so the list
                                // must carry both for the staged row to be found.
                                strEmailSettingMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                // Assignment text following SET in the server UPDATE over
                                // EmailSettingMaster d1 and Z_Temp_EmailSettingMaster d2.
                                strEmailSettingMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same one-row, two-phase upload as the other handlers, applied to EmailSettingMaster. Its
        /// SELECT ordering, its joins and its NOT EXISTS test use the key column ID.
        /// </summary>
        void tmrEmailSettingMaster_Tick(Object sender, EventArgs e)
        {
            try
            {
                tmrEmailSettingMaster.Enabled = false;
                int count = 0;
                string strsql = "";
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {

                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the lowest ID among this branch's unsent rows.
                                strsql = "SELECT TOP 1 " + strEmailSettingMaster1 + " FROM EmailSettingMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.CommandText = strsql;
                                cmd.Connection = con;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                con.Close();
                                if (ds.Tables.Count > 0)
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        // Merges on the server reached through the upload
                                        // connection string.
                                        using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Empties this branch's server staging rows before
                                                    // copying.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_EmailSettingMaster WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_EmailSettingMaster";
                                                            // Columns are matched by position against
                                                            // Z_Temp_EmailSettingMaster.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 1; the merge then sees no staged row, so
                                                            // count stays 0 and nothing is marked.
                                                            cn.write_Log("EmailSettingMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    cmd1.CommandTimeout = 60;
                                                    // Updates a server row that matches on ID and
                                                    // BranchId, adding 1 to count when it exists.
                                                    strsql = "UPDATE d1 SET " + strEmailSettingMaster2 + " FROM EmailSettingMaster d1 INNER JOIN Z_Temp_EmailSettingMaster d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                    cmd1.CommandText = strsql;
                                                    count = count + cmd1.ExecuteNonQuery();

                                                    strsql = " INSERT INTO EmailSettingMaster (" + strEmailSettingMaster1 + ")";
                                                    strsql = strsql + " SELECT " + strEmailSettingMaster1;
                                                    // Inserts only keys the server lacks, adding 1 in
                                                    // the case where the UPDATE added 0.
                                                    strsql = strsql + " FROM Z_Temp_EmailSettingMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM EmailSettingMaster tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                    cmd1.CommandText = strsql;
                                                    count = count + cmd1.ExecuteNonQuery();

                                                    strsql = " ;DELETE FROM Z_Temp_EmailSettingMaster WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strsql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 2; the row stays unsent unless count already
                                                    // reached the rows read.
                                                    cn.write_Log("EmailSettingMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    con1.Close();
                                                }
                                            }
                                        }

                                        // One row read and count 1 from either statement lets the
                                        // row be marked; count 0 leaves it for a later tick.
                                        if (count >= ds.Tables[0].Rows.Count)
                                        {
                                            // Marking works on the local database through
                                            // cn.getConnection().
                                            using (SqlConnection con1 = new SqlConnection(cn.getConnection()))
                                            {
                                                using (SqlCommand cmd1 = new SqlCommand("", con1))
                                                {
                                                    try
                                                    {
                                                        con1.Open();
                                                        cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                        cmd1.CommandText = "DELETE FROM Z_Temp_EmailSettingMaster WHERE BranchId=@BranchId";
                                                        cmd1.ExecuteNonQuery();

                                                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con1))
                                                        {
                                                            try
                                                            {
                                                                bulkCopy.BulkCopyTimeout = 60000;
                                                                bulkCopy.DestinationTableName = "Z_Temp_EmailSettingMaster";
                                                                bulkCopy.WriteToServer(ds.Tables[0]);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                cn.write_Log("EmailSettingMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                            }
                                                            finally
                                                            {
                                                                bulkCopy.Close();
                                                            }
                                                        }

                                                        cmd1.CommandTimeout = 60000;
                                                        // Sets ServerUpdate1=1 on the local row matching the
                                                        // staged ID and BranchId, then clears this branch's
                                                        // staging rows.
                                                        strsql = "UPDATE d1 SET ServerUpdate1=1 FROM EmailSettingMaster d1 INNER JOIN Z_Temp_EmailSettingMaster d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                        strsql = strsql + " ;DELETE FROM Z_Temp_EmailSettingMaster WHERE BranchId=@BranchId";
                                                        cmd1.CommandText = strsql;
                                                        cmd1.ExecuteNonQuery();

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 4: the row remains unsent locally and is
                                                        // merged again later without a duplicate on the
                                                        // server.
                                                        cn.write_Log("EmailSettingMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        con1.Close();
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
                tmrEmailSettingMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 for failures outside the inner blocks; the timer restarts regardless.
                cn.write_Log("EmailSettingMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrEmailSettingMaster.Enabled = true;
            }
        }



        /// <summary>
        /// Loads strFinancialYearMaster1 and strFinancialYearMaster2 from the two result sets that
        /// Set_XMLdata1_TypeIUD returns for 'FinancialYearMaster', in the same way as the other
        /// loaders. Exceptions go to the caller.
        /// </summary>
        void tmrFinancialYearMaster_Get()
        {
            using (SqlConnection con = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {

                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strsql = "EXEC Set_XMLdata1_TypeIUD 'FinancialYearMaster'";
                            if (con.State == ConnectionState.Open) con.Close();
                            con.Open();
                            cmd.CommandText = strsql;
                            cmd.Connection = con;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            con.Close();
                            // The second table and the first row of each are also required; only
                            // the table count is tested.
                            if (ds.Tables.Count > 0)
                            {
                                // First result set: the FinancialYearMaster column list.
                                strFinancialYearMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                // Second result set: the SET assignment text for
                                // FinancialYearMaster.
                                strFinancialYearMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
    }
}
