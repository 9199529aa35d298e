/*
 * Pushes rows of four tables (Services_Transaction, SettlementDepartment, SettlementDepartment2,
 * SettlementDepartment2Log) from the local database to an upload server, one pending row per timer
 * tick, inside the Service1 Windows service. Each table has a _Get method that calls the stored
 * procedure Set_XMLdata1_TypeIUD and keeps two returned SQL fragments in a pair of string fields:
 * a column list and an UPDATE SET clause. Each table also has a _Tick handler that builds all of
 * its SQL from those fields, so _Get must run before that timer first fires. A tick takes the
 * lowest-keyed row of the branch still at ServerUpdate1=0 and stages it in a Z_Temp_ table on the
 * server. It then upserts the row into the server table and, only when the server reports enough
 * affected rows, stages it again locally to set ServerUpdate1=1. Failures go to cn.write_Log with
 * the table name and a stage code from 1 to 5, and the timer is off while a tick runs.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Windows;
using System.Data.SqlClient;
using System.Net.Mail;


namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {


        #region Services_Transaction

        /// <summary>
        /// Loads the SQL fragments for Services_Transaction from the local database. The procedure
        /// is expected to return two result sets: the first cell of the first becomes
        /// strServices_Transaction1, used as a column list in SELECT and INSERT, and the first cell
        /// of the second becomes strServices_Transaction2, used after UPDATE ... SET. No exception
        /// is caught here, so failures reach the caller.
        /// </summary>
        private void tmrServices_Transaction_Get()
        {
            // Each call builds its own connection, and the using blocks dispose the connection,
            // command, adapter and data set even when Open or Fill throws.
            using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is the only argument passed to the procedure; the
                            // four _Get methods differ only in this literal and in the fields they
                            // fill.
                            string sqlQry = "EXEC Set_XMLdata1_TypeIUD 'Services_Transaction'";

                            if (cn2.State == System.Data.ConnectionState.Open) { cn2.Close(); }
                            cn2.Open();

                            cmd.CommandText = sqlQry;
                            cmd.Connection = cn2;
                            adp.SelectCommand = cmd;
                            // Fill uses the connection already opened above and leaves it open,
                            // hence the explicit Close right after; each result set of the
                            // procedure becomes one DataTable in ds, in the order returned.
                            adp.Fill(ds);
                            cn2.Close();

                            // When no result set comes back, both fields keep whatever they held
                            // before, and the tick keeps building its SQL from those values.
                            if (ds.Tables.Count > 0)
                            {
                                // The tick splices this text into SQL verbatim, so it must be a
                                // comma-separated column list valid for both Services_Transaction
                                // and Z_Temp_Services_Transaction, and it must carry ST_id and
                                // BranchId, which the server joins read from the staged row.
                                strServices_Transaction1 = ds.Tables[0].Rows[0][0].ToString();
                                // Placed after "UPDATE d1 SET", so it is an assignment list that
                                // may refer to the server table as d1 and the staged row as d2.
                                strServices_Transaction2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one upload cycle for Services_Transaction. It reads one pending local row, copies
        /// and upserts it on the server, then flags it locally as sent only if the server row
        /// counts show it landed. A row that is not flagged stays at ServerUpdate1=0 and is
        /// selected again on a later tick.
        /// </summary>
        private void tmrServices_Transaction_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off first keeps ticks from overlapping while this cycle talks
                // to two databases. Both the normal end of the try and the catch turn it back on,
                // so one failure does not stop the polling.
                tmrServices_Transaction.Enabled = false;

                // Sum of the rows affected by the server UPDATE and INSERT; compared with the
                // number of rows read to decide whether the local flag is set.
                int totalCnt = 0;
                string strQry = "";

                using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY ST_id limits each tick to the pending row of
                                // this branch with the smallest ST_id. The column list from _Get
                                // goes in as text, while BranchId goes in as a parameter.
                                strQry = "SELECT TOP 1 " + strServices_Transaction1 + " FROM Services_Transaction WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ST_id";

                                if (cn2.State == System.Data.ConnectionState.Open) { cn2.Close(); }
                                cn2.Open();
                                cmd.CommandText = strQry;
                                // PageBase.BranchId restricts the upload to the branch this
                                // service works for; each later command binds the same value again
                                // on its own.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn2;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                cn2.Close();

                                // With no pending row, no server connection is opened and the
                                // handler goes straight to re-enabling the timer.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // cn.getConnectionServerUpload supplies the server database.
                                    // Every statement in this block runs through one command
                                    // object whose only parameter is @BranchId, so each
                                    // CommandText assigned below may use that parameter.
                                    using (SqlConnection cnRemote = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        //***********Copy data to Server*******************
                                        using (SqlCommand cmdRemotet = new SqlCommand("", cnRemote))
                                        {
                                            try
                                            {
                                                //***************************
                                                cnRemote.Open();

                                                // The parameter is added once and stays on the
                                                // command while its text is swapped, which is why it
                                                // is not added again before the UPDATE, INSERT and
                                                // DELETE.
                                                cmdRemotet.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first means
                                                // the joins below see only the row being sent now,
                                                // even if an earlier cycle stopped before its
                                                // closing DELETE.
                                                cmdRemotet.CommandText = "DELETE FROM Z_Temp_Services_Transaction WHERE BranchId=@BranchId";
                                                cmdRemotet.ExecuteNonQuery();

                                                // No column mappings are set, so SqlBulkCopy writes
                                                // the DataTable columns by ordinal position. The
                                                // column order produced by strServices_Transaction1
                                                // must therefore line up with the column order of
                                                // Z_Temp_Services_Transaction.
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnRemote))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is given in seconds, as is
                                                        // CommandTimeout further down.
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_Services_Transaction";
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A bulk copy failure is logged with stage code 1
                                                        // and not rethrown, so the UPDATE and INSERT still
                                                        // run against an empty staging set. They affect 0
                                                        // rows, totalCnt stays 0, which is below the 1 row
                                                        // read, and the row is left pending for a retry.
                                                        cn.write_Log("Services_Transaction", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                //********************For Update in Server*********************
                                                cmdRemotet.CommandTimeout = 60;

                                                // Updates the server copy when a row with the same
                                                // ST_id and BranchId already exists. ExecuteNonQuery
                                                // returns the rows affected, so a single staged row
                                                // adds 1 here if the server had a match and 0
                                                // otherwise.
                                                strQry = "UPDATE d1 SET " + strServices_Transaction2 + " FROM Services_Transaction d1 INNER JOIN ";
                                                strQry += "Z_Temp_Services_Transaction d2 ON ";
                                                // In an INNER JOIN, putting d2.BranchId=@BranchId
                                                // into the ON clause filters the same way the WHERE
                                                // used in the other three handlers does.
                                                strQry += "d1.ST_id=d2.ST_id AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                                cmdRemotet.CommandText = strQry;
                                                totalCnt = totalCnt + cmdRemotet.ExecuteNonQuery();

                                                // Inserts the staged row only when NOT EXISTS finds
                                                // no server row with its ST_id and BranchId, so it
                                                // complements the UPDATE: one staged row gives
                                                // either UPDATE 1 and INSERT 0, or UPDATE 0 and
                                                // INSERT 1. Running the UPDATE first keeps a freshly
                                                // inserted row from also being counted by it.
                                                strQry = " INSERT INTO Services_Transaction (" + strServices_Transaction1 + ")";
                                                strQry += " SELECT " + strServices_Transaction1;
                                                strQry += " FROM Z_Temp_Services_Transaction tb";
                                                strQry += " WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ST_id,BranchId FROM Services_Transaction tbl WHERE tbl.ST_id=tb.ST_id AND tbl.BranchId=tb.BranchId)";
                                                cmdRemotet.CommandText = strQry;
                                                totalCnt = totalCnt + cmdRemotet.ExecuteNonQuery();

                                                // Empties the server staging rows of this branch
                                                // once the upsert is done; the leading semicolon
                                                // only adds an empty statement before the DELETE.
                                                strQry = " ;DELETE FROM Z_Temp_Services_Transaction WHERE BranchId=@BranchId";
                                                cmdRemotet.CommandText = strQry;
                                                cmdRemotet.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any other server-side failure, including a failed
                                                // Open, is logged with code 2 and swallowed.
                                                // totalCnt then holds only what the statements that
                                                // did run added, for example 0 when Open failed, and
                                                // the local step below is skipped for any value
                                                // under the row count.
                                                cn.write_Log("Services_Transaction", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                // Closing in finally releases the server connection
                                                // whether or not the upsert threw; the surrounding
                                                // using would dispose it as well.
                                                cnRemote.Close();
                                            }
                                        }
                                    }

                                    // With one row read, a totalCnt of 1 or more marks it as sent
                                    // and 0 leaves it pending. The block below works on the local
                                    // database through cn.getConnection, even though its variable
                                    // is named cnRemote.
                                    if (totalCnt >= ds.Tables[0].Rows.Count)//Update Local
                                    {
                                        using (SqlConnection cnRemote = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdRemotet = new SqlCommand("", cnRemote))
                                            {
                                                try
                                                {
                                                    //***************************
                                                    cnRemote.Open();

                                                    cmdRemotet.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The local database has its own
                                                    // Z_Temp_Services_Transaction; it is cleared for
                                                    // this branch so the flagging join matches only the
                                                    // row just sent.
                                                    cmdRemotet.CommandText = "DELETE FROM Z_Temp_Services_Transaction WHERE BranchId=@BranchId";
                                                    cmdRemotet.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnRemote))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_Services_Transaction";
                                                            // The same DataTable that went to the server is
                                                            // staged locally, so the keys flagged are exactly
                                                            // the keys uploaded in this tick.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Logged with code 3 and not rethrown. The flagging
                                                            // UPDATE then finds no staged row, the source row
                                                            // keeps ServerUpdate1=0, and a later tick sends it
                                                            // again, where the server UPDATE path handles the
                                                            // copy already there.
                                                            cn.write_Log("Services_Transaction", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    // CommandTimeout is in seconds, so the local
                                                    // flag-and-clear batch gets 60000 seconds, against
                                                    // the 60 set for the server statements.
                                                    cmdRemotet.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on local rows whose ST_id and
                                                    // BranchId match a staged row; this is what removes
                                                    // the row from the TOP 1 selection on later ticks.
                                                    strQry = "UPDATE d1 SET ServerUpdate1=1 FROM Services_Transaction d1 INNER JOIN ";
                                                    strQry += "Z_Temp_Services_Transaction d2 ON ";
                                                    strQry += "d1.ST_id=d2.ST_id AND d1.BranchId=d2.BranchId;";

                                                    // Appending the DELETE turns flagging and clearing
                                                    // into one batch sent in a single ExecuteNonQuery
                                                    // call.
                                                    strQry += " ;DELETE FROM Z_Temp_Services_Transaction WHERE BranchId=@BranchId";

                                                    cmdRemotet.CommandText = strQry;
                                                    cmdRemotet.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4 covers failures while opening the local
                                                    // connection, staging or flagging. The row stays
                                                    // pending and is resent, and the server upsert
                                                    // absorbs the resend as an UPDATE.
                                                    cn.write_Log("Services_Transaction", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnRemote.Close();
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                strQry = null;
                // Reached after success, after the zero-row case, and after inner failures, since
                // those are logged and swallowed inside their own handlers.
                tmrServices_Transaction.Enabled = true;
            }
            catch (Exception ex)
            {
                // Stage code 5 marks a failure outside the inner handlers, most often while
                // reading the pending row locally, for example when the column list from _Get does
                // not form a valid SELECT.
                cn.write_Log("Services_Transaction", "5", "***Error Found******" + ex.ToString() + "******Error Found***");

                // Re-enabling here as well keeps the service polling after an error; the next tick
                // tries the same pending row again.
                tmrServices_Transaction.Enabled = true;
            }
        }
        #endregion

        #region SettlementDepartment

        /// <summary>
        /// Fetches the SettlementDepartment fragments into strSettlementDepartment1 and
        /// strSettlementDepartment2, following the same steps as the Services_Transaction fetch.
        /// tmrSettlementDepartment_Tick reads both fields on every tick, so this must run before
        /// that timer first fires.
        /// </summary>
        private void tmrSettlementDepartment_Get()
        {
            using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string sqlQry = "EXEC Set_XMLdata1_TypeIUD 'SettlementDepartment'";

                            if (cn2.State == System.Data.ConnectionState.Open) { cn2.Close(); }
                            cn2.Open();

                            cmd.CommandText = sqlQry;
                            cmd.Connection = cn2;
                            adp.SelectCommand = cmd;
                            // The procedure's result sets land in ds in order; closing right after
                            // Fill frees the connection before the fields are set.
                            adp.Fill(ds);
                            cn2.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // Column list for SettlementDepartment. It appears in the SELECT,
                                // in the INSERT column list and in the INSERT's SELECT, so it must
                                // be valid for both the real table and
                                // Z_Temp_SettlementDepartment.
                                strSettlementDepartment1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET clause for the server UPDATE, written against the aliases d1
                                // (server table) and d2 (staged row).
                                strSettlementDepartment2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads one pending SettlementDepartment row per tick, matched by SDId and BranchId. The
        /// steps and the stage codes 1 to 5 follow the Services_Transaction handler.
        /// </summary>
        private void tmrSettlementDepartment_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops the timer for the length of this cycle; it is turned back on at the end of
                // the try and in the catch.
                tmrSettlementDepartment.Enabled = false;

                int totalCnt = 0;
                // strQry is reused for every statement text in this handler, and each assignment
                // replaces the previous text before it is executed.
                string strQry = "";

                using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Of all rows of this branch with ServerUpdate1=0, the one with
                                // the smallest SDId is chosen. It stays first in line on every
                                // tick until the local flag is set.
                                strQry = "SELECT TOP 1 " + strSettlementDepartment1 + " FROM SettlementDepartment WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SDId";

                                if (cn2.State == System.Data.ConnectionState.Open) { cn2.Close(); }
                                cn2.Open();
                                cmd.CommandText = strQry;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn2;
                                adp.SelectCommand = cmd;
                                // The adapter puts the result into ds.Tables[0]; with TOP 1 it
                                // holds either zero rows or one.
                                adp.Fill(ds);
                                cn2.Close();

                                // Both checks cover the zero-row case, in which the whole upload
                                // and flag sequence is skipped.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cnRemote = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        //***********Copy data to Server*******************
                                        using (SqlCommand cmdRemotet = new SqlCommand("", cnRemote))
                                        {
                                            try
                                            {
                                                //***************************
                                                cnRemote.Open();

                                                cmdRemotet.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes leftover server staging rows of this
                                                // branch, so the upsert works on this tick's row
                                                // only; staging rows of other branches are left
                                                // alone by the BranchId filter.
                                                cmdRemotet.CommandText = "DELETE FROM Z_Temp_SettlementDepartment WHERE BranchId=@BranchId";
                                                cmdRemotet.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnRemote))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_SettlementDepartment";
                                                        // Writes the one-row DataTable into the server
                                                        // staging table; columns go in by position, since no
                                                        // mappings are configured.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged with code 1 and not rethrown; the upsert
                                                        // that follows then affects nothing and totalCnt
                                                        // stays 0.
                                                        cn.write_Log("SettlementDepartment", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                //********************For Update in Server*********************
                                                cmdRemotet.CommandTimeout = 60;

                                                strQry = "UPDATE d1 SET " + strSettlementDepartment2 + " FROM SettlementDepartment d1 INNER JOIN ";
                                                strQry += "Z_Temp_SettlementDepartment d2 ON ";
                                                // Here BranchId is filtered in a WHERE after the
                                                // join on SDId and BranchId; with the staging table
                                                // just cleared and refilled, this limits the update
                                                // to the row sent now.
                                                strQry += "d1.SDId=d2.SDId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdRemotet.CommandText = strQry;
                                                // Adds 1 when the server already holds this SDId for
                                                // the branch, else 0; in that case the INSERT below
                                                // supplies the 1.
                                                totalCnt = totalCnt + cmdRemotet.ExecuteNonQuery();

                                                strQry = " INSERT INTO SettlementDepartment (" + strSettlementDepartment1 + ")";
                                                strQry += " SELECT " + strSettlementDepartment1;
                                                strQry += " FROM Z_Temp_SettlementDepartment tb";
                                                // NOT EXISTS checks the server table for the same
                                                // SDId and BranchId, so a row already handled by the
                                                // UPDATE above is not inserted a second time.
                                                strQry += " WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SDId,BranchId FROM SettlementDepartment tbl WHERE tbl.SDId=tb.SDId AND tbl.BranchId=tb.BranchId)";
                                                cmdRemotet.CommandText = strQry;
                                                // After both statements, totalCnt is 1 for the
                                                // single staged row, whichever path it took, as long
                                                // as neither threw.
                                                totalCnt = totalCnt + cmdRemotet.ExecuteNonQuery();

                                                strQry = " ;DELETE FROM Z_Temp_SettlementDepartment WHERE BranchId=@BranchId";
                                                cmdRemotet.CommandText = strQry;
                                                // Clears the server staging rows of this branch
                                                // after the upsert.
                                                cmdRemotet.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Logged with code 2 and swallowed; execution then
                                                // moves on to the totalCnt check with whatever count
                                                // had been reached.
                                                cn.write_Log("SettlementDepartment", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnRemote.Close();
                                            }
                                        }
                                    }

                                    // Worked case: one row read, UPDATE 0, INSERT 1, so totalCnt 1
                                    // >= 1 and the local row is flagged. If the server block
                                    // failed before the UPDATE, totalCnt 0 < 1 and the row stays
                                    // pending.
                                    if (totalCnt >= ds.Tables[0].Rows.Count)//Update Local
                                    {
                                        // Local database again through cn.getConnection; the name
                                        // cnRemote is reused for this second connection.
                                        using (SqlConnection cnRemote = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdRemotet = new SqlCommand("", cnRemote))
                                            {
                                                try
                                                {
                                                    //***************************
                                                    cnRemote.Open();

                                                    cmdRemotet.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears the local staging rows of this branch
                                                    // before staging the row to be flagged.
                                                    cmdRemotet.CommandText = "DELETE FROM Z_Temp_SettlementDepartment WHERE BranchId=@BranchId";
                                                    cmdRemotet.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnRemote))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_SettlementDepartment";
                                                            // Stages locally the same DataTable read at the
                                                            // start of the tick rather than a fresh read, so the
                                                            // flagged keys are the uploaded keys.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Logged with code 3; with nothing staged, the flag
                                                            // UPDATE matches no row and the row is sent again on
                                                            // a later tick.
                                                            cn.write_Log("SettlementDepartment", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    cmdRemotet.CommandTimeout = 60000;
                                                    strQry = "UPDATE d1 SET ServerUpdate1=1 FROM SettlementDepartment d1 INNER JOIN ";
                                                    strQry += "Z_Temp_SettlementDepartment d2 ON ";
                                                    // The join matches staged rows on SDId and BranchId;
                                                    // @BranchId is used only by the DELETE appended
                                                    // after it.
                                                    strQry += "d1.SDId=d2.SDId AND d1.BranchId=d2.BranchId;";

                                                    strQry += " ;DELETE FROM Z_Temp_SettlementDepartment WHERE BranchId=@BranchId";

                                                    cmdRemotet.CommandText = strQry;
                                                    // One ExecuteNonQuery sends the flag UPDATE and the
                                                    // DELETE together; its return value is not used.
                                                    cmdRemotet.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4 covers failures in the local staging and
                                                    // flag batch; the source row then keeps
                                                    // ServerUpdate1=0.
                                                    cn.write_Log("SettlementDepartment", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnRemote.Close();
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                strQry = null;
                // Normal end of a cycle, including the zero-row case and cycles whose inner steps
                // failed and were logged.
                tmrSettlementDepartment.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 covers failures outside the inner handlers, such as the local SELECT or
                // creating the server connection.
                cn.write_Log("SettlementDepartment", "5", "***Error Found******" + ex.ToString() + "******Error Found***");

                // Keeps polling after an outer failure; the same row is tried on the next tick.
                tmrSettlementDepartment.Enabled = true;
            }
        }
        #endregion

        #region SettlementDepartment2

        /// <summary>
        /// Fetches the SettlementDepartment2 fragments into strSettlementDepartment21 (column list)
        /// and strSettlementDepartment22 (UPDATE SET clause), which tmrSettlementDepartment2_Tick
        /// depends on. Exceptions propagate to the caller.
        /// </summary>
        private void tmrSettlementDepartment2_Get()
        {
            using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // 'SettlementDepartment2' is the only argument passed to the
                            // procedure.
                            string sqlQry = "EXEC Set_XMLdata1_TypeIUD 'SettlementDepartment2'";

                            if (cn2.State == System.Data.ConnectionState.Open) { cn2.Close(); }
                            cn2.Open();

                            cmd.CommandText = sqlQry;
                            cmd.Connection = cn2;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            cn2.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // The column list, spliced into the SELECT and INSERT of the
                                // SettlementDepartment2 tick; its order must match
                                // Z_Temp_SettlementDepartment2 for the position-based bulk copy.
                                strSettlementDepartment21 = ds.Tables[0].Rows[0][0].ToString();
                                // The assignment list used after "UPDATE d1 SET" on the server.
                                strSettlementDepartment22 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upload cycle for SettlementDepartment2. It has the same SDId key name as
        /// SettlementDepartment but its own table, staging table Z_Temp_SettlementDepartment2,
        /// fields and timer.
        /// </summary>
        private void tmrSettlementDepartment2_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is off while this cycle runs and is switched back on in both exit
                // paths below.
                tmrSettlementDepartment2.Enabled = false;

                int totalCnt = 0;
                string strQry = "";

                using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Pending means ServerUpdate1=0; a row leaves this selection only
                                // after the local flag UPDATE later in this handler sets it to 1.
                                strQry = "SELECT TOP 1 " + strSettlementDepartment21 + " FROM SettlementDepartment2 WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SDId";

                                if (cn2.State == System.Data.ConnectionState.Open) { cn2.Close(); }
                                cn2.Open();
                                cmd.CommandText = strQry;
                                // Binds BranchId on this local command; the server and local
                                // commands below bind their own copy.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn2;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                cn2.Close();

                                // Zero rows means there is nothing to send this tick.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cnRemote = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        //***********Copy data to Server*******************
                                        using (SqlCommand cmdRemotet = new SqlCommand("", cnRemote))
                                        {
                                            try
                                            {
                                                //***************************
                                                cnRemote.Open();

                                                cmdRemotet.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's server staging rows so the
                                                // joins below see only the current row.
                                                cmdRemotet.CommandText = "DELETE FROM Z_Temp_SettlementDepartment2 WHERE BranchId=@BranchId";
                                                cmdRemotet.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnRemote))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_SettlementDepartment2";
                                                        // Position-based bulk copy of the one-row DataTable
                                                        // into the server staging table.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 1: with the staging table left empty, UPDATE
                                                        // 0 plus INSERT 0 leaves totalCnt at 0, which is
                                                        // below 1, so the local flag is not set.
                                                        cn.write_Log("SettlementDepartment2", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                //********************For Update in Server*********************
                                                cmdRemotet.CommandTimeout = 60;

                                                // The SET clause from strSettlementDepartment22
                                                // decides which server columns are overwritten from
                                                // the staged row; columns not named there keep their
                                                // server values.
                                                strQry = "UPDATE d1 SET " + strSettlementDepartment22 + " FROM SettlementDepartment2 d1 INNER JOIN ";
                                                strQry += "Z_Temp_SettlementDepartment2 d2 ON ";
                                                strQry += "d1.SDId=d2.SDId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdRemotet.CommandText = strQry;
                                                // Adds the rows changed by the UPDATE: 1 when the
                                                // server already has the staged SDId for this
                                                // branch.
                                                totalCnt = totalCnt + cmdRemotet.ExecuteNonQuery();

                                                // The INSERT names the same columns as the SELECT
                                                // from staging, so values line up by position in
                                                // both lists.
                                                strQry = " INSERT INTO SettlementDepartment2 (" + strSettlementDepartment21 + ")";
                                                strQry += " SELECT " + strSettlementDepartment21;
                                                strQry += " FROM Z_Temp_SettlementDepartment2 tb";
                                                // The INSERT skips any staged row whose SDId and
                                                // BranchId already exist on the server, so it adds 1
                                                // only when the UPDATE added 0.
                                                strQry += " WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SDId,BranchId FROM SettlementDepartment2 tbl WHERE tbl.SDId=tb.SDId AND tbl.BranchId=tb.BranchId)";
                                                cmdRemotet.CommandText = strQry;
                                                totalCnt = totalCnt + cmdRemotet.ExecuteNonQuery();

                                                strQry = " ;DELETE FROM Z_Temp_SettlementDepartment2 WHERE BranchId=@BranchId";
                                                cmdRemotet.CommandText = strQry;
                                                // Removes the staged row from the server after the
                                                // upsert.
                                                cmdRemotet.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2 covers Open, the staging DELETE, the
                                                // UPDATE, the INSERT and the final DELETE on the
                                                // server.
                                                cn.write_Log("SettlementDepartment2", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnRemote.Close();
                                            }
                                        }
                                    }

                                    // totalCnt counts server rows affected, not local rows; with
                                    // one row read, 1 means the upsert touched a server row and 0
                                    // means neither statement did.
                                    if (totalCnt >= ds.Tables[0].Rows.Count)//Update Local
                                    {
                                        // Local connection used only for flagging.
                                        using (SqlConnection cnRemote = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdRemotet = new SqlCommand("", cnRemote))
                                            {
                                                try
                                                {
                                                    //***************************
                                                    cnRemote.Open();

                                                    cmdRemotet.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears the local staging rows of this branch
                                                    // before the row is staged for flagging.
                                                    cmdRemotet.CommandText = "DELETE FROM Z_Temp_SettlementDepartment2 WHERE BranchId=@BranchId";
                                                    cmdRemotet.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnRemote))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_SettlementDepartment2";
                                                            // Stages the already uploaded row locally so the
                                                            // flag UPDATE can join on its key.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 3; the row keeps ServerUpdate1=0 and is
                                                            // uploaded again on a later tick.
                                                            cn.write_Log("SettlementDepartment2", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    // 60000 seconds for the local batch.
                                                    cmdRemotet.CommandTimeout = 60000;
                                                    // Marks the uploaded row as sent by joining on SDId
                                                    // and BranchId against the local staging table.
                                                    strQry = "UPDATE d1 SET ServerUpdate1=1 FROM SettlementDepartment2 d1 INNER JOIN ";
                                                    strQry += "Z_Temp_SettlementDepartment2 d2 ON ";
                                                    strQry += "d1.SDId=d2.SDId AND d1.BranchId=d2.BranchId;";

                                                    strQry += " ;DELETE FROM Z_Temp_SettlementDepartment2 WHERE BranchId=@BranchId";

                                                    cmdRemotet.CommandText = strQry;
                                                    // Flag and clear run as one batch.
                                                    cmdRemotet.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4; the row is resent later, and the server
                                                    // UPDATE path handles the copy already there.
                                                    cn.write_Log("SettlementDepartment2", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnRemote.Close();
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                strQry = null;
                // Re-enables polling after a completed or skipped cycle.
                tmrSettlementDepartment2.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 for errors outside the inner try blocks.
                cn.write_Log("SettlementDepartment2", "5", "***Error Found******" + ex.ToString() + "******Error Found***");

                // Polling resumes even after an outer error.
                tmrSettlementDepartment2.Enabled = true;
            }
        }
        #endregion

        #region SettlementDepartment2Log

        /// <summary>
        /// Fetches the SettlementDepartment2Log fragments into strSettlementDepartment2Log1 and
        /// strSettlementDepartment2Log2 for tmrSettlementDepartment2Log_Tick, with the same
        /// two-result-set layout as the other three fetches.
        /// </summary>
        private void tmrSettlementDepartment2Log_Get()
        {
            using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // 'SettlementDepartment2Log' is the only argument passed to the
                            // procedure.
                            string sqlQry = "EXEC Set_XMLdata1_TypeIUD 'SettlementDepartment2Log'";

                            if (cn2.State == System.Data.ConnectionState.Open) { cn2.Close(); }
                            cn2.Open();

                            cmd.CommandText = sqlQry;
                            cmd.Connection = cn2;
                            adp.SelectCommand = cmd;
                            adp.Fill(ds);
                            cn2.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // The column list; it must yield SDIdLog and BranchId in the
                                // positions the staging table expects, since the server and local
                                // joins read those columns from the staged row.
                                strSettlementDepartment2Log1 = ds.Tables[0].Rows[0][0].ToString();
                                // Assignment list for the server UPDATE, written against d1 and
                                // d2.
                                strSettlementDepartment2Log2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upload cycle for SettlementDepartment2Log, whose rows are matched by SDIdLog and
        /// BranchId rather than SDId; otherwise it follows the same read, upsert, count and flag
        /// steps.
        /// </summary>
        private void tmrSettlementDepartment2Log_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off until one of the two exit paths re-enables it.
                tmrSettlementDepartment2Log.Enabled = false;

                int totalCnt = 0;
                string strQry = "";

                using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the pending row of this branch with the smallest SDIdLog.
                                strQry = "SELECT TOP 1 " + strSettlementDepartment2Log1 + " FROM SettlementDepartment2Log WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SDIdLog";

                                if (cn2.State == System.Data.ConnectionState.Open) { cn2.Close(); }
                                cn2.Open();
                                cmd.CommandText = strQry;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn2;
                                adp.SelectCommand = cmd;
                                adp.Fill(ds);
                                cn2.Close();

                                // A table with no rows skips the server and local work.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cnRemote = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        //***********Copy data to Server*******************
                                        using (SqlCommand cmdRemotet = new SqlCommand("", cnRemote))
                                        {
                                            try
                                            {
                                                //***************************
                                                cnRemote.Open();

                                                cmdRemotet.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears leftover server staging rows of this branch
                                                // before the new row is staged.
                                                cmdRemotet.CommandText = "DELETE FROM Z_Temp_SettlementDepartment2Log WHERE BranchId=@BranchId";
                                                cmdRemotet.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnRemote))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 60000;
                                                        bulkCopy.DestinationTableName = "Z_Temp_SettlementDepartment2Log";
                                                        // Copies the row into the server staging table by
                                                        // column position.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Code 1; the upsert that follows then sees no
                                                        // staged row, so totalCnt ends at 0.
                                                        cn.write_Log("SettlementDepartment2Log", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }

                                                //********************For Update in Server*********************
                                                cmdRemotet.CommandTimeout = 60;

                                                strQry = "UPDATE d1 SET " + strSettlementDepartment2Log2 + " FROM SettlementDepartment2Log d1 INNER JOIN ";
                                                strQry += "Z_Temp_SettlementDepartment2Log d2 ON ";
                                                // The join key here is SDIdLog plus BranchId, and
                                                // the WHERE limits it to this branch's staged rows.
                                                strQry += "d1.SDIdLog=d2.SDIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdRemotet.CommandText = strQry;
                                                // Adds 1 if the server already had this SDIdLog for
                                                // the branch.
                                                totalCnt = totalCnt + cmdRemotet.ExecuteNonQuery();

                                                strQry = " INSERT INTO SettlementDepartment2Log (" + strSettlementDepartment2Log1 + ")";
                                                strQry += " SELECT " + strSettlementDepartment2Log1;
                                                strQry += " FROM Z_Temp_SettlementDepartment2Log tb";
                                                // The NOT EXISTS test uses the same SDIdLog and
                                                // BranchId pair as the UPDATE join, so a row never
                                                // goes through both paths in one tick.
                                                strQry += " WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SDIdLog,BranchId FROM SettlementDepartment2Log tbl WHERE tbl.SDIdLog=tb.SDIdLog AND tbl.BranchId=tb.BranchId)";
                                                cmdRemotet.CommandText = strQry;
                                                // totalCnt is now 1 when either statement took the
                                                // row.
                                                totalCnt = totalCnt + cmdRemotet.ExecuteNonQuery();

                                                // Empties the server staging rows of this branch.
                                                strQry = " ;DELETE FROM Z_Temp_SettlementDepartment2Log WHERE BranchId=@BranchId";
                                                cmdRemotet.CommandText = strQry;
                                                cmdRemotet.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2; the count reached so far decides the local
                                                // step.
                                                cn.write_Log("SettlementDepartment2Log", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnRemote.Close();
                                            }
                                        }
                                    }

                                    // The flag is set only when totalCnt reaches the one row read.
                                    if (totalCnt >= ds.Tables[0].Rows.Count)//Update Local
                                    {
                                        using (SqlConnection cnRemote = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdRemotet = new SqlCommand("", cnRemote))
                                            {
                                                try
                                                {
                                                    //***************************
                                                    cnRemote.Open();

                                                    cmdRemotet.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears the local staging rows of this branch.
                                                    cmdRemotet.CommandText = "DELETE FROM Z_Temp_SettlementDepartment2Log WHERE BranchId=@BranchId";
                                                    cmdRemotet.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnRemote))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 60000;
                                                            bulkCopy.DestinationTableName = "Z_Temp_SettlementDepartment2Log";
                                                            // Stages the uploaded row locally by column
                                                            // position.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Code 3; no flag is set and the row is resent on a
                                                            // later tick.
                                                            cn.write_Log("SettlementDepartment2Log", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }

                                                    cmdRemotet.CommandTimeout = 60000;
                                                    // Flags local rows matching a staged SDIdLog and
                                                    // BranchId as sent.
                                                    strQry = "UPDATE d1 SET ServerUpdate1=1 FROM SettlementDepartment2Log d1 INNER JOIN ";
                                                    strQry += "Z_Temp_SettlementDepartment2Log d2 ON ";
                                                    strQry += "d1.SDIdLog=d2.SDIdLog AND d1.BranchId=d2.BranchId;";

                                                    // The DELETE rides in the same batch as the flag
                                                    // UPDATE.
                                                    strQry += " ;DELETE FROM Z_Temp_SettlementDepartment2Log WHERE BranchId=@BranchId";

                                                    cmdRemotet.CommandText = strQry;
                                                    cmdRemotet.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Code 4; the row keeps ServerUpdate1=0.
                                                    cn.write_Log("SettlementDepartment2Log", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cnRemote.Close();
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                strQry = null;
                // Turns polling back on after this cycle.
                tmrSettlementDepartment2Log.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 for failures outside the inner handlers, such as reading the pending row.
                cn.write_Log("SettlementDepartment2Log", "5", "***Error Found******" + ex.ToString() + "******Error Found***");

                // Keeps the timer running after an outer failure so the next tick retries.
                tmrSettlementDepartment2Log.Enabled = true;
            }
        }
        #endregion
    }
}
