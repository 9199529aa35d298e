namespace TelvaRio
{
    partial class Service1
    {
        /// <summary>
        /// Runs one upload cycle for Guest_Master: at most one row whose ServerUpdate1 is 0 goes to
        /// the server, and its local flag is set only after the server accepts it. Failures in the
        /// server stage and the local-flag stage are logged and swallowed, so the cycle continues
        /// or ends without rethrowing, and the timer is switched back on in both exit paths.
        /// </summary>
        private void tmrGuest_Master_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Switching the timer off first stops further ticks from being raised while this
                // upload is still running; both the normal exit and the outer catch switch it back
                // on.
                this.tmrGuest_Master.Enabled = false;
                // Sums the rows affected by the server UPDATE and INSERT. It is compared with the
                // number of rows read to decide whether the local row gets flagged as sent.
                int Counter = 0;
                string CommandText = "";
                using (System.Data.SqlClient.SqlConnection cn_Local = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd_Local = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter da_Local = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds_Local = new System.Data.DataSet())
                            {

                                // Picks one row per tick, the lowest GuestId among this branch's
                                // unsent rows. strGuest_Master1 is the column list loaded by
                                // tmrGuest_Master_Get and is concatenated into the text, so it
                                // must already be set when the timer fires.
                                CommandText = "SELECT TOP 1 " + this.strGuest_Master1 + " FROM Guest_Master WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY GuestId";

                                if (cn_Local.State == System.Data.ConnectionState.Open) cn_Local.Close();
                                cn_Local.Open();
                                cmd_Local.CommandText = CommandText;
                                cmd_Local.Connection = cn_Local;
                                // The branch goes in as a parameter, while table and column names
                                // are concatenated because SQL parameters cannot stand for
                                // identifiers.
                                cmd_Local.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da_Local.SelectCommand = cmd_Local;
                                // Fill creates the result table even when no row matches. With
                                // nothing unsent for this branch it holds zero rows, and the check
                                // below skips the rest of the tick.
                                da_Local.Fill(ds_Local);
                                cn_Local.Close();

                                // Everything inside this block works on the single row in
                                // ds_Local.Tables[0], which is written both to the server staging
                                // table and later to the local one.
                                if (ds_Local.Tables.Count > 0 && ds_Local.Tables[0].Rows.Count > 0)
                                {
                                    // The server stage opens its own connection from
                                    // getConnectionServerUpload, separate from the local
                                    // connection string used for reading and flagging.
                                    using (System.Data.SqlClient.SqlConnection cn_Server = new System.Data.SqlClient.SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (System.Data.SqlClient.SqlCommand cmd_Server = new System.Data.SqlClient.SqlCommand("", cn_Server))
                                        {
                                            try
                                            {
                                                cn_Server.Open();

                                                // The single @BranchId parameter stays on cmd_Server
                                                // and is reused by every statement below as
                                                // CommandText changes, so each of those statements
                                                // must refer to it by exactly that name.
                                                cmd_Server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Clearing this branch's staging rows first means
                                                // the UPDATE and INSERT below see only the row
                                                // copied on this tick. Leftover rows from an
                                                // interrupted earlier tick would otherwise be
                                                // applied again and inflate Counter.
                                                cmd_Server.CommandText = "DELETE FROM Z_Temp_Guest_Master WHERE BranchId=@BranchId";
                                                cmd_Server.ExecuteNonQuery();

                                                // With no column mappings set, SqlBulkCopy matches
                                                // DataTable columns to the destination by position.
                                                // The column order coming from strGuest_Master1
                                                // therefore has to match the layout of
                                                // Z_Temp_Guest_Master.
                                                using (System.Data.SqlClient.SqlBulkCopy objSBC = new System.Data.SqlClient.SqlBulkCopy(cn_Server))
                                                {
                                                    try
                                                    {
                                                        // BulkCopyTimeout is measured in seconds.
                                                        objSBC.BulkCopyTimeout = 60000;
                                                        objSBC.DestinationTableName = "Z_Temp_Guest_Master";
                                                        objSBC.WriteToServer(ds_Local.Tables[0]);
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // A failed bulk copy is logged with code 1 and the
                                                        // tick carries on. The staging table then holds
                                                        // nothing for this branch, so the UPDATE and INSERT
                                                        // affect 0 rows, Counter stays 0 and the local row
                                                        // is left unflagged for the next tick.
                                                        this.cn.write_Log("Guest_Master", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objSBC.Close();
                                                    }

                                                }

                                                // CommandTimeout is in seconds. The server
                                                // statements get 60, while the local flag update
                                                // further down gets 60000.
                                                cmd_Server.CommandTimeout = 60;
                                                // strGuest_Master2 is the SET clause loaded by
                                                // tmrGuest_Master_Get. The inner join on GuestId and
                                                // BranchId only touches server rows that already
                                                // exist for a staged key. Here the branch filter
                                                // sits in the ON clause, which for an inner join
                                                // selects the same rows as the WHERE form used for
                                                // the other tables.
                                                CommandText = "UPDATE d1 SET " + this.strGuest_Master2 + " FROM Guest_Master d1 INNER JOIN Z_Temp_Guest_Master d2 ON d1.GuestId=d2.GuestId AND d1.BranchId=d2.BranchId AND d2.BranchId=@BranchId;";

                                                cmd_Server.CommandText = CommandText;
                                                // ExecuteNonQuery returns the number of rows
                                                // affected, so a guest already on the server adds 1
                                                // here.
                                                Counter += cmd_Server.ExecuteNonQuery();

                                                // Copies staged rows whose GuestId and BranchId pair
                                                // is not yet on the server, so a staged row is
                                                // either updated above or inserted here. For a new
                                                // guest the UPDATE gives 0 and the INSERT gives 1,
                                                // and for an existing guest it is 1 and 0. Either
                                                // way Counter ends at 1 for the single row read.
                                                CommandText = " INSERT INTO Guest_Master (" + this.strGuest_Master1 + ")";
                                                CommandText += " SELECT " + this.strGuest_Master1;
                                                CommandText += " FROM Z_Temp_Guest_Master tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT GuestId,BranchId FROM Guest_Master tbl WHERE tbl.GuestId=tb.GuestId AND tbl.BranchId=tb.BranchId)";

                                                cmd_Server.CommandText = CommandText;
                                                Counter += cmd_Server.ExecuteNonQuery();

                                                // Removes this branch's staged rows once the merge
                                                // is done, so the server staging table is left empty
                                                // for the branch.
                                                CommandText = " ;DELETE FROM Z_Temp_Guest_Master WHERE BranchId=@BranchId";
                                                cmd_Server.CommandText = CommandText;
                                                cmd_Server.ExecuteNonQuery();
                                            }
                                            catch (System.Exception exserver)
                                            {
                                                // Logged with code 2: failure to open the server
                                                // connection, either delete, the UPDATE or the
                                                // INSERT. Counter keeps whatever was added before
                                                // the failure.
                                                this.cn.write_Log("Guest_Master", "2", "***Error Found******" + exserver.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn_Server.Close();
                                            }
                                        }
                                    }

                                    // The local row is flagged only when the server reported at
                                    // least one affected row per row read. With TOP 1 that means
                                    // Counter must be 1 or more against a Rows.Count of 1. A
                                    // Counter of 0 leaves ServerUpdate1 at 0, so the same row is
                                    // selected again on the next tick.
                                    if (Counter >= ds_Local.Tables[0].Rows.Count)
                                    {
                                        // Flagging goes through a local staging table so that only
                                        // local rows whose key matches the uploaded row are
                                        // marked, rather than every row that is still unsent.
                                        using (System.Data.SqlClient.SqlConnection cn_Local_Update = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
                                        {
                                            using (System.Data.SqlClient.SqlCommand cmd_Local_Update = new System.Data.SqlClient.SqlCommand("", cn_Local_Update))
                                            {
                                                try
                                                {
                                                    cn_Local_Update.Open();

                                                    cmd_Local_Update.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears this branch's rows from the local staging
                                                    // table so the join below matches only the row just
                                                    // uploaded.
                                                    cmd_Local_Update.CommandText = "DELETE FROM Z_Temp_Guest_Master WHERE BranchId=@BranchId";
                                                    cmd_Local_Update.ExecuteNonQuery();

                                                    using (System.Data.SqlClient.SqlBulkCopy objSBC = new System.Data.SqlClient.SqlBulkCopy(cn_Local_Update))
                                                    {
                                                        try
                                                        {
                                                            objSBC.BulkCopyTimeout = 60000;
                                                            objSBC.DestinationTableName = "Z_Temp_Guest_Master";
                                                            // Writes the same DataTable locally. If this copy
                                                            // fails it is logged with code 3, the join below
                                                            // then matches nothing, and the row stays unflagged
                                                            // even though the server has it. The next tick
                                                            // uploads it again, and the server UPDATE applies it
                                                            // again.
                                                            objSBC.WriteToServer(ds_Local.Tables[0]);
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            this.cn.write_Log("Guest_Master", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objSBC.Close();
                                                        }

                                                    }

                                                    // This timeout is 60000 seconds, far longer than the
                                                    // 60 given to the server statements.
                                                    cmd_Local_Update.CommandTimeout = 60000;
                                                    // One batch sets ServerUpdate1 to 1 on local rows
                                                    // matching any staged GuestId and BranchId, then
                                                    // clears this branch's staging rows. The join itself
                                                    // has no @BranchId filter, so it covers every row
                                                    // present in the staging table.
                                                    CommandText = "UPDATE d1 SET ServerUpdate1=1 FROM Guest_Master d1 INNER JOIN Z_Temp_Guest_Master d2 ON d1.GuestId=d2.GuestId AND d1.BranchId=d2.BranchId;";
                                                    CommandText += " ;DELETE FROM Z_Temp_Guest_Master WHERE BranchId=@BranchId";
                                                    cmd_Local_Update.CommandText = CommandText;
                                                    cmd_Local_Update.ExecuteNonQuery();
                                                }
                                                catch (System.Exception exlocalupdate)
                                                {
                                                    // Code 4 covers the local-flag stage: opening the
                                                    // local connection, the delete, or the flag batch.
                                                    // In each of these cases the row may stay unflagged
                                                    // and be uploaded again.
                                                    this.cn.write_Log("Guest_Master", "4", "***Error Found******" + exlocalupdate.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn_Local_Update.Close();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                CommandText = null;
                // Re-enabling the timer here schedules the next one-row cycle. Rows are therefore
                // uploaded at a rate of one per timer interval.
                this.tmrGuest_Master.Enabled = true;
            }
            catch (System.Exception ex)
            {
                // Code 5 catches failures outside the inner stages, such as opening the local
                // connection or running the SELECT. The timer is re-enabled here too, so a failed
                // tick does not stop later ones.
                this.cn.write_Log("Guest_Master", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrGuest_Master.Enabled = true;
            }
        }

        /// <summary>
        /// Loads the two SQL fragments for Guest_MasterAdv by running Set_XMLdata1_TypeIUD on the
        /// local database. The first cell of the first result set becomes strGuest_MasterAdv1, the
        /// column list for SELECT and INSERT. The first cell of the second result set becomes
        /// strGuest_MasterAdv2, the SET clause for the server UPDATE. There is no try/catch here,
        /// so failures reach the caller.
        /// </summary>
        private void tmrGuest_MasterAdv_Get()
        {
            using (System.Data.SqlClient.SqlConnection cnGet = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmdGet = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter daGet = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet dsGet = new System.Data.DataSet())
                        {
                            // The table name is a fixed literal, so this concatenation always
                            // yields the same single procedure call.
                            string CommandText = "EXEC Set_XMLdata1_TypeIUD '" + "Guest_MasterAdv" + "'";

                            if (cnGet.State == System.Data.ConnectionState.Open) cnGet.Close();
                            cnGet.Open();
                            cmdGet.CommandText = CommandText;
                            cmdGet.Connection = cnGet;
                            daGet.SelectCommand = cmdGet;
                            // The procedure's result sets land in dsGet.Tables in the order they
                            // are returned, which is why index 0 and index 1 are read separately
                            // below.
                            daGet.Fill(dsGet);
                            cnGet.Close();

                            // If no result set comes back, both fields keep whatever values they
                            // held before this call.
                            if (dsGet.Tables.Count > 0)
                            {
                                this.strGuest_MasterAdv1 = dsGet.Tables[0].Rows[0][0].ToString();
                                this.strGuest_MasterAdv2 = dsGet.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Performs the same one-row upload cycle as the Guest_Master tick, here for
        /// Guest_MasterAdv and its staging table Z_Temp_Guest_MasterAdv. Log entries go under
        /// "Guest_MasterAdv" with stage codes 1 to 5 marking the same stages.
        /// </summary>
        private void tmrGuest_MasterAdv_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The timer stays off until this cycle finishes or fails.
                this.tmrGuest_MasterAdv.Enabled = false;
                // Counter collects affected-row counts from the server UPDATE and INSERT only. The
                // deletes are not added.
                int Counter = 0;
                string CommandText = "";
                // Local
                using (System.Data.SqlClient.SqlConnection cn_Local = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd_Local = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter da_Local = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds_Local = new System.Data.DataSet())
                            {

                                // Depends on strGuest_MasterAdv1 from tmrGuest_MasterAdv_Get. Rows
                                // are keyed by GuestId plus BranchId here, as in Guest_Master, and
                                // the lowest unsent GuestId goes first.
                                CommandText = "SELECT TOP 1 " + this.strGuest_MasterAdv1 + " FROM Guest_MasterAdv WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY GuestId";

                                if (cn_Local.State == System.Data.ConnectionState.Open) cn_Local.Close();
                                cn_Local.Open();
                                cmd_Local.CommandText = CommandText;
                                cmd_Local.Connection = cn_Local;
                                // The parameter is bound by name, so adding it after CommandText
                                // is set makes no difference.
                                cmd_Local.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da_Local.SelectCommand = cmd_Local;
                                da_Local.Fill(ds_Local);
                                cn_Local.Close();

                                // No unsent row means no server connection is opened on this tick.
                                if (ds_Local.Tables.Count > 0 && ds_Local.Tables[0].Rows.Count > 0)
                                {
                                    using (System.Data.SqlClient.SqlConnection cn_Server = new System.Data.SqlClient.SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (System.Data.SqlClient.SqlCommand cmd_Server = new System.Data.SqlClient.SqlCommand("", cn_Server))
                                        {
                                            try
                                            {
                                                cn_Server.Open();

                                                cmd_Server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes any staged rows for this branch before
                                                // loading, so the merge sees only this tick's row.
                                                cmd_Server.CommandText = "DELETE FROM Z_Temp_Guest_MasterAdv WHERE BranchId=@BranchId";
                                                cmd_Server.ExecuteNonQuery();

                                                using (System.Data.SqlClient.SqlBulkCopy objSBC = new System.Data.SqlClient.SqlBulkCopy(cn_Server))
                                                {
                                                    try
                                                    {
                                                        objSBC.BulkCopyTimeout = 60000;
                                                        objSBC.DestinationTableName = "Z_Temp_Guest_MasterAdv";
                                                        // Columns are matched to Z_Temp_Guest_MasterAdv by
                                                        // position, following the order of
                                                        // strGuest_MasterAdv1.
                                                        objSBC.WriteToServer(ds_Local.Tables[0]);
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // After a logged bulk-copy failure the staging table
                                                        // holds nothing for this branch. The merge
                                                        // statements then count 0, and the row is retried on
                                                        // a later tick.
                                                        this.cn.write_Log("Guest_MasterAdv", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objSBC.Close();
                                                    }

                                                }


                                                cmd_Server.CommandTimeout = 60;
                                                // strGuest_MasterAdv2 supplies the SET clause. The
                                                // WHERE on d2.BranchId keeps the update to this
                                                // branch's staged rows.
                                                CommandText = "UPDATE d1 SET " + this.strGuest_MasterAdv2 + " FROM Guest_MasterAdv d1 INNER JOIN Z_Temp_Guest_MasterAdv d2 ON d1.GuestId=d2.GuestId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                cmd_Server.CommandText = CommandText;
                                                // Adds 1 when the staged guest already existed on
                                                // the server.
                                                Counter += cmd_Server.ExecuteNonQuery();

                                                // Inserts the staged row only if its GuestId and
                                                // BranchId pair is absent on the server, so the
                                                // UPDATE and INSERT together count one row.
                                                CommandText = " INSERT INTO Guest_MasterAdv (" + this.strGuest_MasterAdv1 + ")";
                                                CommandText += " SELECT " + this.strGuest_MasterAdv1;
                                                CommandText += " FROM Z_Temp_Guest_MasterAdv tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT GuestId,BranchId FROM Guest_MasterAdv tbl WHERE tbl.GuestId=tb.GuestId AND tbl.BranchId=tb.BranchId)";

                                                cmd_Server.CommandText = CommandText;
                                                Counter += cmd_Server.ExecuteNonQuery();

                                                // Empties this branch's server staging rows after
                                                // the merge.
                                                CommandText = " ;DELETE FROM Z_Temp_Guest_MasterAdv WHERE BranchId=@BranchId";
                                                cmd_Server.CommandText = CommandText;
                                                cmd_Server.ExecuteNonQuery();

                                            }
                                            catch (System.Exception exserver)
                                            {
                                                // A failure here can leave Counter partly filled.
                                                // For example, if the UPDATE returned 1 and a later
                                                // statement failed, Counter is 1 and the local row
                                                // is still flagged, which fits because the UPDATE
                                                // already applied it.
                                                this.cn.write_Log("Guest_MasterAdv", "2", "***Error Found******" + exserver.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn_Server.Close();
                                            }
                                        }
                                    }

                                    // Same rule as for Guest_Master: Counter must reach the one
                                    // row read before the local flag is set.
                                    if (Counter >= ds_Local.Tables[0].Rows.Count)
                                    {
                                        using (System.Data.SqlClient.SqlConnection cn_Local_Update = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
                                        {
                                            using (System.Data.SqlClient.SqlCommand cmd_Local_Update = new System.Data.SqlClient.SqlCommand("", cn_Local_Update))
                                            {
                                                try
                                                {
                                                    cn_Local_Update.Open();

                                                    cmd_Local_Update.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Clears the local staging rows for this branch
                                                    // before the uploaded row is copied in.
                                                    cmd_Local_Update.CommandText = "DELETE FROM Z_Temp_Guest_MasterAdv WHERE BranchId=@BranchId";
                                                    cmd_Local_Update.ExecuteNonQuery();

                                                    using (System.Data.SqlClient.SqlBulkCopy objSBC = new System.Data.SqlClient.SqlBulkCopy(cn_Local_Update))
                                                    {
                                                        try
                                                        {
                                                            objSBC.BulkCopyTimeout = 60000;
                                                            objSBC.DestinationTableName = "Z_Temp_Guest_MasterAdv";
                                                            // A failure here is logged with code 3 and leaves
                                                            // the local staging table without the row, so the
                                                            // flag update below changes nothing.
                                                            objSBC.WriteToServer(ds_Local.Tables[0]);
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            this.cn.write_Log("Guest_MasterAdv", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objSBC.Close();
                                                        }

                                                    }

                                                    cmd_Local_Update.CommandTimeout = 60000;
                                                    // Marks as sent every local Guest_MasterAdv row
                                                    // matching a staged key, then clears this branch's
                                                    // staging rows in the same batch.
                                                    CommandText = "UPDATE d1 SET ServerUpdate1=1 FROM Guest_MasterAdv d1 INNER JOIN Z_Temp_Guest_MasterAdv d2 ON d1.GuestId=d2.GuestId AND d1.BranchId=d2.BranchId;";
                                                    CommandText += " ;DELETE FROM Z_Temp_Guest_MasterAdv WHERE BranchId=@BranchId";
                                                    cmd_Local_Update.CommandText = CommandText;
                                                    cmd_Local_Update.ExecuteNonQuery();
                                                }
                                                catch (System.Exception exlocalupdate)
                                                {
                                                    // Code 4 failures leave ServerUpdate1 at 0 for the
                                                    // row, so it is uploaded again next time.
                                                    this.cn.write_Log("Guest_MasterAdv", "4", "***Error Found******" + exlocalupdate.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn_Local_Update.Close();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                CommandText = null;
                // Re-arms the timer for the next row.
                this.tmrGuest_MasterAdv.Enabled = true;
            }
            catch (System.Exception ex)
            {
                // Catches failures in the local read and anything else outside the inner handlers,
                // and then re-arms the timer.
                this.cn.write_Log("Guest_MasterAdv", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrGuest_MasterAdv.Enabled = true;
            }
        }

        /// <summary>
        /// Fills strGuestMaster1 and strGuestMaster2 for GuestMaster from the first cell of the
        /// first two result sets of Set_XMLdata1_TypeIUD. tmrGuestMaster_Tick concatenates both
        /// into its SQL, so this must run first. Exceptions are not caught here.
        /// </summary>
        private void tmrGuestMaster_Get()
        {
            using (System.Data.SqlClient.SqlConnection cnGet = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmdGet = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter daGet = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet dsGet = new System.Data.DataSet())
                        {
                            // The literal "GuestMaster" selects which table's fragments the
                            // procedure returns.
                            string CommandText = "EXEC Set_XMLdata1_TypeIUD '" + "GuestMaster" + "'";

                            if (cnGet.State == System.Data.ConnectionState.Open) cnGet.Close();
                            cnGet.Open();
                            cmdGet.CommandText = CommandText;
                            cmdGet.Connection = cnGet;
                            daGet.SelectCommand = cmdGet;
                            daGet.Fill(dsGet);
                            cnGet.Close();

                            // Only the presence of a result set is checked before both indexes are
                            // read.
                            if (dsGet.Tables.Count > 0)
                            {
                                this.strGuestMaster1 = dsGet.Tables[0].Rows[0][0].ToString();
                                this.strGuestMaster2 = dsGet.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Runs the one-row upload cycle for GuestMaster through Z_Temp_GuestMaster, logging under
        /// "GuestMaster". Rows are keyed by GuestId and BranchId.
        /// </summary>
        private void tmrGuestMaster_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Disabling the timer keeps ticks from overlapping while the database work runs.
                this.tmrGuestMaster.Enabled = false;
                int Counter = 0;
                string CommandText = "";
                // Local
                using (System.Data.SqlClient.SqlConnection cn_Local = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd_Local = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter da_Local = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds_Local = new System.Data.DataSet())
                            {

                                // Takes the single lowest GuestId still unsent for this branch.
                                // The column list comes from strGuestMaster1.
                                CommandText = "SELECT TOP 1 " + this.strGuestMaster1 + " FROM GuestMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY GuestId";

                                if (cn_Local.State == System.Data.ConnectionState.Open) cn_Local.Close();
                                cn_Local.Open();
                                cmd_Local.CommandText = CommandText;
                                cmd_Local.Connection = cn_Local;
                                cmd_Local.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da_Local.SelectCommand = cmd_Local;
                                da_Local.Fill(ds_Local);
                                cn_Local.Close();

                                // Continues only if a row was read, because otherwise Counter
                                // would stay 0 and there would be nothing to flag.
                                if (ds_Local.Tables.Count > 0 && ds_Local.Tables[0].Rows.Count > 0)
                                {
                                    using (System.Data.SqlClient.SqlConnection cn_Server = new System.Data.SqlClient.SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (System.Data.SqlClient.SqlCommand cmd_Server = new System.Data.SqlClient.SqlCommand("", cn_Server))
                                        {
                                            try
                                            {
                                                cn_Server.Open();

                                                cmd_Server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Staging is cleared per branch, so rows that other
                                                // branches place in Z_Temp_GuestMaster are left
                                                // untouched by this delete.
                                                cmd_Server.CommandText = "DELETE FROM Z_Temp_GuestMaster WHERE BranchId=@BranchId";
                                                cmd_Server.ExecuteNonQuery();

                                                using (System.Data.SqlClient.SqlBulkCopy objSBC = new System.Data.SqlClient.SqlBulkCopy(cn_Server))
                                                {
                                                    try
                                                    {
                                                        objSBC.BulkCopyTimeout = 60000;
                                                        objSBC.DestinationTableName = "Z_Temp_GuestMaster";
                                                        // Copies the one row into the server staging table,
                                                        // matching columns by ordinal.
                                                        objSBC.WriteToServer(ds_Local.Tables[0]);
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // Logged with code 1, and the merge that follows
                                                        // finds no staged row.
                                                        this.cn.write_Log("GuestMaster", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objSBC.Close();
                                                    }

                                                }


                                                // Each server statement may run for up to 60
                                                // seconds.
                                                cmd_Server.CommandTimeout = 60;
                                                // Updates the existing server row from its staged
                                                // copy using the SET clause in strGuestMaster2.
                                                CommandText = "UPDATE d1 SET " + this.strGuestMaster2 + " FROM GuestMaster d1 INNER JOIN Z_Temp_GuestMaster d2 ON d1.GuestId=d2.GuestId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                cmd_Server.CommandText = CommandText;
                                                Counter += cmd_Server.ExecuteNonQuery();

                                                // Adds the row to GuestMaster when no row with the
                                                // same GuestId and BranchId exists yet.
                                                CommandText = " INSERT INTO GuestMaster (" + this.strGuestMaster1 + ")";
                                                CommandText += " SELECT " + this.strGuestMaster1;
                                                CommandText += " FROM Z_Temp_GuestMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT GuestId,BranchId FROM GuestMaster tbl WHERE tbl.GuestId=tb.GuestId AND tbl.BranchId=tb.BranchId)";

                                                cmd_Server.CommandText = CommandText;
                                                Counter += cmd_Server.ExecuteNonQuery();

                                                // Leaves no staged rows for this branch on the
                                                // server.
                                                CommandText = " ;DELETE FROM Z_Temp_GuestMaster WHERE BranchId=@BranchId";
                                                cmd_Server.CommandText = CommandText;
                                                cmd_Server.ExecuteNonQuery();

                                            }
                                            catch (System.Exception exserver)
                                            {
                                                // Server-stage failures are logged under code 2.
                                                this.cn.write_Log("GuestMaster", "2", "***Error Found******" + exserver.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn_Server.Close();
                                            }
                                        }
                                    }

                                    // Compares rows affected on the server with rows read. With 1
                                    // read, a Counter of 0 skips the local flag so the row is
                                    // retried on the next tick.
                                    if (Counter >= ds_Local.Tables[0].Rows.Count)
                                    {
                                        using (System.Data.SqlClient.SqlConnection cn_Local_Update = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
                                        {
                                            using (System.Data.SqlClient.SqlCommand cmd_Local_Update = new System.Data.SqlClient.SqlCommand("", cn_Local_Update))
                                            {
                                                try
                                                {
                                                    cn_Local_Update.Open();

                                                    cmd_Local_Update.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Starts the local flag stage from an empty staging
                                                    // set for this branch.
                                                    cmd_Local_Update.CommandText = "DELETE FROM Z_Temp_GuestMaster WHERE BranchId=@BranchId";
                                                    cmd_Local_Update.ExecuteNonQuery();

                                                    using (System.Data.SqlClient.SqlBulkCopy objSBC = new System.Data.SqlClient.SqlBulkCopy(cn_Local_Update))
                                                    {
                                                        try
                                                        {
                                                            objSBC.BulkCopyTimeout = 60000;
                                                            objSBC.DestinationTableName = "Z_Temp_GuestMaster";
                                                            // Puts the uploaded row into the local
                                                            // Z_Temp_GuestMaster so that the join below can find
                                                            // its key.
                                                            objSBC.WriteToServer(ds_Local.Tables[0]);
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            this.cn.write_Log("GuestMaster", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objSBC.Close();
                                                        }

                                                    }

                                                    // This is the long local timeout, expressed in
                                                    // seconds.
                                                    cmd_Local_Update.CommandTimeout = 60000;
                                                    // Sets ServerUpdate1 to 1 for GuestMaster rows keyed
                                                    // like the staged rows, then deletes this branch's
                                                    // staged rows.
                                                    CommandText = "UPDATE d1 SET ServerUpdate1=1 FROM GuestMaster d1 INNER JOIN Z_Temp_GuestMaster d2 ON d1.GuestId=d2.GuestId AND d1.BranchId=d2.BranchId;";
                                                    CommandText += " ;DELETE FROM Z_Temp_GuestMaster WHERE BranchId=@BranchId";
                                                    cmd_Local_Update.CommandText = CommandText;
                                                    cmd_Local_Update.ExecuteNonQuery();
                                                }
                                                catch (System.Exception exlocalupdate)
                                                {
                                                    // Code 4 marks a failure to flag a row that the
                                                    // server may already hold.
                                                    this.cn.write_Log("GuestMaster", "4", "***Error Found******" + exlocalupdate.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn_Local_Update.Close();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                CommandText = null;
                // The next tick can now fire and pick up the next unsent row.
                this.tmrGuestMaster.Enabled = true;
            }
            catch (System.Exception ex)
            {
                // Logs under code 5, then re-enables the timer so uploading continues after an
                // unexpected error.
                this.cn.write_Log("GuestMaster", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrGuestMaster.Enabled = true;
            }
        }

        /// <summary>
        /// Reads the GuestMasterLnk fragments from Set_XMLdata1_TypeIUD into strGuestMasterLnk1,
        /// the column list, and strGuestMasterLnk2, the SET clause. tmrGuestMasterLnk_Tick needs
        /// both before its first run. Exceptions propagate to the caller.
        /// </summary>
        private void tmrGuestMasterLnk_Get()
        {
            using (System.Data.SqlClient.SqlConnection cnGet = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmdGet = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter daGet = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet dsGet = new System.Data.DataSet())
                        {
                            // The literal "GuestMasterLnk" names the table whose fragments are
                            // requested.
                            string CommandText = "EXEC Set_XMLdata1_TypeIUD '" + "GuestMasterLnk" + "'";

                            if (cnGet.State == System.Data.ConnectionState.Open) cnGet.Close();
                            cnGet.Open();
                            cmdGet.CommandText = CommandText;
                            cmdGet.Connection = cnGet;
                            daGet.SelectCommand = cmdGet;
                            daGet.Fill(dsGet);
                            cnGet.Close();

                            // When a result set is present, the first cell of table 0 and of table
                            // 1 are taken as the two fragments.
                            if (dsGet.Tables.Count > 0)
                            {
                                this.strGuestMasterLnk1 = dsGet.Tables[0].Rows[0][0].ToString();
                                this.strGuestMasterLnk2 = dsGet.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Runs the one-row upload cycle for GuestMasterLnk. Unlike the other tables, rows are
        /// matched on GuestIdLnk and BranchId in every select, join and existence check.
        /// </summary>
        private void tmrGuestMasterLnk_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // The timer stays disabled for the length of this cycle.
                this.tmrGuestMasterLnk.Enabled = false;
                int Counter = 0;
                string CommandText = "";
                // Local
                using (System.Data.SqlClient.SqlConnection cn_Local = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd_Local = new System.Data.SqlClient.SqlCommand())
                    {
                        using (System.Data.SqlClient.SqlDataAdapter da_Local = new System.Data.SqlClient.SqlDataAdapter())
                        {
                            using (System.Data.DataSet ds_Local = new System.Data.DataSet())
                            {

                                // Orders by GuestIdLnk, so the smallest unsent link key for this
                                // branch goes first.
                                CommandText = "SELECT TOP 1 " + this.strGuestMasterLnk1 + " FROM GuestMasterLnk WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY GuestIdLnk";

                                if (cn_Local.State == System.Data.ConnectionState.Open) cn_Local.Close();
                                cn_Local.Open();
                                cmd_Local.CommandText = CommandText;
                                cmd_Local.Connection = cn_Local;
                                cmd_Local.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                da_Local.SelectCommand = cmd_Local;
                                da_Local.Fill(ds_Local);
                                cn_Local.Close();

                                // An empty result ends the tick here without touching the server.
                                if (ds_Local.Tables.Count > 0 && ds_Local.Tables[0].Rows.Count > 0)
                                {
                                    using (System.Data.SqlClient.SqlConnection cn_Server = new System.Data.SqlClient.SqlConnection(this.cn.getConnectionServerUpload()))
                                    {
                                        using (System.Data.SqlClient.SqlCommand cmd_Server = new System.Data.SqlClient.SqlCommand("", cn_Server))
                                        {
                                            try
                                            {
                                                cn_Server.Open();

                                                cmd_Server.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                // Removes staged link rows for this branch so that
                                                // Counter reflects only this tick's row.
                                                cmd_Server.CommandText = "DELETE FROM Z_Temp_GuestMasterLnk WHERE BranchId=@BranchId";
                                                cmd_Server.ExecuteNonQuery();

                                                using (System.Data.SqlClient.SqlBulkCopy objSBC = new System.Data.SqlClient.SqlBulkCopy(cn_Server))
                                                {
                                                    try
                                                    {
                                                        objSBC.BulkCopyTimeout = 60000;
                                                        objSBC.DestinationTableName = "Z_Temp_GuestMasterLnk";
                                                        // Bulk copies the link row into
                                                        // Z_Temp_GuestMasterLnk. Column order follows
                                                        // strGuestMasterLnk1.
                                                        objSBC.WriteToServer(ds_Local.Tables[0]);
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // After this logged failure the staging table is
                                                        // empty for the branch and Counter stays 0.
                                                        this.cn.write_Log("GuestMasterLnk", "1", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                    }
                                                    finally
                                                    {
                                                        objSBC.Close();
                                                    }

                                                }


                                                cmd_Server.CommandTimeout = 60;
                                                // Joins on GuestIdLnk and BranchId and applies the
                                                // strGuestMasterLnk2 SET clause to the matching
                                                // server row.
                                                CommandText = "UPDATE d1 SET " + this.strGuestMasterLnk2 + " FROM GuestMasterLnk d1 INNER JOIN Z_Temp_GuestMasterLnk d2 ON d1.GuestIdLnk=d2.GuestIdLnk AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";

                                                cmd_Server.CommandText = CommandText;
                                                Counter += cmd_Server.ExecuteNonQuery();

                                                // Inserts the staged link row only when its
                                                // GuestIdLnk and BranchId pair is not on the server
                                                // yet.
                                                CommandText = " INSERT INTO GuestMasterLnk (" + this.strGuestMasterLnk1 + ")";
                                                CommandText += " SELECT " + this.strGuestMasterLnk1;
                                                CommandText += " FROM Z_Temp_GuestMasterLnk tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT GuestIdLnk,BranchId FROM GuestMasterLnk tbl WHERE tbl.GuestIdLnk=tb.GuestIdLnk AND tbl.BranchId=tb.BranchId)";

                                                cmd_Server.CommandText = CommandText;
                                                Counter += cmd_Server.ExecuteNonQuery();

                                                // Clears this branch's staged link rows after both
                                                // merge statements.
                                                CommandText = " ;DELETE FROM Z_Temp_GuestMasterLnk WHERE BranchId=@BranchId";
                                                cmd_Server.CommandText = CommandText;
                                                cmd_Server.ExecuteNonQuery();

                                            }
                                            catch (System.Exception exserver)
                                            {
                                                // Logged with code 2. Whatever Counter holds at this
                                                // point still drives the local decision.
                                                this.cn.write_Log("GuestMasterLnk", "2", "***Error Found******" + exserver.ToString() + "******Error Found***");
                                            }
                                            finally
                                            {
                                                cn_Server.Close();
                                            }
                                        }
                                    }

                                    // A Counter of 1 or more for the one row read lets the local
                                    // row be flagged.
                                    if (Counter >= ds_Local.Tables[0].Rows.Count)
                                    {
                                        using (System.Data.SqlClient.SqlConnection cn_Local_Update = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
                                        {
                                            using (System.Data.SqlClient.SqlCommand cmd_Local_Update = new System.Data.SqlClient.SqlCommand("", cn_Local_Update))
                                            {
                                                try
                                                {
                                                    cn_Local_Update.Open();

                                                    cmd_Local_Update.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
                                                    // Empties the local staging rows for this branch
                                                    // before copying the uploaded row in.
                                                    cmd_Local_Update.CommandText = "DELETE FROM Z_Temp_GuestMasterLnk WHERE BranchId=@BranchId";
                                                    cmd_Local_Update.ExecuteNonQuery();

                                                    using (System.Data.SqlClient.SqlBulkCopy objSBC = new System.Data.SqlClient.SqlBulkCopy(cn_Local_Update))
                                                    {
                                                        try
                                                        {
                                                            objSBC.BulkCopyTimeout = 60000;
                                                            objSBC.DestinationTableName = "Z_Temp_GuestMasterLnk";
                                                            // If this local copy fails, the flag update matches
                                                            // nothing and the row will be uploaded again.
                                                            objSBC.WriteToServer(ds_Local.Tables[0]);
                                                        }
                                                        catch (System.Exception ex)
                                                        {
                                                            this.cn.write_Log("GuestMasterLnk", "3", "***Error Found******" + ex.ToString() + "******Error Found***");
                                                        }
                                                        finally
                                                        {
                                                            objSBC.Close();
                                                        }

                                                    }

                                                    cmd_Local_Update.CommandTimeout = 60000;
                                                    // Flags local GuestMasterLnk rows whose GuestIdLnk
                                                    // and BranchId match a staged row, then clears this
                                                    // branch's staging rows.
                                                    CommandText = "UPDATE d1 SET ServerUpdate1=1 FROM GuestMasterLnk d1 INNER JOIN Z_Temp_GuestMasterLnk d2 ON d1.GuestIdLnk=d2.GuestIdLnk AND d1.BranchId=d2.BranchId;";
                                                    CommandText += " ;DELETE FROM Z_Temp_GuestMasterLnk WHERE BranchId=@BranchId";
                                                    cmd_Local_Update.CommandText = CommandText;
                                                    cmd_Local_Update.ExecuteNonQuery();
                                                }
                                                catch (System.Exception exlocalupdate)
                                                {
                                                    // Code 4 covers any failure while flagging link rows
                                                    // locally.
                                                    this.cn.write_Log("GuestMasterLnk", "4", "***Error Found******" + exlocalupdate.ToString() + "******Error Found***");
                                                }
                                                finally
                                                {
                                                    cn_Local_Update.Close();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                CommandText = null;
                // Restarts the timer after a complete cycle.
                this.tmrGuestMasterLnk.Enabled = true;
            }
            catch (System.Exception ex)
            {
                // Restarts the timer after logging an unexpected failure, so one bad tick does not
                // stop the uploads.
                this.cn.write_Log("GuestMasterLnk", "5", "***Error Found******" + ex.ToString() + "******Error Found***");
                this.tmrGuestMasterLnk.Enabled = true;
            }
        }
        /// <summary>
        /// Loads strGuestMasterReservation1 and strGuestMasterReservation2 from the first two
        /// result sets of Set_XMLdata1_TypeIUD for "GuestMasterReservation", in the same way as the
        /// other _Get methods. Errors are not caught here.
        /// </summary>
        private void tmrGuestMasterReservation_Get()
        {
            using (System.Data.SqlClient.SqlConnection cnGet = new System.Data.SqlClient.SqlConnection(this.cn.getConnection()))
            {
                using (System.Data.SqlClient.SqlCommand cmdGet = new System.Data.SqlClient.SqlCommand())
                {
                    using (System.Data.SqlClient.SqlDataAdapter daGet = new System.Data.SqlClient.SqlDataAdapter())
                    {
                        using (System.Data.DataSet dsGet = new System.Data.DataSet())
                        {
                            string CommandText = "EXEC Set_XMLdata1_TypeIUD '" + "GuestMasterReservation" + "'";

                            if (cnGet.State == System.Data.ConnectionState.Open) cnGet.Close();
                            cnGet.Open();
                            cmdGet.CommandText = CommandText;
                            cmdGet.Connection = cnGet;
                            daGet.SelectCommand = cmdGet;
                            daGet.Fill(dsGet);
                            cnGet.Close();

                            // With no result set, the two reservation fields keep their previous
                            // values.
                            if (dsGet.Tables.Count > 0)
                            {
                                this.strGuestMasterReservation1 = dsGet.Tables[0].Rows[0][0].ToString();
                                this.strGuestMasterReservation2 = dsGet.Tables[1].Rows[0][0].ToString();
                            }
                        }
                    }
                }
            }

        }
    }
}
