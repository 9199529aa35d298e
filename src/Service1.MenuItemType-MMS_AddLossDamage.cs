/*
 * Copies rows one at a time from the MenuItemType, MenuLevel, MenuLevel2 and MenuLevel3 tables of
 * the database reached through getConnection to the database reached through
 * getConnectionServerUpload, then flags each copied row as sent. Each Tick handler takes the
 * lowest-keyed row of the current branch whose ServerUpdate1 is 0 and stages it in a Z_Temp_ table
 * on the upload side. From there it updates or inserts the row into the same-named upload table.
 * Only when that changed at least as many rows as were read does it stage the row again locally
 * and set ServerUpdate1=1. The column lists and SET clauses in those statements come from string
 * fields, and the shown _Get methods fill theirs from the stored procedure Set_XMLdata1_TypeIUD,
 * so a _Get has to run before its Tick can build valid SQL. Failures go to cn.write_Log with the
 * table name and a step code from 1 to 5, and each Tick turns its timer back on both after a
 * normal pass and in its outer catch.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using System.Data.SqlClient;
using System.Data;

namespace TelvaRio
{
    public partial class Service1 : System.ServiceProcess.ServiceBase
    {
        ///**********************************************
        ///MenuItemType
        private void tmrMenuItemType_Tick(object sender, EventArgs e)
        {
            // Anything the inner handlers do not catch lands in the outer catch, which logs it
            // with step code 5 and turns the timer back on, so one failed pass does not stop later
            // ticks.
            try
            {
                // The timer stays off for the whole pass so no new tick starts the same upload
                // while this one still runs; it is turned on again at the end of the try and in
                // the catch.
                tmrMenuItemType.Enabled = false;
                // intCount sums the rows changed by the UPDATE and INSERT on the upload database,
                // and it alone decides whether the local row is flagged as sent.
                int intCount = 0;
                string strSQL = "";
                using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cm1 = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // TOP 1 with ORDER BY MenuTypeID takes only the lowest-keyed
                                // unsent row of this branch, so each tick moves at most one row;
                                // with unsent MenuTypeID 4 and 9, this tick sends 4 and a later
                                // tick sends 9. strMenuItemType1 is pasted into the text as a
                                // column list and is reused for the INSERT below.
                                strSQL = "SELECT TOP 1 " + this.strMenuItemType1 + " FROM MenuItemType WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY MenuTypeID";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cm1.CommandText = strSQL;
                                cm1.Connection = cn1;
                                // BranchId comes from the static PageBase.BranchId and is the only
                                // value passed as a parameter; everything else is part of the SQL
                                // text.
                                cm1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cm1;
                                // Fill runs the query; its single result set becomes ds.Tables[0],
                                // which is both the bulk-copy source in each phase and the row
                                // count compared with intCount later.
                                da.Fill(ds);
                                cn1.Close();

                                // With no unsent row for the branch, nothing else in this tick
                                // touches either database.
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // First phase, on the upload database: stage the row, merge it
                                    // into MenuItemType there, then remove this branch's staging
                                    // rows.
                                    using (SqlConnection cn2 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cm2 = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                // The parameter is added once and stays on cm2 for
                                                // every CommandText set below, so each following
                                                // statement can refer to @BranchId.
                                                cm2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first keeps
                                                // leftovers from an earlier failed pass out of the
                                                // UPDATE and INSERT joins.
                                                cm2.CommandText = "DELETE FROM Z_Temp_MenuItemType WHERE BranchId=@BranchId";
                                                cm2.ExecuteNonQuery();
                                                using (SqlBulkCopy reporter = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is in seconds. No ColumnMappings
                                                        // are set, so SqlBulkCopy maps columns by position
                                                        // and Z_Temp_MenuItemType has to list its columns in
                                                        // the same order as strMenuItemType1 selects them.
                                                        reporter.BulkCopyTimeout = 60000;
                                                        reporter.DestinationTableName = "Z_Temp_MenuItemType";
                                                        reporter.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception exp1)
                                                    {
                                                        // A failed bulk copy is only logged, so the UPDATE
                                                        // and INSERT still run against an empty staging set
                                                        // for this branch, change nothing and leave intCount
                                                        // at 0, which keeps the row unflagged so a later
                                                        // tick retries it.
                                                        cn.write_Log("MenuItemType", "1", "***Error Found******" + exp1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        reporter.Close();
                                                    }
                                                }
                                                // CommandTimeout is in seconds and applies to every
                                                // later ExecuteNonQuery on cm2, including the
                                                // staging cleanup.
                                                cm2.CommandTimeout = 60;
                                                // strMenuItemType2 is pasted in as the SET clause;
                                                // the join on MenuTypeID and BranchId changes only
                                                // rows that already exist upstream, and
                                                // ExecuteNonQuery returns how many it changed.
                                                strSQL = "UPDATE d1 SET " + this.strMenuItemType2 + " FROM MenuItemType d1 INNER JOIN Z_Temp_MenuItemType d2 ON d1.MenuTypeID=d2.MenuTypeID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cm2.CommandText = strSQL;
                                                intCount += cm2.ExecuteNonQuery();

                                                // NOT EXISTS inserts only staged rows with no
                                                // upstream match on MenuTypeID and BranchId, so a
                                                // row is either updated above or inserted here.
                                                // Example: a row already upstream gives UPDATE 1
                                                // plus INSERT 0, so intCount is 1; a new row gives 0
                                                // plus 1, also 1.
                                                strSQL = " INSERT INTO MenuItemType (" + this.strMenuItemType1 + ")";
                                                strSQL += " SELECT " + this.strMenuItemType1;
                                                strSQL += " FROM Z_Temp_MenuItemType tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MenuTypeID,BranchId FROM MenuItemType tbl WHERE tbl.MenuTypeID=tb.MenuTypeID AND tbl.BranchId=tb.BranchId)";
                                                cm2.CommandText = strSQL;
                                                intCount += cm2.ExecuteNonQuery();

                                                // The staging rows are removed right after the merge
                                                // so the next tick starts from an empty staging set
                                                // for this branch.
                                                strSQL = " ;DELETE FROM Z_Temp_MenuItemType WHERE BranchId=@BranchId";
                                                cm2.CommandText = strSQL;
                                                cm2.ExecuteNonQuery();
                                            }
                                            catch (Exception exp)
                                            {
                                                // Errors from opening the connection, the first
                                                // DELETE, the merge or the cleanup are logged with
                                                // code 2 and swallowed; intCount keeps whatever was
                                                // added before the failure.
                                                cn.write_Log("MenuItemType", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // The second phase runs only when the upload changed at least
                                    // as many rows as were read. With one row read, a single
                                    // UPDATE or INSERT hit is enough; 0 leaves ServerUpdate1 at 0,
                                    // so the same row is picked again next tick.
                                    if (intCount >= ds.Tables[0].Rows.Count)
                                    {
                                        // This connection goes back to the database the row was
                                        // read from, where the row is staged again so it can be
                                        // flagged through a join.
                                        using (SqlConnection cn2 = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand cm2 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cm2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's staging rows on this side so
                                                    // only the row just uploaded joins in the flag
                                                    // update below.
                                                    cm2.CommandText = "DELETE FROM Z_Temp_MenuItemType WHERE BranchId=@BranchId";
                                                    cm2.ExecuteNonQuery();
                                                    using (SqlBulkCopy reporter = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            reporter.BulkCopyTimeout = 60000;
                                                            reporter.DestinationTableName = "Z_Temp_MenuItemType";
                                                            // The same DataTable is copied a second time; if
                                                            // this fails it is logged with code 3 and the UPDATE
                                                            // below finds no staged row to flag.
                                                            reporter.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception exp3)
                                                        {
                                                            cn.write_Log("MenuItemType", "3", "***Error Found******" + exp3.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            reporter.Close();
                                                        }
                                                    }
                                                    // Here the command timeout is 60000 seconds, while
                                                    // the upload phase uses 60.
                                                    cm2.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on every MenuItemType row
                                                    // that matches a staged row on MenuTypeID and
                                                    // BranchId, then clears this branch's staging rows
                                                    // in the same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM MenuItemType d1 INNER JOIN Z_Temp_MenuItemType d2 ON d1.MenuTypeID=d2.MenuTypeID AND d1.BranchId=d2.BranchId;";
                                                    strSQL += " ;DELETE FROM Z_Temp_MenuItemType WHERE BranchId=@BranchId";
                                                    cm2.CommandText = strSQL;
                                                    cm2.ExecuteNonQuery();
                                                }
                                                catch (Exception exp2)
                                                {
                                                    // If the flag is not set, the row keeps
                                                    // ServerUpdate1=0 although it already exists
                                                    // upstream, so the next tick sends it again and it
                                                    // then goes through the UPDATE path.
                                                    cn.write_Log("MenuItemType", "4", "***Error Found******" + exp2.ToString() + "******Error Found***");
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
                strSQL = null;
                // Reached only when nothing escaped to the outer catch; turning the timer back on
                // lets the next tick pick the next unsent row.
                tmrMenuItemType.Enabled = true;
            }
            catch (Exception exp)
            {
                // Catches failures of the first SELECT and anything raised outside the inner try
                // blocks, such as building a connection from getConnection or
                // getConnectionServerUpload.
                cn.write_Log("MenuItemType", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrMenuItemType.Enabled = true;
            }

        }


        /// MenuLevel ****************
        void tmrMenuLevel_Get()
        {
            // Loads the two SQL fragments that tmrMenuLevel_Tick builds its statements from: the
            // first cell of the procedure's first result set becomes strMenuLevel1, the column
            // list for SELECT and INSERT, and the first cell of the second becomes strMenuLevel2,
            // the SET clause of the upload UPDATE. Nothing here is caught, so any exception
            // reaches the caller.
            using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cm1 = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name is a literal inside the EXEC text, so this command
                            // carries no parameters.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MenuLevel'";

                            if (cn1.State == ConnectionState.Open) cn1.Close();

                            cn1.Open();
                            cm1.CommandText = strSQL;
                            cm1.Connection = cn1;
                            da.SelectCommand = cm1;
                            da.Fill(ds);
                            cn1.Close();

                            // The procedure must return at least two result sets with a row each;
                            // this check covers only the case of no result set at all, in which
                            // both fields keep their previous values.
                            if (ds.Tables.Count > 0)
                            {
                                this.strMenuLevel1 = ds.Tables[0].Rows[0][0].ToString();
                                this.strMenuLevel2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same two-phase upload as the MenuItemType handler, applied to MenuLevel rows identified
        /// by MenuId and BranchId, staged in Z_Temp_MenuLevel and logged under the name MenuLevel
        /// with the same step codes.
        /// </summary>
        private void tmrMenuLevel_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turned off for the whole pass and back on at the end of the try or in the outer
                // catch.
                tmrMenuLevel.Enabled = false;
                int intCount = 0;
                string strSQL = "";
                using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cm1 = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Builds on strMenuLevel1 as set by tmrMenuLevel_Get; MenuId order
                                // means the smallest unsent MenuId of the branch is sent first.
                                strSQL = "SELECT TOP 1 " + this.strMenuLevel1 + " FROM MenuLevel WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY MenuId";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cm1.CommandText = strSQL;
                                cm1.Connection = cn1;
                                cm1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cm1;
                                da.Fill(ds);
                                cn1.Close();

                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // Upload phase: clear staging for the branch, bulk copy the
                                    // row, then UPDATE or INSERT into the upload MenuLevel table.
                                    using (SqlConnection cn2 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cm2 = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cm2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cm2.CommandText = "DELETE FROM Z_Temp_MenuLevel WHERE BranchId=@BranchId";
                                                cm2.ExecuteNonQuery();
                                                using (SqlBulkCopy reporter = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        reporter.BulkCopyTimeout = 60000;
                                                        reporter.DestinationTableName = "Z_Temp_MenuLevel";
                                                        // Columns map by position, so Z_Temp_MenuLevel must
                                                        // follow the column order of strMenuLevel1; a
                                                        // failure is logged with code 1 and leaves staging
                                                        // empty for the merge.
                                                        reporter.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception exp1)
                                                    {
                                                        cn.write_Log("MenuLevel", "1", "***Error Found******" + exp1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        reporter.Close();
                                                    }
                                                }
                                                cm2.CommandTimeout = 60;
                                                // strMenuLevel2 supplies the SET clause; only
                                                // staging rows of the current branch take part in
                                                // the join on MenuId and BranchId.
                                                strSQL = "UPDATE d1 SET " + this.strMenuLevel2 + " FROM MenuLevel d1 INNER JOIN Z_Temp_MenuLevel d2 ON d1.MenuId=d2.MenuId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cm2.CommandText = strSQL;
                                                intCount += cm2.ExecuteNonQuery();

                                                strSQL = " INSERT INTO MenuLevel (" + this.strMenuLevel1 + ")";
                                                strSQL += " SELECT " + this.strMenuLevel1;
                                                // MenuId with BranchId is the identity for the
                                                // existence test, the same pair the UPDATE join and
                                                // the final flag update use, so a row lands in
                                                // exactly one of the two counts.
                                                strSQL += " FROM Z_Temp_MenuLevel tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT MenuId,BranchId FROM MenuLevel tbl WHERE tbl.MenuId=tb.MenuId AND tbl.BranchId=tb.BranchId)";
                                                cm2.CommandText = strSQL;
                                                intCount += cm2.ExecuteNonQuery();

                                                strSQL = " ;DELETE FROM Z_Temp_MenuLevel WHERE BranchId=@BranchId";
                                                cm2.CommandText = strSQL;
                                                // Leaves the upload staging table without rows for
                                                // this branch once the merge has run.
                                                cm2.ExecuteNonQuery();
                                            }
                                            catch (Exception exp)
                                            {
                                                cn.write_Log("MenuLevel", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // With TOP 1 the DataTable holds one row, so this asks whether
                                    // the upload side changed at least one row.
                                    if (intCount >= ds.Tables[0].Rows.Count)
                                    {
                                        // Flag phase on the source database: restage the row
                                        // locally and mark it through a join.
                                        using (SqlConnection cn2 = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand cm2 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cm2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cm2.CommandText = "DELETE FROM Z_Temp_MenuLevel WHERE BranchId=@BranchId";
                                                    cm2.ExecuteNonQuery();
                                                    using (SqlBulkCopy reporter = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            reporter.BulkCopyTimeout = 60000;
                                                            reporter.DestinationTableName = "Z_Temp_MenuLevel";
                                                            // Second bulk copy of the same row; a failure is
                                                            // logged with code 3 and nothing gets flagged.
                                                            reporter.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception exp3)
                                                        {
                                                            cn.write_Log("MenuLevel", "3", "***Error Found******" + exp3.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            reporter.Close();
                                                        }
                                                    }
                                                    cm2.CommandTimeout = 60000;
                                                    // The flag join uses MenuId and BranchId, matching
                                                    // the identity the upload merge used.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM MenuLevel d1 INNER JOIN Z_Temp_MenuLevel d2 ON d1.MenuId=d2.MenuId AND d1.BranchId=d2.BranchId;";
                                                    strSQL += " ;DELETE FROM Z_Temp_MenuLevel WHERE BranchId=@BranchId";
                                                    cm2.CommandText = strSQL;
                                                    cm2.ExecuteNonQuery();
                                                }
                                                catch (Exception exp2)
                                                {
                                                    // Code 4 means flagging failed; the row stays at
                                                    // ServerUpdate1=0 and is sent again on a later tick.
                                                    cn.write_Log("MenuLevel", "4", "***Error Found******" + exp2.ToString() + "******Error Found***");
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
                strSQL = null;
                tmrMenuLevel.Enabled = true;
            }
            catch (Exception exp)
            {
                // Logs with code 5 and turns the timer back on so the MenuLevel upload keeps
                // running after a failure.
                cn.write_Log("MenuLevel", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrMenuLevel.Enabled = true;
            }
        }

        /// MenuLevel2 ****************
        void tmrMenuLevel2_Get()
        {
            // Fills strMenuLevel21 and strMenuLevel22 for tmrMenuLevel2_Tick from the first and
            // second result sets in that order; exchanging them would put the column list into the
            // SET clause and the SET clause into the SELECT.
            using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cm1 = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MenuLevel2'";

                            if (cn1.State == ConnectionState.Open) cn1.Close();

                            cn1.Open();
                            cm1.CommandText = strSQL;
                            cm1.Connection = cn1;
                            da.SelectCommand = cm1;
                            da.Fill(ds);
                            cn1.Close();

                            // Needs two result sets with at least one row each; zero result sets
                            // leave both fields as they were.
                            if (ds.Tables.Count > 0)
                            {
                                this.strMenuLevel21 = ds.Tables[0].Rows[0][0].ToString();
                                this.strMenuLevel22 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads MenuLevel2 rows identified by SubMenuId and BranchId through Z_Temp_MenuLevel2,
        /// with log entries under the name MenuLevel2 and step codes 1 to 5.
        /// </summary>
        private void tmrMenuLevel2_Tick(object sender, EventArgs e)
        {
            try
            {
                // Keeps ticks from overlapping until this pass ends.
                tmrMenuLevel2.Enabled = false;
                int intCount = 0;
                string strSQL = "";
                using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cm1 = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Picks the lowest unsent SubMenuId of this branch, using the
                                // column list loaded by tmrMenuLevel2_Get.
                                strSQL = "SELECT TOP 1 " + this.strMenuLevel21 + " FROM MenuLevel2 WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SubMenuId";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cm1.CommandText = strSQL;
                                cm1.Connection = cn1;
                                cm1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cm1;
                                da.Fill(ds);
                                cn1.Close();

                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn2 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cm2 = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cm2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes earlier staging rows of this branch on the
                                                // upload side so only this tick's row is merged.
                                                cm2.CommandText = "DELETE FROM Z_Temp_MenuLevel2 WHERE BranchId=@BranchId";
                                                cm2.ExecuteNonQuery();
                                                using (SqlBulkCopy reporter = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        reporter.BulkCopyTimeout = 60000;
                                                        reporter.DestinationTableName = "Z_Temp_MenuLevel2";
                                                        // Position-mapped copy of the single row; a failure
                                                        // is logged with code 1 and the merge then counts 0.
                                                        reporter.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception exp1)
                                                    {
                                                        cn.write_Log("MenuLevel2", "1", "***Error Found******" + exp1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        reporter.Close();
                                                    }
                                                }
                                                cm2.CommandTimeout = 60;
                                                strSQL = "UPDATE d1 SET " + this.strMenuLevel22 + " FROM MenuLevel2 d1 INNER JOIN Z_Temp_MenuLevel2 d2 ON d1.SubMenuId=d2.SubMenuId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cm2.CommandText = strSQL;
                                                // Counts rows updated upstream through the SET
                                                // clause in strMenuLevel22, matched on SubMenuId and
                                                // BranchId.
                                                intCount += cm2.ExecuteNonQuery();

                                                strSQL = " INSERT INTO MenuLevel2 (" + this.strMenuLevel21 + ")";
                                                strSQL += " SELECT " + this.strMenuLevel21;
                                                strSQL += " FROM Z_Temp_MenuLevel2 tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SubMenuId,BranchId FROM MenuLevel2 tbl WHERE tbl.SubMenuId=tb.SubMenuId AND tbl.BranchId=tb.BranchId)";
                                                cm2.CommandText = strSQL;
                                                // Adds rows inserted because no upstream row had the
                                                // same SubMenuId and BranchId; the sum for one
                                                // staged row is 1 when either path took it.
                                                intCount += cm2.ExecuteNonQuery();

                                                strSQL = " ;DELETE FROM Z_Temp_MenuLevel2 WHERE BranchId=@BranchId";
                                                cm2.CommandText = strSQL;
                                                cm2.ExecuteNonQuery();
                                            }
                                            catch (Exception exp)
                                            {
                                                cn.write_Log("MenuLevel2", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // Example: a failed copy gives 0 + 0 = 0, which is below the
                                    // single row read, so flagging is skipped and the row is
                                    // retried.
                                    if (intCount >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn2 = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand cm2 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    // Flag phase on the source database, using its own
                                                    // Z_Temp_MenuLevel2 table for the join.
                                                    cn2.Open();
                                                    cm2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cm2.CommandText = "DELETE FROM Z_Temp_MenuLevel2 WHERE BranchId=@BranchId";
                                                    cm2.ExecuteNonQuery();
                                                    using (SqlBulkCopy reporter = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            reporter.BulkCopyTimeout = 60000;
                                                            reporter.DestinationTableName = "Z_Temp_MenuLevel2";
                                                            // A failure here is logged with code 3 and leaves
                                                            // nothing staged for the flag update.
                                                            reporter.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception exp3)
                                                        {
                                                            cn.write_Log("MenuLevel2", "3", "***Error Found******" + exp3.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            reporter.Close();
                                                        }
                                                    }
                                                    cm2.CommandTimeout = 60000;
                                                    // Marks every MenuLevel2 row that matches a staged
                                                    // row on SubMenuId and BranchId, then clears this
                                                    // branch's staging rows.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM MenuLevel2 d1 INNER JOIN Z_Temp_MenuLevel2 d2 ON d1.SubMenuId=d2.SubMenuId AND d1.BranchId=d2.BranchId;";
                                                    strSQL += " ;DELETE FROM Z_Temp_MenuLevel2 WHERE BranchId=@BranchId";
                                                    cm2.CommandText = strSQL;
                                                    cm2.ExecuteNonQuery();
                                                }
                                                catch (Exception exp2)
                                                {
                                                    cn.write_Log("MenuLevel2", "4", "***Error Found******" + exp2.ToString() + "******Error Found***");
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
                strSQL = null;
                tmrMenuLevel2.Enabled = true;
            }
            catch (Exception exp)
            {
                // Logs with code 5 and turns the timer back on so later ticks still run.
                cn.write_Log("MenuLevel2", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                tmrMenuLevel2.Enabled = true;
            }
        }

        /// MenuLevel3 ****************
        void tmrMenuLevel3_Get()
        {
            // Fills strMenuLevel31, the column list, and strMenuLevel32, the SET clause, for
            // tmrMenuLevel3_Tick from the first cell of the first and second result sets;
            // exceptions are not caught here.
            using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cm1 = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MenuLevel3'";

                            if (cn1.State == ConnectionState.Open) cn1.Close();

                            cn1.Open();
                            cm1.CommandText = strSQL;
                            cm1.Connection = cn1;
                            da.SelectCommand = cm1;
                            da.Fill(ds);
                            cn1.Close();

                            // Guards only against zero result sets; when it holds, both fields
                            // keep their earlier values.
                            if (ds.Tables.Count > 0)
                            {
                                this.strMenuLevel31 = ds.Tables[0].Rows[0][0].ToString();
                                this.strMenuLevel32 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads MenuLevel3 rows identified by SubSubMenuId and BranchId through
        /// Z_Temp_MenuLevel3, logging under the name MenuLevel3.
        /// </summary>
        private void tmrMenuLevel3_Tick(object sender, EventArgs e)
        {
            try
            {
                tmrMenuLevel3.Enabled = false;
                int intCount = 0;
                string strSQL = "";
                using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
                {
                    using (SqlCommand cm1 = new SqlCommand())
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter())
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Takes the lowest unsent SubSubMenuId of this branch; the column
                                // text comes from strMenuLevel31.
                                strSQL = "SELECT TOP 1 " + this.strMenuLevel31 + " FROM MenuLevel3 WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SubSubMenuId";
                                if (cn1.State == ConnectionState.Open) cn1.Close();
                                cn1.Open();
                                cm1.CommandText = strSQL;
                                cm1.Connection = cn1;
                                cm1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da.SelectCommand = cm1;
                                da.Fill(ds);
                                cn1.Close();

                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    using (SqlConnection cn2 = new SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (SqlCommand cm2 = new SqlCommand("", cn2))
                                        {
                                            try
                                            {
                                                cn2.Open();
                                                cm2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Empties this branch's upload staging rows before
                                                // the copy so the joins below see only this row.
                                                cm2.CommandText = "DELETE FROM Z_Temp_MenuLevel3 WHERE BranchId=@BranchId";
                                                cm2.ExecuteNonQuery();
                                                using (SqlBulkCopy reporter = new SqlBulkCopy(cn2))
                                                {
                                                    try
                                                    {
                                                        reporter.BulkCopyTimeout = 60000;
                                                        reporter.DestinationTableName = "Z_Temp_MenuLevel3";
                                                        // Columns map by position into Z_Temp_MenuLevel3; a
                                                        // failure is logged with code 1.
                                                        reporter.WriteToServer(ds.Tables[0]);
                                                    }
                                                    catch (Exception exp1)
                                                    {
                                                        cn.write_Log("MenuLevel3", "1", "***Error Found******" + exp1.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        reporter.Close();
                                                    }
                                                }
                                                cm2.CommandTimeout = 60;
                                                strSQL = "UPDATE d1 SET " + this.strMenuLevel32 + " FROM MenuLevel3 d1 INNER JOIN Z_Temp_MenuLevel3 d2 ON d1.SubSubMenuId=d2.SubSubMenuId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cm2.CommandText = strSQL;
                                                // Rows changed through the strMenuLevel32 SET
                                                // clause, matched on SubSubMenuId and BranchId,
                                                // count toward intCount.
                                                intCount += cm2.ExecuteNonQuery();

                                                strSQL = " INSERT INTO MenuLevel3 (" + this.strMenuLevel31 + ")";
                                                strSQL += " SELECT " + this.strMenuLevel31;
                                                strSQL += " FROM Z_Temp_MenuLevel3 tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SubSubMenuId,BranchId FROM MenuLevel3 tbl WHERE tbl.SubSubMenuId=tb.SubSubMenuId AND tbl.BranchId=tb.BranchId)";
                                                cm2.CommandText = strSQL;
                                                // Inserted rows count too, so a staged row that is
                                                // either updated or newly inserted brings intCount
                                                // to 1.
                                                intCount += cm2.ExecuteNonQuery();

                                                strSQL = " ;DELETE FROM Z_Temp_MenuLevel3 WHERE BranchId=@BranchId";
                                                cm2.CommandText = strSQL;
                                                cm2.ExecuteNonQuery();
                                            }
                                            catch (Exception exp)
                                            {
                                                cn.write_Log("MenuLevel3", "2", "***Error Found******" + exp.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn2.Close();
                                            }
                                        }
                                    }
                                    // Flagging runs only when the upload changed at least as many
                                    // rows as were read, one here.
                                    if (intCount >= ds.Tables[0].Rows.Count)
                                    {
                                        using (SqlConnection cn2 = new SqlConnection(this.cn.getConnection()))
                                        {
                                            using (SqlCommand cm2 = new SqlCommand("", cn2))
                                            {
                                                try
                                                {
                                                    cn2.Open();
                                                    cm2.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    cm2.CommandText = "DELETE FROM Z_Temp_MenuLevel3 WHERE BranchId=@BranchId";
                                                    // Clears this branch's local staging rows before
                                                    // restaging the uploaded row.
                                                    cm2.ExecuteNonQuery();
                                                    using (SqlBulkCopy reporter = new SqlBulkCopy(cn2))
                                                    {
                                                        try
                                                        {
                                                            reporter.BulkCopyTimeout = 60000;
                                                            reporter.DestinationTableName = "Z_Temp_MenuLevel3";
                                                            reporter.WriteToServer(ds.Tables[0]);
                                                        }
                                                        catch (Exception exp3)
                                                        {
                                                            cn.write_Log("MenuLevel3", "3", "***Error Found******" + exp3.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            reporter.Close();
                                                        }
                                                    }
                                                    cm2.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on rows matching a staged row
                                                    // on SubSubMenuId and BranchId, then deletes this
                                                    // branch's staging rows in the same batch.
                                                    strSQL = "UPDATE d1 SET ServerUpdate1=1 FROM MenuLevel3 d1 INNER JOIN Z_Temp_MenuLevel3 d2 ON d1.SubSubMenuId=d2.SubSubMenuId AND d1.BranchId=d2.BranchId;";
                                                    strSQL += " ;DELETE FROM Z_Temp_MenuLevel3 WHERE BranchId=@BranchId";
                                                    cm2.CommandText = strSQL;
                                                    cm2.ExecuteNonQuery();
                                                }
                                                catch (Exception exp2)
                                                {
                                                    // Flag failures are logged with code 4 and the row
                                                    // is sent again on a later tick.
                                                    cn.write_Log("MenuLevel3", "4", "***Error Found******" + exp2.ToString() + "******Error Found***");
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
                strSQL = null;
                tmrMenuLevel3.Enabled = true;
            }
            catch (Exception exp)
            {
                cn.write_Log("MenuLevel3", "5", "***Error Found******" + exp.ToString() + "******Error Found***");
                // Turns the timer back on after the code 5 log entry so the MenuLevel3 upload
                // continues.
                tmrMenuLevel3.Enabled = true;
            }
        }

        /// MMS_AddLossDamage ****************
        void tmrMMS_AddLossDamage_Get()
        {
            // Fills strMMS_AddLossDamage1 from the first cell of the procedure's first result set
            // and strMMS_AddLossDamage2 from the first cell of its second; exceptions reach the
            // caller.
            using (SqlConnection cn1 = new SqlConnection(this.cn.getConnection()))
            {
                using (SqlCommand cm1 = new SqlCommand())
                {
                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        using (DataSet ds = new DataSet())
                        {
                            // The table name MMS_AddLossDamage is passed as a literal inside the
                            // EXEC text.
                            string strSQL = "EXEC Set_XMLdata1_TypeIUD 'MMS_AddLossDamage'";
                            if (cn1.State == ConnectionState.Open) cn1.Close();
                            cn1.Open();
                            cm1.CommandText = strSQL;
                            cm1.Connection = cn1;
                            da.SelectCommand = cm1;
                            da.Fill(ds);
                            cn1.Close();
                            // Requires two result sets with a row each; with none returned, both
                            // fields keep their previous values.
                            if (ds.Tables.Count > 0)
                            {
                                this.strMMS_AddLossDamage1 = ds.Tables[0].Rows[0][0].ToString();
                                this.strMMS_AddLossDamage2 = ds.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }

    }
}
