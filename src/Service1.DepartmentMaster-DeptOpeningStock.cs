using System;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using System.ServiceProcess;
using System.Timers;
using System.Windows.Forms;

namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
    
        /// <summary>
        /// Runs Set_XMLdata1_TypeIUD for 'DepartmentMaster' and keeps the first cell of its first
        /// two result sets. strDepartmentMaster1 is later spliced in as the column list of the
        /// tick's SELECT and INSERT, and strDepartmentMaster2 as the text after SET in its UPDATE.
        /// If no result set comes back, both fields keep their previous values.
        /// </summary>
        void tmrDepartmentMaster_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'DepartmentMaster'";
                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = strSQL;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            // Fill turns each result set of the procedure into its own DataTable
                            // in order, so Tables[0] is the first result set and Tables[1] the
                            // second.
                            da.Fill(ds);
                            cn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                // Only row 0, column 0 of each table is read; any further rows or
                                // columns returned by the procedure are ignored.
                                strDepartmentMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                strDepartmentMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// One pass moves at most one DepartmentMaster row, identified by DepartmentId and
        /// BranchId, to the getConnectionServerUpload() database and then flags it as sent in the
        /// getConnection() database, so pending rows drain one per tick in DepartmentId order.
        /// </summary>
        void tmrDepartmentMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is switched off first so no further tick starts this sync while the
                // pass runs. Both the normal end and the outer catch switch it back on, so a
                // failing pass still leaves the timer running.
                tmrDepartmentMaster.Enabled = false;
                // Holds the sum of rows affected by the target UPDATE and INSERT. Comparing it
                // with the number of rows read decides whether the source row gets flagged.
                Int32 intRows = 0;
                string strSql = "";
                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Only rows still at ServerUpdate1=0 for this branch are
                                // candidates, and TOP 1 with ORDER BY DepartmentId takes the
                                // lowest key. For example, with pending ids 7 and 12, id 7 is sent
                                // now and id 12 on a later tick. The selected columns are whatever
                                // strDepartmentMaster1 holds, so tmrDepartmentMaster_Get must have
                                // filled it first.
                                strSql = "SELECT TOP 1 " + strDepartmentMaster1 + " FROM DepartmentMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY DepartmentId";
                                if (cn.State == ConnectionState.Open) cn.Close();
                                cn.Open();
                                cmd.CommandText = strSql;
                                // The branch is passed as a parameter, and the same
                                // PageBase.BranchId is bound on every later command, so every
                                // staging DELETE is limited to this branch's rows.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();
                                // With no pending row, the pass does nothing more and falls
                                // through to re-enable the timer.
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {
                                    // The merge runs on the getConnectionServerUpload() database,
                                    // a separate connection from the one the row was read on.
                                    using (SqlConnection cn3 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd3 = new SqlCommand("", cn3))
                                        {
                                            try
                                            {
                                                cn3.Open();
                                                cmd3.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Emptying this branch's staging rows first means
                                                // that, after the bulk copy, Z_Temp_DepartmentMaster
                                                // holds only the row just read for this branch, so
                                                // the following UPDATE and INSERT act on that row
                                                // alone.
                                                cmd3.CommandText = "DELETE FROM Z_Temp_" + "DepartmentMaster" + " WHERE BranchId=@BranchId";
                                                cmd3.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn3))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is measured in seconds, so 1000 *
                                                        // 60 allows 60,000 seconds.
                                                        bulkCopy.BulkCopyTimeout = 1000 * 60;
                                                        bulkCopy.DestinationTableName = "Z_Temp_" + "DepartmentMaster";
                                                        // With no column mappings set, SqlBulkCopy maps the
                                                        // DataTable's columns to the staging table by
                                                        // position, so the column order in
                                                        // strDepartmentMaster1 has to line up with the
                                                        // layout of Z_Temp_DepartmentMaster.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed bulk copy is only logged, with step code
                                                        // 1, and the statements below still run. Because the
                                                        // staging rows were just deleted, they affect
                                                        // nothing, intRows stays 0, and the row keeps
                                                        // ServerUpdate1=0 for the next tick.
                                                        this.cn.write_Log("DepartmentMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                // Each remaining statement on the target may run for
                                                // up to 60 seconds.
                                                cmd3.CommandTimeout = 60;
                                                // Overwrites target rows that already have the
                                                // staged DepartmentId and BranchId, using the
                                                // assignments in strDepartmentMaster2, with d1 as
                                                // the target row and d2 as the staged row. The
                                                // affected count is added to intRows.
                                                strSql = "UPDATE " + "d1 SET " + strDepartmentMaster2 + " FROM DepartmentMaster d1 INNER JOIN Z_Temp_DepartmentMaster d2 ON d1.DepartmentId=d2.DepartmentId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd3.CommandText = strSql;
                                                intRows += cmd3.ExecuteNonQuery();
                                                // Adds the staged row only when no target row has
                                                // the same DepartmentId and BranchId. Together with
                                                // the UPDATE this acts as an upsert: an existing row
                                                // counts 1 + 0 and a new row 0 + 1, so either way
                                                // intRows ends at 1.
                                                strSql = " INSERT INTO DepartmentMaster (" + strDepartmentMaster1 + ")";
                                                strSql += " SELECT " + strDepartmentMaster1;
                                                strSql += " FROM Z_Temp_DepartmentMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT DepartmentId,BranchId FROM DepartmentMaster tbl WHERE tbl.DepartmentId=tb.DepartmentId AND tbl.BranchId=tb.BranchId)";
                                                cmd3.CommandText = strSql;
                                                intRows += cmd3.ExecuteNonQuery();
                                                // Clears this branch's staging rows once they have
                                                // been merged into the target table.
                                                strSql = " ;" + "DELETE FROM Z_Temp_" + "DepartmentMaster" + " WHERE BranchId=@BranchId";
                                                cmd3.CommandText = strSql;
                                                cmd3.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step code 2 covers opening the target connection,
                                                // the staging DELETE, the UPDATE and the INSERT.
                                                // intRows keeps whatever was added before the throw;
                                                // for example, an UPDATE returning 1 followed by a
                                                // failing INSERT still leaves 1 and lets the row be
                                                // flagged below.
                                                this.cn.write_Log("DepartmentMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn3.Close();
                                            }
                                        }
                                    }
                                    // Because of TOP 1, ds.Tables[0] holds exactly one row here,
                                    // so the row is flagged once the merge touched at least one
                                    // target row. A total of 0 leaves it pending for a retry.
                                    if (intRows >= ds.Tables[0].Rows.Count)
                                    {
                                        // Flagging happens on the getConnection() database, where
                                        // the row was read. The same DataTable is staged into that
                                        // database's own Z_Temp_DepartmentMaster so the flag
                                        // UPDATE can find the row by joining on its keys.
                                        using (SqlConnection cn2 = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand cmd2 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_" + "DepartmentMaster" + " WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 1000 * 60;
                                                            bulkCopy.DestinationTableName = "Z_Temp_" + "DepartmentMaster";
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Step code 3 is logged if this copy fails. The join
                                                            // below then finds no staged row and the source row
                                                            // stays at ServerUpdate1=0, so the next tick sends
                                                            // it again and the target's UPDATE absorbs the
                                                            // repeat.
                                                            this.cn.write_Log("DepartmentMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    // Here 1000 * 60 is a command timeout of 60,000
                                                    // seconds for the flag batch.
                                                    cmd2.CommandTimeout = 1000 * 60;
                                                    // Sets ServerUpdate1=1 on every source row whose
                                                    // DepartmentId and BranchId match a staged row, then
                                                    // clears this branch's staging rows. One
                                                    // ExecuteNonQuery runs both statements as a single
                                                    // batch.
                                                    strSql = "UPDATE " + "d1 SET ServerUpdate1=1 FROM DepartmentMaster d1 INNER JOIN Z_Temp_DepartmentMaster d2 ON d1.DepartmentId=d2.DepartmentId AND d1.BranchId=d2.BranchId;";
                                                    strSql += " ;" + "DELETE FROM Z_Temp_" + "DepartmentMaster" + " WHERE BranchId=@BranchId";
                                                    cmd2.CommandText = strSql;
                                                    cmd2.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step code 4 covers opening this connection, the
                                                    // staging DELETE and the flag batch.
                                                    this.cn.write_Log("DepartmentMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSql = null;
                // A normal exit re-enables the timer, so the next tick picks up the following
                // pending row.
                tmrDepartmentMaster.Enabled = true;
            }
            catch (Exception ex)
            {
                // Step code 5 is reached only by failures outside the inner try blocks, such as
                // opening the read connection or the SELECT failing in Fill, because every later
                // stage catches and logs its own errors.
                this.cn.write_Log("DepartmentMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // The timer is re-enabled after an error as well, so syncing resumes on the next
                // interval.
                tmrDepartmentMaster.Enabled = true;
            }
        }
        
        /// <summary>
        /// Fetches the two fragments for 'DepartmentTaxsetting' into strDepartmentTaxsetting1 and
        /// strDepartmentTaxsetting2. Calling it again overwrites both fields, and the next tick
        /// builds its statements from the new text.
        /// </summary>
        void tmrDepartmentTaxsetting_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'DepartmentTaxsetting'";
                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = strSQL;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                strDepartmentTaxsetting1 = ds.Tables[0].Rows[0][0].ToString();
                                strDepartmentTaxsetting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same pipeline as tmrDepartmentMaster_Tick for DepartmentTaxsetting, except that
        /// rows are identified by ID and BranchId, and log entries carry "DepartmentTaxsetting" as
        /// their table name.
        /// </summary>
        void tmrDepartmentTaxsetting_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off through both database phases, so a slow bulk copy delays the
                // next tick instead of overlapping with it.
                tmrDepartmentTaxsetting.Enabled = false;
                Int32 intRows = 0;
                string strSql = "";
                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The lowest pending ID for the branch goes first. For example,
                                // with IDs 3, 4 and 9 at ServerUpdate1=0, three successful ticks
                                // send 3, 4 and 9 in that order.
                                strSql = "SELECT TOP 1 " + strDepartmentTaxsetting1 + " FROM DepartmentTaxsetting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (cn.State == ConnectionState.Open) cn.Close();
                                cn.Open();
                                cmd.CommandText = strSql;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();
                                // The conditions are evaluated left to right and short-circuit, so
                                // Rows is only read when a table came back.
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {
                                    using (SqlConnection cn3 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd3 = new SqlCommand("", cn3))
                                        {
                                            try
                                            {
                                                cn3.Open();
                                                cmd3.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Only staging rows carrying this branch id are
                                                // cleared; rows of other branches in
                                                // Z_Temp_DepartmentTaxsetting are left in place.
                                                cmd3.CommandText = "DELETE FROM Z_Temp_" + "DepartmentTaxsetting" + " WHERE BranchId=@BranchId";
                                                cmd3.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn3))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 1000 * 60;
                                                        bulkCopy.DestinationTableName = "Z_Temp_" + "DepartmentTaxsetting";
                                                        // The DataTable handed over is the one filled by the
                                                        // SELECT, so its columns are exactly those named in
                                                        // strDepartmentTaxsetting1.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        this.cn.write_Log("DepartmentTaxsetting", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                // The merge statements get 60 seconds each, while
                                                // the bulk copy above was allowed 60,000.
                                                cmd3.CommandTimeout = 60;
                                                // The WHERE on d2.BranchId limits the join source to
                                                // this branch's staged rows;
                                                // strDepartmentTaxsetting2 supplies the assignments.
                                                strSql = "UPDATE " + "d1 SET " + strDepartmentTaxsetting2 + " FROM DepartmentTaxsetting d1 INNER JOIN Z_Temp_DepartmentTaxsetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd3.CommandText = strSql;
                                                intRows += cmd3.ExecuteNonQuery();
                                                strSql = " INSERT INTO DepartmentTaxsetting (" + strDepartmentTaxsetting1 + ")";
                                                strSql += " SELECT " + strDepartmentTaxsetting1;
                                                // The NOT EXISTS check on ID and BranchId keeps a
                                                // resent row from being inserted twice; the UPDATE
                                                // above handles such a row instead.
                                                strSql += " FROM Z_Temp_DepartmentTaxsetting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM DepartmentTaxsetting tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                cmd3.CommandText = strSql;
                                                intRows += cmd3.ExecuteNonQuery();
                                                strSql = " ;" + "DELETE FROM Z_Temp_" + "DepartmentTaxsetting" + " WHERE BranchId=@BranchId";
                                                cmd3.CommandText = strSql;
                                                cmd3.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // If the failure happens before either count is
                                                // added, intRows stays 0 and the flagging step below
                                                // is skipped.
                                                this.cn.write_Log("DepartmentTaxsetting", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn3.Close();
                                            }
                                        }
                                    }
                                    // For example, a row that was neither updated nor inserted
                                    // gives 0 < 1, so it stays at ServerUpdate1=0 and is read
                                    // again on the next tick.
                                    if (intRows >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn2 = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand cmd2 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // The source database's staging rows for this branch
                                                    // are cleared so the flag join sees only the row
                                                    // being confirmed.
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_" + "DepartmentTaxsetting" + " WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 1000 * 60;
                                                            bulkCopy.DestinationTableName = "Z_Temp_" + "DepartmentTaxsetting";
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.cn.write_Log("DepartmentTaxsetting", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmd2.CommandTimeout = 1000 * 60;
                                                    // The staged row carries the same ID and BranchId it
                                                    // was read with, so this join flags the row selected
                                                    // at the start of the pass.
                                                    strSql = "UPDATE " + "d1 SET ServerUpdate1=1 FROM DepartmentTaxsetting d1 INNER JOIN Z_Temp_DepartmentTaxsetting d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    strSql += " ;" + "DELETE FROM Z_Temp_" + "DepartmentTaxsetting" + " WHERE BranchId=@BranchId";
                                                    cmd2.CommandText = strSql;
                                                    cmd2.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.cn.write_Log("DepartmentTaxsetting", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSql = null;
                tmrDepartmentTaxsetting.Enabled = true;
            }
            catch (Exception ex)
            {
                // Reached when the read phase fails; the later stages log their own failures with
                // codes 1 to 4.
                this.cn.write_Log("DepartmentTaxsetting", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrDepartmentTaxsetting.Enabled = true;
            }
        }
        
        /// <summary>
        /// Fetches the two fragments for 'Dept_AddLossDamage'. It must run before the tick's SELECT
        /// and INSERT can name any columns.
        /// </summary>
        void tmrDept_AddLossDamage_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'Dept_AddLossDamage'";
                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = strSQL;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                strDept_AddLossDamage1 = ds.Tables[0].Rows[0][0].ToString();
                                strDept_AddLossDamage2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves one Dept_AddLossDamage row per pass, matching on ID and BranchId in both
        /// databases. The stages and step codes follow tmrDepartmentMaster_Tick.
        /// </summary>
        void tmrDept_AddLossDamage_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is off from here until one of the two re-enable lines at the end runs.
                tmrDept_AddLossDamage.Enabled = false;
                Int32 intRows = 0;
                string strSql = "";
                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // ServerUpdate1=0 marks rows not yet confirmed, so the same row is
                                // selected on every tick until the flag batch sets it to 1.
                                strSql = "SELECT TOP 1 " + strDept_AddLossDamage1 + " FROM Dept_AddLossDamage WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (cn.State == ConnectionState.Open) cn.Close();
                                cn.Open();
                                cmd.CommandText = strSql;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {
                                    // Both connections sit in nested using blocks, so they are
                                    // disposed even when a catch has swallowed the error.
                                    using (SqlConnection cn3 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd3 = new SqlCommand("", cn3))
                                        {
                                            try
                                            {
                                                cn3.Open();
                                                cmd3.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmd3.CommandText = "DELETE FROM Z_Temp_" + "Dept_AddLossDamage" + " WHERE BranchId=@BranchId";
                                                cmd3.ExecuteNonQuery();
                                                // No transaction wraps these steps, so the staging
                                                // DELETE above is already committed before the copy
                                                // begins.
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn3))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 1000 * 60;
                                                        bulkCopy.DestinationTableName = "Z_Temp_" + "Dept_AddLossDamage";
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        this.cn.write_Log("Dept_AddLossDamage", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                cmd3.CommandTimeout = 60;
                                                // In SQL Server, a row matched by the join counts as
                                                // affected even when the new values equal the old
                                                // ones, so a resent row still adds 1 to intRows.
                                                strSql = "UPDATE " + "d1 SET " + strDept_AddLossDamage2 + " FROM Dept_AddLossDamage d1 INNER JOIN Z_Temp_Dept_AddLossDamage d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd3.CommandText = strSql;
                                                intRows += cmd3.ExecuteNonQuery();
                                                strSql = " INSERT INTO Dept_AddLossDamage (" + strDept_AddLossDamage1 + ")";
                                                strSql += " SELECT " + strDept_AddLossDamage1;
                                                strSql += " FROM Z_Temp_Dept_AddLossDamage tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM Dept_AddLossDamage tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                cmd3.CommandText = strSql;
                                                // Adds 1 only for a row whose ID and BranchId were
                                                // not already in Dept_AddLossDamage on the target.
                                                intRows += cmd3.ExecuteNonQuery();
                                                strSql = " ;" + "DELETE FROM Z_Temp_" + "Dept_AddLossDamage" + " WHERE BranchId=@BranchId";
                                                cmd3.CommandText = strSql;
                                                cmd3.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                this.cn.write_Log("Dept_AddLossDamage", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn3.Close();
                                            }
                                        }
                                    }
                                    // The gate needs the UPDATE and INSERT counts together to
                                    // reach the one row read; a partial or empty merge leaves the
                                    // row pending.
                                    if (intRows >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn2 = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand cmd2 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's rows from the source's
                                                    // Z_Temp_Dept_AddLossDamage before re-staging.
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_" + "Dept_AddLossDamage" + " WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 1000 * 60;
                                                            bulkCopy.DestinationTableName = "Z_Temp_" + "Dept_AddLossDamage";
                                                            // Re-stages the same DataTable that was sent, so the
                                                            // flag join uses the exact keys just merged.
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.cn.write_Log("Dept_AddLossDamage", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmd2.CommandTimeout = 1000 * 60;
                                                    // Flags matching source rows and clears the branch's
                                                    // staging rows in one batch.
                                                    strSql = "UPDATE " + "d1 SET ServerUpdate1=1 FROM Dept_AddLossDamage d1 INNER JOIN Z_Temp_Dept_AddLossDamage d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    strSql += " ;" + "DELETE FROM Z_Temp_" + "Dept_AddLossDamage" + " WHERE BranchId=@BranchId";
                                                    cmd2.CommandText = strSql;
                                                    cmd2.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.cn.write_Log("Dept_AddLossDamage", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSql = null;
                tmrDept_AddLossDamage.Enabled = true;
            }
            catch (Exception ex)
            {
                // The log entry is tagged "Dept_AddLossDamage" and "5", which separates read-phase
                // failures from failures in the four later stages.
                this.cn.write_Log("Dept_AddLossDamage", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                tmrDept_AddLossDamage.Enabled = true;
            }
        }
        
        /// <summary>
        /// Fetches the two fragments for 'DeptOpeningStock' into strDeptOpeningStock1 (column list)
        /// and strDeptOpeningStock2 (SET text).
        /// </summary>
        void tmrDeptOpeningStock_Get()
        {
            using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'DeptOpeningStock'";
                            if (cn.State == ConnectionState.Open) cn.Close();
                            cn.Open();
                            cmd.CommandText = strSQL;
                            cmd.Connection = cn;
                            da.SelectCommand = cmd;
                            da.Fill(ds);
                            cn.Close();
                            if (ds.Tables.Count > 0)
                            {
                                strDeptOpeningStock1 = ds.Tables[0].Rows[0][0].ToString();
                                strDeptOpeningStock2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves one DeptOpeningStock row per pass, matching on ID and BranchId, with the same
        /// stages and step codes as the other three tick handlers.
        /// </summary>
        void tmrDeptOpeningStock_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is disabled for the whole pass and re-enabled on both exit paths.
                tmrDeptOpeningStock.Enabled = false;
                Int32 intRows = 0;
                string strSql = "";
                using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // The row is read from the getConnection() database only while it
                                // is still unflagged for this branch, lowest ID first.
                                strSql = "SELECT TOP 1 " + strDeptOpeningStock1 + " FROM DeptOpeningStock WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (cn.State == ConnectionState.Open) cn.Close();
                                cn.Open();
                                cmd.CommandText = strSql;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn;
                                da.SelectCommand = cmd;
                                da.Fill(ds);
                                cn.Close();
                                // A branch with no pending DeptOpeningStock rows costs one SELECT
                                // per tick and nothing more.
                                if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                                {
                                    using (SqlConnection cn3 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd3 = new SqlCommand("", cn3))
                                        {
                                            try
                                            {
                                                cn3.Open();
                                                cmd3.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears the target's staging rows for this branch
                                                // so the bulk copy leaves exactly one staged row for
                                                // it.
                                                cmd3.CommandText = "DELETE FROM Z_Temp_" + "DeptOpeningStock" + " WHERE BranchId=@BranchId";
                                                cmd3.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn3))
                                                {
                                                    try
                                                    {
                                                        bulkCopy.BulkCopyTimeout = 1000 * 60;
                                                        bulkCopy.DestinationTableName = "Z_Temp_" + "DeptOpeningStock";
                                                        // Copies the one row read into
                                                        // Z_Temp_DeptOpeningStock on the target, matching
                                                        // columns by position.
                                                        bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        this.cn.write_Log("DeptOpeningStock", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        bulkCopy.Close();
                                                    }
                                                }
                                                cmd3.CommandTimeout = 60;
                                                // Updates target rows sharing the staged ID and
                                                // BranchId with the strDeptOpeningStock2 assignments
                                                // and adds the count to intRows.
                                                strSql = "UPDATE " + "d1 SET " + strDeptOpeningStock2 + " FROM DeptOpeningStock d1 INNER JOIN Z_Temp_DeptOpeningStock d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd3.CommandText = strSql;
                                                intRows += cmd3.ExecuteNonQuery();
                                                strSql = " INSERT INTO DeptOpeningStock (" + strDeptOpeningStock1 + ")";
                                                strSql += " SELECT " + strDeptOpeningStock1;
                                                // Inserts the staged row when its ID and BranchId
                                                // pair is absent, adding 1 to intRows in that case.
                                                strSql += " FROM Z_Temp_DeptOpeningStock tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM DeptOpeningStock tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                cmd3.CommandText = strSql;
                                                intRows += cmd3.ExecuteNonQuery();
                                                strSql = " ;" + "DELETE FROM Z_Temp_" + "DeptOpeningStock" + " WHERE BranchId=@BranchId";
                                                cmd3.CommandText = strSql;
                                                cmd3.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Step code 2; the merge may be partly done, and
                                                // intRows reflects only the statements that
                                                // completed.
                                                this.cn.write_Log("DeptOpeningStock", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn3.Close();
                                            }
                                        }
                                    }
                                    // With one row read, any total of 1 or more lets the row be
                                    // flagged, while 0 leaves it for the next tick.
                                    if (intRows >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn2 = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand cmd2 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Staging in the source database is cleared for this
                                                    // branch before the same row is copied in for the
                                                    // flag join.
                                                    cmd2.CommandText = "DELETE FROM Z_Temp_" + "DeptOpeningStock" + " WHERE BranchId=@BranchId";
                                                    cmd2.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            bulkCopy.BulkCopyTimeout = 1000 * 60;
                                                            bulkCopy.DestinationTableName = "Z_Temp_" + "DeptOpeningStock";
                                                            bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.cn.write_Log("DeptOpeningStock", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            bulkCopy.Close();
                                                        }
                                                    }
                                                    cmd2.CommandTimeout = 1000 * 60;
                                                    // Sets ServerUpdate1=1 on the source row matched by
                                                    // ID and BranchId, then deletes this branch's
                                                    // staging rows in the same command.
                                                    strSql = "UPDATE " + "d1 SET ServerUpdate1=1 FROM DeptOpeningStock d1 INNER JOIN Z_Temp_DeptOpeningStock d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    strSql += " ;" + "DELETE FROM Z_Temp_" + "DeptOpeningStock" + " WHERE BranchId=@BranchId";
                                                    cmd2.CommandText = strSql;
                                                    cmd2.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Step code 4; if this fails, the row stays
                                                    // unflagged and is pushed again on a later tick,
                                                    // where the target UPDATE absorbs it.
                                                    this.cn.write_Log("DeptOpeningStock", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn2.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                strSql = null;
                tmrDeptOpeningStock.Enabled = true;
            }
            catch (Exception ex)
            {
                this.cn.write_Log("DeptOpeningStock", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                // The timer is turned back on after a read-phase failure too, so the next interval
                // retries from the SELECT.
                tmrDeptOpeningStock.Enabled = true;
            }
        }
        
    }
}
