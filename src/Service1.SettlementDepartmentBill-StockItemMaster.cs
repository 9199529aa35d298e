/*
 * Copies locally changed rows of four tables (SettlementDepartmentBill, SettlementDepartmentLog,
 * SMSSettingMaster and StockItemMaster) to the upload server, one row per timer tick, and then
 * marks each copied row as sent in the local database. For each table, a _Get method runs
 * Set_XMLdata1_TypeIUD and stores two SQL fragments in instance fields: a column list and a SET
 * clause. The matching _Tick handler splices those fields into its SELECT, UPDATE and INSERT text,
 * so _Get must have filled them before the first tick. Each tick reads the oldest row with
 * ServerUpdate1=0 for PageBase.BranchId and bulk-copies it into a Z_Temp_ staging table on the
 * server. It then updates or inserts the row from staging into the real table, and only when that
 * touched at least one row does it flag the local row with ServerUpdate1=1.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using System.ServiceProcess;

namespace TelvaRio
{
	public partial class Service1 : System.ServiceProcess.ServiceBase
	{
		/// <summary>
		/// Loads the two SQL fragments that tmrSettlementDepartmentBill_Tick builds its queries
		/// from, so it has to run before that timer first fires. It is not wrapped in a try block,
		/// so a database error here reaches the caller.
		/// </summary>
		private void tmrSettlementDepartmentBill_Get()
		{
			// This local cn shadows the field this.cn, which supplies the connection strings and
			// write_Log; inside the using block, cn is the SqlConnection.
			using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
			{
				using (SqlCommand cmd = new SqlCommand())
				{
					using (SqlDataAdapter adp = new SqlDataAdapter())
					{
						using (System.Data.DataSet ds = new System.Data.DataSet())
						{
							// The procedure is expected to return at least two result sets, and
							// each one's first cell holds a ready-made SQL fragment for this
							// table.
							string strQuery = "EXEC Set_XMLdata1_TypeIUD 'SettlementDepartmentBill'";

							if (cn.State == System.Data.ConnectionState.Open) cn.Close();
							cn.Open();

							cmd.CommandText = strQuery;
							cmd.Connection = cn;
							adp.SelectCommand = cmd;
							adp.Fill(ds);

							cn.Close();

							// Only the count of result sets is checked; both fragments are read
							// whenever at least one table came back.
							if (ds.Tables.Count > 0)
							{
								// The first fragment is a comma-separated column list, used as the
								// SELECT list when reading the local row and as both the column
								// list and the SELECT list of the server INSERT.
								this.strSettlementDepartmentBill1 = ds.Tables[0].Rows[0][0].ToString();
								// The second fragment is spliced directly after UPDATE d1 SET, so
								// it must be a complete assignment list that reads from the
								// staging alias d2.
								this.strSettlementDepartmentBill2 = ds.Tables[1].Rows[0][0].ToString();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Sends at most one pending SettlementDepartmentBill row per tick: it reads locally,
		/// upserts on the upload server through a staging table, and then flags the row locally
		/// only if the server step changed at least one row.
		/// </summary>
		private void tmrSettlementDepartmentBill_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// Stopping the timer while the work runs keeps a slow tick from overlapping the
				// next one; every exit path below turns it back on.
				this.tmrSettlementDepartmentBill.Enabled = false;

				// Sums the rows changed by the server UPDATE and INSERT; it decides later whether
				// the local row may be marked as sent.
				int intRows = 0;
				string strQuery = "";

				using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
				{
					using (SqlCommand cmd = new SqlCommand())
					{
						using (SqlDataAdapter adp = new SqlDataAdapter())
						{
							using (System.Data.DataSet ds = new System.Data.DataSet())
							{
								// TOP 1 ordered by SDIdBill picks the lowest-keyed unsent row for
								// this branch, so a backlog of N rows takes N ticks to clear.
								strQuery = "SELECT TOP 1 " + this.strSettlementDepartmentBill1 + " FROM SettlementDepartmentBill WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SDIdBill";


								if (cn.State == System.Data.ConnectionState.Open) cn.Close();
								cn.Open();


								cmd.CommandText = strQuery;
								cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
								cmd.Connection = cn;
								adp.SelectCommand = cmd;
								adp.Fill(ds);

								cn.Close();


								// When nothing is pending, both server phases are skipped and
								// control falls through to re-enable the timer.
								if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									// This connection goes to the upload server, not the local
									// database; it is not in a using block and is closed in the
									// finally clause below.
									SqlConnection cnOpen = new SqlConnection(this.cn.getConnectionServerUpload());
									using (SqlCommand cmdOpen = new SqlCommand("", cnOpen))
									{
										try
										{
											cnOpen.Open();
											// The @BranchId parameter is added once and stays on
											// the command while CommandText is swapped for each
											// statement below.
											cmdOpen.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
											// Clearing this branch's staging rows first keeps
											// leftovers from an interrupted earlier tick out of
											// the UPDATE and INSERT.
											cmdOpen.CommandText = "DELETE FROM Z_Temp_SettlementDepartmentBill WHERE BranchId=@BranchId";
											cmdOpen.ExecuteNonQuery();

											using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnOpen))
											{
												//set desttable
												try
												{
													// BulkCopyTimeout is in seconds. A copy failure is
													// logged with step code 1 and swallowed, so the
													// statements below still run against whatever
													// staging now holds.
													sqlBulk.BulkCopyTimeout = 60000;
													sqlBulk.DestinationTableName = "Z_Temp_SettlementDepartmentBill";
													sqlBulk.WriteToServer(ds.Tables[0]);
												}
												catch (Exception _ex)
												{ this.cn.write_Log("SettlementDepartmentBill", "1", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
												finally
												{ sqlBulk.Close(); }
											}

											// CommandTimeout is in seconds and applies to each of
											// the following ExecuteNonQuery calls.
											cmdOpen.CommandTimeout = 60;
											// Overwrites server rows that already exist with the
											// same SDIdBill and BranchId, using the SET fragment
											// loaded by tmrSettlementDepartmentBill_Get.
											strQuery = "UPDATE d1 SET " + this.strSettlementDepartmentBill2 + " FROM SettlementDepartmentBill d1 INNER JOIN Z_Temp_SettlementDepartmentBill d2 ON d1.SDIdBill=d2.SDIdBill AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
											cmdOpen.CommandText = strQuery;
											intRows = intRows + cmdOpen.ExecuteNonQuery();

											// Inserts only the staged rows whose key is still
											// missing on the server. Running it after the UPDATE
											// makes the pair an upsert, so each staged row is
											// counted by exactly one of the two statements.
											strQuery = " INSERT INTO SettlementDepartmentBill (" + this.strSettlementDepartmentBill1 + ")";
											strQuery += " SELECT " + this.strSettlementDepartmentBill1;
											strQuery += " FROM Z_Temp_SettlementDepartmentBill tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SDIdBill,BranchId FROM SettlementDepartmentBill tbl WHERE tbl.SDIdBill=tb.SDIdBill AND tbl.BranchId=tb.BranchId)";
											cmdOpen.CommandText = strQuery;
											intRows = intRows + cmdOpen.ExecuteNonQuery();

											// Empties the server staging rows for this branch once
											// they have been merged.
											strQuery = " ;DELETE FROM Z_Temp_SettlementDepartmentBill WHERE BranchId=@BranchId";
											cmdOpen.CommandText = strQuery;
											cmdOpen.ExecuteNonQuery();
										}
										catch (Exception _ex)
										{ this.cn.write_Log("SettlementDepartmentBill", "2", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
										finally
										{ cnOpen.Close(); }
									}

									// With TOP 1, Rows.Count is 1. For example, an UPDATE that
									// hits 1 row plus an INSERT of 0 gives 1 >= 1, so the row is
									// flagged. If the bulk copy failed and both statements changed
									// 0 rows, then 0 < 1, and the row stays unsent and is retried
									// next tick. An exception at step 2 leaves intRows at whatever
									// was counted before it.
									if (intRows >= ds.Tables[0].Rows.Count)
									{
										// The second phase reuses the variable for a new
										// connection to the local database, where a staging table
										// of the same name is used to find the rows to flag.
										cnOpen = new SqlConnection(this.cn.getConnection());
										using (SqlCommand cmdOpen = new SqlCommand("", cnOpen))
										{
											try
											{
												cnOpen.Open();
												cmdOpen.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
												// Clears this branch's rows from the local staging
												// table before the same row is copied in again.
												cmdOpen.CommandText = "DELETE FROM Z_Temp_SettlementDepartmentBill WHERE BranchId=@BranchId";
												cmdOpen.ExecuteNonQuery();

												using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnOpen))
												{
													//set desttable
													try
													{
														sqlBulk.BulkCopyTimeout = 60000;
														sqlBulk.DestinationTableName = "Z_Temp_SettlementDepartmentBill";
														// A failure here is logged with step code 3. The
														// UPDATE that follows then matches nothing, and the
														// row is sent again on a later tick.
														sqlBulk.WriteToServer(ds.Tables[0]);
													}
													catch (Exception _ex)
													{ this.cn.write_Log("SettlementDepartmentBill", "3", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
													finally
													{ sqlBulk.Close(); }
												}

												// This CommandTimeout is 60000 seconds, unlike the
												// 60 used on the server.
												cmdOpen.CommandTimeout = 60000;
												// Joining on SDIdBill and BranchId flags exactly the
												// rows just staged. Both statements run in one
												// batch, which deletes the local staging rows
												// afterwards.
												strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM SettlementDepartmentBill d1 INNER JOIN Z_Temp_SettlementDepartmentBill d2 ON d1.SDIdBill=d2.SDIdBill AND d1.BranchId=d2.BranchId;";
												strQuery = strQuery + " ;DELETE FROM Z_Temp_SettlementDepartmentBill WHERE BranchId=@BranchId";
												cmdOpen.CommandText = strQuery;
												cmdOpen.ExecuteNonQuery();
											}
											catch (Exception _ex)
											{ this.cn.write_Log("SettlementDepartmentBill", "4", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
											finally
											{ cnOpen.Close(); }
										}
									}
								}
							}
						}
					}
				}
				// Reached only when no exception escaped the nested blocks; errors from the inner
				// try blocks have already been logged with step codes 1 to 4.
				strQuery = null;
				this.tmrSettlementDepartmentBill.Enabled = true;

			}
			catch (Exception _ex)
			{
				// Step code 5 covers failures outside the inner try blocks, such as the local
				// SELECT or its connection. Re-enabling the timer here keeps the sync retrying on
				// later ticks.
				this.cn.write_Log("SettlementDepartmentBill", "5", "***Error Found******" + _ex.ToString() + "******Error Found***");
				this.tmrSettlementDepartmentBill.Enabled = true;
			}
		}
		/// <summary>
		/// Follows tmrSettlementDepartmentBill_Get, but loads the two SQL fragments that
		/// tmrSettlementDepartmentLog_Tick splices into its queries.
		/// </summary>
		private void tmrSettlementDepartmentLog_Get()
		{
			using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
			{
				using (SqlCommand cmd = new SqlCommand())
				{
					using (SqlDataAdapter adp = new SqlDataAdapter())
					{
						using (System.Data.DataSet ds = new System.Data.DataSet())
						{
							string strQuery = "EXEC Set_XMLdata1_TypeIUD 'SettlementDepartmentLog'";

							if (cn.State == System.Data.ConnectionState.Open) cn.Close();
							cn.Open();

							cmd.CommandText = strQuery;
							cmd.Connection = cn;
							adp.SelectCommand = cmd;
							adp.Fill(ds);

							cn.Close();

							if (ds.Tables.Count > 0)
							{
								// The column list for SettlementDepartmentLog, used for the local
								// SELECT and for the server INSERT.
								this.strSettlementDepartmentLog1 = ds.Tables[0].Rows[0][0].ToString();
								this.strSettlementDepartmentLog2 = ds.Tables[1].Rows[0][0].ToString();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Follows tmrSettlementDepartmentBill_Tick for SettlementDepartmentLog, with SDIdLog and
		/// BranchId as the matching key in every join and NOT EXISTS test.
		/// </summary>
		private void tmrSettlementDepartmentLog_Tick(object sender, System.EventArgs e)
		{
			try
			{
				this.tmrSettlementDepartmentLog.Enabled = false;

				int intRows = 0;
				string strQuery = "";

				using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
				{
					using (SqlCommand cmd = new SqlCommand())
					{
						using (SqlDataAdapter adp = new SqlDataAdapter())
						{
							using (System.Data.DataSet ds = new System.Data.DataSet())
							{
								// Takes the single unsent row with the lowest SDIdLog for this
								// branch, so one row moves per tick.
								strQuery = "SELECT TOP 1 " + this.strSettlementDepartmentLog1 + " FROM SettlementDepartmentLog WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SDIdLog";


								if (cn.State == System.Data.ConnectionState.Open) cn.Close();
								cn.Open();


								cmd.CommandText = strQuery;
								cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
								cmd.Connection = cn;
								adp.SelectCommand = cmd;
								adp.Fill(ds);

								cn.Close();


								if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									SqlConnection cnOpen = new SqlConnection(this.cn.getConnectionServerUpload());
									using (SqlCommand cmdOpen = new SqlCommand("", cnOpen))
									{
										try
										{
											cnOpen.Open();
											cmdOpen.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
											// Removes stale staging rows for this branch before
											// the copy, so the merge sees only this tick's row.
											cmdOpen.CommandText = "DELETE FROM Z_Temp_SettlementDepartmentLog WHERE BranchId=@BranchId";
											cmdOpen.ExecuteNonQuery();

											using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnOpen))
											{
												//set desttable
												try
												{
													sqlBulk.BulkCopyTimeout = 60000;
													sqlBulk.DestinationTableName = "Z_Temp_SettlementDepartmentLog";
													sqlBulk.WriteToServer(ds.Tables[0]);
												}
												catch (Exception _ex)
												{ this.cn.write_Log("SettlementDepartmentLog", "1", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
												finally
												{ sqlBulk.Close(); }
											}

											cmdOpen.CommandTimeout = 60;
											// Updates server rows whose SDIdLog and BranchId match
											// a staged row; the UPDATE runs before the INSERT so
											// that one of the two counts each row.
											strQuery = "UPDATE d1 SET " + this.strSettlementDepartmentLog2 + " FROM SettlementDepartmentLog d1 INNER JOIN Z_Temp_SettlementDepartmentLog d2 ON d1.SDIdLog=d2.SDIdLog AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
											cmdOpen.CommandText = strQuery;
											intRows = intRows + cmdOpen.ExecuteNonQuery();

											// Adds staged rows that have no server row with the
											// same SDIdLog and BranchId yet.
											strQuery = " INSERT INTO SettlementDepartmentLog (" + this.strSettlementDepartmentLog1 + ")";
											strQuery += " SELECT " + this.strSettlementDepartmentLog1;
											strQuery += " FROM Z_Temp_SettlementDepartmentLog tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SDIdLog,BranchId FROM SettlementDepartmentLog tbl WHERE tbl.SDIdLog=tb.SDIdLog AND tbl.BranchId=tb.BranchId)";
											cmdOpen.CommandText = strQuery;
											intRows = intRows + cmdOpen.ExecuteNonQuery();

											strQuery = " ;DELETE FROM Z_Temp_SettlementDepartmentLog WHERE BranchId=@BranchId";
											cmdOpen.CommandText = strQuery;
											cmdOpen.ExecuteNonQuery();
										}
										catch (Exception _ex)
										{ this.cn.write_Log("SettlementDepartmentLog", "2", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
										finally
										{ cnOpen.Close(); }
									}

									// The local row is flagged only if the server UPDATE plus
									// INSERT changed at least as many rows as were read, which is
									// at least 1 row for the single row fetched.
									if (intRows >= ds.Tables[0].Rows.Count)
									{
										cnOpen = new SqlConnection(this.cn.getConnection());
										using (SqlCommand cmdOpen = new SqlCommand("", cnOpen))
										{
											try
											{
												cnOpen.Open();
												cmdOpen.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
												cmdOpen.CommandText = "DELETE FROM Z_Temp_SettlementDepartmentLog WHERE BranchId=@BranchId";
												cmdOpen.ExecuteNonQuery();

												using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnOpen))
												{
													//set desttable
													try
													{
														sqlBulk.BulkCopyTimeout = 60000;
														sqlBulk.DestinationTableName = "Z_Temp_SettlementDepartmentLog";
														sqlBulk.WriteToServer(ds.Tables[0]);
													}
													catch (Exception _ex)
													{ this.cn.write_Log("SettlementDepartmentLog", "3", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
													finally
													{ sqlBulk.Close(); }
												}

												cmdOpen.CommandTimeout = 60000;
												// Marks the staged SettlementDepartmentLog row as
												// sent locally, then clears the local staging rows
												// for the branch in the same batch.
												strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM SettlementDepartmentLog d1 INNER JOIN Z_Temp_SettlementDepartmentLog d2 ON d1.SDIdLog=d2.SDIdLog AND d1.BranchId=d2.BranchId;";
												strQuery = strQuery + " ;DELETE FROM Z_Temp_SettlementDepartmentLog WHERE BranchId=@BranchId";
												cmdOpen.CommandText = strQuery;
												cmdOpen.ExecuteNonQuery();
											}
											catch (Exception _ex)
											{ this.cn.write_Log("SettlementDepartmentLog", "4", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
											finally
											{ cnOpen.Close(); }
										}
									}
								}
							}
						}
					}
				}
				strQuery = null;
				// Restarts the timer after a normal pass; the catch below restarts it after an
				// escaped error.
				this.tmrSettlementDepartmentLog.Enabled = true;

			}
			catch (Exception _ex)
			{
				this.cn.write_Log("SettlementDepartmentLog", "5", "***Error Found******" + _ex.ToString() + "******Error Found***");
				this.tmrSettlementDepartmentLog.Enabled = true;
			}
		}
		/// <summary>
		/// Follows the other _Get methods and fills the column list and SET clause for
		/// SMSSettingMaster, which tmrSMSSettingMaster_Tick requires.
		/// </summary>
		private void tmrSMSSettingMaster_Get()
		{
			using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
			{
				using (SqlCommand cmd = new SqlCommand())
				{
					using (SqlDataAdapter adp = new SqlDataAdapter())
					{
						using (System.Data.DataSet ds = new System.Data.DataSet())
						{
							string strQuery = "EXEC Set_XMLdata1_TypeIUD 'SMSSettingMaster'";

							if (cn.State == System.Data.ConnectionState.Open) cn.Close();
							cn.Open();

							cmd.CommandText = strQuery;
							cmd.Connection = cn;
							adp.SelectCommand = cmd;
							adp.Fill(ds);

							cn.Close();

							if (ds.Tables.Count > 0)
							{
								this.strSMSSettingMaster1 = ds.Tables[0].Rows[0][0].ToString();
								// The SET fragment is placed directly after UPDATE d1 SET in the
								// server merge.
								this.strSMSSettingMaster2 = ds.Tables[1].Rows[0][0].ToString();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Follows the same upload-then-flag cycle for SMSSettingMaster, matching rows on ID and
		/// BranchId.
		/// </summary>
		private void tmrSMSSettingMaster_Tick(object sender, System.EventArgs e)
		{
			try
			{
				this.tmrSMSSettingMaster.Enabled = false;

				int intRows = 0;
				string strQuery = "";

				using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
				{
					using (SqlCommand cmd = new SqlCommand())
					{
						using (SqlDataAdapter adp = new SqlDataAdapter())
						{
							using (System.Data.DataSet ds = new System.Data.DataSet())
							{
								// ORDER BY ID makes the lowest unsent ID for this branch go first.
								strQuery = "SELECT TOP 1 " + this.strSMSSettingMaster1 + " FROM SMSSettingMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY ID";


								if (cn.State == System.Data.ConnectionState.Open) cn.Close();
								cn.Open();


								cmd.CommandText = strQuery;
								cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
								cmd.Connection = cn;
								adp.SelectCommand = cmd;
								adp.Fill(ds);

								cn.Close();


								if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									SqlConnection cnOpen = new SqlConnection(this.cn.getConnectionServerUpload());
									using (SqlCommand cmdOpen = new SqlCommand("", cnOpen))
									{
										try
										{
											cnOpen.Open();
											cmdOpen.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
											// The server staging table is cleared for this branch
											// before the row is bulk-copied in.
											cmdOpen.CommandText = "DELETE FROM Z_Temp_SMSSettingMaster WHERE BranchId=@BranchId";
											cmdOpen.ExecuteNonQuery();

											using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnOpen))
											{
												//set desttable
												try
												{
													sqlBulk.BulkCopyTimeout = 60000;
													sqlBulk.DestinationTableName = "Z_Temp_SMSSettingMaster";
													sqlBulk.WriteToServer(ds.Tables[0]);
												}
												catch (Exception _ex)
												{ this.cn.write_Log("SMSSettingMaster", "1", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
												finally
												{ sqlBulk.Close(); }
											}

											cmdOpen.CommandTimeout = 60;
											// Overwrites existing server SMSSettingMaster rows
											// that have the same ID and BranchId as the staged
											// row.
											strQuery = "UPDATE d1 SET " + this.strSMSSettingMaster2 + " FROM SMSSettingMaster d1 INNER JOIN Z_Temp_SMSSettingMaster d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
											cmdOpen.CommandText = strQuery;
											intRows = intRows + cmdOpen.ExecuteNonQuery();

											// Inserts the staged row only when the server has no
											// row with the same ID and BranchId.
											strQuery = " INSERT INTO SMSSettingMaster (" + this.strSMSSettingMaster1 + ")";
											strQuery += " SELECT " + this.strSMSSettingMaster1;
											strQuery += " FROM Z_Temp_SMSSettingMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT ID,BranchId FROM SMSSettingMaster tbl WHERE tbl.ID=tb.ID AND tbl.BranchId=tb.BranchId)";
											cmdOpen.CommandText = strQuery;
											intRows = intRows + cmdOpen.ExecuteNonQuery();

											strQuery = " ;DELETE FROM Z_Temp_SMSSettingMaster WHERE BranchId=@BranchId";
											cmdOpen.CommandText = strQuery;
											cmdOpen.ExecuteNonQuery();
										}
										catch (Exception _ex)
										{ this.cn.write_Log("SMSSettingMaster", "2", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
										finally
										{ cnOpen.Close(); }
									}

									// Worked case: 1 row read, the UPDATE changes 0 and the INSERT
									// adds 1, so intRows is 1 and the local flagging phase runs.
									if (intRows >= ds.Tables[0].Rows.Count)
									{
										cnOpen = new SqlConnection(this.cn.getConnection());
										using (SqlCommand cmdOpen = new SqlCommand("", cnOpen))
										{
											try
											{
												cnOpen.Open();
												cmdOpen.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
												cmdOpen.CommandText = "DELETE FROM Z_Temp_SMSSettingMaster WHERE BranchId=@BranchId";
												cmdOpen.ExecuteNonQuery();

												using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnOpen))
												{
													//set desttable
													try
													{
														sqlBulk.BulkCopyTimeout = 60000;
														sqlBulk.DestinationTableName = "Z_Temp_SMSSettingMaster";
														sqlBulk.WriteToServer(ds.Tables[0]);
													}
													catch (Exception _ex)
													{ this.cn.write_Log("SMSSettingMaster", "3", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
													finally
													{ sqlBulk.Close(); }
												}

												cmdOpen.CommandTimeout = 60000;
												// Sets ServerUpdate1=1 on the local SMSSettingMaster
												// row found through the local staging copy, then
												// deletes the staging rows.
												strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM SMSSettingMaster d1 INNER JOIN Z_Temp_SMSSettingMaster d2 ON d1.ID=d2.ID AND d1.BranchId=d2.BranchId;";
												strQuery = strQuery + " ;DELETE FROM Z_Temp_SMSSettingMaster WHERE BranchId=@BranchId";
												cmdOpen.CommandText = strQuery;
												cmdOpen.ExecuteNonQuery();
											}
											catch (Exception _ex)
											{ this.cn.write_Log("SMSSettingMaster", "4", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
											finally
											{ cnOpen.Close(); }
										}
									}
								}
							}
						}
					}
				}
				strQuery = null;
				this.tmrSMSSettingMaster.Enabled = true;

			}
			catch (Exception _ex)
			{
				// Logs step code 5 for SMSSettingMaster and keeps the timer running so later ticks
				// retry.
				this.cn.write_Log("SMSSettingMaster", "5", "***Error Found******" + _ex.ToString() + "******Error Found***");
				this.tmrSMSSettingMaster.Enabled = true;
			}
		}
		/// <summary>
		/// Follows the other _Get methods and loads the StockItemMaster column list and SET clause
		/// that tmrStockItemMaster_Tick needs before its first run.
		/// </summary>
		private void tmrStockItemMaster_Get()
		{
			using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
			{
				using (SqlCommand cmd = new SqlCommand())
				{
					using (SqlDataAdapter adp = new SqlDataAdapter())
					{
						using (System.Data.DataSet ds = new System.Data.DataSet())
						{
							string strQuery = "EXEC Set_XMLdata1_TypeIUD 'StockItemMaster'";

							if (cn.State == System.Data.ConnectionState.Open) cn.Close();
							cn.Open();

							cmd.CommandText = strQuery;
							cmd.Connection = cn;
							adp.SelectCommand = cmd;
							adp.Fill(ds);

							cn.Close();

							if (ds.Tables.Count > 0)
							{
								// This column list is shared by the local SELECT, the INSERT
								// column list and the INSERT's SELECT, so their column order
								// always matches.
								this.strStockItemMaster1 = ds.Tables[0].Rows[0][0].ToString();
								this.strStockItemMaster2 = ds.Tables[1].Rows[0][0].ToString();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Follows the same cycle for StockItemMaster, keyed on SIMId and BranchId.
		/// </summary>
		private void tmrStockItemMaster_Tick(object sender, System.EventArgs e)
		{
			try
			{
				this.tmrStockItemMaster.Enabled = false;

				int intRows = 0;
				string strQuery = "";

				using (SqlConnection cn = new SqlConnection(this.cn.getConnection()))
				{
					using (SqlCommand cmd = new SqlCommand())
					{
						using (SqlDataAdapter adp = new SqlDataAdapter())
						{
							using (System.Data.DataSet ds = new System.Data.DataSet())
							{
								// Fetches the oldest unsent StockItemMaster row by SIMId for the
								// current branch.
								strQuery = "SELECT TOP 1 " + this.strStockItemMaster1 + " FROM StockItemMaster WHERE ServerUpdate1=0 AND BranchId=@BranchId ORDER BY SIMId";


								if (cn.State == System.Data.ConnectionState.Open) cn.Close();
								cn.Open();


								cmd.CommandText = strQuery;
								cmd.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
								cmd.Connection = cn;
								adp.SelectCommand = cmd;
								adp.Fill(ds);

								cn.Close();


								if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									SqlConnection cnOpen = new SqlConnection(this.cn.getConnectionServerUpload());
									using (SqlCommand cmdOpen = new SqlCommand("", cnOpen))
									{
										try
										{
											cnOpen.Open();
											cmdOpen.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
											cmdOpen.CommandText = "DELETE FROM Z_Temp_StockItemMaster WHERE BranchId=@BranchId";
											cmdOpen.ExecuteNonQuery();

											using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnOpen))
											{
												//set desttable
												try
												{
													sqlBulk.BulkCopyTimeout = 60000;
													sqlBulk.DestinationTableName = "Z_Temp_StockItemMaster";
													// The DataTable's columns come from the SELECT list.
													// A copy failure is logged with step code 1, and the
													// merge below then changes nothing.
													sqlBulk.WriteToServer(ds.Tables[0]);
												}
												catch (Exception _ex)
												{ this.cn.write_Log("StockItemMaster", "1", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
												finally
												{ sqlBulk.Close(); }
											}

											cmdOpen.CommandTimeout = 60;
											// Updates the matching server StockItemMaster row from
											// staging, using the SET fragment loaded by
											// tmrStockItemMaster_Get.
											strQuery = "UPDATE d1 SET " + this.strStockItemMaster2 + " FROM StockItemMaster d1 INNER JOIN Z_Temp_StockItemMaster d2 ON d1.SIMId=d2.SIMId AND d1.BranchId=d2.BranchId WHERE d2.BranchId=@BranchId;";
											cmdOpen.CommandText = strQuery;
											intRows = intRows + cmdOpen.ExecuteNonQuery();

											// Inserts the staged row when the server lacks that
											// SIMId for the branch, completing the upsert.
											strQuery = " INSERT INTO StockItemMaster (" + this.strStockItemMaster1 + ")";
											strQuery += " SELECT " + this.strStockItemMaster1;
											strQuery += " FROM Z_Temp_StockItemMaster tb WHERE tb.BranchId=@BranchId AND NOT EXISTS (SELECT SIMId,BranchId FROM StockItemMaster tbl WHERE tbl.SIMId=tb.SIMId AND tbl.BranchId=tb.BranchId)";
											cmdOpen.CommandText = strQuery;
											intRows = intRows + cmdOpen.ExecuteNonQuery();

											strQuery = " ;DELETE FROM Z_Temp_StockItemMaster WHERE BranchId=@BranchId";
											cmdOpen.CommandText = strQuery;
											cmdOpen.ExecuteNonQuery();
										}
										catch (Exception _ex)
										{ this.cn.write_Log("StockItemMaster", "2", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
										finally
										{ cnOpen.Close(); }
									}

									// Moves on to flag the local StockItemMaster row only when the
									// server merge counted at least the number of rows read.
									if (intRows >= ds.Tables[0].Rows.Count)
									{
										cnOpen = new SqlConnection(this.cn.getConnection());
										using (SqlCommand cmdOpen = new SqlCommand("", cnOpen))
										{
											try
											{
												cnOpen.Open();
												cmdOpen.Parameters.AddWithValue("@BranchId", PageBase.BranchId);
												cmdOpen.CommandText = "DELETE FROM Z_Temp_StockItemMaster WHERE BranchId=@BranchId";
												cmdOpen.ExecuteNonQuery();

												using (SqlBulkCopy sqlBulk = new SqlBulkCopy(cnOpen))
												{
													//set desttable
													try
													{
														sqlBulk.BulkCopyTimeout = 60000;
														sqlBulk.DestinationTableName = "Z_Temp_StockItemMaster";
														sqlBulk.WriteToServer(ds.Tables[0]);
													}
													catch (Exception _ex)
													{ this.cn.write_Log("StockItemMaster", "3", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
													finally
													{ sqlBulk.Close(); }
												}

												cmdOpen.CommandTimeout = 60000;
												// Flags the local StockItemMaster row matched by
												// SIMId and BranchId in the local staging table,
												// then clears those staging rows.
												strQuery = "UPDATE d1 SET ServerUpdate1=1 FROM StockItemMaster d1 INNER JOIN Z_Temp_StockItemMaster d2 ON d1.SIMId=d2.SIMId AND d1.BranchId=d2.BranchId;";
												strQuery = strQuery + " ;DELETE FROM Z_Temp_StockItemMaster WHERE BranchId=@BranchId";
												cmdOpen.CommandText = strQuery;
												cmdOpen.ExecuteNonQuery();
											}
											catch (Exception _ex)
											{ this.cn.write_Log("StockItemMaster", "4", "***Error Found******" + _ex.ToString() + "******Error Found***"); }
											finally
											{ cnOpen.Close(); }
										}
									}
								}
							}
						}
					}
				}
				strQuery = null;
				// Turns the StockItemMaster timer back on after a successful pass or after an
				// empty read.
				this.tmrStockItemMaster.Enabled = true;

			}
			catch (Exception _ex)
			{
				// Step code 5 marks an error outside the inner try blocks; the timer is re-enabled
				// so syncing continues.
				this.cn.write_Log("StockItemMaster", "5", "***Error Found******" + _ex.ToString() + "******Error Found***");
				this.tmrStockItemMaster.Enabled = true;
			}
		}
	}
}
