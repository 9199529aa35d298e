/*
 * Keeps four banquet tables in step between a local database and an upload server, moving one row
 * per timer tick for each table. For each table a _Get method runs the stored procedure
 * Set_XMLdata1_TypeIUD with the table name and stores two SQL fragments in fields: a column list,
 * and a SET list for an UPDATE. The matching Tick handler reads the lowest-keyed local row of the
 * branch that still has ServerUpdate1=0, bulk-copies it into a Z_Temp_ staging table on the
 * server, and upserts it into the server table. When the server reports at least as many affected
 * rows as were sent, the tick stages the row again locally and sets ServerUpdate1=1 on it. _Get
 * has to run before the first tick of its timer, because the tick splices those fields into its
 * queries. Each tick turns off its own timer while it works and turns it back on afterwards, and
 * failures are logged through cn.write_Log with the table name and a step code from 1 to 5 rather
 * than thrown.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Data;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        # region Banquet_BookingLog
        // Get string parameter for Banquet_BookingLog table
        private void tmrBanquet_BookingLog_Get()
        {
            #region Start
            {
                // Runs Set_XMLdata1_TypeIUD for Banquet_BookingLog on the local connection and
                // keeps the first cell of the first two result sets. strBanquet_BookingLog1
                // becomes the column list that the tick uses in its SELECT and INSERT, and
                // strBanquet_BookingLog2 becomes the SET clause of the server UPDATE. This method
                // has no catch, so a failed call or read throws to its caller. If the second read
                // throws, strBanquet_BookingLog1 has already been replaced and
                // strBanquet_BookingLog2 keeps its old value.
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand selectCMD = new SqlCommand())
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                        {
                            using (DataSet dataSet = new DataSet())
                            {
                                string qry = "EXEC Set_XMLdata1_TypeIUD 'Banquet_BookingLog'";

                                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                selectCMD.CommandText = qry;
                                selectCMD.Connection = cnn;
                                dataAdapter.SelectCommand = selectCMD;
                                // Fill turns each result set of the procedure into one DataTable,
                                // in the order returned, so Tables[0] and Tables[1] are the
                                // procedure's first and second SELECT.
                                dataAdapter.Fill(dataSet);
                                cnn.Close();

                                // Only the table count is tested. The reads below still need a
                                // second result set and a row in each, and they take column 0 of
                                // row 0 as text.
                                if (dataSet.Tables.Count > 0)
                                {
                                    strBanquet_BookingLog1 = dataSet.Tables[0].Rows[0][0].ToString();
                                    strBanquet_BookingLog2 = dataSet.Tables[1].Rows[0][0].ToString();
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }

        // tick event for timer Banquet_BookingLog
        private void tmrBanquet_BookingLog_Tick(object sender, EventArgs e)
        {
            // The outer try catches what the inner tries do not, chiefly the local SELECT, and
            // logs it as step code 5. If strBanquet_BookingLog1 is empty or null, the
            // concatenation yields invalid SQL and ends up here.
            try
            {
                #region Start
                // Turning the timer off first keeps a slow run from being overlapped by the next
                // tick. Both the normal end and the outer catch turn it back on, so one failure
                // does not stop the cycle.
                tmrBanquet_BookingLog.Enabled = false;
                // flgExist adds up the rows changed by the server UPDATE and INSERT. It stays 0 if
                // the upload step throws before those statements finish, and that 0 later stops
                // the local row from being marked.
                int flgExist = 0;
                string qry = "";

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand selectCMD = new SqlCommand())
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                        {
                            using (DataSet dataSet = new DataSet())
                            {
                                // TOP 1 with ORDER BY BanquetIdLog picks the single lowest-keyed
                                // unsent row of this branch, so the backlog drains one row per
                                // tick in key order. The DataTable's columns follow the order of
                                // strBanquet_BookingLog1.
                                qry = "SELECT TOP 1 " + strBanquet_BookingLog1 + " FROM Banquet_BookingLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY BanquetIdLog";

                                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                selectCMD.CommandText = qry;
                                // Only the branch id is passed as a parameter; the column list
                                // goes into the text as it stands.
                                selectCMD.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                selectCMD.Connection = cnn;
                                dataAdapter.SelectCommand = selectCMD;
                                dataAdapter.Fill(dataSet);
                                cnn.Close();

                                // With no unsent row, both phases are skipped and the timer is
                                // simply turned back on.
                                if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                                {
                                    //--- To server
                                    using (SqlConnection cnnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        // The command starts with empty text. Each statement below
                                        // is put into CommandText and run in turn on the same open
                                        // upload connection.
                                        using (SqlCommand cmdServerAll = new SqlCommand("", cnnServer))
                                        {
                                            // A failure anywhere from opening the connection to
                                            // the final DELETE is logged with step code 2 and
                                            // swallowed. The tick then goes on to the check below
                                            // with whatever flgExist had reached.
                                            try
                                            {
                                                cnnServer.Open();
                                                // The parameter is added once and stays on the
                                                // command while CommandText changes, so every
                                                // statement below can use @BranchId.
                                                cmdServerAll.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first removes
                                                // anything left by an earlier run whose trailing
                                                // DELETE was skipped by an exception, so the join
                                                // below sees only the row just read.
                                                cmdServerAll.CommandText = "DELETE FROM Z_Temp_Banquet_BookingLog WHERE BranchId=@BranchId";
                                                cmdServerAll.ExecuteNonQuery();

                                                using (SqlBulkCopy blkCopy = new SqlBulkCopy(cnnServer))
                                                {
                                                    // A bulk-copy failure is logged with step code 1 and
                                                    // swallowed. The UPDATE and INSERT still run, but
                                                    // with nothing staged they change zero rows, so
                                                    // flgExist stays 0 and the local row is not marked.
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds. With no
                                                        // ColumnMappings, SqlBulkCopy matches columns by
                                                        // position, so the order of strBanquet_BookingLog1
                                                        // must fit the column layout of
                                                        // Z_Temp_Banquet_BookingLog.
                                                        blkCopy.BulkCopyTimeout = 60000;
                                                        blkCopy.DestinationTableName = "Z_Temp_Banquet_BookingLog";
                                                        blkCopy.WriteToServer(dataSet.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("Banquet_BookingLog", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                }

                                                // CommandTimeout is in seconds and applies to each
                                                // of the three statements that follow on this
                                                // command.
                                                cmdServerAll.CommandTimeout = 60;
                                                // Server rows that match the staged row on
                                                // BanquetIdLog and BranchId are overwritten with the
                                                // SET list from strBanquet_BookingLog2.
                                                // ExecuteNonQuery returns how many rows changed.
                                                qry = "UPDATE d1 SET " + strBanquet_BookingLog2 + " FROM Banquet_BookingLog d1 INNER JOIN Z_Temp_Banquet_BookingLog d2 ON d1.BanquetIdLog=d2.BanquetIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServerAll.CommandText = qry;
                                                flgExist = flgExist + cmdServerAll.ExecuteNonQuery();

                                                // The INSERT copies only staged rows whose key pair
                                                // is not on the server yet. Because it runs after
                                                // the UPDATE, the two together act as an upsert that
                                                // counts the staged row once. An existing row gives
                                                // UPDATE 1 and INSERT 0, a new row gives 0 and 1, so
                                                // flgExist ends at 1 either way.
                                                qry = " INSERT INTO Banquet_BookingLog (" + strBanquet_BookingLog1 + ")";
                                                qry = qry + " SELECT " + strBanquet_BookingLog1;
                                                qry = qry + " FROM Z_Temp_Banquet_BookingLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT BanquetIdLog,BranchId FROM Banquet_BookingLog tbl WHERE tbl.BanquetIdLog=tb.BanquetIdLog AND tbl.BranchId=tb.BranchId)";
                                                cmdServerAll.CommandText = qry;
                                                flgExist = flgExist + cmdServerAll.ExecuteNonQuery();

                                                // Emptying this branch's staging rows leaves the
                                                // server table as the only copy of the row.
                                                qry = " ;DELETE FROM Z_Temp_Banquet_BookingLog WHERE BranchId=@BranchId";
                                                cmdServerAll.CommandText = qry;
                                                cmdServerAll.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("Banquet_BookingLog", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            cnnServer.Close();
                                        }
                                    }

                                    //--- From server
                                    if (!(flgExist < dataSet.Tables[0].Rows.Count))
                                    {
                                        // The local row is marked only when flgExist is not below
                                        // the row count, which TOP 1 makes 1. A successful update
                                        // or insert gives 1 and marking goes ahead. An upload
                                        // failure or an empty staging table leaves 0, 0 < 1, so
                                        // the row keeps ServerUpdate1=0 and is sent again next
                                        // tick. Despite its name, cnnServer here uses
                                        // cn.getConnection(), the string used for the first read.
                                        using (SqlConnection cnnServer = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdServerAll = new SqlCommand("", cnnServer))
                                            {
                                                // Any failure in this local phase is logged with
                                                // step code 4 and not rethrown.
                                                try
                                                {
                                                    cnnServer.Open();
                                                    cmdServerAll.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The local database has its own
                                                    // Z_Temp_Banquet_BookingLog. This branch's leftovers
                                                    // are cleared before the same one-row DataTable is
                                                    // copied in, so rows staged by an earlier failed run
                                                    // are not marked along with it.
                                                    cmdServerAll.CommandText = "DELETE FROM Z_Temp_Banquet_BookingLog WHERE BranchId=@BranchId";
                                                    cmdServerAll.ExecuteNonQuery();

                                                    using (SqlBulkCopy blkCopy = new SqlBulkCopy(cnnServer))
                                                    {
                                                        // A failure here is logged as step code 3. The
                                                        // UPDATE then has no staged row to join and marks
                                                        // nothing, so a later tick sends the row again and
                                                        // the server-side UPDATE overwrites the copy already
                                                        // there.
                                                        try
                                                        {
                                                            blkCopy.BulkCopyTimeout = 60000;
                                                            blkCopy.DestinationTableName = "Z_Temp_Banquet_BookingLog";
                                                            blkCopy.WriteToServer(dataSet.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("Banquet_BookingLog", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    }

                                                    // This timeout is 60000 seconds, against 60 in the
                                                    // upload phase.
                                                    cmdServerAll.CommandTimeout = 60000;
                                                    // The UPDATE and the staging DELETE are sent as one
                                                    // batch in a single ExecuteNonQuery. The join
                                                    // matches on BanquetIdLog and BranchId and has no
                                                    // WHERE on @BranchId. Setting ServerUpdate1=1 drops
                                                    // the row out of the SELECT filter, so the next tick
                                                    // moves on to the next key.
                                                    qry = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_BookingLog d1 INNER JOIN Z_Temp_Banquet_BookingLog d2 ON d1.BanquetIdLog=d2.BanquetIdLog AND d1.BranchId=d2.BranchId;";                                                   
                                                    qry = qry + " ;DELETE FROM Z_Temp_Banquet_BookingLog WHERE BranchId=@BranchId";
                                                    cmdServerAll.CommandText = qry;
                                                    cmdServerAll.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("Banquet_BookingLog", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                cnnServer.Close();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qry = null;
                // Inside the try this turns the timer back on after a normal run; the outer catch
                // does the same after a failure that reaches it.
                tmrBanquet_BookingLog.Enabled = true;
                #endregion
            }
            catch (Exception ex) { cn.write_Log("Banquet_BookingLog", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrBanquet_BookingLog.Enabled = true; }
        }
        #endregion

        #region Banquet_Instructions
        // Get string parameter for Banquet_Instructions table
        private void tmrBanquet_Instructions_Get()
        {
            #region Start
            {
                // Same procedure call as for Banquet_BookingLog, with the name
                // Banquet_Instructions. The first result set's cell becomes
                // strBanquet_Instructions1, the column list for the tick's SELECT and INSERT. The
                // second becomes strBanquet_Instructions2, the SET clause of its server UPDATE.
                // Exceptions reach the caller.
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand selectCMD = new SqlCommand())
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                        {
                            using (DataSet dataSet = new DataSet())
                            {
                                string qry = "EXEC Set_XMLdata1_TypeIUD 'Banquet_Instructions'";

                                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                selectCMD.CommandText = qry;
                                selectCMD.Connection = cnn;
                                dataAdapter.SelectCommand = selectCMD;
                                dataAdapter.Fill(dataSet);
                                cnn.Close();

                                // Whatever text the procedure returns goes straight into the
                                // tick's SQL, so two result sets with one row each are needed for
                                // both fields to be filled.
                                if (dataSet.Tables.Count > 0)
                                {
                                    strBanquet_Instructions1 = dataSet.Tables[0].Rows[0][0].ToString();
                                    strBanquet_Instructions2 = dataSet.Tables[1].Rows[0][0].ToString();
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }

        // tick event for timer Banquet_Instructions
        private void tmrBanquet_Instructions_Tick(object sender, EventArgs e)
        {
            // Same two-phase flow as the Banquet_BookingLog tick, keyed on BanquetInsId and
            // BranchId. It reads one unsent local row, upserts it on the upload server through
            // Z_Temp_Banquet_Instructions, and marks it locally once the server reports at least
            // one affected row. Step code 5 covers failures outside the inner catches.
            try
            {
                #region Start
                // Turned off for the duration of the run and turned back on at both exits of the
                // outer try, so ticks of this timer do not overlap.
                tmrBanquet_Instructions.Enabled = false;
                int flgExist = 0;
                string qry = "";

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand selectCMD = new SqlCommand())
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                        {
                            using (DataSet dataSet = new DataSet())
                            {
                                // Ordering by BanquetInsId picks the lowest unsent key of this
                                // branch. Both bulk copies below reuse the resulting one-row
                                // DataTable unchanged.
                                qry = "SELECT TOP 1 " + strBanquet_Instructions1 + " FROM Banquet_Instructions WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY BanquetInsId";

                                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                selectCMD.CommandText = qry;
                                selectCMD.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                selectCMD.Connection = cnn;
                                dataAdapter.SelectCommand = selectCMD;
                                dataAdapter.Fill(dataSet);
                                cnn.Close();

                                if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                                {
                                    //--- To server
                                    using (SqlConnection cnnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServerAll = new SqlCommand("", cnnServer))
                                        {
                                            try
                                            {
                                                cnnServer.Open();
                                                cmdServerAll.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's server staging rows so that
                                                // leftovers from an interrupted run do not take part
                                                // in the UPDATE or INSERT.
                                                cmdServerAll.CommandText = "DELETE FROM Z_Temp_Banquet_Instructions WHERE BranchId=@BranchId";
                                                cmdServerAll.ExecuteNonQuery();

                                                using (SqlBulkCopy blkCopy = new SqlBulkCopy(cnnServer))
                                                {
                                                    try
                                                    {
                                                        // SqlBulkCopy maps by ordinal here, so
                                                        // strBanquet_Instructions1 must list columns in the
                                                        // order of Z_Temp_Banquet_Instructions. A failure is
                                                        // logged as step code 1 and leaves flgExist at 0.
                                                        blkCopy.BulkCopyTimeout = 60000;
                                                        blkCopy.DestinationTableName = "Z_Temp_Banquet_Instructions";
                                                        blkCopy.WriteToServer(dataSet.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("Banquet_Instructions", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                }

                                                cmdServerAll.CommandTimeout = 60;
                                                // Example: if the server already holds BanquetInsId
                                                // 7 for this branch and 7 is staged, this UPDATE
                                                // returns 1 and the INSERT below returns 0, giving
                                                // flgExist 1.
                                                qry = "UPDATE d1 SET " + strBanquet_Instructions2 + " FROM Banquet_Instructions d1 INNER JOIN Z_Temp_Banquet_Instructions d2 ON d1.BanquetInsId=d2.BanquetInsId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServerAll.CommandText = qry;
                                                flgExist = flgExist + cmdServerAll.ExecuteNonQuery();

                                                // NOT EXISTS on BanquetInsId and BranchId keeps the
                                                // INSERT from duplicating a row the UPDATE just
                                                // handled. For a key the server lacks, the INSERT
                                                // returns 1 instead.
                                                qry = " INSERT INTO Banquet_Instructions (" + strBanquet_Instructions1 + ")";
                                                qry = qry + " SELECT " + strBanquet_Instructions1;
                                                qry = qry + " FROM Z_Temp_Banquet_Instructions tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT BanquetInsId,BranchId FROM Banquet_Instructions tbl WHERE tbl.BanquetInsId=tb.BanquetInsId AND tbl.BranchId=tb.BranchId)";
                                                cmdServerAll.CommandText = qry;
                                                flgExist = flgExist + cmdServerAll.ExecuteNonQuery();

                                                // A failure here is still caught as step code 2, but
                                                // flgExist already holds the UPDATE and INSERT
                                                // counts, so the local row is marked anyway.
                                                qry = " ;DELETE FROM Z_Temp_Banquet_Instructions WHERE BranchId=@BranchId";
                                                cmdServerAll.CommandText = qry;
                                                cmdServerAll.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("Banquet_Instructions", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            cnnServer.Close();
                                        }
                                    }

                                    //--- From server
                                    if (!(flgExist < dataSet.Tables[0].Rows.Count))
                                    {
                                        // Marking runs only when flgExist reached the one row
                                        // read. Like the BookingLog tick, it uses the local
                                        // connection string and the local
                                        // Z_Temp_Banquet_Instructions.
                                        using (SqlConnection cnnServer = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdServerAll = new SqlCommand("", cnnServer))
                                            {
                                                try
                                                {
                                                    cnnServer.Open();
                                                    cmdServerAll.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmdServerAll.CommandText = "DELETE FROM Z_Temp_Banquet_Instructions WHERE BranchId=@BranchId";
                                                    cmdServerAll.ExecuteNonQuery();

                                                    using (SqlBulkCopy blkCopy = new SqlBulkCopy(cnnServer))
                                                    {
                                                        try
                                                        {
                                                            blkCopy.BulkCopyTimeout = 60000;
                                                            blkCopy.DestinationTableName = "Z_Temp_Banquet_Instructions";
                                                            blkCopy.WriteToServer(dataSet.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("Banquet_Instructions", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    }

                                                    // The UPDATE and DELETE run as one batch with a
                                                    // 60000-second timeout. Step code 3 covers the bulk
                                                    // copy and step code 4 covers the rest of this
                                                    // phase.
                                                    cmdServerAll.CommandTimeout = 60000;
                                                    qry = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_Instructions d1 INNER JOIN Z_Temp_Banquet_Instructions d2 ON d1.BanquetInsId=d2.BanquetInsId AND d1.BranchId=d2.BranchId;";                                                   
                                                    qry = qry + " ;DELETE FROM Z_Temp_Banquet_Instructions WHERE BranchId=@BranchId";
                                                    cmdServerAll.CommandText = qry;
                                                    cmdServerAll.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("Banquet_Instructions", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                cnnServer.Close();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qry = null;
                tmrBanquet_Instructions.Enabled = true;
                #endregion
            }
            catch (Exception ex) { cn.write_Log("Banquet_Instructions", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrBanquet_Instructions.Enabled = true; }
        }
        #endregion

        # region Banquet_OrderMaster
        // Get string parameter for Banquet_OrderMaster table
        private void tmrBanquet_OrderMaster_Get()
        {
            #region Start
            {
                // Fetches the column list and SET clause for Banquet_OrderMaster from
                // Set_XMLdata1_TypeIUD and stores them in strBanquet_OrderMaster1 and
                // strBanquet_OrderMaster2. The tick reads both fields on every run.
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand selectCMD = new SqlCommand())
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                        {
                            using (DataSet dataSet = new DataSet())
                            {
                                string qry = "EXEC Set_XMLdata1_TypeIUD 'Banquet_OrderMaster'";

                                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                selectCMD.CommandText = qry;
                                selectCMD.Connection = cnn;
                                dataAdapter.SelectCommand = selectCMD;
                                dataAdapter.Fill(dataSet);
                                cnn.Close();

                                // The first field is assigned before the second result set is
                                // read, so a throw on Tables[1] leaves the pair out of step.
                                if (dataSet.Tables.Count > 0)
                                {
                                    strBanquet_OrderMaster1 = dataSet.Tables[0].Rows[0][0].ToString();
                                    strBanquet_OrderMaster2 = dataSet.Tables[1].Rows[0][0].ToString();
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }

        // tick event for timer Banquet_OrderMaster
        private void tmrBanquet_OrderMaster_Tick(object sender, EventArgs e)
        {
            // Same flow again, keyed on MROrderId and BranchId and staged through
            // Z_Temp_Banquet_OrderMaster on both databases. The step codes logged under
            // "Banquet_OrderMaster" mean the same as in the other ticks.
            try
            {
                #region Start
                // Keeps a run from overlapping the next tick; the timer is turned back on at the
                // end of the try and in its catch.
                tmrBanquet_OrderMaster.Enabled = false;
                int flgExist = 0;
                string qry = "";

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand selectCMD = new SqlCommand())
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                        {
                            using (DataSet dataSet = new DataSet())
                            {
                                // One unsent order row per tick, the lowest MROrderId of this
                                // branch. Rows with ServerUpdate1 other than 0 are never picked
                                // up.
                                qry = "SELECT TOP 1 " + strBanquet_OrderMaster1 + " FROM Banquet_OrderMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY MROrderId";

                                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                selectCMD.CommandText = qry;
                                selectCMD.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                selectCMD.Connection = cnn;
                                dataAdapter.SelectCommand = selectCMD;
                                dataAdapter.Fill(dataSet);
                                cnn.Close();

                                if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                                {
                                    //--- To server
                                    using (SqlConnection cnnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServerAll = new SqlCommand("", cnnServer))
                                        {
                                            try
                                            {
                                                cnnServer.Open();
                                                // The one @BranchId parameter serves the staging
                                                // DELETEs, the UPDATE and the INSERT that follow.
                                                cmdServerAll.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmdServerAll.CommandText = "DELETE FROM Z_Temp_Banquet_OrderMaster WHERE BranchId=@BranchId";
                                                cmdServerAll.ExecuteNonQuery();

                                                using (SqlBulkCopy blkCopy = new SqlBulkCopy(cnnServer))
                                                {
                                                    try
                                                    {
                                                        // In seconds. An error is logged as step code 1, and
                                                        // the statements after it then find nothing staged.
                                                        blkCopy.BulkCopyTimeout = 60000;
                                                        blkCopy.DestinationTableName = "Z_Temp_Banquet_OrderMaster";
                                                        blkCopy.WriteToServer(dataSet.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("Banquet_OrderMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                }

                                                cmdServerAll.CommandTimeout = 60;
                                                // strBanquet_OrderMaster2 is spliced in as the SET
                                                // list. Matching is on MROrderId and BranchId,
                                                // restricted to this branch's staged rows.
                                                qry = "UPDATE d1 SET " + strBanquet_OrderMaster2 + " FROM Banquet_OrderMaster d1 INNER JOIN Z_Temp_Banquet_OrderMaster d2 ON d1.MROrderId=d2.MROrderId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServerAll.CommandText = qry;
                                                flgExist = flgExist + cmdServerAll.ExecuteNonQuery();

                                                // The INSERT uses the same column list for target
                                                // and source, so staging and main table have to
                                                // share those column names. Only keys the server
                                                // lacks are inserted.
                                                qry = " INSERT INTO Banquet_OrderMaster (" + strBanquet_OrderMaster1 + ")";
                                                qry = qry + " SELECT " + strBanquet_OrderMaster1;
                                                qry = qry + " FROM Z_Temp_Banquet_OrderMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MROrderId,BranchId FROM Banquet_OrderMaster tbl WHERE tbl.MROrderId=tb.MROrderId AND tbl.BranchId=tb.BranchId)";
                                                cmdServerAll.CommandText = qry;
                                                flgExist = flgExist + cmdServerAll.ExecuteNonQuery();

                                                // Staging is left empty for this branch; the next
                                                // run clears it again before copying in any case.
                                                qry = " ;DELETE FROM Z_Temp_Banquet_OrderMaster WHERE BranchId=@BranchId";
                                                cmdServerAll.CommandText = qry;
                                                cmdServerAll.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("Banquet_OrderMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            cnnServer.Close();
                                        }
                                    }

                                    //--- From server
                                    if (!(flgExist < dataSet.Tables[0].Rows.Count))
                                    {
                                        // The check uses rows affected, not success flags: 1 from
                                        // either the UPDATE or the INSERT lets marking proceed,
                                        // and 0 from both leaves the order unsent for a retry.
                                        using (SqlConnection cnnServer = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdServerAll = new SqlCommand("", cnnServer))
                                            {
                                                try
                                                {
                                                    cnnServer.Open();
                                                    cmdServerAll.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Local staging is cleared for this branch before
                                                    // the copy, so only this tick's row and any other
                                                    // branches' staged rows can match the join.
                                                    cmdServerAll.CommandText = "DELETE FROM Z_Temp_Banquet_OrderMaster WHERE BranchId=@BranchId";
                                                    cmdServerAll.ExecuteNonQuery();

                                                    using (SqlBulkCopy blkCopy = new SqlBulkCopy(cnnServer))
                                                    {
                                                        try
                                                        {
                                                            blkCopy.BulkCopyTimeout = 60000;
                                                            blkCopy.DestinationTableName = "Z_Temp_Banquet_OrderMaster";
                                                            blkCopy.WriteToServer(dataSet.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("Banquet_OrderMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    }

                                                    // Batches the mark and the staging cleanup in one
                                                    // call; its failure is logged as step code 4.
                                                    cmdServerAll.CommandTimeout = 60000;
                                                    // Setting ServerUpdate1=1 on the matched order
                                                    // removes it from the next tick's SELECT.
                                                    qry = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_OrderMaster d1 INNER JOIN Z_Temp_Banquet_OrderMaster d2 ON d1.MROrderId=d2.MROrderId AND d1.BranchId=d2.BranchId;";                                                   
                                                    qry = qry + " ;DELETE FROM Z_Temp_Banquet_OrderMaster WHERE BranchId=@BranchId";
                                                    cmdServerAll.CommandText = qry;
                                                    cmdServerAll.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("Banquet_OrderMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                cnnServer.Close();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qry = null;
                tmrBanquet_OrderMaster.Enabled = true;
                #endregion
            }
            catch (Exception ex) { cn.write_Log("Banquet_OrderMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrBanquet_OrderMaster.Enabled = true; }
        }
        #endregion

        # region Banquet_OrderMasterLog
        // Get string parameter for Banquet_OrderMasterLog table
        private void tmrBanquet_OrderMasterLog_Get()
        {
            #region Start
            {
                // Loads the two SQL fragments for Banquet_OrderMasterLog: the column list into
                // strBanquet_OrderMasterLog1 and the UPDATE SET clause into
                // strBanquet_OrderMasterLog2. Nothing is caught here.
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand selectCMD = new SqlCommand())
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                        {
                            using (DataSet dataSet = new DataSet())
                            {
                                string qry = "EXEC Set_XMLdata1_TypeIUD 'Banquet_OrderMasterLog'";

                                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                selectCMD.CommandText = qry;
                                selectCMD.Connection = cnn;
                                dataAdapter.SelectCommand = selectCMD;
                                dataAdapter.Fill(dataSet);
                                cnn.Close();

                                // Only the count of result sets is tested before reading row 0 of
                                // the first two sets.
                                if (dataSet.Tables.Count > 0)
                                {
                                    strBanquet_OrderMasterLog1 = dataSet.Tables[0].Rows[0][0].ToString();
                                    strBanquet_OrderMasterLog2 = dataSet.Tables[1].Rows[0][0].ToString();
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }

        // tick event for timer Banquet_OrderMasterLog
        private void tmrBanquet_OrderMasterLog_Tick(object sender, EventArgs e)
        {
            // Same two-phase sync, keyed on LogId and BranchId, staged through
            // Z_Temp_Banquet_OrderMasterLog. Any exception outside the inner catches, such as the
            // local read, is logged as step code 5 and the timer is still turned back on.
            try
            {
                #region Start
                // Turned off during the run so a slow pass is not re-entered by its own timer.
                tmrBanquet_OrderMasterLog.Enabled = false;
                int flgExist = 0;
                string qry = "";

                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand selectCMD = new SqlCommand())
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
                        {
                            using (DataSet dataSet = new DataSet())
                            {
                                // Lowest unsent LogId of this branch, one row per tick, with the
                                // columns of strBanquet_OrderMasterLog1 in that order.
                                qry = "SELECT TOP 1 " + strBanquet_OrderMasterLog1 + " FROM Banquet_OrderMasterLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY LogId";

                                if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                                cnn.Open();
                                selectCMD.CommandText = qry;
                                selectCMD.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                selectCMD.Connection = cnn;
                                dataAdapter.SelectCommand = selectCMD;
                                dataAdapter.Fill(dataSet);
                                cnn.Close();

                                if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                                {
                                    //--- To server
                                    using (SqlConnection cnnServer = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmdServerAll = new SqlCommand("", cnnServer))
                                        {
                                            try
                                            {
                                                cnnServer.Open();
                                                // The parameter is set once and reused by each
                                                // statement sent on this command.
                                                cmdServerAll.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmdServerAll.CommandText = "DELETE FROM Z_Temp_Banquet_OrderMasterLog WHERE BranchId=@BranchId";
                                                cmdServerAll.ExecuteNonQuery();

                                                using (SqlBulkCopy blkCopy = new SqlBulkCopy(cnnServer))
                                                {
                                                    try
                                                    {
                                                        // Positional column mapping applies, as in the other
                                                        // copies. A failure is logged as step code 1 and
                                                        // leaves the staging table without the row.
                                                        blkCopy.BulkCopyTimeout = 60000;
                                                        blkCopy.DestinationTableName = "Z_Temp_Banquet_OrderMasterLog";
                                                        blkCopy.WriteToServer(dataSet.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("Banquet_OrderMasterLog", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                }

                                                cmdServerAll.CommandTimeout = 60;
                                                // Overwrites the server copy of a LogId already
                                                // there; the returned count feeds flgExist.
                                                qry = "UPDATE d1 SET " + strBanquet_OrderMasterLog2 + " FROM Banquet_OrderMasterLog d1 INNER JOIN Z_Temp_Banquet_OrderMasterLog d2 ON d1.LogId=d2.LogId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmdServerAll.CommandText = qry;
                                                flgExist = flgExist + cmdServerAll.ExecuteNonQuery();

                                                // Inserts the staged row only if its LogId and
                                                // BranchId pair is absent, so with the UPDATE before
                                                // it one row yields a total of 1.
                                                qry = " INSERT INTO Banquet_OrderMasterLog (" + strBanquet_OrderMasterLog1 + ")";
                                                qry = qry + " SELECT " + strBanquet_OrderMasterLog1;
                                                qry = qry + " FROM Z_Temp_Banquet_OrderMasterLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT LogId,BranchId FROM Banquet_OrderMasterLog tbl WHERE tbl.LogId=tb.LogId AND tbl.BranchId=tb.BranchId)";
                                                cmdServerAll.CommandText = qry;
                                                flgExist = flgExist + cmdServerAll.ExecuteNonQuery();

                                                // Failures from here back to the connection open are
                                                // logged as step code 2, and flgExist keeps what it
                                                // had counted.
                                                qry = " ;DELETE FROM Z_Temp_Banquet_OrderMasterLog WHERE BranchId=@BranchId";
                                                cmdServerAll.CommandText = qry;
                                                cmdServerAll.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("Banquet_OrderMasterLog", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            cnnServer.Close();
                                        }
                                    }

                                    //--- From server
                                    if (!(flgExist < dataSet.Tables[0].Rows.Count))
                                    {
                                        // Marks locally only if flgExist is at least 1, the row
                                        // count of the TOP 1 read; otherwise the LogId stays at
                                        // ServerUpdate1=0 for the next tick.
                                        using (SqlConnection cnnServer = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmdServerAll = new SqlCommand("", cnnServer))
                                            {
                                                try
                                                {
                                                    cnnServer.Open();
                                                    cmdServerAll.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears leftovers of this branch in the local
                                                    // staging table before the same DataTable is copied
                                                    // in.
                                                    cmdServerAll.CommandText = "DELETE FROM Z_Temp_Banquet_OrderMasterLog WHERE BranchId=@BranchId";
                                                    cmdServerAll.ExecuteNonQuery();

                                                    using (SqlBulkCopy blkCopy = new SqlBulkCopy(cnnServer))
                                                    {
                                                        try
                                                        {
                                                            // A copy failure is logged as step code 3 and the
                                                            // mark below then matches nothing.
                                                            blkCopy.BulkCopyTimeout = 60000;
                                                            blkCopy.DestinationTableName = "Z_Temp_Banquet_OrderMasterLog";
                                                            blkCopy.WriteToServer(dataSet.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("Banquet_OrderMasterLog", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    }

                                                    cmdServerAll.CommandTimeout = 60000;
                                                    // Flags the matched LogId as sent and empties this
                                                    // branch's local staging rows in one batch; failures
                                                    // are logged as step code 4.
                                                    qry = "UPDATE d1 SET ServerUpdate1=1 FROM Banquet_OrderMasterLog d1 INNER JOIN Z_Temp_Banquet_OrderMasterLog d2 ON d1.LogId=d2.LogId AND d1.BranchId=d2.BranchId;";                                                   
                                                    qry = qry + " ;DELETE FROM Z_Temp_Banquet_OrderMasterLog WHERE BranchId=@BranchId";
                                                    cmdServerAll.CommandText = qry;
                                                    cmdServerAll.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("Banquet_OrderMasterLog", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                cnnServer.Close();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                qry = null;
                // Turns the timer back on after a normal run; the outer catch covers the failure
                // path.
                tmrBanquet_OrderMasterLog.Enabled = true;
                #endregion
            }
            catch (Exception ex) { cn.write_Log("Banquet_OrderMasterLog", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrBanquet_OrderMasterLog.Enabled = true; }
        }
        #endregion
    }
}
