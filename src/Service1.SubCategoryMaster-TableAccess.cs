/*
 * Pushes unsent rows of several tables, one row per timer tick, from the database reached through
 * cn.getConnection() to the one reached through cn.getConnectionServerUpload(), and flags each row
 * as sent once the target has taken it. For each table, a _Get method runs Set_XMLdata1_TypeIUD
 * with the table name and stores two strings in fields: the first is spliced into queries as a
 * column list, the second as the body of an UPDATE SET clause. The matching _Tick handler needs
 * those fields filled first. It reads the lowest-keyed row with ServerUpdate1=0 for
 * PageBase.BranchId and stages it in a Z_Temp_ table on the target. It then updates or inserts the
 * row there and, if enough rows were touched, stages it again on the source and sets
 * ServerUpdate1=1. Each stage catches its own errors and passes them to cn.write_Log with a
 * numbered stage code, and the timer is turned back on whichever path is taken.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Timers;
using System.Data.SqlClient;
using System.Data;
namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region SubCategoryMaster
        /// <summary>
        /// Fills strSubCategoryMaster1 and strSubCategoryMaster2, which tmrSubCategoryMaster_Tick
        /// splices into every query it builds, so this must run before that tick does its work.
        /// Each of the two result sets the procedure returns is read only at row 0, column 0.
        /// </summary>
        private void tmrSubCategoryMaster_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ada = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is the only argument, so the procedure's output, not
                            // anything in this class, decides which columns the sync moves for
                            // SubCategoryMaster.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'SubCategoryMaster'";
                            if (cn1.State == ConnectionState.Open)
                                cn1.Close();
                            cn1.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = cn1;
                            ada.SelectCommand = cmd;
                            // Fill adds one DataTable to ds for each result set the procedure
                            // returns, in the order they come back.
                            ada.Fill(ds);
                            cn1.Close();
                            // Only the number of tables is checked here; when it is zero both
                            // fields keep whatever they held before, so an earlier value stays in
                            // use.
                            if (ds.Tables.Count > 0)
                            {
                                // The first result becomes the column list: the tick places it
                                // after SELECT TOP 1, inside INSERT INTO SubCategoryMaster (...)
                                // and after the INSERT's SELECT.
                                strSubCategoryMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                // The second result becomes the text placed between UPDATE d1 SET
                                // and FROM in the tick, so it has to be a valid assignment list
                                // over the aliases d1 and d2.
                                strSubCategoryMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }//DS
                    }//Ada
                }//Cmd
            }//Con
        }
        /// <summary>
        /// One tick moves at most one SubCategoryMaster row. Phase one stages the row on the target
        /// connection and merges it into SubCategoryMaster there, counting affected rows in n.
        /// Phase two runs only if n reached the number of rows read, and then stages the row on the
        /// source connection to set its ServerUpdate1 flag. A row that fails any step keeps
        /// ServerUpdate1=0 and is read again on a later tick.
        /// </summary>
        private void tmrSubCategoryMaster_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Turning the timer off for the length of the pass stops another tick from
                // starting a second pass over the same unsent row; both the normal path and the
                // outer catch turn it back on.
                tmrSubCategoryMaster.Enabled = false;
                // n sums the rows affected by the UPDATE and the INSERT on the target, and decides
                // whether the source row may be flagged as sent.
                int n = 0;
                string strSql = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter ada = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY SubCategoryid takes the lowest-keyed unsent
                                // row for this branch, so rows go out one per tick in ascending
                                // key order. The column list from tmrSubCategoryMaster_Get is
                                // concatenated in, while BranchId goes in as a parameter.
                                strSql = "SELECT TOP 1 " + strSubCategoryMaster1 + " FROM SubCategoryMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SubCategoryid";
                                if (cn1.State == ConnectionState.Open)
                                    cn1.Close();
                                cn1.Open();
                                cmd.CommandText = strSql;
                                // PageBase.BranchId limits the read, each staging delete and the
                                // merge in this pass to one branch.
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn1;
                                ada.SelectCommand = cmd;
                                ada.Fill(ds);
                                cn1.Close();
                                // An empty result means nothing is waiting for this branch, and
                                // the tick ends without opening the target connection.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // Phase one works against the target connection; the finally
                                    // below closes it even when a statement throws.
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                // The parameter is added once and reused by each
                                                // statement cmd1 runs below, since only CommandText
                                                // changes between them.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first keeps
                                                // leftovers from a pass that stopped before its own
                                                // final delete from being merged a second time.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_SubCategoryMaster WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        // With no column mappings set, SqlBulkCopy matches
                                                        // DataTable columns to Z_Temp_SubCategoryMaster by
                                                        // position, so the staging table must follow the
                                                        // column list's order. The timeout is in seconds. A
                                                        // failure is logged with stage code 1 and the
                                                        // statements below still run; with nothing staged
                                                        // they affect zero rows, n stays 0 and the source
                                                        // row is not flagged.
                                                        bulkCopy.BulkCopyTimeout = 60000; bulkCopy.DestinationTableName = "Z_Temp_SubCategoryMaster"; bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("SubCategoryMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { bulkCopy.Close(); };
                                                }
                                                // This timeout, in seconds, covers the UPDATE,
                                                // INSERT and DELETE that follow on cmd1.
                                                cmd1.CommandTimeout = 60;
                                                // Updating before inserting counts each row once: a
                                                // row already on the target is updated here (n gains
                                                // 1) and then skipped by the INSERT's NOT EXISTS,
                                                // while a new row matches nothing here (n gains 0)
                                                // and is inserted below (n gains 1). In the other
                                                // order a new row would be inserted and then also
                                                // updated, giving n = 2 for one row.
                                                strSql = "UPDATE d1 SET " + strSubCategoryMaster2 + " FROM SubCategoryMaster d1 INNER JOIN Z_Temp_SubCategoryMaster d2 ON d1.SubCategoryid=d2.SubCategoryid AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSql;
                                                n = n + cmd1.ExecuteNonQuery();
                                                // Only staged rows whose SubCategoryid and BranchId
                                                // pair is not yet in SubCategoryMaster are inserted,
                                                // so repeating the pass for the same row does not
                                                // create a duplicate.
                                                strSql = " INSERT INTO SubCategoryMaster (" + strSubCategoryMaster1 + ")";
                                                strSql = strSql + " SELECT " + strSubCategoryMaster1;
                                                strSql = strSql + " FROM Z_Temp_SubCategoryMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SubCategoryid,BranchId FROM SubCategoryMaster tbl WHERE tbl.SubCategoryid=tb.SubCategoryid AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSql;
                                                n = n + cmd1.ExecuteNonQuery();
                                                // Leaves this branch with no staging rows on the
                                                // target after the merge, so the next pass starts
                                                // from an empty staging set.
                                                strSql = " ;DELETE FROM Z_Temp_SubCategoryMaster WHERE BranchId=@BranchId";
                                                cmd1.CommandText = strSql;
                                                cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("SubCategoryMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { cn2.Close(); };
                                        }
                                    }
                                    // Worked case: TOP 1 reads one row, so Rows.Count is 1; an
                                    // update or an insert on the target makes n 1 and phase two
                                    // runs. If phase one threw before either statement finished, n
                                    // is 0, the flag stays unset and the row is retried next tick.
                                    // This test runs even after phase one logged an error, because
                                    // that catch lets control fall through.
                                    if (n >= ds.Tables[0].Rows.Count)
                                    {
                                        // Phase two goes back to the source connection and uses a
                                        // Z_Temp_SubCategoryMaster there, so the source database
                                        // also needs a staging table with the same column order.
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Same stale-row clear as in phase one, now on the
                                                    // source side.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_SubCategoryMaster WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            // The same single row is staged again, here only to
                                                            // drive the join that sets the flag; a failure is
                                                            // logged with stage code 3, and the UPDATE below
                                                            // then matches nothing, leaving the row unsent.
                                                            bulkCopy.BulkCopyTimeout = 60000; bulkCopy.DestinationTableName = "Z_Temp_SubCategoryMaster"; bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("SubCategoryMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { bulkCopy.Close(); };
                                                    }
                                                    // This timeout is 60000 seconds, against 60 for the
                                                    // phase-one statements.
                                                    cmd1.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on each SubCategoryMaster row
                                                    // whose SubCategoryid and BranchId match a staged
                                                    // row, which drops it from the next tick's SELECT;
                                                    // the DELETE in the same batch then clears this
                                                    // branch's staging rows.
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM SubCategoryMaster d1 INNER JOIN Z_Temp_SubCategoryMaster d2 ON d1.SubCategoryid=d2.SubCategoryid AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_SubCategoryMaster WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strSql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("SubCategoryMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { cn2.Close(); };
                                            }
                                        }
                                    }
                                }
                            }//Ds
                        }//Ada
                    }//Cmd
                }//Con
                strSql = null;
                // Turned back on only after both phases, so the next tick starts after this one
                // has finished.
                tmrSubCategoryMaster.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("SubCategoryMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrSubCategoryMaster.Enabled = true; }
        }
        #endregion

        #region SubUnitMaster
        /// <summary>
        /// Fills strSubUnitMaster1 and strSubUnitMaster2 for tmrSubUnitMaster_Tick, reading one
        /// cell from each of the procedure's first two result sets.
        /// </summary>
        private void tmrSubUnitMaster_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ada = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // Passing 'SubUnitMaster' makes the procedure return the column list
                            // and SET text for that table.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'SubUnitMaster'";
                            if (cn1.State == ConnectionState.Open)
                                cn1.Close();
                            cn1.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = cn1;
                            ada.SelectCommand = cmd;
                            ada.Fill(ds);
                            cn1.Close();
                            // A zero table count leaves both fields as they were.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list used by the tick's SELECT and INSERT.
                                strSubUnitMaster1 = ds.Tables[0].Rows[0][0].ToString();
                                // Text placed after UPDATE d1 SET in the tick's merge.
                                strSubUnitMaster2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }//DS
                    }//Ada
                }//Cmd
            }//Con
        }
        /// <summary>
        /// Runs the same two-phase pass as the SubCategoryMaster tick over SubUnitMaster, with ID
        /// and BranchId as the row key in every join and NOT EXISTS test; the row is flagged only
        /// if the target merge touched at least as many rows as were read.
        /// </summary>
        private void tmrSubUnitMaster_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Kept off while the pass runs, so no second pass picks up the same row.
                tmrSubUnitMaster.Enabled = false;
                int n = 0;
                string strSql = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter ada = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the unsent SubUnitMaster row with the lowest ID for this
                                // branch.
                                strSql = "SELECT TOP 1 " + strSubUnitMaster1 + " FROM SubUnitMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";
                                if (cn1.State == ConnectionState.Open)
                                    cn1.Close();
                                cn1.Open();
                                cmd.CommandText = strSql;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn1;
                                ada.SelectCommand = cmd;
                                ada.Fill(ds);
                                cn1.Close();
                                // Nothing to send means the tick ends here.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes stale staging rows for the branch before
                                                // the new row is copied in.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_SubUnitMaster WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        // Positional bulk copy into Z_Temp_SubUnitMaster; a
                                                        // failure is logged with code 1 and, with nothing
                                                        // staged, leaves n at 0.
                                                        bulkCopy.BulkCopyTimeout = 60000; bulkCopy.DestinationTableName = "Z_Temp_SubUnitMaster"; bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("SubUnitMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { bulkCopy.Close(); };
                                                }
                                                cmd1.CommandTimeout = 60;
                                                // Runs before the INSERT so an existing row adds 1
                                                // here and 0 below, and a new row the reverse.
                                                strSql = "UPDATE d1 SET " + strSubUnitMaster2 + " FROM SubUnitMaster d1 INNER JOIN Z_Temp_SubUnitMaster d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSql;
                                                n = n + cmd1.ExecuteNonQuery();
                                                strSql = " INSERT INTO SubUnitMaster (" + strSubUnitMaster1 + ")";
                                                strSql = strSql + " SELECT " + strSubUnitMaster1;
                                                // NOT EXISTS on ID and BranchId means a repeat run
                                                // for a row already on the target inserts nothing.
                                                strSql = strSql + " FROM Z_Temp_SubUnitMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM SubUnitMaster tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSql;
                                                n = n + cmd1.ExecuteNonQuery();
                                                strSql = " ;DELETE FROM Z_Temp_SubUnitMaster WHERE BranchId=@BranchId";
                                                cmd1.CommandText = strSql;
                                                cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("SubUnitMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { cn2.Close(); };
                                        }
                                    }
                                    // With one row read, n of 1 or more lets the flag be set; n of
                                    // 0 leaves the row for the next tick.
                                    if (n >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears the source-side staging rows for the branch
                                                    // before restaging.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_SubUnitMaster WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            // Stages the row on the source side; code 3 on
                                                            // failure, after which no row is flagged.
                                                            bulkCopy.BulkCopyTimeout = 60000; bulkCopy.DestinationTableName = "Z_Temp_SubUnitMaster"; bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("SubUnitMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { bulkCopy.Close(); };
                                                    }
                                                    cmd1.CommandTimeout = 60000;
                                                    // Flags the matched SubUnitMaster rows and clears
                                                    // this branch's staging rows in one batch.
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM SubUnitMaster d1 INNER JOIN Z_Temp_SubUnitMaster d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_SubUnitMaster WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strSql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("SubUnitMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { cn2.Close(); };
                                            }
                                        }
                                    }
                                }
                            }//Ds
                        }//Ada
                    }//Cmd
                }//Con
                strSql = null;
                // Reached only when no exception escaped; the outer catch re-enables the timer
                // otherwise.
                tmrSubUnitMaster.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("SubUnitMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrSubUnitMaster.Enabled = true; }
        }
        #endregion

        #region Supplier_Item_Setting
        /// <summary>
        /// Fills strSupplier_Item_Setting1 and strSupplier_Item_Setting2 from the procedure run
        /// with 'Supplier_Item_Setting'; tmrSupplier_Item_Setting_Tick builds its SQL from both.
        /// </summary>
        private void tmrSupplier_Item_Setting_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ada = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'Supplier_Item_Setting'";
                            if (cn1.State == ConnectionState.Open)
                                cn1.Close();
                            cn1.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = cn1;
                            ada.SelectCommand = cmd;
                            ada.Fill(ds);
                            cn1.Close();
                            // As in the other loaders, the fields change only when at least one
                            // result set comes back.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list for the tick's SELECT and INSERT.
                                strSupplier_Item_Setting1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET clause text for the tick's UPDATE.
                                strSupplier_Item_Setting2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }//DS
                    }//Ada
                }//Cmd
            }//Con
        }
        /// <summary>
        /// Sends at most one Supplier_Item_Setting row per tick, keyed by Id and BranchId, using
        /// the same stage-on-target, merge, then stage-on-source-and-flag sequence as the other
        /// ticks.
        /// </summary>
        private void tmrSupplier_Item_Setting_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Off for the whole pass, so a long merge cannot overlap with the next tick.
                tmrSupplier_Item_Setting.Enabled = false;
                int n = 0;
                string strSql = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter ada = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Lowest Id first, so unsent rows leave in ascending Id order.
                                strSql = "SELECT TOP 1 " + strSupplier_Item_Setting1 + " FROM Supplier_Item_Setting WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY Id";
                                if (cn1.State == ConnectionState.Open)
                                    cn1.Close();
                                cn1.Open();
                                cmd.CommandText = strSql;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn1;
                                ada.SelectCommand = cmd;
                                ada.Fill(ds);
                                cn1.Close();
                                // No unsent row for this branch ends the tick without touching the
                                // target.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears leftovers so only this tick's row is
                                                // merged.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_Supplier_Item_Setting WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        // Copies the one row into
                                                        // Z_Temp_Supplier_Item_Setting by column position;
                                                        // code 1 is logged on failure.
                                                        bulkCopy.BulkCopyTimeout = 60000; bulkCopy.DestinationTableName = "Z_Temp_Supplier_Item_Setting"; bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("Supplier_Item_Setting", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { bulkCopy.Close(); };
                                                }
                                                // 60 seconds for each of the three statements below.
                                                cmd1.CommandTimeout = 60;
                                                // An existing row is counted here; the INSERT then
                                                // skips it.
                                                strSql = "UPDATE d1 SET " + strSupplier_Item_Setting2 + " FROM Supplier_Item_Setting d1 INNER JOIN Z_Temp_Supplier_Item_Setting d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSql;
                                                n = n + cmd1.ExecuteNonQuery();
                                                strSql = " INSERT INTO Supplier_Item_Setting (" + strSupplier_Item_Setting1 + ")";
                                                strSql = strSql + " SELECT " + strSupplier_Item_Setting1;
                                                // Inserts the staged row only when no
                                                // Supplier_Item_Setting row has the same Id and
                                                // BranchId.
                                                strSql = strSql + " FROM Z_Temp_Supplier_Item_Setting tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT Id,BranchId FROM Supplier_Item_Setting tbl WHERE tbl.Id=tb.Id AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSql;
                                                n = n + cmd1.ExecuteNonQuery();
                                                // Leaves no staging rows for the branch on the
                                                // target.
                                                strSql = " ;DELETE FROM Z_Temp_Supplier_Item_Setting WHERE BranchId=@BranchId";
                                                cmd1.CommandText = strSql;
                                                cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("Supplier_Item_Setting", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { cn2.Close(); };
                                        }
                                    }
                                    // n is at most 1 from the UPDATE plus 1 from the INSERT, and
                                    // for one row read only one of them should match, so n = 1 is
                                    // the normal success value.
                                    if (n >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Same stale-row clear on the source side.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Supplier_Item_Setting WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            // Restages the row so the join below can find it;
                                                            // code 3 on failure.
                                                            bulkCopy.BulkCopyTimeout = 60000; bulkCopy.DestinationTableName = "Z_Temp_Supplier_Item_Setting"; bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("Supplier_Item_Setting", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { bulkCopy.Close(); };
                                                    }
                                                    cmd1.CommandTimeout = 60000;
                                                    // Marks the matched Supplier_Item_Setting rows as
                                                    // sent and clears the branch's staging rows.
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM Supplier_Item_Setting d1 INNER JOIN Z_Temp_Supplier_Item_Setting d2 ON d1.Id=d2.Id AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_Supplier_Item_Setting WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strSql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("Supplier_Item_Setting", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { cn2.Close(); };
                                            }
                                        }
                                    }
                                }
                            }//Ds
                        }//Ada
                    }//Cmd
                }//Con
                strSql = null;
                // The timer restarts only after the pass ends.
                tmrSupplier_Item_Setting.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("Supplier_Item_Setting", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrSupplier_Item_Setting.Enabled = true; }
        }
        #endregion

        #region Table_Master
        /// <summary>
        /// Fills strTable_Master1 and strTable_Master2 from the procedure run with 'Table_Master',
        /// each from row 0, column 0 of its result set.
        /// </summary>
        private void tmrTable_Master_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ada = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'Table_Master'";
                            if (cn1.State == ConnectionState.Open)
                                cn1.Close();
                            cn1.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = cn1;
                            ada.SelectCommand = cmd;
                            ada.Fill(ds);
                            cn1.Close();
                            // Fields are overwritten only when the procedure returned at least one
                            // table.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list for tmrTable_Master_Tick.
                                strTable_Master1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET clause text for tmrTable_Master_Tick.
                                strTable_Master2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }//DS
                    }//Ada
                }//Cmd
            }//Con
        }
        /// <summary>
        /// Moves at most one Table_Master row per tick, keyed by TableId and BranchId, through the
        /// same target merge and source flagging as the other ticks.
        /// </summary>
        private void tmrTable_Master_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Off while the pass runs; the end of the try and the catch both restore it.
                tmrTable_Master.Enabled = false;
                int n = 0;
                string strSql = "";
                using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter ada = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Lowest unsent TableId for this branch.
                                strSql = "SELECT TOP 1 " + strTable_Master1 + " FROM Table_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY TableId";
                                if (cn1.State == ConnectionState.Open)
                                    cn1.Close();
                                cn1.Open();
                                cmd.CommandText = strSql;
                                cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                cmd.Connection = cn1;
                                ada.SelectCommand = cmd;
                                ada.Fill(ds);
                                cn1.Close();
                                // The target is contacted only when a row was found.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn2 = new SqlConnection(cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cmd1 = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clears stale Table_Master staging rows for the
                                                // branch.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_Table_Master WHERE BranchId=@BranchId";
                                                cmd1.ExecuteNonQuery();
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        // Positional bulk copy; code 1 logged on failure and
                                                        // n then stays 0.
                                                        bulkCopy.BulkCopyTimeout = 60000; bulkCopy.DestinationTableName = "Z_Temp_Table_Master"; bulkCopy.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception ex) { cn.write_Log("Table_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                    finally { bulkCopy.Close(); };
                                                }
                                                cmd1.CommandTimeout = 60;
                                                // Counts an existing row before the INSERT so each
                                                // row adds exactly 1 to n.
                                                strSql = "UPDATE d1 SET " + strTable_Master2 + " FROM Table_Master d1 INNER JOIN Z_Temp_Table_Master d2 ON d1.TableId=d2.TableId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSql;
                                                n = n + cmd1.ExecuteNonQuery();
                                                strSql = " INSERT INTO Table_Master (" + strTable_Master1 + ")";
                                                strSql = strSql + " SELECT " + strTable_Master1;
                                                // Skips staged rows whose TableId and BranchId
                                                // already exist in Table_Master.
                                                strSql = strSql + " FROM Z_Temp_Table_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT TableId,BranchId FROM Table_Master tbl WHERE tbl.TableId=tb.TableId AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSql;
                                                n = n + cmd1.ExecuteNonQuery();
                                                // Clears the branch's staging rows after the merge.
                                                strSql = " ;DELETE FROM Z_Temp_Table_Master WHERE BranchId=@BranchId";
                                                cmd1.CommandText = strSql;
                                                cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex) { cn.write_Log("Table_Master", "2", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                            finally { cn2.Close(); };
                                        }
                                    }
                                    // n at least equal to the one row read means the target took
                                    // it, so the source row may be flagged.
                                    if (n >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn2 = new SqlConnection(cn.getConnection()))
                                        {
                                            using (SqlCommand cmd1 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Source-side staging clear before restaging.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_Table_Master WHERE BranchId=@BranchId";
                                                    cmd1.ExecuteNonQuery();
                                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            // Source-side staging copy; code 3 on failure.
                                                            bulkCopy.BulkCopyTimeout = 60000; bulkCopy.DestinationTableName = "Z_Temp_Table_Master"; bulkCopy.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception ex) { cn.write_Log("Table_Master", "3", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                        finally { bulkCopy.Close(); };
                                                    }
                                                    cmd1.CommandTimeout = 60000;
                                                    // Flags matched Table_Master rows with
                                                    // ServerUpdate1=1 so the next tick moves on to the
                                                    // following TableId, then clears staging.
                                                    strSql = "UPDATE d1 SET ServerUpdate1=1 FROM Table_Master d1 INNER JOIN Z_Temp_Table_Master d2 ON d1.TableId=d2.TableId AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_Table_Master WHERE BranchId=@BranchId";
                                                    cmd1.CommandText = strSql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex) { cn.write_Log("Table_Master", "4", "***Error Found******" + ex.ToString() + "******Error Found***"); }
                                                finally { cn2.Close(); };
                                            }
                                        }
                                    }
                                }
                            }//Ds
                        }//Ada
                    }//Cmd
                }//Con
                strSql = null;
                // Timer back on for the next row.
                tmrTable_Master.Enabled = true;
            }
            catch (Exception ex) { cn.write_Log("Table_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***"); tmrTable_Master.Enabled = true; }
        }
        #endregion

        #region TableAccess
        /// <summary>
        /// Loads strTableAccess1 and strTableAccess2 from the procedure run with 'TableAccess',
        /// with the same single-cell reads as the other loaders.
        /// </summary>
        private void tmrTableAccess_Get()
        {
            using (SqlConnection cn1 = new SqlConnection(cn.getConnection()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    using (SqlDataAdapter ada = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name picks which column list and SET text the procedure
                            // returns.
                            string strSql = "EXEC Set_XMLdata1_TypeIUD 'TableAccess'";
                            if (cn1.State == ConnectionState.Open)
                                cn1.Close();
                            cn1.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = cn1;
                            ada.SelectCommand = cmd;
                            // Each returned result set becomes one table in ds.
                            ada.Fill(ds);
                            cn1.Close();
                            // A zero table count leaves both TableAccess fields unchanged.
                            if (ds.Tables.Count > 0)
                            {
                                // Column list text from the first result set.
                                strTableAccess1 = ds.Tables[0].Rows[0][0].ToString();
                                // SET clause text from the second result set.
                                strTableAccess2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }//DS
                    }//Ada
                }//Cmd
            }//Con
        }
        #endregion
    }
}
