/*
 * Pushes rows from several branch tables in the local database up to an upload server, one row per
 * timer tick, and then marks each uploaded row as sent locally. Each _Get method runs
 * Set_XMLdata1_TypeIUD with a table name and keeps two SQL fragments in fields. The first fragment
 * is spliced in as a column list for SELECT and INSERT, and the second goes after UPDATE d1 SET.
 * Each _Tick handler reads the lowest-id row with ServerUpdate1=0 for PageBase.BranchId, stages it
 * in the matching Z_Temp_ table on the upload server, and merges it into the server table there.
 * When the affected-row count covers the rows read, it stages the row again locally and sets
 * ServerUpdate1=1; the fragment fields must already hold their values, because every statement is
 * built from them.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using System.Data.SqlTypes;
using System.Xml.Serialization;


namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region TaxLogTrans
        /// <summary>
        /// Uploads at most one pending TaxLogTrans row per tick and flags it locally once the
        /// server has taken it. TblcntRows adds up the rows affected by the server UPDATE and
        /// INSERT. For the single selected row, an existing server row gives update 1 + insert 0 =
        /// 1, and a new one gives 0 + 1 = 1. Either way the total meets Rows.Count of 1 and the
        /// flag step runs. If the server step fails before counting, the total stays 0 and the row
        /// keeps ServerUpdate1=0.
        /// </summary>
        private void tmrTaxLogTrans_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turning the timer off stops further ticks from starting this work while this
                // pass is still running; it is turned back on at the end of the pass or in the
                // outer catch.
                tmrTaxLogTrans.Enabled = false;
                int TblcntRows = 0;
                string strSQL = "";

                // cn here is the class's helper field, and getConnection gives the local database,
                // where pending rows are read and later flagged.
                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter sda = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY TaxLogTransId takes one row per tick, lowest
                                // id first, so a backlog of N unsent rows needs N ticks.
                                // strTaxLogTrans1 is spliced in as the column list, so the same
                                // columns reach both staging tables and the INSERT below. BranchId
                                // goes in as a parameter.
                                strSQL = "SELECT TOP 1 " + strTaxLogTrans1 + " FROM TaxLogTrans WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TaxLogTransId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                // The connection is closed right after the fill; the DataSet holds
                                // the row in memory for both the server and the local step.
                                cmd.CommandText = strSQL; cmd.Connection = con; sda.SelectCommand = cmd; sda.Fill(ds); con.Close();

                                // With no pending row, neither database is touched again and the
                                // pass just re-enables the timer.
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {
                                    // getConnectionServerUpload opens the receiving side; its
                                    // staging table has the same Z_Temp_ name as the local one
                                    // used in the flag step.
                                    using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                // The parameter is added once and stays on cmd1
                                                // while CommandText is swapped, so each statement
                                                // that follows on cmd1 can refer to @BranchId.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first means
                                                // the UPDATE and INSERT below see only the row
                                                // copied in this pass, not rows left behind by a
                                                // pass that stopped early.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_TaxLogTrans WHERE BranchId=@BranchId"; cmd1.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds, so 60000 gives the
                                                        // copy about 16.7 hours.
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_TaxLogTrans";
                                                        // No column mappings are set, so columns are matched
                                                        // to Z_Temp_TaxLogTrans by position and the order
                                                        // from strTaxLogTrans1 must fit that table. If the
                                                        // copy throws, stage "1" is logged and execution
                                                        // continues. The UPDATE and INSERT then find no
                                                        // staged row, add 0 to TblcntRows, and the local
                                                        // flag is not set.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("TaxLogTrans", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { bulkcopy.Close(); }
                                                }
                                                // CommandTimeout is in seconds; each server
                                                // statement gets 60, while the local flag batch
                                                // later gets 60000.
                                                cmd1.CommandTimeout = 60;
                                                // strTaxLogTrans2 sits after SET, so it must be a
                                                // valid assignment list for TaxLogTrans aliased d1,
                                                // and it can refer to the staged row as d2. The
                                                // branch test is inside the inner join's ON, which
                                                // filters the same way a WHERE would.
                                                strSQL = "UPDATE d1 SET " + strTaxLogTrans2 + " FROM TaxLogTrans d1 " +
                                                         "INNER JOIN Z_Temp_TaxLogTrans d2 ON d1.TaxLogTransId=d2.TaxLogTransId AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";
                                                // ExecuteNonQuery returns the number of rows the
                                                // UPDATE changed, and that number is added to
                                                // TblcntRows.
                                                cmd1.CommandText = strSQL; TblcntRows = TblcntRows + cmd1.ExecuteNonQuery();
                                                // NOT EXISTS on the TaxLogTransId and BranchId pair
                                                // inserts the staged row only when the UPDATE found
                                                // no match. One staged row therefore adds 1 across
                                                // the two statements, not 2.
                                                strSQL = " INSERT INTO TaxLogTrans (" + strTaxLogTrans1 + ")" +
                                                         " SELECT " + strTaxLogTrans1 +
                                                         " FROM Z_Temp_TaxLogTrans tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TaxLogTransId,BranchId FROM TaxLogTrans tbl WHERE tbl.TaxLogTransId=tb.TaxLogTransId AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSQL; TblcntRows = TblcntRows + cmd1.ExecuteNonQuery();
                                                // Removing this branch's staging rows after the
                                                // merge leaves the server staging table empty for
                                                // this branch between passes.
                                                strSQL = " ;DELETE FROM Z_Temp_TaxLogTrans WHERE BranchId=@BranchId";
                                                cmd1.CommandText = strSQL; cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("TaxLogTrans", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { con1.Close(); }
                                        }
                                    }

                                    //conerver to server records inserted than update flag
                                    if (TblcntRows >= ds.Tables[0].Rows.Count)
                                    {
                                        // The flag step runs only when the server counts reached
                                        // the number of rows read. It copies the same DataTable
                                        // into the local Z_Temp_TaxLogTrans so that a join picks
                                        // out exactly the row that was uploaded.
                                        using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The local staging table is cleared for the branch
                                                    // first, so the flag UPDATE joins only against this
                                                    // pass's row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_TaxLogTrans WHERE BranchId=@BranchId"; cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_TaxLogTrans";
                                                            // A failure here logs stage "3", and the flag UPDATE
                                                            // then matches nothing, leaving ServerUpdate1=0. The
                                                            // row is sent again on a later tick; because the
                                                            // server now holds it, the UPDATE branch takes the
                                                            // repeat and the NOT EXISTS insert skips it.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("TaxLogTrans", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { bulkcopy.Close(); }
                                                    }
                                                    // This local batch is allowed 60000 seconds, against
                                                    // 60 for each server statement.
                                                    cmd1.CommandTimeout = 60000;
                                                    // Setting ServerUpdate1=1 takes the row out of the
                                                    // SELECT's ServerUpdate1=0 filter, so the next tick
                                                    // moves on to the next TaxLogTransId. The staging
                                                    // cleanup runs in the same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM TaxLogTrans d1 " +
                                                             "INNER JOIN Z_Temp_TaxLogTrans d2 ON d1.TaxLogTransId=d2.TaxLogTransId AND d1.BranchId=d2.BranchId;" +
                                                             " ;DELETE FROM Z_Temp_TaxLogTrans WHERE BranchId=@BranchId"; cmd1.CommandText = strSQL; cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("TaxLogTrans", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { cn1.Close(); }
                                            }
                                        }
                                    }
                                }
                            }//dataset
                        }//sda
                    }//cmd  
                }//con
                strSQL = null;
                // Reached after the work above finished or its inner catches logged the error; the
                // outer catch re-enables the timer in the remaining cases, such as a failed local
                // read.
                tmrTaxLogTrans.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("TaxLogTrans", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrTaxLogTrans.Enabled = true; }
        }
        #endregion

        #region TaxMaster
        /// <summary>
        /// Loads the two TaxMaster fragments that tmrTaxMaster_Tick builds its SQL from. The first
        /// cell of the first result table becomes strTaxMaster1, and the first cell of the second
        /// becomes strTaxMaster2. There is no try/catch here, so an exception goes to the caller.
        /// </summary>
        private void tmrTaxMaster_Get()
        {
            // Inside this method the name cn is the SqlConnection, which hides the helper field;
            // this.cn reaches the helper that supplies the connection string.
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is a fixed literal, so this command carries no
                            // parameters.
                            string sSQL = "EXEC Set_XMLdata1_TypeIUD 'TaxMaster'";
                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = sSQL; cmd.Connection = cn; sda.SelectCommand = cmd; sda.Fill(ds);
                            cn.Close();
                            // The fragments are kept in fields, so each tick can build its
                            // statements without calling the procedure again.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list used in the tick's SELECT, in the INSERT column list
                                // and in the INSERT's inner SELECT.
                                strTaxMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                // Placed after UPDATE d1 SET in the tick's server merge.
                                strTaxMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same one-row upload as the TaxLogTrans handler, keyed on TaxId. It reads the
        /// lowest TaxId with ServerUpdate1=0, merges it into the server's TaxMaster through
        /// Z_Temp_TaxMaster, and flags it locally when the update and insert counts add up to at
        /// least the rows read.
        /// </summary>
        private void tmrTaxMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Pausing the timer keeps two passes from working on the same branch's staging
                // rows at once; both exits turn it back on.
                tmrTaxMaster.Enabled = false;
                int TblcntRows = 0;
                string strSQL = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter sda = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // One row per tick, lowest TaxId first. The columns come from
                                // strTaxMaster1, which tmrTaxMaster_Get fills.
                                strSQL = "SELECT TOP 1 " + strTaxMaster1 + " FROM TaxMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TaxId";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.CommandText = strSQL; cmd.Connection = con; sda.SelectCommand = cmd; sda.Fill(ds); con.Close();

                                // An empty result skips both the server merge and the local flag
                                // step.
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {
                                    using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                // @BranchId is bound once for every statement this
                                                // command runs on the server connection.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears leftovers so only this pass's row is
                                                // merged.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_TaxMaster WHERE BranchId=@BranchId"; cmd1.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_TaxMaster";
                                                        // Columns line up by position with Z_Temp_TaxMaster.
                                                        // A failure logs stage "1" and leaves staging empty,
                                                        // so the merge counts 0 and the row stays unflagged.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("TaxMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { bulkcopy.Close(); }
                                                }
                                                // 60 seconds per server statement.
                                                cmd1.CommandTimeout = 60;
                                                // The SET list comes from strTaxMaster2. Here the
                                                // branch is restricted with a WHERE on d2.BranchId
                                                // rather than inside the join.
                                                strSQL = "UPDATE d1 SET " + strTaxMaster2 + " FROM TaxMaster d1 " +
                                                         "INNER JOIN Z_Temp_TaxMaster d2 ON d1.TaxId=d2.TaxId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                // Rows changed by the update count toward
                                                // TblcntRows.
                                                cmd1.CommandText = strSQL; TblcntRows = TblcntRows + cmd1.ExecuteNonQuery();
                                                // Inserts only when no TaxMaster row has the same
                                                // TaxId and BranchId, so update and insert never
                                                // both count the same staged row.
                                                strSQL = " INSERT INTO TaxMaster (" + strTaxMaster1 + ")" +
                                                         " SELECT " + strTaxMaster1 +
                                                         " FROM Z_Temp_TaxMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TaxId,BranchId FROM TaxMaster tbl WHERE tbl.TaxId=tb.TaxId AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSQL; TblcntRows = TblcntRows + cmd1.ExecuteNonQuery();
                                                strSQL = " ;DELETE FROM Z_Temp_TaxMaster WHERE BranchId=@BranchId";
                                                // Empties this branch's server staging rows once the
                                                // merge is done.
                                                cmd1.CommandText = strSQL; cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("TaxMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { con1.Close(); }
                                        }
                                    }

                                    //conerver to server records inserted than update flag
                                    if (TblcntRows >= ds.Tables[0].Rows.Count)
                                    {
                                        // Reached only when TblcntRows is at least the rows read;
                                        // in this case that means at least 1.
                                        using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Local staging is cleared so the flag join matches
                                                    // only this pass's row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_TaxMaster WHERE BranchId=@BranchId"; cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_TaxMaster";
                                                            // A failed local copy logs stage "3" and leaves the
                                                            // row unflagged; it is retried on a later tick.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("TaxMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { bulkcopy.Close(); }
                                                    }
                                                    // The local batch allows 60000 seconds.
                                                    cmd1.CommandTimeout = 60000;
                                                    // Flagging the row with ServerUpdate1=1 excludes it
                                                    // from the next tick's SELECT; the staging cleanup
                                                    // follows in the same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM TaxMaster d1 " +
                                                             "INNER JOIN Z_Temp_TaxMaster d2 ON d1.TaxId=d2.TaxId AND d1.BranchId=d2.BranchId;" +
                                                             " ;DELETE FROM Z_Temp_TaxMaster WHERE BranchId=@BranchId"; cmd1.CommandText = strSQL; cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("TaxMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { cn1.Close(); }
                                            }
                                        }
                                    }
                                }
                            }//dataset
                        }//sda
                    }//cmd  
                }//con
                strSQL = null;
                // Restarts ticks after a finished pass; the outer catch covers failures outside
                // the inner handlers.
                tmrTaxMaster.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("TaxMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrTaxMaster.Enabled = true; }
        }
        #endregion

        #region TBL_DiscountUserRights
        /// <summary>
        /// Fetches the fragments for TBL_DiscountUserRights through the same procedure, storing the
        /// column list in strTBL_DiscountUserRights1 and the SET list in
        /// strTBL_DiscountUserRights2.
        /// </summary>
        private void tmrTBL_DiscountUserRights_Get()
        {
            // The local cn is the connection object; this.cn is the helper whose getConnection
            // gives the local database string.
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Only the table name differs from the other _Get methods.
                            string sSQL = "EXEC Set_XMLdata1_TypeIUD 'TBL_DiscountUserRights'";
                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = sSQL; cmd.Connection = cn; sda.SelectCommand = cmd; sda.Fill(ds);
                            cn.Close();
                            // The stored fragments are reused on every tick until this method runs
                            // again.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list for the tick's SELECT and INSERT.
                                strTBL_DiscountUserRights1 = ds.Tables[0].Rows[0][0].ToString();
                                // Assignment list for the tick's server UPDATE.
                                strTBL_DiscountUserRights2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves one pending TBL_DiscountUserRights row per tick to the upload server, keyed on Id
        /// together with BranchId, and flags it locally after a successful merge.
        /// </summary>
        private void tmrTBL_DiscountUserRights_Tick(object sender, EventArgs e)
        {
            try
            {
                // Ticks stay off until this pass ends, so staging rows for the branch are not
                // cleared by an overlapping pass.
                tmrTBL_DiscountUserRights.Enabled = false;
                int TblcntRows = 0;
                string strSQL = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter sda = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Lowest Id with ServerUpdate1=0 for the branch goes first, one
                                // row at a time.
                                strSQL = "SELECT TOP 1 " + strTBL_DiscountUserRights1 + " FROM TBL_DiscountUserRights WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.CommandText = strSQL; cmd.Connection = con; sda.SelectCommand = cmd; sda.Fill(ds); con.Close();

                                // Without a pending row the pass ends here.
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {
                                    using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                // Bound once, the parameter serves the clear,
                                                // update, insert and cleanup statements on cmd1.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes staging rows a previous interrupted pass
                                                // may have left for this branch.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_TBL_DiscountUserRights WHERE BranchId=@BranchId"; cmd1.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_TBL_DiscountUserRights";
                                                        // Copies by column position into
                                                        // Z_Temp_TBL_DiscountUserRights. A failure logs
                                                        // stage "1", and the merge that follows affects 0
                                                        // rows.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("TBL_DiscountUserRights", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { bulkcopy.Close(); }
                                                }
                                                // Each server statement is limited to 60 seconds.
                                                cmd1.CommandTimeout = 60;
                                                // strTBL_DiscountUserRights2 supplies the SET list;
                                                // the join matches Id and BranchId.
                                                strSQL = "UPDATE d1 SET " + strTBL_DiscountUserRights2 + " FROM TBL_DiscountUserRights d1 " +
                                                         "INNER JOIN Z_Temp_TBL_DiscountUserRights d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSQL; TblcntRows = TblcntRows + cmd1.ExecuteNonQuery();
                                                // The NOT EXISTS guard means the insert adds 0 when
                                                // the update already matched, so one staged row
                                                // yields a total of 1.
                                                strSQL = " INSERT INTO TBL_DiscountUserRights (" + strTBL_DiscountUserRights1 + ")" +
                                                         " SELECT " + strTBL_DiscountUserRights1 +
                                                         " FROM Z_Temp_TBL_DiscountUserRights tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM TBL_DiscountUserRights tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSQL; TblcntRows = TblcntRows + cmd1.ExecuteNonQuery();
                                                strSQL = " ;DELETE FROM Z_Temp_TBL_DiscountUserRights WHERE BranchId=@BranchId";
                                                // Clears the branch's server staging rows after the
                                                // merge.
                                                cmd1.CommandText = strSQL; cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("TBL_DiscountUserRights", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { con1.Close(); }
                                        }
                                    }

                                    //conerver to server records inserted than update flag
                                    if (TblcntRows >= ds.Tables[0].Rows.Count)
                                    {
                                        // Runs only if the merge counted at least as many rows as
                                        // were read; otherwise the row is retried on a later tick.
                                        using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Empties local staging for the branch before the
                                                    // copy.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_TBL_DiscountUserRights WHERE BranchId=@BranchId"; cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_TBL_DiscountUserRights";
                                                            // If this copy fails (stage "3"), the flag join
                                                            // matches nothing and the row is uploaded again next
                                                            // time.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("TBL_DiscountUserRights", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { bulkcopy.Close(); }
                                                    }
                                                    // Local flag batch timeout is 60000 seconds.
                                                    cmd1.CommandTimeout = 60000;
                                                    // Marks the uploaded Id as sent and clears the local
                                                    // staging rows in one batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM TBL_DiscountUserRights d1 " +
                                                             "INNER JOIN Z_Temp_TBL_DiscountUserRights d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;" +
                                                             " ;DELETE FROM Z_Temp_TBL_DiscountUserRights WHERE BranchId=@BranchId"; cmd1.CommandText = strSQL; cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("TBL_DiscountUserRights", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { cn1.Close(); }
                                            }
                                        }
                                    }
                                }
                            }//dataset
                        }//sda
                    }//cmd  
                }//con
                strSQL = null;
                // Re-arms the timer after a completed pass.
                tmrTBL_DiscountUserRights.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("TBL_DiscountUserRights", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrTBL_DiscountUserRights.Enabled = true; }
        }
        #endregion

        #region tbl_HouseKeeping_Consumption
        /// <summary>
        /// Reads the tbl_HouseKeeping_Consumption fragments through Set_XMLdata1_TypeIUD into
        /// strtbl_HouseKeeping_Consumption1 and strtbl_HouseKeeping_Consumption2 for the matching
        /// tick handler.
        /// </summary>
        private void tmrtbl_HouseKeeping_Consumption_Get()
        {
            // The local cn hides the helper field, which is reached as this.cn.
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Fixed table name, no parameters.
                            string sSQL = "EXEC Set_XMLdata1_TypeIUD 'tbl_HouseKeeping_Consumption'";
                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = sSQL; cmd.Connection = cn; sda.SelectCommand = cmd; sda.Fill(ds);
                            cn.Close();
                            // The first cell of the first and second result tables become the
                            // column list and the SET list.
                            if (ds.Tables.Count > 0)
                            {
                                strtbl_HouseKeeping_Consumption1 = ds.Tables[0].Rows[0][0].ToString();
                                strtbl_HouseKeeping_Consumption2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads one pending tbl_HouseKeeping_Consumption row per tick, matched on cid and
        /// BranchId, and flags it locally when the server update and insert counts reach the rows
        /// read.
        /// </summary>
        private void tmrtbl_HouseKeeping_Consumption_Tick(object sender, EventArgs e)
        {
            try
            {
                // Prevents overlapping passes until one of the two exits re-enables the timer.
                tmrtbl_HouseKeeping_Consumption.Enabled = false;
                int TblcntRows = 0;
                string strSQL = "";

                using (SqlConnection con = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter sda = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Lowest cid first; the columns come from
                                // strtbl_HouseKeeping_Consumption1.
                                strSQL = "SELECT TOP 1 " + strtbl_HouseKeeping_Consumption1 + " FROM tbl_HouseKeeping_Consumption WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY cid";
                                if (con.State == ConnectionState.Open) con.Close();
                                con.Open();
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.CommandText = strSQL; cmd.Connection = con; sda.SelectCommand = cmd; sda.Fill(ds); con.Close();

                                // Stops at an empty result.
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {
                                    using (SqlConnection con1 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                // One binding of @BranchId covers every statement
                                                // cmd1 runs.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes stale staging rows for this branch.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_tbl_HouseKeeping_Consumption WHERE BranchId=@BranchId"; cmd1.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        bulkcopy.BulkCopyTimeout = 60000;
                                                        bulkcopy.DestinationTableName = "Z_Temp_tbl_HouseKeeping_Consumption";
                                                        // A positional copy into the staging table; on
                                                        // failure stage "1" is logged and the merge counts
                                                        // 0.
                                                        bulkcopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("tbl_HouseKeeping_Consumption", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { bulkcopy.Close(); }
                                                }
                                                // 60-second limit for each server statement.
                                                cmd1.CommandTimeout = 60;
                                                // The SET list is spliced from
                                                // strtbl_HouseKeeping_Consumption2, and the branch
                                                // is filtered in the WHERE.
                                                strSQL = "UPDATE d1 SET " + strtbl_HouseKeeping_Consumption2 + " FROM tbl_HouseKeeping_Consumption d1 " +
                                                         "INNER JOIN Z_Temp_tbl_HouseKeeping_Consumption d2 ON d1.cid=d2.cid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSQL; TblcntRows = TblcntRows + cmd1.ExecuteNonQuery();
                                                // Inserts only a cid and BranchId pair the server
                                                // lacks, so the update and insert counts do not
                                                // overlap.
                                                strSQL = " INSERT INTO tbl_HouseKeeping_Consumption (" + strtbl_HouseKeeping_Consumption1 + ")" +
                                                         " SELECT " + strtbl_HouseKeeping_Consumption1 +
                                                         " FROM Z_Temp_tbl_HouseKeeping_Consumption tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT cid,BranchId FROM tbl_HouseKeeping_Consumption tbl WHERE tbl.cid=tb.cid AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSQL; TblcntRows = TblcntRows + cmd1.ExecuteNonQuery();
                                                strSQL = " ;DELETE FROM Z_Temp_tbl_HouseKeeping_Consumption WHERE BranchId=@BranchId";
                                                // Server staging cleanup for the branch.
                                                cmd1.CommandText = strSQL; cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("tbl_HouseKeeping_Consumption", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { con1.Close(); }
                                        }
                                    }

                                    //conerver to server records inserted than update flag
                                    if (TblcntRows >= ds.Tables[0].Rows.Count)
                                    {
                                        // Opens the local database for the flag step, which needs
                                        // TblcntRows to be at least the selected row count.
                                        using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn1))
                                            {
                                                try
                                                {
                                                    cn1.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears local staging before restaging the uploaded
                                                    // row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_tbl_HouseKeeping_Consumption WHERE BranchId=@BranchId"; cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cn1))
                                                    {
                                                        try
                                                        {
                                                            bulkcopy.BulkCopyTimeout = 60000;
                                                            bulkcopy.DestinationTableName = "Z_Temp_tbl_HouseKeeping_Consumption";
                                                            // A failure logs stage "3" and leaves the row
                                                            // unflagged for a later retry.
                                                            bulkcopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("tbl_HouseKeeping_Consumption", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { bulkcopy.Close(); }
                                                    }
                                                    // The local batch gets 60000 seconds.
                                                    cmd1.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the matched cid so the
                                                    // next tick selects the following one, then clears
                                                    // staging.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM tbl_HouseKeeping_Consumption d1 " +
                                                             "INNER JOIN Z_Temp_tbl_HouseKeeping_Consumption d2 ON d1.cid=d2.cid AND d1.BranchId=d2.BranchId;" +
                                                             " ;DELETE FROM Z_Temp_tbl_HouseKeeping_Consumption WHERE BranchId=@BranchId"; cmd1.CommandText = strSQL; cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("tbl_HouseKeeping_Consumption", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { cn1.Close(); }
                                            }
                                        }
                                    }
                                }
                            }//dataset
                        }//sda
                    }//cmd  
                }//con
                strSQL = null;
                // Re-enables ticks after the pass completes.
                tmrtbl_HouseKeeping_Consumption.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("tbl_HouseKeeping_Consumption", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrtbl_HouseKeeping_Consumption.Enabled = true; }
        }
        #endregion

        #region tbl_item_barcode_master
        /// <summary>
        /// Loads the tbl_item_barcode_master fragments into strtbl_item_barcode_master1 and
        /// strtbl_item_barcode_master2 through the same stored procedure as the other _Get methods.
        /// </summary>
        private void tmrtbl_item_barcode_master_Get()
        {
            // Inside this method cn names the new connection; the helper field is reached as
            // this.cn.
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is passed as a literal inside the EXEC text.
                            string sSQL = "EXEC Set_XMLdata1_TypeIUD 'tbl_item_barcode_master'";
                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = sSQL; cmd.Connection = cn; sda.SelectCommand = cmd; sda.Fill(ds);
                            cn.Close();
                            // Values stay in the fields until this method is called again.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list fragment from the first result table.
                                strtbl_item_barcode_master1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET-list fragment from the second result table.
                                strtbl_item_barcode_master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
