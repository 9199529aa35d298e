/*
 * Pushes unsent rows of several branch-scoped tables from the local database to an upload server,
 * one row per timer tick, and loads the SQL fragments that drive that copy. Each *_Get method runs
 * Set_XMLdata1_TypeIUD for one table name and stores two fragments in class fields: a column list
 * and an UPDATE SET list. Each *_Tick handler selects the first local row with ServerUpdate1=0 for
 * PageBase.BranchId and bulk-copies it into a Z_Temp_ staging table on the upload server. It then
 * upserts that row into the server table. If the upsert changed at least as many rows as were
 * read, the handler marks the local row with ServerUpdate1=1 by joining it against a local copy of
 * the staging table. The fragment fields must be filled before the matching tick runs, because
 * they are spliced into the SELECT, UPDATE and INSERT text unchanged, and failures at each stage
 * go to cn.write_Log with the table name and a stage code from 1 to 5.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Web;


namespace TelvaRio
{
    public partial class Service1 : ServiceBase
    {
        #region tmrissue_laundry_rateDefine
        /// <summary>
        /// Timer handler that uploads at most one pending issue_laundry_rateDefine row per tick.
        /// strissue_laundry_rateDefine1 must already hold the column list and
        /// strissue_laundry_rateDefine2 the SET list, since both are concatenated into the SQL as
        /// they stand.
        /// </summary>
        void tmrissue_laundry_rateDefine_Tick(object sender, EventArgs e) {

            try
            {
                // Turns the timer off first so another tick does not start the same upload while
                // this one is still running. Both the normal path and the outer catch turn it back
                // on.
                tmrissue_laundry_rateDefine.Enabled = false;

                // Running total of rows changed on the upload server by the UPDATE and the INSERT
                // below. It is compared with the number of rows read to decide whether the local
                // row may be flagged as sent.
                int intLast = 0;
                string strSql = "";

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet dataSet = new System.Data.DataSet())
                            {
                                // TOP 1 with ORDER BY ILRDId takes the lowest-keyed unsent row of
                                // this branch, so rows go up in key order, one per tick. The same
                                // column list is reused for the server INSERT, so the column order
                                // read here is the order the staging tables receive.
                                strSql = "SELECT TOP 1 " + strissue_laundry_rateDefine1 + " FROM issue_laundry_rateDefine WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY ILRDId";

                                if (con.State == System.Data.ConnectionState.Open)
                                    con.Close();
                                con.Open();
                                cmd.CommandText = strSql;
                                cmd.Connection = con;
                                dataAdapter.SelectCommand = cmd;
                                // Fill creates a result table even when no row matches, which is
                                // why the row count, not only the table count, is checked before
                                // any upload.
                                dataAdapter.Fill(dataSet);
                                con.Close();

                                if (dataSet.Tables.Count > 0)
                                {
                                    if (dataSet.Tables[0].Rows.Count > 0)
                                    {
                                        // Connection to the upload server. It is not in a using
                                        // block, so the finally below is what closes it, on
                                        // success and on failure alike.
                                        System.Data.SqlClient.SqlConnection con1 = new System.Data.SqlClient.SqlConnection(cn.getConnectionServerUpload());
                                        using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                // @BranchId is used only by the UPDATE and INSERT
                                                // statements; the DELETE statements put the branch
                                                // number into the text directly.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes this branch's earlier rows from the server
                                                // staging table, so the join below sees only the row
                                                // just read.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_issue_laundry_rateDefine WHERE BranchId=" + PageBase.BranchId;
                                                cmd1.ExecuteNonQuery();
                                                using (System.Data.SqlClient.SqlBulkCopy objbulk = new System.Data.SqlClient.SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is measured in seconds.
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_issue_laundry_rateDefine";
                                                        // No column mappings are set, so SqlBulkCopy matches
                                                        // columns by position.
                                                        // Z_Temp_issue_laundry_rateDefine must therefore
                                                        // list its columns in the same order as
                                                        // strissue_laundry_rateDefine1.
                                                        objbulk.WriteToServer(dataSet.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed bulk copy is only logged. The UPDATE and
                                                        // INSERT still run against the staging rows just
                                                        // cleared for this branch, so both affect 0 rows,
                                                        // intLast stays 0, and the row keeps ServerUpdate1=0
                                                        // for a later tick.
                                                        cn.write_Log("issue_laundry_rateDefine", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                // CommandTimeout is in seconds and applies to every
                                                // statement run through cmd1 from this point on.
                                                cmd1.CommandTimeout = 60;
                                                // Updates server rows that already exist with the
                                                // same ILRDId and BranchId, using the SET fragment
                                                // held in strissue_laundry_rateDefine2. For example,
                                                // if row 7 of branch 3 is already on the server
                                                // once, this returns 1.
                                                strSql = " UPDATE d1 SET " + strissue_laundry_rateDefine2 + " FROM issue_laundry_rateDefine d1 INNER JOIN Z_Temp_issue_laundry_rateDefine d2 ON d1.ILRDId=d2.ILRDId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSql;
                                                intLast += cmd1.ExecuteNonQuery();
                                                // Inserts staged rows whose key pair is not yet on
                                                // the server, so together with the UPDATE this acts
                                                // as an upsert. For one staged row already on the
                                                // server once, UPDATE gives 1 and INSERT gives 0; if
                                                // the row is absent, UPDATE gives 0 and INSERT gives
                                                // 1. In both cases intLast becomes 1.
                                                strSql = " INSERT INTO issue_laundry_rateDefine (" + strissue_laundry_rateDefine1 + ")";
                                                strSql = strSql + " SELECT " + strissue_laundry_rateDefine1;
                                                strSql = strSql + " FROM Z_Temp_issue_laundry_rateDefine tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ILRDId,BranchId FROM issue_laundry_rateDefine tbl WHERE tbl.ILRDId=tb.ILRDId AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSql;
                                                intLast += cmd1.ExecuteNonQuery();
                                                // Clears this branch's server staging rows after the
                                                // upsert, so the next tick starts from an empty
                                                // staging set.
                                                strSql = " ;DELETE FROM Z_Temp_issue_laundry_rateDefine WHERE BranchId=" + PageBase.BranchId;
                                                cmd1.CommandText = strSql;
                                                cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any failure while connecting, clearing, updating
                                                // or inserting lands here. intLast keeps whatever
                                                // was counted before the failure, and that value
                                                // decides the flag step below.
                                                cn.write_Log("issue_laundry_rateDefine", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con1.Close();
                                            }
                                        }

                                        // The local row is marked as sent only if the server
                                        // reported at least as many changed rows as were read.
                                        // With TOP 1 this means intLast must be 1 or more; 0
                                        // leaves the row to be retried.
                                        if (intLast >= dataSet.Tables[0].Rows.Count)
                                        {
                                            // Reuses the variable for a connection to the local
                                            // database. Flagging is done by staging the same row
                                            // locally and joining on it, not by looking up the key
                                            // directly.
                                            con1 = new System.Data.SqlClient.SqlConnection(cn.getConnection());
                                            using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    // Clears this branch's rows from the local staging
                                                    // table before the copy, so the flag update matches
                                                    // only the row that was uploaded.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_issue_laundry_rateDefine WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.ExecuteNonQuery();
                                                    using (System.Data.SqlClient.SqlBulkCopy objbulk = new System.Data.SqlClient.SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_issue_laundry_rateDefine";
                                                            // Copies the same DataTable that was read at the
                                                            // start, so the key pair being flagged is exactly
                                                            // the one that was uploaded.
                                                            objbulk.WriteToServer(dataSet.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If this copy fails, no staged row matches the
                                                            // uploaded key pair, so the flag UPDATE changes
                                                            // nothing and the row is read again on the next
                                                            // tick.
                                                            cn.write_Log("issue_laundry_rateDefine", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    // 60000 seconds for the combined flag-and-clear
                                                    // batch below.
                                                    cmd1.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the local row whose ILRDId
                                                    // and BranchId match the staged row. The same batch
                                                    // then clears this branch's staging rows.
                                                    strSql = " UPDATE d1 SET ServerUpdate1=1 FROM issue_laundry_rateDefine d1 INNER JOIN Z_Temp_issue_laundry_rateDefine d2 ON d1.ILRDId=d2.ILRDId AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_issue_laundry_rateDefine WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.CommandText = strSql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // On failure the local row keeps ServerUpdate1=0 and
                                                    // is sent again later. Because the server side is an
                                                    // upsert, resending updates the existing server row
                                                    // instead of adding a second one.
                                                    cn.write_Log("issue_laundry_rateDefine", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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
                // Turns polling back on. This runs only when no exception escaped the inner
                // handlers; the catch below covers the other case.
                strSql = null;
                tmrissue_laundry_rateDefine.Enabled = true;
            }
            catch (Exception EX)
            {
                // Stage 5 catches errors outside the inner handlers, such as failing to read the
                // local table, and still re-enables the timer so polling goes on.
                cn.write_Log("issue_laundry_rateDefine", "5", "***Error Found******" + EX.ToString() + "******Error Found***");
                tmrissue_laundry_rateDefine.Enabled = true;
            }
        }
        #endregion

        #region tmrIssueMaster
        /// <summary>
        /// Loads the IssueMaster fragments from Set_XMLdata1_TypeIUD. The first cell of the first
        /// result set goes to strIssueMaster1 (the column list) and the first cell of the second
        /// result set goes to strIssueMaster2 (the UPDATE SET list). Only Tables.Count &gt; 0 is
        /// checked, but Tables[1] and Rows[0] are both read, so a result with fewer than two sets
        /// or no rows throws, and this method has no catch.
        /// </summary>
        private void tmrIssueMaster_Get()
        {
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet dataSet = new System.Data.DataSet())
                        {
                            String strSql = "EXEC " + "Set_XMLdata1_TypeIUD 'IssueMaster'";
                            if (con.State == System.Data.ConnectionState.Open)
                                con.Close();
                            con.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = con;
                            dataAdapter.SelectCommand = cmd;
                            dataAdapter.Fill(dataSet);
                            con.Close();

                            if (dataSet.Tables.Count > 0)
                            {
                                // ToString on the cell turns a DBNull into an empty string, which
                                // would leave the SELECT in the tick handler without a column
                                // list.
                                strIssueMaster1 = dataSet.Tables[0].Rows[0][0].ToString();
                                strIssueMaster2 = dataSet.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uploads one pending IssueMaster row per tick, matching rows on IssueID and BranchId. It
        /// relies on strIssueMaster1 and strIssueMaster2, which tmrIssueMaster_Get fills.
        /// </summary>
        void tmrIssueMaster_Tick(object sender, EventArgs e)
        {
            try
            {
                // Turns the timer off for the whole upload; lines further down turn it back on on
                // both the normal and the error path.
                tmrIssueMaster.Enabled = false;

                // Counts rows changed on the server by the upsert; for the single row read, a
                // value of 1 means it arrived.
                int intLast = 0;
                string strSql = "";

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet dataSet = new System.Data.DataSet())
                            {
                                // Reads the lowest unsent IssueID of this branch, with the columns
                                // named in strIssueMaster1, so rows are sent oldest key first, one
                                // per tick.
                                strSql = "SELECT TOP 1 " + strIssueMaster1 + " FROM IssueMaster WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY IssueID";

                                if (con.State == System.Data.ConnectionState.Open)
                                    con.Close();
                                con.Open();
                                cmd.CommandText = strSql;
                                cmd.Connection = con;
                                dataAdapter.SelectCommand = cmd;
                                dataAdapter.Fill(dataSet);
                                con.Close();

                                if (dataSet.Tables.Count > 0)
                                {
                                    if (dataSet.Tables[0].Rows.Count > 0)
                                    {
                                        // Upload-server connection, closed by the finally block
                                        // rather than a using.
                                        System.Data.SqlClient.SqlConnection con1 = new System.Data.SqlClient.SqlConnection(cn.getConnectionServerUpload());
                                        using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                // Parameter read by the UPDATE and INSERT against
                                                // Z_Temp_IssueMaster; the DELETE statements use the
                                                // branch number spliced into the text instead.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Empties this branch's staging rows on the server
                                                // before the new row is copied in, so the join below
                                                // sees only this tick's row.
                                                cmd1.CommandText = "DELETE FROM Z_Temp_IssueMaster WHERE BranchId=" + PageBase.BranchId;
                                                cmd1.ExecuteNonQuery();
                                                using (System.Data.SqlClient.SqlBulkCopy objbulk = new System.Data.SqlClient.SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_IssueMaster";
                                                        // The staging table is filled by column position, so
                                                        // Z_Temp_IssueMaster must follow the column order of
                                                        // strIssueMaster1.
                                                        objbulk.WriteToServer(dataSet.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged and skipped. The following statements then
                                                        // find no staged row for this branch, intLast stays
                                                        // 0, and the local row is not flagged.
                                                        cn.write_Log("IssueMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                // Per-statement limit in seconds for the upsert
                                                // statements that follow.
                                                cmd1.CommandTimeout = 60;
                                                // Copies the staged values onto the server row with
                                                // the same IssueID and BranchId, using the SET list
                                                // from strIssueMaster2. The return value counts
                                                // matched rows, 0 when the row is new.
                                                strSql = " UPDATE d1 SET " + strIssueMaster2 + " FROM IssueMaster d1 INNER JOIN Z_Temp_IssueMaster d2 ON d1.IssueID=d2.IssueID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSql;
                                                intLast += cmd1.ExecuteNonQuery();
                                                // Adds the staged row only when its IssueID and
                                                // BranchId pair is absent, so a row updated just
                                                // above is not inserted twice. For one staged row,
                                                // the UPDATE and INSERT counts together give 1.
                                                strSql = " INSERT INTO IssueMaster (" + strIssueMaster1 + ")";
                                                strSql = strSql + " SELECT " + strIssueMaster1;
                                                strSql = strSql + " FROM Z_Temp_IssueMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT IssueID,BranchId FROM IssueMaster tbl WHERE tbl.IssueID=tb.IssueID AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSql;
                                                intLast += cmd1.ExecuteNonQuery();
                                                // Leaves the server staging table empty for this
                                                // branch once the upsert is done.
                                                strSql = " ;DELETE FROM Z_Temp_IssueMaster WHERE BranchId=" + PageBase.BranchId;
                                                cmd1.CommandText = strSql;
                                                cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Stage 2 covers the connection and upsert. A
                                                // failure after the UPDATE succeeded still leaves
                                                // intLast at 1, so the flag step can run.
                                                cn.write_Log("IssueMaster", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con1.Close();
                                            }
                                        }

                                        // Flags the local row only if the upsert counted at least
                                        // the one row that was read.
                                        if (intLast >= dataSet.Tables[0].Rows.Count)
                                        {
                                            // Switches to the local database, where the row is
                                            // flagged through the local copy of
                                            // Z_Temp_IssueMaster.
                                            con1 = new System.Data.SqlClient.SqlConnection(cn.getConnection());
                                            using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    // Clears the local staging rows for this branch so
                                                    // the flag join matches only the uploaded row.
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_IssueMaster WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.ExecuteNonQuery();
                                                    using (System.Data.SqlClient.SqlBulkCopy objbulk = new System.Data.SqlClient.SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_IssueMaster";
                                                            // Stages the same single row locally; its key pair
                                                            // drives the flag update.
                                                            objbulk.WriteToServer(dataSet.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // If this copy fails, the flag update matches
                                                            // nothing and the row is sent again on a later tick,
                                                            // where the upsert updates rather than duplicates
                                                            // it.
                                                            cn.write_Log("IssueMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60000;
                                                    // Marks the uploaded IssueMaster row as sent by
                                                    // joining on IssueID and BranchId, then clears this
                                                    // branch's local staging rows in the same batch.
                                                    strSql = " UPDATE d1 SET ServerUpdate1=1 FROM IssueMaster d1 INNER JOIN Z_Temp_IssueMaster d2 ON d1.IssueID=d2.IssueID AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_IssueMaster WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.CommandText = strSql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // On failure the row keeps ServerUpdate1=0 and is
                                                    // retried on a later tick.
                                                    cn.write_Log("IssueMaster", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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
                // Re-enables the timer after a run that completed without an uncaught exception.
                strSql = null;
                tmrIssueMaster.Enabled = true;
            }
            catch (Exception EX)
            {
                // Stage 5 catches anything the inner handlers did not, and turns the timer back on
                // so later ticks still run.
                cn.write_Log("IssueMaster", "5", "***Error Found******" + EX.ToString() + "******Error Found***");
                tmrIssueMaster.Enabled = true;
            }
        }
        #endregion

        #region tmrIssueMaster_Laundary
        /// <summary>
        /// Loads the IssueMaster_Laundary column list into strIssueMaster_Laundary1 and its UPDATE
        /// SET list into strIssueMaster_Laundary2 from the first cell of the procedure's first two
        /// result sets. As with the other loaders, an answer with fewer than two sets or an empty
        /// set throws out of the method.
        /// </summary>
        private void tmrIssueMaster_Laundary_Get()
        {
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet dataSet = new System.Data.DataSet())
                        {
                            String strSql = "EXEC " + "Set_XMLdata1_TypeIUD 'IssueMaster_Laundary'";
                            if (con.State == System.Data.ConnectionState.Open)
                                con.Close();
                            con.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = con;
                            dataAdapter.SelectCommand = cmd;
                            dataAdapter.Fill(dataSet);
                            con.Close();

                            if (dataSet.Tables.Count > 0)
                            {
                                // The column list drives the SELECT, the server INSERT and, by
                                // position, the bulk copies in the tick handler below.
                                strIssueMaster_Laundary1 = dataSet.Tables[0].Rows[0][0].ToString();
                                // Spliced after SET in the server UPDATE, so it must be a valid
                                // assignment list over the d1 and d2 aliases used there.
                                strIssueMaster_Laundary2 = dataSet.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uploads one pending IssueMaster_Laundary row per tick, matching on ID and BranchId, in
        /// the same stages and with the same log codes as the handlers above.
        /// </summary>
        void tmrIssueMaster_Laundary_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops further ticks during the upload; the timer is turned back on at the end of
                // the try block or in the outer catch.
                tmrIssueMaster_Laundary.Enabled = false;

                int intLast = 0;
                string strSql = "";

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet dataSet = new System.Data.DataSet())
                            {
                                // The lowest unsent ID for this branch is read first, so rows are
                                // sent in ID order.
                                strSql = "SELECT TOP 1 " + strIssueMaster_Laundary1 + " FROM IssueMaster_Laundary WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY ID";

                                if (con.State == System.Data.ConnectionState.Open)
                                    con.Close();
                                con.Open();
                                cmd.CommandText = strSql;
                                cmd.Connection = con;
                                dataAdapter.SelectCommand = cmd;
                                dataAdapter.Fill(dataSet);
                                con.Close();

                                if (dataSet.Tables.Count > 0)
                                {
                                    if (dataSet.Tables[0].Rows.Count > 0)
                                    {
                                        // Upload-server connection; the finally block closes it
                                        // whether or not the upsert succeeds.
                                        System.Data.SqlClient.SqlConnection con1 = new System.Data.SqlClient.SqlConnection(cn.getConnectionServerUpload());
                                        using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                // Only the UPDATE and INSERT refer to @BranchId; the
                                                // DELETE statements embed PageBase.BranchId
                                                // directly.
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmd1.CommandText = "DELETE FROM Z_Temp_IssueMaster_Laundary WHERE BranchId=" + PageBase.BranchId;
                                                cmd1.ExecuteNonQuery();
                                                using (System.Data.SqlClient.SqlBulkCopy objbulk = new System.Data.SqlClient.SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_IssueMaster_Laundary";
                                                        // Position-based copy into
                                                        // Z_Temp_IssueMaster_Laundary; its columns must
                                                        // follow strIssueMaster_Laundary1.
                                                        objbulk.WriteToServer(dataSet.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed copy leaves no staged row for this
                                                        // branch, so the upsert counts 0 and the row is
                                                        // retried later.
                                                        cn.write_Log("IssueMaster_Laundary", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                cmd1.CommandTimeout = 60;
                                                // Server rows sharing ID and BranchId take the
                                                // staged values through the SET list in
                                                // strIssueMaster_Laundary2.
                                                strSql = " UPDATE d1 SET " + strIssueMaster_Laundary2 + " FROM IssueMaster_Laundary d1 INNER JOIN Z_Temp_IssueMaster_Laundary d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSql;
                                                intLast += cmd1.ExecuteNonQuery();
                                                // New rows are inserted only when the ID and
                                                // BranchId pair is absent on the server. Example: a
                                                // first upload of ID 12 gives UPDATE 0 and INSERT 1,
                                                // while a resend gives UPDATE 1 and INSERT 0.
                                                strSql = " INSERT INTO IssueMaster_Laundary (" + strIssueMaster_Laundary1 + ")";
                                                strSql = strSql + " SELECT " + strIssueMaster_Laundary1;
                                                strSql = strSql + " FROM Z_Temp_IssueMaster_Laundary tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM IssueMaster_Laundary tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSql;
                                                intLast += cmd1.ExecuteNonQuery();
                                                strSql = " ;DELETE FROM Z_Temp_IssueMaster_Laundary WHERE BranchId=" + PageBase.BranchId;
                                                cmd1.CommandText = strSql;
                                                cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure here leaves intLast at the count reached
                                                // so far, and the check below uses that value.
                                                cn.write_Log("IssueMaster_Laundary", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con1.Close();
                                            }
                                        }

                                        // Only a positive upsert count for the single row read
                                        // allows the local flag to be set.
                                        if (intLast >= dataSet.Tables[0].Rows.Count)
                                        {
                                            // Local connection used to stage the row again and
                                            // flag it.
                                            con1 = new System.Data.SqlClient.SqlConnection(cn.getConnection());
                                            using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_IssueMaster_Laundary WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.ExecuteNonQuery();
                                                    using (System.Data.SqlClient.SqlBulkCopy objbulk = new System.Data.SqlClient.SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_IssueMaster_Laundary";
                                                            // The same single row is copied into the local
                                                            // staging table, supplying the ID and BranchId for
                                                            // the flag join.
                                                            objbulk.WriteToServer(dataSet.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("IssueMaster_Laundary", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1=1 on the matching local
                                                    // IssueMaster_Laundary row and clears this branch's
                                                    // local staging rows in one batch.
                                                    strSql = " UPDATE d1 SET ServerUpdate1=1 FROM IssueMaster_Laundary d1 INNER JOIN Z_Temp_IssueMaster_Laundary d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_IssueMaster_Laundary WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.CommandText = strSql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // On failure the local row stays unsent and is
                                                    // uploaded again on a later tick.
                                                    cn.write_Log("IssueMaster_Laundary", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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
                strSql = null;
                tmrIssueMaster_Laundary.Enabled = true;
            }
            catch (Exception EX)
            {
                // Catches failures outside the inner handlers and still re-enables the timer.
                cn.write_Log("IssueMaster_Laundary", "5", "***Error Found******" + EX.ToString() + "******Error Found***");
                tmrIssueMaster_Laundary.Enabled = true;
            }
        }
        #endregion

        #region tmrIssueMaster_Maintainance
        /// <summary>
        /// Loads the IssueMaster_Maintainance fragments: the first result set's first cell is the
        /// column list and the second result set's first cell is the UPDATE SET list. The
        /// Tables.Count &gt; 0 check does not prevent an exception when the second set or a first
        /// row is absent.
        /// </summary>
        private void tmrIssueMaster_Maintainance_Get()
        {
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet dataSet = new System.Data.DataSet())
                        {
                            String strSql = "EXEC " + "Set_XMLdata1_TypeIUD 'IssueMaster_Maintainance'";
                            if (con.State == System.Data.ConnectionState.Open)
                                con.Close();
                            con.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = con;
                            dataAdapter.SelectCommand = cmd;
                            dataAdapter.Fill(dataSet);
                            con.Close();

                            if (dataSet.Tables.Count > 0)
                            {
                                strIssueMaster_Maintainance1 = dataSet.Tables[0].Rows[0][0].ToString();
                                strIssueMaster_Maintainance2 = dataSet.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uploads one pending IssueMaster_Maintainance row per tick, keyed by ID and BranchId,
        /// following the same stage order and log codes as the handlers above.
        /// </summary>
        void tmrIssueMaster_Maintainance_Tick(object sender, EventArgs e)
        {
            try
            {
                // Keeps the timer from starting another pass until this one finishes; it is turned
                // back on at the end of the try block or in the outer catch.
                tmrIssueMaster_Maintainance.Enabled = false;

                int intLast = 0;
                string strSql = "";

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet dataSet = new System.Data.DataSet())
                            {
                                // Reads the lowest unsent ID for this branch with the columns in
                                // strIssueMaster_Maintainance1.
                                strSql = "SELECT TOP 1 " + strIssueMaster_Maintainance1 + " FROM IssueMaster_Maintainance WHERE ServerUpdate1=0 AND BranchId=" + PageBase.BranchId + " ORDER BY ID";

                                if (con.State == System.Data.ConnectionState.Open)
                                    con.Close();
                                con.Open();
                                cmd.CommandText = strSql;
                                cmd.Connection = con;
                                dataAdapter.SelectCommand = cmd;
                                dataAdapter.Fill(dataSet);
                                con.Close();

                                if (dataSet.Tables.Count > 0)
                                {
                                    if (dataSet.Tables[0].Rows.Count > 0)
                                    {
                                        // The finally block, not a using, closes this
                                        // upload-server connection.
                                        System.Data.SqlClient.SqlConnection con1 = new System.Data.SqlClient.SqlConnection(cn.getConnectionServerUpload());
                                        using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("", con1))
                                        {
                                            try
                                            {
                                                con1.Open();
                                                cmd1.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                cmd1.CommandText = "DELETE FROM Z_Temp_IssueMaster_Maintainance WHERE BranchId=" + PageBase.BranchId;
                                                cmd1.ExecuteNonQuery();
                                                using (System.Data.SqlClient.SqlBulkCopy objbulk = new System.Data.SqlClient.SqlBulkCopy(con1))
                                                {
                                                    try
                                                    {
                                                        objbulk.BulkCopyTimeout = 60000;
                                                        objbulk.DestinationTableName = "Z_Temp_IssueMaster_Maintainance";
                                                        // Columns are matched by position, so
                                                        // Z_Temp_IssueMaster_Maintainance must follow the
                                                        // order of strIssueMaster_Maintainance1.
                                                        objbulk.WriteToServer(dataSet.Tables[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Only logged; the upsert then counts 0 for this
                                                        // branch and the row stays pending.
                                                        cn.write_Log("IssueMaster_Maintainance", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objbulk.Close();
                                                    }
                                                }
                                                cmd1.CommandTimeout = 60;
                                                // Applies the staged values to an existing server
                                                // row with the same ID and BranchId, using
                                                // strIssueMaster_Maintainance2.
                                                strSql = " UPDATE d1 SET " + strIssueMaster_Maintainance2 + " FROM IssueMaster_Maintainance d1 INNER JOIN Z_Temp_IssueMaster_Maintainance d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
                                                cmd1.CommandText = strSql;
                                                intLast += cmd1.ExecuteNonQuery();
                                                // Inserts only when the key pair is absent, so a
                                                // resent row updates the existing server row instead
                                                // of duplicating it.
                                                strSql = " INSERT INTO IssueMaster_Maintainance (" + strIssueMaster_Maintainance1 + ")";
                                                strSql = strSql + " SELECT " + strIssueMaster_Maintainance1;
                                                strSql = strSql + " FROM Z_Temp_IssueMaster_Maintainance tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM IssueMaster_Maintainance tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
                                                cmd1.CommandText = strSql;
                                                intLast += cmd1.ExecuteNonQuery();
                                                strSql = " ;DELETE FROM Z_Temp_IssueMaster_Maintainance WHERE BranchId=" + PageBase.BranchId;
                                                cmd1.CommandText = strSql;
                                                cmd1.ExecuteNonQuery();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Stage 2 covers connecting and the upsert; intLast
                                                // keeps any count gathered before the failure.
                                                cn.write_Log("IssueMaster_Maintainance", "2", "***Error Found******" + ex.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                con1.Close();
                                            }
                                        }

                                        // With one row read, an intLast of 1 or more lets the
                                        // local row be flagged.
                                        if (intLast >= dataSet.Tables[0].Rows.Count)
                                        {
                                            con1 = new System.Data.SqlClient.SqlConnection(cn.getConnection());
                                            using (System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("", con1))
                                            {
                                                try
                                                {
                                                    con1.Open();
                                                    cmd1.CommandText = "DELETE FROM Z_Temp_IssueMaster_Maintainance WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.ExecuteNonQuery();
                                                    using (System.Data.SqlClient.SqlBulkCopy objbulk = new System.Data.SqlClient.SqlBulkCopy(con1))
                                                    {
                                                        try
                                                        {
                                                            objbulk.BulkCopyTimeout = 60000;
                                                            objbulk.DestinationTableName = "Z_Temp_IssueMaster_Maintainance";
                                                            // The same single row is staged locally so the flag
                                                            // update joins on its ID and BranchId.
                                                            objbulk.WriteToServer(dataSet.Tables[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            cn.write_Log("IssueMaster_Maintainance", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objbulk.Close();
                                                        }
                                                    }
                                                    cmd1.CommandTimeout = 60000;
                                                    // Marks the matching local row as sent and clears
                                                    // this branch's local staging rows.
                                                    strSql = " UPDATE d1 SET ServerUpdate1=1 FROM IssueMaster_Maintainance d1 INNER JOIN Z_Temp_IssueMaster_Maintainance d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
                                                    strSql = strSql + " ;DELETE FROM Z_Temp_IssueMaster_Maintainance WHERE BranchId=" + PageBase.BranchId;
                                                    cmd1.CommandText = strSql;
                                                    cmd1.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // On failure ServerUpdate1 stays 0 and the row is
                                                    // sent again later.
                                                    cn.write_Log("IssueMaster_Maintainance", "4", "***Error Found******" + ex.ToString() + "******Error Found***");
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
                strSql = null;
                tmrIssueMaster_Maintainance.Enabled = true;
            }
            catch (Exception EX)
            {
                // Catches anything the inner handlers did not and keeps polling alive by
                // re-enabling the timer.
                cn.write_Log("IssueMaster_Maintainance", "5", "***Error Found******" + EX.ToString() + "******Error Found***");
                tmrIssueMaster_Maintainance.Enabled = true;
            }
        }
        #endregion

        #region tmrIssueMasterReturn
        /// <summary>
        /// Loads the IssueMasterReturn column list and UPDATE SET list from the first cell of the
        /// procedure's first two result sets into strIssueMasterReturn1 and strIssueMasterReturn2.
        /// Any exception, including a short result, propagates to the caller, since this method has
        /// no catch.
        /// </summary>
        private void tmrIssueMasterReturn_Get()
        {
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet dataSet = new System.Data.DataSet())
                        {
                            // The table name passed as the procedure argument selects which
                            // table's fragments come back.
                            String strSql = "EXEC " + "Set_XMLdata1_TypeIUD 'IssueMasterReturn'";
                            if (con.State == System.Data.ConnectionState.Open)
                                con.Close();
                            con.Open();
                            cmd.CommandText = strSql;
                            cmd.Connection = con;
                            dataAdapter.SelectCommand = cmd;
                            dataAdapter.Fill(dataSet);
                            con.Close();

                            if (dataSet.Tables.Count > 0)
                            {
                                // The column list; a DBNull cell becomes an empty string through
                                // ToString.
                                strIssueMasterReturn1 = dataSet.Tables[0].Rows[0][0].ToString();
                                // The SET list; Tables[1] is read even though only Tables.Count >
                                // 0 was checked, so a single-set result throws here.
                                strIssueMasterReturn2 = dataSet.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
