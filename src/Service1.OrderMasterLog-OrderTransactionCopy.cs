/*
 * Pushes unsent rows of several branch-scoped order tables from the local database to an upload
 * server, one row per timer tick, and marks each row as sent once the server holds it. A tick
 * reads the oldest local row with ServerUpdate1=0 for PageBase.BranchId and bulk-copies it into a
 * Z_Temp_ staging table on the server. It then updates or inserts the server row. It sets
 * ServerUpdate1=1 locally only when those two statements affected at least as many rows as were
 * read. The column lists come from fields that the _Get methods fill from Set_XMLdata1_TypeIUD, so
 * those methods must run first, and failures are logged with a stage code instead of being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.ServiceProcess;
using System.Timers;
using System.Linq;
using System.Windows.Forms;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Runs one sync step for OrderMasterLog. Before the first tick, strOrderMasterLog1 must
        /// hold a column list that works both after SELECT and inside INSERT (...), and
        /// strOrderMasterLog2 must hold the SET list for the server UPDATE. Only one row moves per
        /// tick, so a backlog of 40 unsent rows needs 40 ticks to drain.
        /// </summary>
        private void tmrOrderMasterLog_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is turned off first so that no other tick starts while this one is
                // still working against two databases. The normal path and the outer catch both
                // turn it back on, so an error that reaches either one still leaves the sync
                // running.
                tmrOrderMasterLog.Enabled = false;
                // Holds the total of rows affected by the server UPDATE and INSERT. It decides
                // whether the local row gets marked as sent.
                int cntAll = 0;
                string strSQL = "";
            
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter ada = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY OMIdLog picks this branch's oldest unsent
                                // row. The selected column order must match the column order of
                                // Z_Temp_OrderMasterLog on both databases, because SqlBulkCopy
                                // with no column mappings matches columns by position.
                                strSQL = "SELECT TOP 1 " + strOrderMasterLog1 + " FROM OrderMasterLog WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY OMIdLog";

                                if (cnn.State == ConnectionState.Open) cnn.Close();
                                cnn.Open(); 
                                cmd.CommandText = strSQL; cmd.Connection = cnn; ada.SelectCommand = cmd; ada.Fill(ds);                                
                                // The local connection is held only for the Fill and is closed
                                // before the upload server is contacted.
                                cnn.Close();

                                // When no unsent row exists, the whole sync block is skipped and
                                // the timer is simply re-enabled below.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // This connection goes to the upload server, which is a
                                    // different database from the local one read above.
                                    using (SqlConnection cnn11 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd11 = new SqlCommand("", cnn11))
                                        {
                                            try
                                            {
                                                cnn11.Open();
                                                // Only the UPDATE and INSERT below use @BranchId.
                                                // The DELETE statements on this command put the
                                                // branch into the text as a literal.
                                                cmd11.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first means
                                                // the join below sees only the row just read.
                                                // Without it, leftovers from an earlier tick that
                                                // failed before its final DELETE would also be
                                                // merged.
                                                cmd11.CommandText = "DELETE FROM Z_Temp_OrderMasterLog WHERE BranchId=" + PageBase.BranchId;
                                                cmd11.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn11))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout and CommandTimeout are both in
                                                        // seconds. 60000 seconds is about 16.7 hours, while
                                                        // the server UPDATE and INSERT below get only 60
                                                        // seconds.
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_OrderMasterLog";
                                                        // A failure here is logged with code 1 and does not
                                                        // stop the method. Staging is then empty, so the
                                                        // UPDATE and INSERT affect 0 rows, cntAll stays 0,
                                                        // and the row stays unsent for the next tick.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch(Exception ex)
                                                    {
                                                         cn.write_Log("OrderMasterLog","1", "***Error Found******" + ex.ToString() + "******Error Found***");                                                        
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                cmd11.CommandTimeout = 60;
                                                // Overwrites the server copy of the row when one
                                                // already exists with the same OMIdLog and BranchId.
                                                // The SET list is spliced in from
                                                // strOrderMasterLog2, so a malformed fragment makes
                                                // this statement fail and is logged with code 2.
                                                strSQL = "UPDATE d1 SET " + strOrderMasterLog2 + " FROM OrderMasterLog d1 INNER JOIN Z_Temp_OrderMasterLog d2 ON d1.OMIdLog=d2.OMIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd11.CommandText = strSQL; cntAll = cntAll + cmd11.ExecuteNonQuery();

                                                // Inserts only staged rows whose OMIdLog and
                                                // BranchId pair is not yet on the server, so a row
                                                // already handled by the UPDATE is not inserted a
                                                // second time. For one new row, UPDATE gives 0 and
                                                // INSERT gives 1. For a row already present, UPDATE
                                                // gives 1 and INSERT gives 0. Either way cntAll ends
                                                // at 1.
                                                strSQL = " INSERT INTO OrderMasterLog (" + strOrderMasterLog1 + ")";
                                                strSQL = strSQL + " SELECT " + strOrderMasterLog1;
                                                strSQL = strSQL + " FROM Z_Temp_OrderMasterLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OMIdLog,BranchId FROM OrderMasterLog tbl WHERE tbl.OMIdLog=tb.OMIdLog AND tbl.BranchId=tb.BranchId)";
                                                cmd11.CommandText = strSQL; cntAll = cntAll + cmd11.ExecuteNonQuery();

                                                // Empties this branch's server staging rows once the
                                                // merge is done. If an earlier statement threw, this
                                                // step is skipped, and the DELETE at the start of
                                                // the next tick clears what is left.
                                                strSQL = " ;DELETE FROM Z_Temp_OrderMasterLog WHERE BranchId=" + PageBase.BranchId;
                                                cmd11.CommandText = strSQL; cmd11.ExecuteNonQuery();                                               
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2 covers the open, the staging delete, the
                                                // merge and the final delete. cntAll keeps whatever
                                                // was added before the statement that failed, so a
                                                // failing INSERT after a successful UPDATE of 1
                                                // still counts as sent.
                                                cn.write_Log("OrderMasterLog","2", "***Error Found******" + ex.ToString() + "******Error Found***");                                                
                                            }
                                            finally
                                            {
                                                cnn11.Close();
                                            }
                                        }
                                    }

                                    // The row is marked only when the server took at least as many
                                    // rows as were read. With one row read, a cntAll of 1 passes.
                                    // A cntAll of 0, after a failed bulk copy or merge, skips this
                                    // block, so the same row is picked again next tick.
                                    if (cntAll >= ds.Tables[0].Rows.Count)
                                    {
                                        // On the local side, the row is staged into the local
                                        // Z_Temp_OrderMasterLog so that the mark can be set by
                                        // joining on OMIdLog and BranchId.
                                        using (SqlConnection cnn22 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd22 = new SqlCommand("", cnn22))
                                            {
                                                try
                                                {
                                                    cnn22.Open();
                                                    // This is the same clearing step as on the server,
                                                    // here on the local database. It keeps stale staged
                                                    // rows of this branch from being marked together
                                                    // with the current one.
                                                    cmd22.CommandText = "DELETE FROM Z_Temp_OrderMasterLog WHERE BranchId=" + PageBase.BranchId;
                                                    cmd22.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn22))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_OrderMasterLog";
                                                            // A failure here is logged with code 3. The UPDATE
                                                            // below then marks nothing, and the row is sent
                                                            // again next tick. The server's NOT EXISTS check
                                                            // keeps the resend from inserting a duplicate, and
                                                            // the UPDATE path rewrites the row instead.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                             cn.write_Log("OrderMasterLog","3", "***Error Found******" + ex.ToString() + "******Error Found***");                                                            
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    // This local batch gets 60000 seconds, unlike the 60
                                                    // seconds set for the server merge commands.
                                                    cmd22.CommandTimeout = 60000;
                                                    // Marks every local row that has a staged
                                                    // counterpart with the same OMIdLog and BranchId.
                                                    // The DELETE that follows runs in the same batch and
                                                    // then clears this branch's staging rows.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM OrderMasterLog d1 INNER JOIN Z_Temp_OrderMasterLog d2 ON d1.OMIdLog=d2.OMIdLog AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_OrderMasterLog WHERE BranchId=" + PageBase.BranchId;
                                                    cmd22.CommandText = strSQL; cmd22.ExecuteNonQuery();
                                                }
                                                catch(Exception ex)
                                                {
                                                    // Code 4 covers the local open, staging, marking and
                                                    // cleanup. When it fires, ServerUpdate1 stays 0 and
                                                    // the row is retried on a later tick.
                                                    cn.write_Log("OrderMasterLog","4", "***Error Found******" + ex.ToString() + "******Error Found***");                                                    
                                                }
                                                finally
                                                {
                                                    cnn22.Close();
                                                }
                                            }
                                        }
                                    }
                                }                                
                            }                            
                        }                        
                    }                    
                }
                
                strSQL = null;
                // Reached whether or not a row was found, because inner failures are caught and
                // logged without leaving this block.
                tmrOrderMasterLog.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 catches what the inner handlers do not. Examples are a failed local read,
                // or a malformed SELECT when strOrderMasterLog1 has not been filled yet.
                cn.write_Log("OrderMasterLog","5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOrderMasterLog.Enabled = true;
            }
        }
        /// <summary>
        /// Loads the two SQL fragments used by the OrderMasterReturn tick. The first cell of the
        /// first result set becomes the column list for SELECT and INSERT, and the first cell of
        /// the second result set becomes the SET list for the server UPDATE. Both result sets need
        /// at least one row. The method has no catch, so any failure reaches its caller.
        /// </summary>
        private void tmrOrderMasterReturn_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ada = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name passed to the procedure decides which table's
                            // fragments come back.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'OrderMasterReturn'";

                            if (cnn.State == ConnectionState.Open) cnn.Close();
                            cnn.Open(); cmd.CommandText = strSQL; cmd.Connection = cnn; ada.SelectCommand = cmd; ada.Fill(ds); cnn.Close();

                            // When the procedure returns no result set at all, both fields keep
                            // their previous values.
                            if (ds.Tables.Count > 0)
                            {
                                // The cell is turned into text with ToString, and this text is
                                // spliced directly into the tick's SQL.
                                strOrderMasterReturn1 = ds.Tables[0].Rows[0][0].ToString();
                                strOrderMasterReturn2 = ds.Tables[1].Rows[0][0].ToString();                              
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same one-row sync as the OrderMasterLog tick, applied to OrderMasterReturn and
        /// keyed by OMRId and BranchId. It relies on strOrderMasterReturn1 and
        /// strOrderMasterReturn2, which tmrOrderMasterReturn_Get loads.
        /// </summary>
        private void tmrOrderMasterReturn_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is kept off for the whole tick so that two runs cannot work on the
                // same unsent row at once.
                tmrOrderMasterReturn.Enabled = false;
                // Sums the rows affected by the server UPDATE and INSERT for the single return row
                // read below.
                int cntAll = 0;
                string strSQL = "";
            
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter ada = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // ORDER BY OMRId sends the oldest unsent return row first. The
                                // column order of strOrderMasterReturn1 must match
                                // Z_Temp_OrderMasterReturn, because the bulk copy maps columns by
                                // position.
                                strSQL = "SELECT TOP 1 " + strOrderMasterReturn1 + " FROM OrderMasterReturn WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY OMRId";

                                if (cnn.State == ConnectionState.Open) cnn.Close();
                                cnn.Open(); 
                                cmd.CommandText = strSQL; cmd.Connection = cnn; ada.SelectCommand = cmd; ada.Fill(ds);                                
                                // The connection closes right after the read, so only the upload
                                // connection is open during the merge.
                                cnn.Close();

                                // When no unsent return row exists, nothing else runs and the
                                // timer is re-enabled below.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cnn11 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd11 = new SqlCommand("", cnn11))
                                        {
                                            try
                                            {
                                                cnn11.Open();
                                                // Binds the branch for the UPDATE and INSERT
                                                // filters.
                                                cmd11.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's server staging rows that an
                                                // earlier failed tick may have left behind.
                                                cmd11.CommandText = "DELETE FROM Z_Temp_OrderMasterReturn WHERE BranchId=" + PageBase.BranchId;
                                                cmd11.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn11))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_OrderMasterReturn";
                                                        // A failure is logged as OrderMasterReturn code 1
                                                        // and leaves staging empty. The merge then affects 0
                                                        // rows and cntAll stays 0.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch(Exception ex)
                                                    {
                                                         cn.write_Log("OrderMasterReturn","1", "***Error Found******" + ex.ToString() + "******Error Found***");                                                        
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                cmd11.CommandTimeout = 60;
                                                // First merge step: overwrite the server row that
                                                // matches on OMRId and BranchId using the SET list
                                                // from strOrderMasterReturn2.
                                                strSQL = "UPDATE d1 SET " + strOrderMasterReturn2 + " FROM OrderMasterReturn d1 INNER JOIN Z_Temp_OrderMasterReturn d2 ON d1.OMRId=d2.OMRId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd11.CommandText = strSQL; cntAll = cntAll + cmd11.ExecuteNonQuery();

                                                // Second merge step: insert the staged row when no
                                                // server row has its OMRId and BranchId. For a
                                                // single row, exactly one of the two steps affects 1
                                                // row, so a successful merge makes cntAll equal 1.
                                                strSQL = " INSERT INTO OrderMasterReturn (" + strOrderMasterReturn1 + ")";
                                                strSQL = strSQL + " SELECT " + strOrderMasterReturn1; 
                                                strSQL = strSQL + " FROM Z_Temp_OrderMasterReturn tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OMRId,BranchId FROM OrderMasterReturn tbl WHERE tbl.OMRId=tb.OMRId AND tbl.BranchId=tb.BranchId)";
                                                cmd11.CommandText = strSQL; cntAll = cntAll + cmd11.ExecuteNonQuery();

                                                // Clears the server staging rows for this branch
                                                // after the merge.
                                                strSQL = " ;DELETE FROM Z_Temp_OrderMasterReturn WHERE BranchId=" + PageBase.BranchId;
                                                cmd11.CommandText = strSQL; cmd11.ExecuteNonQuery();                                               
                                            }
                                            catch (Exception ex)
                                            {
                                                // Logged as code 2. If the failure came after the
                                                // UPDATE, cntAll may already be 1.
                                                cn.write_Log("OrderMasterReturn","2", "***Error Found******" + ex.ToString() + "******Error Found***");                                                
                                            }
                                            finally
                                            {
                                                cnn11.Close();
                                            }
                                        }
                                    }

                                    // With one row read, cntAll must reach 1 for the row to be
                                    // marked as sent. Otherwise it is picked again next tick.
                                    if (cntAll >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cnn22 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd22 = new SqlCommand("", cnn22))
                                            {
                                                try
                                                {
                                                    cnn22.Open();
                                                    // Clears this branch's local staging rows so that
                                                    // the marking join sees only the current row.
                                                    cmd22.CommandText = "DELETE FROM Z_Temp_OrderMasterReturn WHERE BranchId=" + PageBase.BranchId;
                                                    cmd22.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn22))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_OrderMasterReturn";
                                                            // If staging fails (code 3), nothing is marked and
                                                            // the row is re-sent next tick. The server merge
                                                            // treats the resend as an update.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                             cn.write_Log("OrderMasterReturn","3", "***Error Found******" + ex.ToString() + "******Error Found***");                                                            
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmd22.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on local rows joined to
                                                    // staging by OMRId and BranchId, then clears this
                                                    // branch's staging rows in the same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM OrderMasterReturn d1 INNER JOIN Z_Temp_OrderMasterReturn d2 ON d1.OMRId=d2.OMRId AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_OrderMasterReturn WHERE BranchId=" + PageBase.BranchId;
                                                    cmd22.CommandText = strSQL; cmd22.ExecuteNonQuery();
                                                }
                                                catch(Exception ex)
                                                {
                                                     // Code 4 leaves the row unsent locally even though
                                                     // the server already holds it.
                                                     cn.write_Log("OrderMasterReturn","4", "***Error Found******" + ex.ToString() + "******Error Found***");                                                    
                                                }
                                                finally
                                                {
                                                    cnn22.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }                            
                        }                        
                    }                    
                }
                
                strSQL = null;
                // Re-enabled after every completed pass, whether or not a row was sent.
                tmrOrderMasterReturn.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 covers the local read and anything else not caught inside.
                cn.write_Log("OrderMasterReturn","5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOrderMasterReturn.Enabled = true;
            }
        }
        /// <summary>
        /// Loads the OrderTransaction fragments in the same way. The first result set gives the
        /// column list for SELECT and INSERT, and the second gives the UPDATE SET list. A missing
        /// second result set or an empty first row throws to the caller.
        /// </summary>
        private void tmrOrderTransaction_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ada = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Asks the procedure for the OrderTransaction fragments.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'OrderTransaction'";

                            if (cnn.State == ConnectionState.Open) cnn.Close();
                            cnn.Open(); cmd.CommandText = strSQL; cmd.Connection = cnn; ada.SelectCommand = cmd; ada.Fill(ds); cnn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // Used by the OrderTransaction tick as its SELECT and INSERT
                                // column list.
                                strOrderTransaction1 = ds.Tables[0].Rows[0][0].ToString();
                                // Used by the OrderTransaction tick as the SET list of its server
                                // UPDATE.
                                strOrderTransaction2 = ds.Tables[1].Rows[0][0].ToString();                              
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same one-row sync for OrderTransaction, keyed by OTId and BranchId. For
        /// example, a local row with OTId 500 that is not on the server is inserted there (cntAll
        /// 1) and then marked locally with ServerUpdate1=1.
        /// </summary>
        private void tmrOrderTransaction_Tick(object sender, EventArgs e)
        {
            try
            {
                // Keeps ticks from overlapping while this one runs.
                tmrOrderTransaction.Enabled = false;
                int cntAll = 0;
                string strSQL = "";
            
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter ada = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the unsent OrderTransaction row with the lowest OTId for
                                // this branch.
                                strSQL = "SELECT TOP 1 " + strOrderTransaction1 + " FROM OrderTransaction WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY OTId";

                                if (cnn.State == ConnectionState.Open) cnn.Close();
                                cnn.Open(); 
                                cmd.CommandText = strSQL; cmd.Connection = cnn; ada.SelectCommand = cmd; ada.Fill(ds);                                
                                cnn.Close();

                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cnn11 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd11 = new SqlCommand("", cnn11))
                                        {
                                            try
                                            {
                                                cnn11.Open();
                                                cmd11.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes stale server staging rows for this branch
                                                // before the new row is staged.
                                                cmd11.CommandText = "DELETE FROM Z_Temp_OrderTransaction WHERE BranchId=" + PageBase.BranchId;
                                                cmd11.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn11))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_OrderTransaction";
                                                        // The row is copied by column position into
                                                        // Z_Temp_OrderTransaction. On failure, code 1 is
                                                        // logged and the merge below affects nothing.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch(Exception ex) 
                                                    {
                                                          cn.write_Log("OrderTransaction","1", "***Error Found******" + ex.ToString() + "******Error Found***");                                                        
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                // The server merge statements get 60 seconds each.
                                                cmd11.CommandTimeout = 60;
                                                // Updates the server row that has the same OTId and
                                                // BranchId. A count of 1 here means the row was
                                                // already on the server.
                                                strSQL = "UPDATE d1 SET " + strOrderTransaction2 + " FROM OrderTransaction d1 INNER JOIN Z_Temp_OrderTransaction d2 ON d1.OTId=d2.OTId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd11.CommandText = strSQL; cntAll = cntAll + cmd11.ExecuteNonQuery();

                                                // The NOT EXISTS check on OTId and BranchId keeps
                                                // this INSERT from adding a row that the UPDATE just
                                                // matched. The counts of the UPDATE and the INSERT
                                                // add up in cntAll.
                                                strSQL = " INSERT INTO OrderTransaction (" + strOrderTransaction1 + ")";
                                                strSQL = strSQL + " SELECT " + strOrderTransaction1; 
                                                strSQL = strSQL + " FROM Z_Temp_OrderTransaction tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OTId,BranchId FROM OrderTransaction tbl WHERE tbl.OTId=tb.OTId AND tbl.BranchId=tb.BranchId)";
                                                cmd11.CommandText = strSQL; cntAll = cntAll + cmd11.ExecuteNonQuery();

                                                // Server staging is cleared only when every earlier
                                                // statement succeeded. The next tick's opening
                                                // DELETE covers the other case.
                                                strSQL = " ;DELETE FROM Z_Temp_OrderTransaction WHERE BranchId=" + PageBase.BranchId;
                                                cmd11.CommandText = strSQL; cmd11.ExecuteNonQuery();                                               
                                            }
                                            catch (Exception ex)
                                            {
                                                // Code 2 means the merge failed part-way. Whether
                                                // the row is marked depends on what cntAll reached.
                                                cn.write_Log("OrderTransaction","2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnn11.Close();
                                            }
                                        }
                                    }

                                    // The local mark needs cntAll of at least the single row read.
                                    // Otherwise the row stays at ServerUpdate1=0 and is retried.
                                    if (cntAll >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cnn22 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd22 = new SqlCommand("", cnn22))
                                            {
                                                try
                                                {
                                                    cnn22.Open();
                                                    // Clears local staging for this branch so that only
                                                    // the just-sent row is joined.
                                                    cmd22.CommandText = "DELETE FROM Z_Temp_OrderTransaction WHERE BranchId=" + PageBase.BranchId;
                                                    cmd22.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn22))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_OrderTransaction";
                                                            // A failure is logged as code 3, and the UPDATE
                                                            // below then marks nothing.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            cn.write_Log("OrderTransaction","3", "***Error Found******" + ex.ToString() + "******Error Found***");                                                          
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmd22.CommandTimeout = 60000;
                                                    // Marks local rows that match staging on OTId and
                                                    // BranchId, then clears this branch's staging rows
                                                    // in the same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM OrderTransaction d1 INNER JOIN Z_Temp_OrderTransaction d2 ON d1.OTId=d2.OTId AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_OrderTransaction WHERE BranchId=" + PageBase.BranchId;
                                                    cmd22.CommandText = strSQL; cmd22.ExecuteNonQuery();
                                                }
                                                catch(Exception ex)
                                                {
                                                    // Code 4: the server has the row, but it stays
                                                    // unmarked locally and will be merged again as an
                                                    // update.
                                                    cn.write_Log("OrderTransaction","4", "***Error Found******" + ex.ToString() + "******Error Found***");                                                    
                                                }
                                                finally
                                                {
                                                    cnn22.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }                            
                        }                        
                    }                    
                }
                
                strSQL = null;
                // Turns the timer back on after every completed pass.
                tmrOrderTransaction.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 catches failures outside the inner handlers, including the local SELECT.
                cn.write_Log("OrderTransaction","5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOrderTransaction.Enabled = true;
            }
        }
        /// <summary>
        /// Loads the OrderTransactionBill fragments from the same procedure. The first result set
        /// becomes the SELECT and INSERT column list and the second becomes the UPDATE SET list, so
        /// both result sets must be returned with a row.
        /// </summary>
        private void tmrOrderTransactionBill_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ada = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The name passed here selects the OrderTransactionBill fragments.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'OrderTransactionBill'";

                            if (cnn.State == ConnectionState.Open) cnn.Close();
                            cnn.Open(); cmd.CommandText = strSQL; cmd.Connection = cnn; ada.SelectCommand = cmd; ada.Fill(ds); cnn.Close();

                            if (ds.Tables.Count > 0)
                            {
                                // Becomes the column list of the bill tick's SELECT and INSERT.
                                strOrderTransactionBill1 = ds.Tables[0].Rows[0][0].ToString();
                                // Becomes the SET list of the bill tick's server UPDATE.
                                strOrderTransactionBill2 = ds.Tables[1].Rows[0][0].ToString();                              
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same one-row sync for OrderTransactionBill, keyed by OTIdBill and BranchId,
        /// using the fragments from tmrOrderTransactionBill_Get.
        /// </summary>
        private void tmrOrderTransactionBill_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is disabled so that no second tick starts on the same unsent bill row.
                tmrOrderTransactionBill.Enabled = false;
                int cntAll = 0;
                string strSQL = "";
            
                using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter ada = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks this branch's unsent bill row with the lowest OTIdBill.
                                // The column order must match Z_Temp_OrderTransactionBill for the
                                // positional bulk copy.
                                strSQL = "SELECT TOP 1 " + strOrderTransactionBill1 + " FROM OrderTransactionBill WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY OTIdBill";

                                if (cnn.State == ConnectionState.Open) cnn.Close();
                                cnn.Open(); 
                                cmd.CommandText = strSQL; cmd.Connection = cnn; ada.SelectCommand = cmd; ada.Fill(ds);                                
                                cnn.Close();

                                // When no unsent bill row exists, the sync is skipped and the
                                // timer is re-enabled below.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cnn11 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd11 = new SqlCommand("", cnn11))
                                        {
                                            try
                                            {
                                                cnn11.Open();
                                                cmd11.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears this branch's server staging rows before
                                                // staging the new row.
                                                cmd11.CommandText = "DELETE FROM Z_Temp_OrderTransactionBill WHERE BranchId=" + PageBase.BranchId;
                                                cmd11.ExecuteNonQuery();

                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn11))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_OrderTransactionBill";
                                                        // A failure is logged as code 1, and with staging
                                                        // empty, cntAll stays 0.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch(Exception ex)
                                                    {
                                                          cn.write_Log("OrderTransactionBill","1", "***Error Found******" + ex.ToString() + "******Error Found***");                                                        
                                                    }
                                                    finally
                                                    {
                                                        bulkcopy.Close();
                                                    }
                                                }

                                                cmd11.CommandTimeout = 60;
                                                // Overwrites the server bill row that matches on
                                                // OTIdBill and BranchId.
                                                strSQL = "UPDATE d1 SET " + strOrderTransactionBill2 + " FROM OrderTransactionBill d1 INNER JOIN Z_Temp_OrderTransactionBill d2 ON d1.OTIdBill=d2.OTIdBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd11.CommandText = strSQL; cntAll = cntAll + cmd11.ExecuteNonQuery();

                                                // Inserts the bill row only when the server has no
                                                // row with that OTIdBill and BranchId. A new row
                                                // gives 0 + 1 and an existing row gives 1 + 0, so
                                                // cntAll is 1 in both cases.
                                                strSQL = " INSERT INTO OrderTransactionBill (" + strOrderTransactionBill1 + ")";
                                                strSQL = strSQL + " SELECT " + strOrderTransactionBill1; 
                                                strSQL = strSQL + " FROM Z_Temp_OrderTransactionBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT OTIdBill,BranchId FROM OrderTransactionBill tbl WHERE tbl.OTIdBill=tb.OTIdBill AND tbl.BranchId=tb.BranchId)";
                                                cmd11.CommandText = strSQL; cntAll = cntAll + cmd11.ExecuteNonQuery();

                                                // Server staging for this branch is cleared after
                                                // the merge.
                                                strSQL = " ;DELETE FROM Z_Temp_OrderTransactionBill WHERE BranchId=" + PageBase.BranchId;
                                                cmd11.CommandText = strSQL; cmd11.ExecuteNonQuery();                                               
                                            }
                                            catch (Exception ex)
                                            {
                                                cn.write_Log("OrderTransactionBill","2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cnn11.Close();
                                            }
                                        }
                                    }

                                    // The local mark happens only when cntAll covers the one row
                                    // read. A cntAll of 0 leaves the row for the next tick.
                                    if (cntAll >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cnn22 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd22 = new SqlCommand("", cnn22))
                                            {
                                                try
                                                {
                                                    cnn22.Open();
                                                    // Clears this branch's local staging rows before
                                                    // staging the sent row.
                                                    cmd22.CommandText = "DELETE FROM Z_Temp_OrderTransactionBill WHERE BranchId=" + PageBase.BranchId;
                                                    cmd22.ExecuteNonQuery();

                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cnn22))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_OrderTransactionBill";
                                                            // If this fails (code 3), the row remains unmarked
                                                            // and is merged again later as an update.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            cn.write_Log("OrderTransactionBill","3", "***Error Found******" + ex.ToString() + "******Error Found***");                                                          
                                                        }
                                                        finally
                                                        {
                                                            bulkcopy.Close();
                                                        }
                                                    }

                                                    cmd22.CommandTimeout = 60000;
                                                    // Marks local bill rows that join to staging on
                                                    // OTIdBill and BranchId, then clears this branch's
                                                    // staging rows in the same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM OrderTransactionBill d1 INNER JOIN Z_Temp_OrderTransactionBill d2 ON d1.OTIdBill=d2.OTIdBill AND d1.BranchId=d2.BranchId;";
                                                    strSQL = strSQL + " ;DELETE FROM Z_Temp_OrderTransactionBill WHERE BranchId=" + PageBase.BranchId;
                                                    cmd22.CommandText = strSQL; cmd22.ExecuteNonQuery();
                                                }
                                                catch(Exception ex)
                                                {
                                                    // Code 4 leaves the local row at ServerUpdate1=0
                                                    // even though the server already holds it.
                                                    cn.write_Log("OrderTransactionBill","4", "***Error Found******" + ex.ToString() + "******Error Found***");                                                    
                                                }
                                                finally
                                                {
                                                    cnn22.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                                
                            }                            
                        }                        
                    }                    
                }
                
                strSQL = null;
                // The timer is re-enabled after every completed pass.
                tmrOrderTransactionBill.Enabled = true;
            }
            catch (Exception ex)
            {
                // Code 5 handles any failure not caught by the inner handlers.
                cn.write_Log("OrderTransactionBill","5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrOrderTransactionBill.Enabled = true;
            }
        }
        /// <summary>
        /// Loads the OrderTransactionCopy fragments into strOrderTransactionCopy1 and
        /// strOrderTransactionCopy2 in the same way as the other _Get methods: the first cell of
        /// each of the two result sets, read without any catch.
        /// </summary>
        private void tmrOrderTransactionCopy_Get()
        {
            using (SqlConnection cnn = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ada = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Asks the procedure for the OrderTransactionCopy fragments.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'OrderTransactionCopy'";

                            if (cnn.State == ConnectionState.Open) cnn.Close();
                            cnn.Open(); cmd.CommandText = strSQL; cmd.Connection = cnn; ada.SelectCommand = cmd; ada.Fill(ds); cnn.Close();

                            // When no result set comes back, both Copy fields keep their previous
                            // values.
                            if (ds.Tables.Count > 0)
                            {
                                strOrderTransactionCopy1 = ds.Tables[0].Rows[0][0].ToString();
                                strOrderTransactionCopy2 = ds.Tables[1].Rows[0][0].ToString();                              
                            }
                        }
                    }
                }
            }
        }
    }
}
