/*
 * Pushes rows of four banquet tables from the local database to an upload server, one row per
 * timer tick, then marks each pushed row as synced locally. For each table, a _Get method runs a
 * stored procedure and stores the first cells of its first two result sets in class fields. The
 * matching _Tick handler splices those fields into its SQL as a column list and an UPDATE SET
 * list, so the _Get method must have filled them before a tick can do useful work. Each tick reads
 * the lowest-keyed local row of this branch still at ServerUpdate1=0, bulk-copies it into a
 * staging table on the server, and updates or inserts it into the server table. Only when that
 * touched at least as many rows as were read does it stage the row locally and set
 * ServerUpdate1=1. Errors go to cn.write_Log, tagged with the table name and a step number from 1
 * to 5.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Web.Hosting;
using System.Data.SqlClient;
using System.Web;
using System.Data.OleDb;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Loads the two SQL fragments used by tmrBanquet_Req_Tick. Set_XMLdata1_TypeIUD must
        /// return at least two result sets, each with a row, or the indexing below throws, and
        /// nothing in this method catches it. If the procedure returns no result sets at all, both
        /// fields keep whatever they held before.
        /// </summary>
        private void tmrBanquet_Req_Get()
        {
            using (SqlConnection sqlConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand sqlComm = new SqlCommand())
                {
                    using (SqlDataAdapter sqlAdp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "";
                            // The quoted argument selects which table's fragments come back; the
                            // other three _Get methods differ only in this name and in the fields
                            // they fill.
                            strQuery = "EXEC Set_XMLdata1_TypeIUD 'Banquet_Req'";
                            if (sqlConn.State == ConnectionState.Open)
                                sqlConn.Close();
                            sqlConn.Open();
                            sqlComm.CommandText = strQuery;
                            sqlComm.Connection = sqlConn;
                            sqlAdp.SelectCommand = sqlComm;
                            // Fill leaves an already open connection open, so the explicit Close
                            // that follows is what releases it.
                            sqlAdp.Fill(ds);
                            sqlConn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // strBanquet_Req1 is used as the SELECT list, the INSERT target
                                // list and the INSERT ... SELECT list, so it must be
                                // comma-separated Banquet_Req column names. Because SqlBulkCopy
                                // without mappings matches columns by position, their order must
                                // also line up with Z_Temp_Banquet_Req.
                                strBanquet_Req1 = ds.Tables[0].Rows[0][0].ToString();
                                // strBanquet_Req2 becomes the SET clause of an UPDATE in which d1
                                // is Banquet_Req and d2 is the staging row, so it must be
                                // assignments that are valid in that spot.
                                strBanquet_Req2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves at most one pending Banquet_Req row to the server per run. The timer is switched
        /// off while the work runs and switched back on at the end or in the outer catch. The inner
        /// blocks log and swallow their own exceptions, so the outer catch only sees failures of
        /// the local SELECT and of code outside those blocks.
        /// </summary>
        private void tmrBanquet_Req_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBanquet_Req.Enabled = false;
                // intResult sums the rows affected by the server UPDATE and INSERT. It stays 0 if
                // the server block fails before either statement runs, and that keeps the row from
                // being marked as synced.
                int intResult = 0;
                string strQuery = "";

                using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objComm = new SqlCommand())
                    {
                        using (SqlDataAdapter objAdp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Reads the lowest BanquetReqId of this branch still at
                                // ServerUpdate1=0, with the columns named in strBanquet_Req1. With
                                // one row per tick, a backlog of N rows takes N ticks, lowest key
                                // first.
                                strQuery = "SELECT TOP 1 " + strBanquet_Req1 + " FROM Banquet_Req WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY BanquetReqId";
                                if (objConn.State == ConnectionState.Open)
                                    objConn.Close();
                                objConn.Open();
                                objComm.CommandText = strQuery;
                                objComm.Connection = objConn;
                                objAdp.SelectCommand = objComm;
                                objAdp.Fill(ds);
                                // The local connection is closed before the server connection
                                // opens, so from here on only the DataSet carries the row.
                                objConn.Close();
                                // With no pending row, no server connection is made and the method
                                // just re-enables the timer below.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    //Server Insert
                                    using (var conn = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        // This block runs on the upload connection from
                                        // cn.getConnectionServerUpload; the marking block further
                                        // down runs on the local connection.
                                        using (var cmd = new SqlCommand("", conn))
                                        {
                                            try
                                            {
                                                conn.Open();
                                                // @BranchId is added once and stays on the command
                                                // through every CommandText change below. The UPDATE
                                                // and INSERT use it, while the DELETE statements put
                                                // the branch id into the text instead.
                                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first leaves
                                                // only the row about to be copied, so the join and
                                                // NOT EXISTS below act on that row alone.
                                                cmd.CommandText = "DELETE FROM Z_Temp_Banquet_Req WHERE BranchId=" + PageBase.BranchId;
                                                cmd.ExecuteNonQuery();

                                                // With no ColumnMappings set, SqlBulkCopy maps
                                                // DataTable columns to staging columns by ordinal,
                                                // so the order of strBanquet_Req1 decides where each
                                                // value lands.
                                                using (var s = new SqlBulkCopy(conn))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is measured in seconds.
                                                        s.BulkCopyTimeout = 60000; s.DestinationTableName = "Z_Temp_Banquet_Req";
                                                        s.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed copy is logged as step 1 and not
                                                        // rethrown, so the UPDATE and INSERT still run
                                                        // against an empty staging set. Both then affect 0
                                                        // rows, intResult stays 0, and the local row is not
                                                        // marked.
                                                        cn.write_Log("Banquet_Req", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        s.Close();
                                                    }
                                                }

                                                // CommandTimeout is in seconds: the server merge
                                                // gets 60, while the local marking block sets 60000.
                                                cmd.CommandTimeout = 60;
                                                // Updates the server row whose BanquetReqId and
                                                // BranchId match the staged row. Example: if pending
                                                // row 42 is already on the server, this returns 1,
                                                // the INSERT returns 0, and intResult ends at 1.
                                                strQuery = "UPDATE d1 SET " + strBanquet_Req2 + " FROM Banquet_Req d1 INNER JOIN Z_Temp_Banquet_Req d2 ON d1.BanquetReqId=d2.BanquetReqId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd.CommandText = strQuery;
                                                intResult = intResult + cmd.ExecuteNonQuery();

                                                // Inserts the staged row only when no server row has
                                                // its BanquetReqId and BranchId, so a staged row is
                                                // either updated or inserted, not both. Example: if
                                                // row 42 is missing on the server, the UPDATE
                                                // returns 0, this returns 1, and intResult is 1.
                                                strQuery = " INSERT INTO Banquet_Req (" + strBanquet_Req1 + ")";
                                                strQuery = strQuery + " SELECT " + strBanquet_Req1;
                                                strQuery = strQuery + " FROM Z_Temp_Banquet_Req tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT BanquetReqId,BranchId FROM Banquet_Req tbl WHERE tbl.BanquetReqId=tb.BanquetReqId AND tbl.BranchId=tb.BranchId)";
                                                cmd.CommandText = strQuery;
                                                intResult = intResult + cmd.ExecuteNonQuery();

                                                // Empties this branch's server staging rows again;
                                                // this count is not added to intResult.
                                                strQuery = " ;DELETE FROM Z_Temp_Banquet_Req WHERE BranchId=" + PageBase.BranchId;
                                                cmd.CommandText = strQuery;
                                                cmd.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step 2 covers opening the server connection and
                                                // every statement above. After the first failing
                                                // statement the rest are skipped, so intResult holds
                                                // only what finished before it.
                                                cn.write_Log("Banquet_Req", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conn.Close();
                                            }
                                        }
                                    }

                                    //Server Update
                                    if (intResult >= ds.Tables[0].Rows.Count)
                                    {
                                        // Reached only when intResult is at least the number of
                                        // rows read, which is 1 for a TOP 1 read, so the row was
                                        // updated or inserted on the server. This block uses the
                                        // local connection and a local table also named
                                        // Z_Temp_Banquet_Req.
                                        using (var conn = new SqlConnection(cn.getConnection()))
                                        {
                                            using (var cmd = new SqlCommand("", conn))
                                            {
                                                try
                                                {
                                                    conn.Open();
                                                    // Uses the same clear-then-copy pattern as the
                                                    // server side, so the local staging table holds
                                                    // exactly the row just sent.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_Banquet_Req WHERE BranchId=" + PageBase.BranchId;
                                                    cmd.ExecuteNonQuery();
                                                    using (var s = new SqlBulkCopy(conn))
                                                    {
                                                        try
                                                        {
                                                            s.BulkCopyTimeout = 60000; s.DestinationTableName = "Z_Temp_Banquet_Req";
                                                            s.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If this step-3 copy fails, the join below finds
                                                            // nothing and nothing is marked. The row is sent
                                                            // again next tick, where the server UPDATE handles
                                                            // it as an existing row.
                                                            cn.write_Log("Banquet_Req", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            s.Close();
                                                        }
                                                    }

                                                    cmd.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on local rows matching the
                                                    // staged BanquetReqId and BranchId, which removes
                                                    // the row from the next tick's SELECT. The DELETE in
                                                    // the same batch then clears this branch's staging
                                                    // rows.
                                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_Req d1 INNER JOIN Z_Temp_Banquet_Req d2 ON d1.BanquetReqId=d2.BanquetReqId AND d1.BranchId=d2.BranchId;";
                                                    strQuery = strQuery + " ;DELETE FROM Z_Temp_Banquet_Req WHERE BranchId=" + PageBase.BranchId;
                                                    cmd.CommandText = strQuery;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // After a step-4 failure the row keeps
                                                    // ServerUpdate1=0 and is sent again later, even
                                                    // though the server already holds it.
                                                    cn.write_Log("Banquet_Req", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn.Close();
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
                // On the normal path the timer resumes, so the next pending row is picked up on
                // the next tick.
                tmrBanquet_Req.Enabled = true;
            }
            catch (Exception Ex)
            {
                // Step 5 covers failures outside the inner try blocks, such as opening the local
                // connection or a SELECT that fails because strBanquet_Req1 holds no usable column
                // list.
                cn.write_Log("Banquet_Req", "5", "***Error Found******" + Ex.ToString() + "******Error Found***");
                // The timer is turned back on after an error too, so a failing tick is retried
                // instead of stopping this table's sync.
                tmrBanquet_Req.Enabled = true;
            }
        }


        /// <summary>
        /// Fills strBanquet_ReqLog1 (column list) and strBanquet_ReqLog2 (SET clause) from the
        /// first cells of the first two result sets, and needs two non-empty result sets just as
        /// tmrBanquet_Req_Get does.
        /// </summary>
        private void tmrBanquet_ReqLog_Get()
        {
            using (SqlConnection sqlConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand sqlComm = new SqlCommand())
                {
                    using (SqlDataAdapter sqlAdp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "";
                            // The table name passed here must match the table that
                            // tmrBanquet_ReqLog_Tick reads and writes.
                            strQuery = "EXEC Set_XMLdata1_TypeIUD 'Banquet_ReqLog'";
                            if (sqlConn.State == ConnectionState.Open)
                                sqlConn.Close();
                            sqlConn.Open();
                            sqlComm.CommandText = strQuery;
                            sqlComm.Connection = sqlConn;
                            sqlAdp.SelectCommand = sqlComm;
                            sqlAdp.Fill(ds);
                            sqlConn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // The column order must match Z_Temp_Banquet_ReqLog, because the
                                // bulk copy maps by ordinal.
                                strBanquet_ReqLog1 = ds.Tables[0].Rows[0][0].ToString();
                                // Used after SET in an UPDATE whose aliases are d1 for
                                // Banquet_ReqLog and d2 for its staging row.
                                strBanquet_ReqLog2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same one-row sync as tmrBanquet_Req_Tick for Banquet_ReqLog, with rows matched on LogId
        /// together with BranchId.
        /// </summary>
        private void tmrBanquet_ReqLog_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBanquet_ReqLog.Enabled = false;
                int intResult = 0;
                string strQuery = "";

                using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objComm = new SqlCommand())
                    {
                        using (SqlDataAdapter objAdp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest LogId of this branch still at ServerUpdate1=0 is sent
                                // first.
                                strQuery = "SELECT TOP 1 " + strBanquet_ReqLog1 + " FROM Banquet_ReqLog WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY LogId";
                                if (objConn.State == ConnectionState.Open)
                                    objConn.Close();
                                objConn.Open();
                                objComm.CommandText = strQuery;
                                objComm.Connection = objConn;
                                objAdp.SelectCommand = objComm;
                                objAdp.Fill(ds);
                                objConn.Close();
                                // Nothing pending means no server work and no marking on this
                                // tick.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    //Server Insert
                                    using (var conn = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        // Runs on the upload connection; any failure here is
                                        // logged as step 2 or step 1 and leaves intResult short of
                                        // the row count.
                                        using (var cmd = new SqlCommand("", conn))
                                        {
                                            try
                                            {
                                                conn.Open();
                                                // This parameter is shared by the UPDATE and INSERT
                                                // below, which replace CommandText without clearing
                                                // Parameters.
                                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Empties this branch's server staging rows so only
                                                // the row about to be copied takes part in the join.
                                                cmd.CommandText = "DELETE FROM Z_Temp_Banquet_ReqLog WHERE BranchId=" + PageBase.BranchId;
                                                cmd.ExecuteNonQuery();
                                                using (var s = new SqlBulkCopy(conn))
                                                {
                                                    try
                                                    {
                                                        s.BulkCopyTimeout = 60000; s.DestinationTableName = "Z_Temp_Banquet_ReqLog";
                                                        // Columns go across by position, in the order given
                                                        // by strBanquet_ReqLog1.
                                                        s.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged and swallowed; the later statements then
                                                        // find no staged row and leave intResult at 0.
                                                        cn.write_Log("Banquet_ReqLog", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        s.Close();
                                                    }
                                                }

                                                cmd.CommandTimeout = 60;
                                                // Counts 1 when the server already has this LogId
                                                // for the branch, and 0 otherwise.
                                                strQuery = "UPDATE d1 SET " + strBanquet_ReqLog2 + " FROM Banquet_ReqLog d1 INNER JOIN Z_Temp_Banquet_ReqLog d2 ON d1.LogId=d2.LogId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd.CommandText = strQuery;
                                                intResult = intResult + cmd.ExecuteNonQuery();

                                                strQuery = " INSERT INTO Banquet_ReqLog (" + strBanquet_ReqLog1 + ")";
                                                strQuery = strQuery + " SELECT " + strBanquet_ReqLog1;
                                                // Counts 1 only when the server lacks the LogId and
                                                // BranchId pair, so exactly one of the two
                                                // statements counts for a staged row.
                                                strQuery = strQuery + " FROM Z_Temp_Banquet_ReqLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT LogId,BranchId FROM Banquet_ReqLog tbl WHERE tbl.LogId=tb.LogId AND tbl.BranchId=tb.BranchId)";
                                                cmd.CommandText = strQuery;
                                                intResult = intResult + cmd.ExecuteNonQuery();

                                                strQuery = " ;DELETE FROM Z_Temp_Banquet_ReqLog WHERE BranchId=" + PageBase.BranchId;
                                                cmd.CommandText = strQuery;
                                                // Empties this branch's server staging rows again;
                                                // the count is discarded.
                                                cmd.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("Banquet_ReqLog", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conn.Close();
                                            }
                                        }
                                    }

                                    //Server Update
                                    if (intResult >= ds.Tables[0].Rows.Count)
                                    {
                                        // Runs only when the server UPDATE or INSERT took effect;
                                        // it repeats the staging on the local database to flag the
                                        // row.
                                        using (var conn = new SqlConnection(cn.getConnection()))
                                        {
                                            using (var cmd = new SqlCommand("", conn))
                                            {
                                                try
                                                {
                                                    conn.Open();
                                                    // Clears local staging rows for the branch before
                                                    // the single row is copied in.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_Banquet_ReqLog WHERE BranchId=" + PageBase.BranchId;
                                                    cmd.ExecuteNonQuery();
                                                    using (var s = new SqlBulkCopy(conn))
                                                    {
                                                        try
                                                        {
                                                            s.BulkCopyTimeout = 60000; s.DestinationTableName = "Z_Temp_Banquet_ReqLog";
                                                            s.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failed local copy leaves the join empty, so the
                                                            // row stays at ServerUpdate1=0 and the next tick
                                                            // updates it on the server again.
                                                            cn.write_Log("Banquet_ReqLog", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            s.Close();
                                                        }
                                                    }

                                                    cmd.CommandTimeout = 60000;
                                                    // Marks the row sent and clears the branch's local
                                                    // staging rows in one batch.
                                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_ReqLog d1 INNER JOIN Z_Temp_Banquet_ReqLog d2 ON d1.LogId=d2.LogId AND d1.BranchId=d2.BranchId;";
                                                    strQuery = strQuery + " ;DELETE FROM Z_Temp_Banquet_ReqLog WHERE BranchId=" + PageBase.BranchId;
                                                    cmd.CommandText = strQuery;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // If marking fails, the row is resent later and
                                                    // takes the server UPDATE path.
                                                    cn.write_Log("Banquet_ReqLog", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn.Close();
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
                // Re-enabled after a completed pass, whether or not a row was sent.
                tmrBanquet_ReqLog.Enabled = true;
            }
            catch (Exception Ex)
            {
                // Re-enabled after an error too, so Banquet_ReqLog keeps being retried.
                cn.write_Log("Banquet_ReqLog", "5", "***Error Found******" + Ex.ToString() + "******Error Found***");
                tmrBanquet_ReqLog.Enabled = true;
            }
        }



        /// <summary>
        /// Fills strBanquet_Sale1 and strBanquet_Sale2 for tmrBanquet_Sale_Tick from the first
        /// cells of the procedure's first two result sets.
        /// </summary>
        private void tmrBanquet_Sale_Get()
        {
            using (SqlConnection sqlConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand sqlComm = new SqlCommand())
                {
                    using (SqlDataAdapter sqlAdp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "";
                            // Only the table name in this call differs from the other _Get
                            // methods.
                            strQuery = "EXEC Set_XMLdata1_TypeIUD 'Banquet_Sale'";
                            if (sqlConn.State == ConnectionState.Open)
                                sqlConn.Close();
                            sqlConn.Open();
                            sqlComm.CommandText = strQuery;
                            sqlComm.Connection = sqlConn;
                            sqlAdp.SelectCommand = sqlComm;
                            sqlAdp.Fill(ds);
                            sqlConn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Column list whose order must follow Z_Temp_Banquet_Sale, because
                                // of the ordinal bulk copy.
                                strBanquet_Sale1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET clause over aliases d1 (Banquet_Sale) and d2
                                // (Z_Temp_Banquet_Sale).
                                strBanquet_Sale2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Syncs Banquet_Sale one row per tick, matching server and local rows on BanquetId with
        /// BranchId. The timer stays off until the pass or its error handling ends.
        /// </summary>
        private void tmrBanquet_Sale_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBanquet_Sale.Enabled = false;
                int intResult = 0;
                string strQuery = "";

                using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objComm = new SqlCommand())
                    {
                        using (SqlDataAdapter objAdp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest BanquetId of this branch still at ServerUpdate1=0
                                // goes first.
                                strQuery = "SELECT TOP 1 " + strBanquet_Sale1 + " FROM Banquet_Sale WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY BanquetId";
                                if (objConn.State == ConnectionState.Open)
                                    objConn.Close();
                                objConn.Open();
                                objComm.CommandText = strQuery;
                                objComm.Connection = objConn;
                                objAdp.SelectCommand = objComm;
                                objAdp.Fill(ds);
                                objConn.Close();
                                // Continues only when a pending row was read.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    //Server Insert
                                    using (var conn = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        // Server phase, on the upload connection.
                                        using (var cmd = new SqlCommand("", conn))
                                        {
                                            try
                                            {
                                                conn.Open();
                                                // Kept on the command for the UPDATE and INSERT that
                                                // follow.
                                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's staging rows so only the
                                                // copied row is joined.
                                                cmd.CommandText = "DELETE FROM Z_Temp_Banquet_Sale WHERE BranchId=" + PageBase.BranchId;
                                                cmd.ExecuteNonQuery();

                                                using (var s = new SqlBulkCopy(conn))
                                                {
                                                    try
                                                    {
                                                        // Timeout in seconds; columns are matched by
                                                        // ordinal.
                                                        s.BulkCopyTimeout = 60000; s.DestinationTableName = "Z_Temp_Banquet_Sale";
                                                        s.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed copy is logged as step 1; both statements
                                                        // below then affect 0 rows.
                                                        cn.write_Log("Banquet_Sale", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        s.Close();
                                                    }
                                                }

                                                cmd.CommandTimeout = 60;
                                                // Updates the server row matching the staged
                                                // BanquetId and BranchId; 1 when it already exists.
                                                strQuery = "UPDATE d1 SET " + strBanquet_Sale2 + " FROM Banquet_Sale d1 INNER JOIN Z_Temp_Banquet_Sale d2 ON d1.BanquetId=d2.BanquetId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd.CommandText = strQuery;
                                                intResult = intResult + cmd.ExecuteNonQuery();

                                                strQuery = " INSERT INTO Banquet_Sale (" + strBanquet_Sale1 + ")";
                                                strQuery = strQuery + " SELECT " + strBanquet_Sale1;
                                                // Inserts only when the server has no row with this
                                                // BanquetId and BranchId; 1 when it was missing.
                                                strQuery = strQuery + " FROM Z_Temp_Banquet_Sale tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT BanquetId,BranchId FROM Banquet_Sale tbl WHERE tbl.BanquetId=tb.BanquetId AND tbl.BranchId=tb.BranchId)";
                                                cmd.CommandText = strQuery;
                                                intResult = intResult + cmd.ExecuteNonQuery();

                                                strQuery = " ;DELETE FROM Z_Temp_Banquet_Sale WHERE BranchId=" + PageBase.BranchId;
                                                cmd.CommandText = strQuery;
                                                cmd.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step 2: any server failure stops the remaining
                                                // statements and keeps intResult below 1 unless one
                                                // statement already finished.
                                                cn.write_Log("Banquet_Sale", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conn.Close();
                                            }
                                        }
                                    }

                                    //Server Update
                                    if (intResult >= ds.Tables[0].Rows.Count)
                                    {
                                        // Marking phase on the local connection, reached once the
                                        // server has taken the row.
                                        using (var conn = new SqlConnection(cn.getConnection()))
                                        {
                                            using (var cmd = new SqlCommand("", conn))
                                            {
                                                try
                                                {
                                                    conn.Open();
                                                    // Clears this branch's local staging rows before the
                                                    // row is copied in.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_Banquet_Sale WHERE BranchId=" + PageBase.BranchId;
                                                    cmd.ExecuteNonQuery();
                                                    using (var s = new SqlBulkCopy(conn))
                                                    {
                                                        try
                                                        {
                                                            s.BulkCopyTimeout = 60000; s.DestinationTableName = "Z_Temp_Banquet_Sale";
                                                            s.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // With no staged row, the UPDATE below marks nothing
                                                            // and the row is resent next tick.
                                                            cn.write_Log("Banquet_Sale", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            s.Close();
                                                        }
                                                    }

                                                    cmd.CommandTimeout = 60000;
                                                    // Flags the sent row with ServerUpdate1=1 and clears
                                                    // the branch's local staging rows.
                                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_Sale d1 INNER JOIN Z_Temp_Banquet_Sale d2 ON d1.BanquetId=d2.BanquetId AND d1.BranchId=d2.BranchId;";
                                                    strQuery = strQuery + " ;DELETE FROM Z_Temp_Banquet_Sale WHERE BranchId=" + PageBase.BranchId;
                                                    cmd.CommandText = strQuery;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // The row then stays pending and goes through the
                                                    // server UPDATE on a later tick.
                                                    cn.write_Log("Banquet_Sale", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn.Close();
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
                // Resumes the timer after a completed pass.
                tmrBanquet_Sale.Enabled = true;
            }
            catch (Exception Ex)
            {
                // Local SELECT or connection failures land here as step 5, and the timer is still
                // turned back on.
                cn.write_Log("Banquet_Sale", "5", "***Error Found******" + Ex.ToString() + "******Error Found***");
                tmrBanquet_Sale.Enabled = true;
            }
        }

        /// <summary>
        /// Fills strBanquet_Transaction1 and strBanquet_Transaction2 for
        /// tmrBanquet_Transaction_Tick and needs two non-empty result sets.
        /// </summary>
        private void tmrBanquet_Transaction_Get()
        {
            using (SqlConnection sqlConn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand sqlComm = new SqlCommand())
                {
                    using (SqlDataAdapter sqlAdp = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strQuery = "";
                            // The table name here must match the table used by the tick handler.
                            strQuery = "EXEC Set_XMLdata1_TypeIUD 'Banquet_Transaction'";
                            if (sqlConn.State == ConnectionState.Open)
                                sqlConn.Close();
                            sqlConn.Open();
                            sqlComm.CommandText = strQuery;
                            sqlComm.Connection = sqlConn;
                            sqlAdp.SelectCommand = sqlComm;
                            sqlAdp.Fill(ds);
                            sqlConn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Column list for SELECT and INSERT, in the same column order as
                                // Z_Temp_Banquet_Transaction.
                                strBanquet_Transaction1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET text for an UPDATE with d1 as Banquet_Transaction and d2 as
                                // its staging row.
                                strBanquet_Transaction2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Syncs Banquet_Transaction one row per tick, matching on TROrderId with BranchId, through
        /// the same server merge and local marking phases as the other handlers.
        /// </summary>
        private void tmrBanquet_Transaction_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrBanquet_Transaction.Enabled = false;
                int intResult = 0;
                string strQuery = "";

                using (SqlConnection objConn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand objComm = new SqlCommand())
                    {
                        using (SqlDataAdapter objAdp = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest TROrderId of this branch still at ServerUpdate1=0 is
                                // picked.
                                strQuery = "SELECT TOP 1 " + strBanquet_Transaction1 + " FROM Banquet_Transaction WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY TROrderId";
                                if (objConn.State == ConnectionState.Open)
                                    objConn.Close();
                                objConn.Open();
                                objComm.CommandText = strQuery;
                                objComm.Connection = objConn;
                                objAdp.SelectCommand = objComm;
                                objAdp.Fill(ds);
                                objConn.Close();
                                // No pending row means the pass ends and the timer is re-enabled.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    //Server Insert
                                    using (var conn = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        // Server phase on the upload connection; its results feed
                                        // intResult.
                                        using (var cmd = new SqlCommand("", conn))
                                        {
                                            try
                                            {
                                                conn.Open();
                                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's server staging rows so only
                                                // the copied row is joined.
                                                cmd.CommandText = "DELETE FROM Z_Temp_Banquet_Transaction WHERE BranchId=" + PageBase.BranchId;
                                                cmd.ExecuteNonQuery();
                                                using (var s = new SqlBulkCopy(conn))
                                                {
                                                    try
                                                    {
                                                        // Ordinal column mapping, timeout in seconds.
                                                        s.BulkCopyTimeout = 60000; s.DestinationTableName = "Z_Temp_Banquet_Transaction";
                                                        s.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged as step 1; the merge then finds nothing and
                                                        // the row is not marked.
                                                        cn.write_Log("Banquet_Transaction", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        s.Close();
                                                    }
                                                }

                                                cmd.CommandTimeout = 60;
                                                // Adds 1 to intResult when the server already holds
                                                // this TROrderId for the branch.
                                                strQuery = "UPDATE d1 SET " + strBanquet_Transaction2 + " FROM Banquet_Transaction d1 INNER JOIN Z_Temp_Banquet_Transaction d2 ON d1.TROrderId=d2.TROrderId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd.CommandText = strQuery;
                                                intResult = intResult + cmd.ExecuteNonQuery();

                                                // Adds 1 only when the server lacks the row, so an
                                                // update and an insert never both count for it.
                                                strQuery = " INSERT INTO Banquet_Transaction (" + strBanquet_Transaction1 + ")";
                                                strQuery = strQuery + " SELECT " + strBanquet_Transaction1;
                                                strQuery = strQuery + " FROM Z_Temp_Banquet_Transaction tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TROrderId,BranchId FROM Banquet_Transaction tbl WHERE tbl.TROrderId=tb.TROrderId AND tbl.BranchId=tb.BranchId)";
                                                cmd.CommandText = strQuery;
                                                intResult = intResult + cmd.ExecuteNonQuery();

                                                strQuery = " ;DELETE FROM Z_Temp_Banquet_Transaction WHERE BranchId=" + PageBase.BranchId;
                                                cmd.CommandText = strQuery;
                                                cmd.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step 2 failures leave the row pending for a later
                                                // tick.
                                                cn.write_Log("Banquet_Transaction", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                conn.Close();
                                            }
                                        }
                                    }

                                    //Server Update
                                    if (intResult >= ds.Tables[0].Rows.Count)
                                    {
                                        // Local marking runs only when intResult reached the
                                        // single row read.
                                        using (var conn = new SqlConnection(cn.getConnection()))
                                        {
                                            using (var cmd = new SqlCommand("", conn))
                                            {
                                                try
                                                {
                                                    conn.Open();
                                                    // Clears this branch's local staging rows so the
                                                    // join sees only the sent row.
                                                    cmd.CommandText = "DELETE FROM Z_Temp_Banquet_Transaction WHERE BranchId=" + PageBase.BranchId;
                                                    cmd.ExecuteNonQuery();
                                                    using (var s = new SqlBulkCopy(conn))
                                                    {
                                                        try
                                                        {
                                                            s.BulkCopyTimeout = 60000; s.DestinationTableName = "Z_Temp_Banquet_Transaction";
                                                            s.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If the local copy fails, nothing is marked and the
                                                            // next tick resends the row.
                                                            cn.write_Log("Banquet_Transaction", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            s.Close();
                                                        }
                                                    }

                                                    cmd.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the staged row and then
                                                    // clears this branch's local staging rows.
                                                    strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_Transaction d1 INNER JOIN Z_Temp_Banquet_Transaction d2 ON d1.TROrderId=d2.TROrderId AND d1.BranchId=d2.BranchId;";
                                                    strQuery = strQuery + " ;DELETE FROM Z_Temp_Banquet_Transaction WHERE BranchId=" + PageBase.BranchId;
                                                    cmd.CommandText = strQuery;
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step 4 failures leave ServerUpdate1=0, so the row
                                                    // is resent and updated on the server again.
                                                    cn.write_Log("Banquet_Transaction", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    conn.Close();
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
                // Resumes the timer once the pass is complete.
                tmrBanquet_Transaction.Enabled = true;
            }
            catch (Exception Ex)
            {
                // Step 5 logs failures outside the inner blocks; the timer is re-enabled on the
                // next line so the table keeps syncing.
                cn.write_Log("Banquet_Transaction", "5", "***Error Found******" + Ex.ToString() + "******Error Found***");
                tmrBanquet_Transaction.Enabled = true;
            }
        }
    }
}
