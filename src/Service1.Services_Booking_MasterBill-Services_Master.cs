using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Resources;
using System.ServiceProcess;
using System.Timers;
using System.Web;

using System.Configuration.Install;
using System.Xml.Serialization;
using System.Windows.Forms;


namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        //Services Booking Data service
        private void tmrServices_Booking_MasterBill_Get()
        {
            // Loads the two SQL fragments for Services_Booking_MasterBill that
            // tmrServices_Booking_MasterBill_Tick splices into its statements. Nothing here
            // catches exceptions, so a failure to open the connection or an error from the
            // procedure reaches whoever called this method.
            using (SqlConnection connection = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter())
                    {
                        using (DataSet dt = new DataSet())
                        {
                            // The table name is passed to the procedure as a literal; the first
                            // cell of its first result set and the first cell of its second result
                            // set become the two fields below.
                            string sql = "EXEC Set_XMLdata1_TypeIUD 'Services_Booking_MasterBill'";
                            if (connection.State == ConnectionState.Open) { connection.Close(); }
                            connection.Open();
                            command.CommandText = sql;
                            command.Connection = connection;
                            adapter.SelectCommand = command;
                            // Fill adds one DataTable per result set in the order the procedure
                            // returns them, which is what makes Tables[0] and Tables[1] line up
                            // with the two fragments.
                            adapter.Fill(dt);
                            connection.Close();
                            // Only an empty DataSet is screened out, and in that case both fields
                            // keep their previous values. Reading Tables[1].Rows[0] needs the
                            // procedure to return at least two result sets with a row in each.
                            if (dt.Tables.Count > 0)
                            {
                                // Used by the tick as the column list after SELECT TOP 1 and again
                                // as both the INSERT column list and the SELECT list that feeds
                                // it.
                                strServices_Booking_MasterBill1 = dt.Tables[0].Rows[0][0].ToString();
                                // Placed verbatim after UPDATE d1 SET in the tick, so it has to be
                                // text that is valid there, with d1 as the target row and d2 as
                                // the staged row.
                                strServices_Booking_MasterBill2 = dt.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// One polling round for Services_Booking_MasterBill in three phases: read the lowest-keyed
        /// unsent row at the source, merge it into the target through
        /// Z_Temp_Services_Booking_MasterBill, then set its ServerUpdate1 flag at the source if the
        /// merge affected enough rows. Example: with one pending row that already exists on the
        /// target, the UPDATE returns 1, the INSERT returns 0, i becomes 1, 1 &gt;= 1 holds and the
        /// source row is flagged.
        /// </summary>
        private void tmrServices_Booking_MasterBill_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping the timer before any work means no new tick starts while this round is
                // still running; both exit paths below turn it back on.
                this.tmrServices_Booking_MasterBill.Enabled = false;
                // i sums the rows affected on the target by the UPDATE and the INSERT; it is
                // compared with the number of rows read to decide whether to flag the source row.
                int i = 0; string sql = "";
                using (SqlConnection connection = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand command = new SqlCommand())
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter())
                        {
                            using (DataSet dt = new DataSet())
                            {
                                // TOP 1 with ORDER BY Booking_idBill sends the pending row with
                                // the lowest key first, so a backlog of 5 unsent rows takes 5
                                // ticks to clear, in key order.
                                sql = "SELECT TOP 1 " + strServices_Booking_MasterBill1;
                                // ServerUpdate1=0 is the not-yet-sent marker that the last phase
                                // flips to 1; the branch value comes from PageBase.BranchId
                                // through a parameter.
                                sql += " FROM Services_Booking_MasterBill WHERE ServerUpdate1=0 AND BranchId=@BranchId";
                                sql = sql + " ORDER BY Booking_idBill";
                                if (connection.State == ConnectionState.Open) { connection.Close(); }
                                connection.Open();
                                command.CommandText = sql;
                                command.Connection = connection;
                                command.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adapter.SelectCommand = command;
                                adapter.Fill(dt);
                                connection.Close();
                                // With no pending row the round ends here and the timer is
                                // re-enabled below.
                                if (dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
                                {
                                    // The merge runs on a second connection from
                                    // cn.getConnectionServerUpload(), separate from the one the
                                    // row was read from; the DataTable carries the row across.
                                    using (SqlConnection connectionUP = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand commandUP = new SqlCommand("", connectionUP))
                                        {
                                            try
                                            {
                                                connectionUP.Open();
                                                // This one @BranchId parameter stays attached to
                                                // commandUP and is reused by each statement this
                                                // command runs below.
                                                commandUP.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removing this branch's staging rows before the
                                                // copy means the UPDATE and INSERT, which filter the
                                                // staging table by branch, see only the row just
                                                // read.
                                                commandUP.CommandText = "DELETE FROM Z_Temp_Services_Booking_MasterBill WHERE BranchId=@BranchId"; commandUP.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionUP))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is counted in seconds.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_Services_Booking_MasterBill";
                                                        // No ColumnMappings are set, so SqlBulkCopy maps the
                                                        // DataTable's columns to the staging table by
                                                        // ordinal position; the staging table's column order
                                                        // has to match the order in
                                                        // strServices_Booking_MasterBill1.
                                                        bulkCopy.WriteToServer(dt.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // A copy failure is recorded with stage code 1 and
                                                        // not rethrown, so the merge still runs against an
                                                        // empty staging set for this branch: the UPDATE and
                                                        // INSERT affect 0 rows, i stays 0, 0 >= 1 fails and
                                                        // the row stays unsent for the next tick.
                                                        cn.write_Log("Services_Booking_MasterBill", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                //Update Table
                                                commandUP.CommandTimeout = 60;
                                                // Overwrites target rows whose Booking_idBill and
                                                // BranchId match the staged row, using the SET text
                                                // loaded by the _Get method.
                                                sql = "UPDATE d1 SET " + strServices_Booking_MasterBill2 + " FROM Services_Booking_MasterBill d1 INNER JOIN Z_Temp_Services_Booking_MasterBill d2 ON d1.Booking_idBill=d2.Booking_idBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                commandUP.CommandText = sql;
                                                // The UPDATE's affected-row count is added to i
                                                // before the INSERT runs.
                                                i += commandUP.ExecuteNonQuery();

                                                // Inserts only staged rows whose Booking_idBill and
                                                // BranchId pair is absent from the target. Running
                                                // the UPDATE first matters: if the INSERT came
                                                // first, the UPDATE would also match the new row and
                                                // i would count it twice.
                                                sql = " INSERT INTO Services_Booking_MasterBill (" + strServices_Booking_MasterBill1 + ")";
                                                sql = sql + " SELECT " + strServices_Booking_MasterBill1 + "";
                                                sql += " FROM Z_Temp_Services_Booking_MasterBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Booking_idBill,BranchId FROM Services_Booking_MasterBill tbl WHERE tbl.Booking_idBill=tb.Booking_idBill AND tbl.BranchId=tb.BranchId)";
                                                commandUP.CommandText = sql;
                                                // With one staged row, an existing target row gives
                                                // 1 + 0 and a new one gives 0 + 1, so a completed
                                                // merge leaves i at 1.
                                                i += commandUP.ExecuteNonQuery();

                                                // Clears this branch's staging rows on the target
                                                // once the merge is done.
                                                sql = " ;DELETE FROM Z_Temp_Services_Booking_MasterBill WHERE BranchId=@BranchId";
                                                commandUP.CommandText = sql;
                                                commandUP.ExecuteNonQuery();
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Any failure from opening the connection through
                                                // the final DELETE is recorded with stage code 2; i
                                                // keeps the count reached so far, which stays 0 when
                                                // the failure comes before the UPDATE completes.
                                                cn.write_Log("Services_Booking_MasterBill", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                connectionUP.Close();
                                            }
                                        }
                                    }
                                    //Update Server Uploaded 
                                    if (i >= dt.Tables[0].Rows.Count)
                                    {
                                        // Reached only when i is at least the number of rows read,
                                        // which is 1 with TOP 1. It opens the source connection
                                        // again and stages the same DataTable there so the flag
                                        // update can join on it.
                                        using (SqlConnection connectionUP = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand commandUP = new SqlCommand("", connectionUP))
                                            {
                                                try
                                                {
                                                    connectionUP.Open();
                                                    commandUP.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Same per-branch clearing of the staging table,
                                                    // this time on the source side.
                                                    commandUP.CommandText = "DELETE FROM Z_Temp_Services_Booking_MasterBill WHERE BranchId=@BranchId"; commandUP.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionUP))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Services_Booking_MasterBill";
                                                            // The DataTable from the read is reused unchanged;
                                                            // the join below needs only its Booking_idBill and
                                                            // BranchId values to arrive intact.
                                                            bulkCopy.WriteToServer(dt.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            // Stage code 3; the staging table is then empty for
                                                            // this branch, the UPDATE below matches nothing and
                                                            // the row stays at ServerUpdate1=0, so it is read
                                                            // and merged again on the next tick.
                                                            cn.write_Log("Services_Booking_MasterBill", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    //Update Table
                                                    commandUP.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on every source row that
                                                    // matches a staged row by Booking_idBill and
                                                    // BranchId; the match comes from the join alone.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM Services_Booking_MasterBill d1 INNER JOIN Z_Temp_Services_Booking_MasterBill d2 ON d1.Booking_idBill=d2.Booking_idBill AND d1.BranchId=d2.BranchId;";
                                                    // The DELETE is appended to the same batch, so it
                                                    // runs after the flag update within a single
                                                    // ExecuteNonQuery.
                                                    sql = sql + " ;DELETE FROM Z_Temp_Services_Booking_MasterBill WHERE BranchId=@BranchId";
                                                    commandUP.CommandText = sql;
                                                    commandUP.ExecuteNonQuery();
                                                }
                                                catch (Exception ex2)
                                                {
                                                    // Stage code 4 covers failures opening the source
                                                    // connection, clearing staging, flagging or
                                                    // deleting.
                                                    cn.write_Log("Services_Booking_MasterBill", "4", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connectionUP.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Normal exit: re-enabling lets the next tick pick up the next pending row.
                this.tmrServices_Booking_MasterBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage code 5 catches what the inner handlers do not, such as a failure while
                // reading the pending row from the source.
                cn.write_Log("Services_Booking_MasterBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Polling resumes after an error as well; a row whose flag was not yet set is read
                // again on the next tick.
                this.tmrServices_Booking_MasterBill.Enabled = true;
            }
        }
        //Services Booking Data service

        //Services Booking Data service
        private void tmrServices_Booking_Transaction_Get()
        {
            // Loader for Services_Booking_Transaction, same shape as the MasterBill one: it fills
            // strServices_Booking_Transaction1 and strServices_Booking_Transaction2 and lets
            // exceptions reach its caller.
            using (SqlConnection connection = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter())
                    {
                        using (DataSet dt = new DataSet())
                        {
                            string sql = "EXEC Set_XMLdata1_TypeIUD 'Services_Booking_Transaction'";
                            if (connection.State == ConnectionState.Open) { connection.Close(); }
                            connection.Open();
                            command.CommandText = sql;
                            command.Connection = connection;
                            adapter.SelectCommand = command;
                            adapter.Fill(dt);
                            connection.Close();
                            // A non-empty DataSet is assumed to carry two result sets with a row
                            // each; an empty one leaves the two fields as they were.
                            if (dt.Tables.Count > 0)
                            {
                                // Column list used by the SELECT, the INSERT and the INSERT's
                                // source SELECT in the tick.
                                strServices_Booking_Transaction1 = dt.Tables[0].Rows[0][0].ToString();
                                // SET text placed after UPDATE d1 SET, with d1 the target row and
                                // d2 the staged row.
                                strServices_Booking_Transaction2 = dt.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Polling round for Services_Booking_Transaction, keyed on Transaction_Id together with
        /// BranchId; it reads, merges on the target and flags at the source exactly as the
        /// MasterBill round does, with its own timer, fields and staging table.
        /// </summary>
        private void tmrServices_Booking_Transaction_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled for the whole round; re-enabled at the end of the try and in the catch.
                this.tmrServices_Booking_Transaction.Enabled = false;
                int i = 0; string sql = "";
                using (SqlConnection connection = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand command = new SqlCommand())
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter())
                        {
                            using (DataSet dt = new DataSet())
                            {
                                // Example of the ordering: pending Transaction_Id values 7, 9 and
                                // 12 are sent on three successive ticks, 7 first.
                                sql = "SELECT TOP 1 " + strServices_Booking_Transaction1;
                                sql += " FROM Services_Booking_Transaction WHERE ServerUpdate1=0 AND BranchId=@BranchId";
                                sql = sql + " ORDER BY Transaction_Id";
                                if (connection.State == ConnectionState.Open) { connection.Close(); }
                                connection.Open();
                                command.CommandText = sql;
                                command.Connection = connection;
                                command.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adapter.SelectCommand = command;
                                adapter.Fill(dt);
                                connection.Close();
                                // An empty result ends the round with nothing sent.
                                if (dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection connectionUP = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand commandUP = new SqlCommand("", connectionUP))
                                        {
                                            try
                                            {
                                                connectionUP.Open();
                                                commandUP.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's rows in
                                                // Z_Temp_Services_Booking_Transaction so the merge
                                                // sees only the row just read.
                                                commandUP.CommandText = "DELETE FROM Z_Temp_Services_Booking_Transaction WHERE BranchId=@BranchId"; commandUP.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionUP))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_Services_Booking_Transaction";
                                                        // Columns go over by ordinal position, so
                                                        // Z_Temp_Services_Booking_Transaction must list them
                                                        // in the same order as
                                                        // strServices_Booking_Transaction1.
                                                        bulkCopy.WriteToServer(dt.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // Stage code 1; the merge then finds no staged row,
                                                        // i stays 0 and the row is not flagged.
                                                        cn.write_Log("Services_Booking_Transaction", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                //Update Table
                                                commandUP.CommandTimeout = 60;
                                                // Updates an existing target row matched on
                                                // Transaction_Id and BranchId.
                                                sql = "UPDATE d1 SET " + strServices_Booking_Transaction2 + " FROM Services_Booking_Transaction d1 INNER JOIN Z_Temp_Services_Booking_Transaction d2 ON d1.Transaction_Id=d2.Transaction_Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                commandUP.CommandText = sql;
                                                i += commandUP.ExecuteNonQuery();

                                                sql = " INSERT INTO Services_Booking_Transaction (" + strServices_Booking_Transaction1 + ")";
                                                sql = sql + " SELECT " + strServices_Booking_Transaction1 + "";
                                                // The NOT EXISTS test on the same key pair makes the
                                                // INSERT skip a row the UPDATE has just handled.
                                                sql += " FROM Z_Temp_Services_Booking_Transaction tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Transaction_Id,BranchId FROM Services_Booking_Transaction tbl WHERE tbl.Transaction_Id=tb.Transaction_Id AND tbl.BranchId=tb.BranchId)";
                                                commandUP.CommandText = sql;
                                                // i now holds UPDATE plus INSERT counts; 1 for a
                                                // single row in either the existing or the new case.
                                                i += commandUP.ExecuteNonQuery();

                                                sql = " ;DELETE FROM Z_Temp_Services_Booking_Transaction WHERE BranchId=@BranchId";
                                                commandUP.CommandText = sql;
                                                // Staging rows for this branch are removed on the
                                                // target after the merge.
                                                commandUP.ExecuteNonQuery();
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Stage code 2 for any failure in the target merge
                                                // block.
                                                cn.write_Log("Services_Booking_Transaction", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                connectionUP.Close();
                                            }
                                        }
                                    }
                                    //Update Server Uploaded 
                                    if (i >= dt.Tables[0].Rows.Count)
                                    {
                                        // Flag phase on the source connection, entered only when i
                                        // reached the number of rows read.
                                        using (SqlConnection connectionUP = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand commandUP = new SqlCommand("", connectionUP))
                                            {
                                                try
                                                {
                                                    connectionUP.Open();
                                                    commandUP.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's source-side staging rows
                                                    // before restaging the same DataTable.
                                                    commandUP.CommandText = "DELETE FROM Z_Temp_Services_Booking_Transaction WHERE BranchId=@BranchId"; commandUP.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionUP))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Services_Booking_Transaction";
                                                            // Restaging gives the flag UPDATE a table to join on
                                                            // by Transaction_Id and BranchId.
                                                            bulkCopy.WriteToServer(dt.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            // Stage code 3; nothing is staged, so the row keeps
                                                            // ServerUpdate1=0 and is retried next tick.
                                                            cn.write_Log("Services_Booking_Transaction", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    //Update Table
                                                    commandUP.CommandTimeout = 60000;
                                                    // Marks matching source rows as sent, then the
                                                    // appended DELETE empties this branch's staging rows
                                                    // in the same batch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM Services_Booking_Transaction d1 INNER JOIN Z_Temp_Services_Booking_Transaction d2 ON d1.Transaction_Id=d2.Transaction_Id AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_Services_Booking_Transaction WHERE BranchId=@BranchId";
                                                    commandUP.CommandText = sql;
                                                    commandUP.ExecuteNonQuery();
                                                }
                                                catch (Exception ex2)
                                                {
                                                    // Stage code 4 for failures in the source flag
                                                    // phase.
                                                    cn.write_Log("Services_Booking_Transaction", "4", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connectionUP.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Normal exit re-enables the timer for the next pending Transaction_Id.
                this.tmrServices_Booking_Transaction.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage code 5 for errors outside the inner handlers, such as the initial read.
                cn.write_Log("Services_Booking_Transaction", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrServices_Booking_Transaction.Enabled = true;
            }
        }
        //Services Booking Transaction Data service

        //Services Booking Data service
        private void tmrServices_Booking_TransactionBill_Get()
        {
            // Loader for Services_Booking_TransactionBill, same shape as the two above; its fields
            // feed tmrServices_Booking_TransactionBill_Tick.
            using (SqlConnection connection = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter())
                    {
                        using (DataSet dt = new DataSet())
                        {
                            string sql = "EXEC Set_XMLdata1_TypeIUD 'Services_Booking_TransactionBill'";
                            if (connection.State == ConnectionState.Open) { connection.Close(); }
                            connection.Open();
                            command.CommandText = sql;
                            command.Connection = connection;
                            adapter.SelectCommand = command;
                            adapter.Fill(dt);
                            connection.Close();
                            // Requires two result sets with a row each when the DataSet is
                            // non-empty; otherwise the fields keep their values.
                            if (dt.Tables.Count > 0)
                            {
                                strServices_Booking_TransactionBill1 = dt.Tables[0].Rows[0][0].ToString();
                                strServices_Booking_TransactionBill2 = dt.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Polling round for Services_Booking_TransactionBill, keyed on Transaction_IdBill with
        /// BranchId; same read, merge and flag phases as the other rounds.
        /// </summary>
        private void tmrServices_Booking_TransactionBill_Tick(object sender, EventArgs e)
        {
            try
            {
                this.tmrServices_Booking_TransactionBill.Enabled = false;
                int i = 0; string sql = "";
                using (SqlConnection connection = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand command = new SqlCommand())
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter())
                        {
                            using (DataSet dt = new DataSet())
                            {
                                // Lowest pending Transaction_IdBill for the branch is sent first,
                                // one row per tick.
                                sql = "SELECT TOP 1 " + strServices_Booking_TransactionBill1;
                                sql += " FROM Services_Booking_TransactionBill WHERE ServerUpdate1=0 AND BranchId=@BranchId";
                                sql = sql + " ORDER BY Transaction_IdBill";
                                if (connection.State == ConnectionState.Open) { connection.Close(); }
                                connection.Open();
                                command.CommandText = sql;
                                command.Connection = connection;
                                command.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adapter.SelectCommand = command;
                                adapter.Fill(dt);
                                connection.Close();
                                // Nothing pending means nothing further happens this round.
                                if (dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
                                {
                                    // Merge on the target connection from
                                    // cn.getConnectionServerUpload().
                                    using (SqlConnection connectionUP = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand commandUP = new SqlCommand("", connectionUP))
                                        {
                                            try
                                            {
                                                connectionUP.Open();
                                                commandUP.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Per-branch clear of
                                                // Z_Temp_Services_Booking_TransactionBill before the
                                                // copy.
                                                commandUP.CommandText = "DELETE FROM Z_Temp_Services_Booking_TransactionBill WHERE BranchId=@BranchId"; commandUP.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionUP))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_Services_Booking_TransactionBill";
                                                        // Ordinal column mapping again: the staging table
                                                        // must match the order of
                                                        // strServices_Booking_TransactionBill1.
                                                        bulkCopy.WriteToServer(dt.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // Stage code 1; an empty staging set leaves i at 0
                                                        // and the row unflagged.
                                                        cn.write_Log("Services_Booking_TransactionBill", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                //Update Table
                                                commandUP.CommandTimeout = 60;
                                                // Overwrites the target row matched on
                                                // Transaction_IdBill and BranchId with the loaded
                                                // SET text.
                                                sql = "UPDATE d1 SET " + strServices_Booking_TransactionBill2 + " FROM Services_Booking_TransactionBill d1 INNER JOIN Z_Temp_Services_Booking_TransactionBill d2 ON d1.Transaction_IdBill=d2.Transaction_IdBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                commandUP.CommandText = sql;
                                                i += commandUP.ExecuteNonQuery();

                                                sql = " INSERT INTO Services_Booking_TransactionBill (" + strServices_Booking_TransactionBill1 + ")";
                                                sql = sql + " SELECT " + strServices_Booking_TransactionBill1 + "";
                                                // Inserts the staged row only if that key pair is
                                                // not already on the target.
                                                sql += " FROM Z_Temp_Services_Booking_TransactionBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Transaction_IdBill,BranchId FROM Services_Booking_TransactionBill tbl WHERE tbl.Transaction_IdBill=tb.Transaction_IdBill AND tbl.BranchId=tb.BranchId)";
                                                commandUP.CommandText = sql;
                                                i += commandUP.ExecuteNonQuery();

                                                sql = " ;DELETE FROM Z_Temp_Services_Booking_TransactionBill WHERE BranchId=@BranchId";
                                                commandUP.CommandText = sql;
                                                // Clears the branch's target staging rows after the
                                                // merge.
                                                commandUP.ExecuteNonQuery();
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Stage code 2 for the target merge block.
                                                cn.write_Log("Services_Booking_TransactionBill", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                connectionUP.Close();
                                            }
                                        }
                                    }
                                    //Update Server Uploaded 
                                    if (i >= dt.Tables[0].Rows.Count)
                                    {
                                        // Source-side flag phase, entered only when i is at least
                                        // the row count read.
                                        using (SqlConnection connectionUP = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand commandUP = new SqlCommand("", connectionUP))
                                            {
                                                try
                                                {
                                                    connectionUP.Open();
                                                    commandUP.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    commandUP.CommandText = "DELETE FROM Z_Temp_Services_Booking_TransactionBill WHERE BranchId=@BranchId"; commandUP.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionUP))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Services_Booking_TransactionBill";
                                                            // Restages the same row at the source for the flag
                                                            // join.
                                                            bulkCopy.WriteToServer(dt.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            // Stage code 3; the row stays unsent and is offered
                                                            // again next tick.
                                                            cn.write_Log("Services_Booking_TransactionBill", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    //Update Table
                                                    commandUP.CommandTimeout = 60000;
                                                    // Flags source rows matching a staged
                                                    // Transaction_IdBill and BranchId; the appended
                                                    // DELETE then clears this branch's staging rows.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM Services_Booking_TransactionBill d1 INNER JOIN Z_Temp_Services_Booking_TransactionBill d2 ON d1.Transaction_IdBill=d2.Transaction_IdBill AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_Services_Booking_TransactionBill WHERE BranchId=@BranchId";
                                                    commandUP.CommandText = sql;
                                                    commandUP.ExecuteNonQuery();
                                                }
                                                catch (Exception ex2)
                                                {
                                                    // Stage code 4 for failures in the flag phase.
                                                    cn.write_Log("Services_Booking_TransactionBill", "4", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connectionUP.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Normal exit re-enables the timer.
                this.tmrServices_Booking_TransactionBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage code 5 for errors outside the inner handlers.
                cn.write_Log("Services_Booking_TransactionBill", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrServices_Booking_TransactionBill.Enabled = true;
            }
        }
        //Services Booking Data service

        //Services Master Data service
        private void tmrServices_Master_Get()
        {
            // Loader for Services_Master; fills strServices_Master1 and strServices_Master2 for
            // tmrServices_Master_Tick and lets exceptions reach its caller.
            using (SqlConnection connection = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter())
                    {
                        using (DataSet dt = new DataSet())
                        {
                            string sql = "EXEC Set_XMLdata1_TypeIUD 'Services_Master'";
                            if (connection.State == ConnectionState.Open) { connection.Close(); }
                            connection.Open();
                            command.CommandText = sql;
                            command.Connection = connection;
                            adapter.SelectCommand = command;
                            adapter.Fill(dt);
                            connection.Close();
                            if (dt.Tables.Count > 0)
                            {
                                // Column list for the tick's SELECT and INSERT.
                                strServices_Master1 = dt.Tables[0].Rows[0][0].ToString();
                                // SET text for the tick's UPDATE, written against aliases d1 and
                                // d2.
                                strServices_Master2 = dt.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Polling round for Services_Master, keyed on Services_id with BranchId; same three phases
        /// and stage codes as the booking rounds.
        /// </summary>
        private void tmrServices_Master_Tick(object sender, EventArgs e)
        {
            try
            {
                this.tmrServices_Master.Enabled = false;
                int i = 0; string sql = "";
                using (SqlConnection connection = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand command = new SqlCommand())
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter())
                        {
                            using (DataSet dt = new DataSet())
                            {
                                // Lowest pending Services_id for the branch is read first.
                                sql = "SELECT TOP 1 " + strServices_Master1;
                                sql += " FROM Services_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId";
                                sql = sql + " ORDER BY Services_id";
                                if (connection.State == ConnectionState.Open) { connection.Close(); }
                                connection.Open();
                                command.CommandText = sql;
                                command.Connection = connection;
                                command.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                adapter.SelectCommand = command;
                                adapter.Fill(dt);
                                connection.Close();
                                // Rows.Count above 0 is what lets the merge and flag phases run;
                                // with TOP 1 it is at most 1.
                                if (dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
                                {
                                    // Merge on the target connection, separate from the source
                                    // connection just closed.
                                    using (SqlConnection connectionUP = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand commandUP = new SqlCommand("", connectionUP))
                                        {
                                            try
                                            {
                                                connectionUP.Open();
                                                commandUP.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's Z_Temp_Services_Master rows
                                                // so only the new row is merged.
                                                commandUP.CommandText = "DELETE FROM Z_Temp_Services_Master WHERE BranchId=@BranchId"; commandUP.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionUP))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_Services_Master";
                                                        // Columns map by ordinal, so Z_Temp_Services_Master
                                                        // must match the order in strServices_Master1.
                                                        bulkCopy.WriteToServer(dt.Tables[0]);
                                                    }
                                                    catch (Exception ex1)
                                                    {
                                                        // Stage code 1; with nothing staged, i stays 0 and
                                                        // the source row is left unsent.
                                                        cn.write_Log("Services_Master", "1", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                //Update Table
                                                commandUP.CommandTimeout = 60;
                                                // Updates the target row matched on Services_id and
                                                // BranchId.
                                                sql = "UPDATE d1 SET " + strServices_Master2 + " FROM Services_Master d1 INNER JOIN Z_Temp_Services_Master d2 ON d1.Services_id=d2.Services_id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                commandUP.CommandText = sql;
                                                i += commandUP.ExecuteNonQuery();

                                                sql = " INSERT INTO Services_Master (" + strServices_Master1 + ")";
                                                sql = sql + " SELECT " + strServices_Master1 + "";
                                                // Inserts the staged row when that Services_id and
                                                // BranchId pair is not yet on the target; the UPDATE
                                                // having run first keeps i from counting a new row
                                                // twice.
                                                sql += " FROM Z_Temp_Services_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Services_id,BranchId FROM Services_Master tbl WHERE tbl.Services_id=tb.Services_id AND tbl.BranchId=tb.BranchId)";
                                                commandUP.CommandText = sql;
                                                i += commandUP.ExecuteNonQuery();

                                                sql = " ;DELETE FROM Z_Temp_Services_Master WHERE BranchId=@BranchId";
                                                commandUP.CommandText = sql;
                                                // Removes this branch's staging rows on the target.
                                                commandUP.ExecuteNonQuery();
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Stage code 2 for the target merge block.
                                                cn.write_Log("Services_Master", "2", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                connectionUP.Close();
                                            }
                                        }
                                    }
                                    //Update Server Uploaded 
                                    if (i >= dt.Tables[0].Rows.Count)
                                    {
                                        // Flag phase at the source, run only when i reached the
                                        // row count read.
                                        using (SqlConnection connectionUP = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand commandUP = new SqlCommand("", connectionUP))
                                            {
                                                try
                                                {
                                                    connectionUP.Open();
                                                    commandUP.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears the branch's source-side staging rows
                                                    // before restaging.
                                                    commandUP.CommandText = "DELETE FROM Z_Temp_Services_Master WHERE BranchId=@BranchId"; commandUP.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionUP))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Services_Master";
                                                            // Stages the same DataTable at the source for the
                                                            // flag join.
                                                            bulkCopy.WriteToServer(dt.Tables[0]);
                                                        }
                                                        catch (Exception ex1)
                                                        {
                                                            // Stage code 3; the row keeps ServerUpdate1=0 and is
                                                            // retried next tick.
                                                            cn.write_Log("Services_Master", "3", "***Error Found******" + ex1.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    //Update Table
                                                    commandUP.CommandTimeout = 60000;
                                                    // Marks matching source rows as sent, joined on
                                                    // Services_id and BranchId; the DELETE appended next
                                                    // clears this branch's staging rows in the same
                                                    // batch.
                                                    sql = "UPDATE d1 SET ServerUpdate1=1 FROM Services_Master d1 INNER JOIN Z_Temp_Services_Master d2 ON d1.Services_id=d2.Services_id AND d1.BranchId=d2.BranchId;";
                                                    sql = sql + " ;DELETE FROM Z_Temp_Services_Master WHERE BranchId=@BranchId";
                                                    commandUP.CommandText = sql;
                                                    commandUP.ExecuteNonQuery();
                                                }
                                                catch (Exception ex2)
                                                {
                                                    // Stage code 4 for failures in the flag phase.
                                                    cn.write_Log("Services_Master", "4", "***Error Found******" + ex2.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    connectionUP.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                sql = null;
                // Normal exit re-enables the timer so the next Services_id can be sent.
                this.tmrServices_Master.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage code 5 for errors outside the inner handlers, such as the initial read.
                cn.write_Log("Services_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // Re-enabled after an error too, so polling for Services_Master continues.
                this.tmrServices_Master.Enabled = true;
            }
        }

    }
}
