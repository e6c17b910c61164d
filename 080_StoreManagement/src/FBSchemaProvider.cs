/*
 * Brings a Firebird database in line with a Schema configuration. It works out which configured
 * schema and version the database holds and classifies it, then creates, drops, upgrades or
 * verifies the schema objects. GetSchemaDetails fills SchemaDetails from the version table, and
 * the later calls read those values back, so it has to run first. Each public method opens its own
 * connection through the shared fbBuilder and turns driver and data errors into
 * ManagementException. Configured databases are picked by checking whether their ID contains the
 * DbType or MetaEngine text. Other calls rehash user tokens, refresh folder paths and gather file
 * and message statistics.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Transactions;

using FirebirdSql.Data.FirebirdClient;

using Store.Dal.Elements;
using Store.Management;

using BradaTro.Ada.Security;
using BradaTro.Exceptions;

namespace Store.Management
{

	/// <summary>
	/// Firebird implementation of ISchemaProvider. The only instance state is the builder, so every
	/// call stands alone and carries its inputs and results through the SchemaDetails argument.
	/// </summary>
	public class FBSchemaProvider : ISchemaProvider
	{
		/// <summary>
		/// Trace category passed with every Trace.WriteLine in this class, so all provider output
		/// can be filtered under one name.
		/// </summary>
		private const string CATEGORY = "ManagementProviders";

		/// <summary>
		/// Builds every connection and command used here, and adds typed parameters to
		/// stored-procedure commands. It is created once in the constructor and shared by all
		/// methods.
		/// </summary>
		private FBSchemaBuilder fbBuilder;

		public FBSchemaProvider()
		{
			fbBuilder = new FBSchemaBuilder();
		}

		/// <summary>
		/// Runs the connection test from FBSchemaTest on the given connection string. schemaDetails
		/// is not used. Nothing is caught here, so whatever Test throws reaches the caller as it
		/// is.
		/// </summary>
		public void CheckConnection(String connectionString, SchemaDetails schemaDetails)
		{
			FBSchemaTest fbTest = new FBSchemaTest(connectionString);
			fbTest.Test();
		}

		/// <summary>
		/// Refines the SchemaType left by GetSchemaDetails, using a live read-only probe and the
		/// configured latest version. The result is written back through the ref argument. The only
		/// return path comes after bSuccess is set, so the method returns true or throws
		/// ManagementException.
		/// </summary>
		public bool GetSchemaType(String connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails)
		{
			bool bSuccess = false;
			int dbVersion = schemaDetails.DbVersion;
			string schemaGuid = schemaDetails.SchemaGuid;
			// Stays 0 when no configured database matches, so any stored version of 1 or more
			// compares as newer than the configuration.
			int schemaVersion = 0;

			try
			{
				System.Diagnostics.Trace.WriteLine("(FB) Getting Schema Type >>", CATEGORY);

				// Opens a second, separate connection and tries DDL to learn whether this database
				// can be written. The result is stored before any branch, so callers see ReadOnly
				// set even when SchemaType is left unchanged.
				schemaDetails.ReadOnly = ReadOnly(connectionString);

				// A new or corrupted database has no usable stored version to compare, so only
				// writability matters here. If it cannot be written it becomes ReadOnly, otherwise
				// its type stays as it was.
				if (schemaDetails.SchemaType == SchemaTypes.New ||
					schemaDetails.SchemaType == SchemaTypes.Corrupted)
				{
					if (schemaDetails.ReadOnly)
					{
						schemaDetails.SchemaType = SchemaTypes.ReadOnly;
					}
				}
				else
				{
					//Get Schema Version
					for (int index = 0; index < schemaConfiguration.Databases.Length; index++)
					{
						// The first configured database whose ID contains the schema GUID, the
						// DbType text or the MetaEngine text supplies the latest version. The
						// break means later matches are ignored.
						if (schemaConfiguration.Databases[index].ID.Contains(schemaDetails.SchemaGuid) ||
							schemaConfiguration.Databases[index].ID.Contains(schemaDetails.DbType.ToString()) ||
							schemaConfiguration.Databases[index].ID.Contains(schemaDetails.MetaEngine.ToString()))
						{
							schemaVersion = schemaConfiguration.Databases[index].Version;
							break;
						}
					}

					System.Diagnostics.Trace.WriteLine(string.Format("(FB) Database version [{0}], Latest schema version [{1}]"
						, dbVersion
						, schemaVersion), CATEGORY);

					if (schemaDetails.SchemaType == SchemaTypes.New)
					{
						if ((dbVersion > schemaVersion) || ((dbVersion != schemaVersion) && (schemaDetails.ReadOnly != false)))
						{
							schemaDetails.SchemaType = SchemaTypes.ReadOnly;
						}
						else if (dbVersion == schemaVersion)
						{
							if (schemaDetails.ReadOnly)
							{
								schemaDetails.SchemaType = SchemaTypes.Current;
							}
							else
							{
								schemaDetails.SchemaType = SchemaTypes.Upgradable;
							}
						}
					}
					else
					{
						// A stored version below the configured one is classed ReadOnly, for
						// example dbVersion 3 against schemaVersion 5. At or above it, the type
						// becomes Current only when the probe found the database read-only.
						// Otherwise the type from GetSchemaDetails is kept.
						if (dbVersion < schemaVersion)
						{
							schemaDetails.SchemaType = SchemaTypes.ReadOnly;
						}
						else
						{
							if (schemaDetails.ReadOnly)
							{
								schemaDetails.SchemaType = SchemaTypes.Current;
							}
							//else no need to change
						}
					}
				}

				bSuccess = true;
			}
			catch(System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Get Schema. " + ex.Message, CATEGORY);
				// Every failure, including a probe connection that cannot open, reaches callers
				// only as a QueryFailed ManagementException with the original as inner exception.
				throw new ManagementException(ManagementError.QueryFailed, ex);
			}

            System.Diagnostics.Trace.WriteLine(string.Format("(FB) Schema Type [{0}]", schemaDetails.SchemaType), CATEGORY);

			return bSuccess;
		}

		/// <summary>
		/// Looks for a version table and version row for each setting whose MessageType matches.
		/// The first setting with a readable version is copied into schemaDetails. An unreadable
		/// version marks the schema Corrupted and stops the search. When nothing is found, the
		/// first New setting for that message type fills the GUID, table and name.
		/// </summary>
		public void GetSchemaDetails(String connectionString, SchemaData[] schemaSettings, ref SchemaDetails schemaDetails)
		{
            String sqlCmd = null;
            
            object obj = null;

			// These two values are the reset state. DbVersion -1 means "no version read", and the
			// checks below rely on it to decide whether a setting matched.
			schemaDetails.SchemaType = SchemaTypes.New;
			schemaDetails.DbVersion = -1;
            int count = 0;
			
			FbConnection fbDbCnn = null;

			try
			{
				System.Diagnostics.Trace.WriteLine("(FB) Getting schema details >>", CATEGORY);
				
				//Create connection
				using (fbDbCnn = fbBuilder.CreateConnection(connectionString))
				{
					//Open connection
					fbDbCnn.Open();

					//Get schema details
					try
					{
						int i;
						for (i = 0; i < schemaSettings.Length; i++)
						{
							if (schemaDetails.MsgType == schemaSettings[i].MessageType)
							{
								// RDB$RELATIONS is Firebird's catalogue of tables and views.
								// COUNT(*) gives 0 rather than an error when the version table
								// does not exist, so a missing table just moves on to the next
								// setting.
								sqlCmd = "SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME = @NAME";

								//Get version table
								using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
								{
									fbCmd.Parameters.AddWithValue("@NAME", schemaSettings[i].VersionTable);
									obj = fbCmd.ExecuteScalar();
									// COUNT(*) comes back as a 64-bit value in dialect 3.
									// Convert.ToInt32 narrows it for the zero test.
									count = Convert.ToInt32(obj);
								}

								if(count != 0)//version table exists
								{
									// The table name is put into the SQL inside double quotes,
									// which makes it a quoted, case-sensitive identifier.
									// VersionTable must therefore match the stored name exactly.
									sqlCmd = String.Format("SELECT COUNT(*) FROM \"{0}\" WHERE ID = @ID",
										schemaSettings[i].VersionTable);

									//Get version table
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
									{
											fbCmd.Parameters.AddWithValue("@ID", schemaSettings[i].SchemaGuid);
											obj = fbCmd.ExecuteScalar();
											count = Convert.ToInt32(obj);
									}

									// A row exists for this schema GUID, so its VERSION column can
									// be read. With no row, DbVersion stays -1 and the loop goes
									// on to the next setting.
									if(count > 0)
									{
										sqlCmd = String.Format("SELECT VERSION FROM \"{0}\" WHERE ID = @ID",
											schemaSettings[i].VersionTable);

										//Get version table
										using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
										{
											fbCmd.Parameters.AddWithValue("@ID", schemaSettings[i].SchemaGuid);
											obj = fbCmd.ExecuteScalar();

											try
											{
												// Convert.ToInt32 throws on a NULL (DBNull) or
												// non-numeric VERSION value. That failure is what
												// marks the schema Corrupted below.
												schemaDetails.DbVersion = Convert.ToInt32(obj);
											}
											catch(Exception)
											{
												schemaDetails.ProductVersion = schemaSettings[i].Product;
												schemaDetails.DbVersion = -1;
												schemaDetails.SchemaGuid = schemaSettings[i].SchemaGuid;
												schemaDetails.SchemaType = SchemaTypes.Corrupted;
												schemaDetails.DleTable = schemaSettings[i].VersionTable;
												schemaDetails.SchemaName = schemaSettings[i].SchemaName;
												// This break leaves the loop over schemaSettings,
												// not just the using block. A corrupted row
												// therefore ends the search with DbVersion -1, so
												// the success branch below is skipped.
												break;
											}
										}
									}
								}

								// A version was read for this setting, so its product, GUID, type,
								// table and name become the detected schema. The break means the
								// first matching setting in array order wins.
								if (schemaDetails.DbVersion != -1)
								{
									schemaDetails.ProductVersion = schemaSettings[i].Product;
									schemaDetails.SchemaGuid = schemaSettings[i].SchemaGuid;
									schemaDetails.SchemaType = schemaSettings[i].SchemaType;
									schemaDetails.DleTable = schemaSettings[i].VersionTable;
									schemaDetails.SchemaName = schemaSettings[i].SchemaName;
									break;
								}
							}
						}
					}
					catch(Exception ex)
					{
						// Errors while probing are logged and swallowed. schemaDetails keeps
						// whatever state it had reached, which is usually New, so the fallback
						// below still runs. A failure in Open sits outside this try and goes to
						// the outer handlers.
						System.Diagnostics.Trace.WriteLine("(FB) Getting schema details >> failed " + ex.Message, CATEGORY);
					}
				}

				// No setting produced a version, so the schema is treated as new. Its identity
				// comes from the first setting that has the same message type and is itself marked
				// New. If none exists, GUID and table are left as the caller passed them.
				if (schemaDetails.SchemaType == SchemaTypes.New)
				{
					for (int i = 0; i < schemaSettings.Length; i++)
					{
						//Get schema type
						if (schemaSettings[i].MessageType == schemaDetails.MsgType && schemaSettings[i].SchemaType == SchemaTypes.New)
						{
							schemaDetails.ProductVersion = schemaSettings[i].Product;
							schemaDetails.SchemaGuid = schemaSettings[i].SchemaGuid;
							schemaDetails.DleTable = schemaSettings[i].VersionTable;
							schemaDetails.SchemaName = schemaSettings[i].SchemaName;
							break;
						}
					}
				}

				System.Diagnostics.Trace.WriteLine("(FB) Getting schema details >> successful", CATEGORY);
			}
			catch (FbException ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Getting Schema Details. Error execute: " + ex.Message, CATEGORY);
				// Only FbException and DataException are wrapped here. Any other exception type
				// escaping the outer block reaches the caller unwrapped.
				throw new ManagementException(ManagementError.QueryFailed, ex);
			}
			catch (DataException ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Getting Schema Details. Error execute: " + ex.Message, CATEGORY);
				throw new ManagementException(ManagementError.QueryFailed, ex);
			}
		}

		/// <summary>
		/// Tests whether the database accepts DDL by creating a scratch table inside a transaction
		/// and then rolling it back. Any FbException from the CREATE, whatever its cause, leaves
		/// the result true. Other exception types, such as an open failure that is not an
		/// FbException, propagate to the caller.
		/// </summary>
		public bool ReadOnly(String connectionString)
		{
			bool bReadOnly = true;
			// Suppress keeps this probe out of any ambient System.Transactions transaction. The
			// CREATE and its rollback therefore cannot enlist in, or be committed by, an outer
			// scope.
			using (new TransactionScope(TransactionScopeOption.Suppress))
			{
				using (FbConnection fbDbCnn = fbBuilder.CreateConnection(connectionString))
				{
					fbDbCnn.Open();
					using (FbTransaction fbDbTrans = fbDbCnn.BeginTransaction())
					{
						try
						{
							string sqlCmd = String.Format("CREATE TABLE TEST (I INT)");
							using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
							{
								fbCmd.Transaction = fbDbTrans;
								fbCmd.ExecuteNonQuery();
							}

							// Reached only if the CREATE succeeded, so the database is writable.
							bReadOnly = false;
						}
						catch (FbException){}

						// Rolls back whether or not the CREATE worked, so the TEST table is never
						// kept and the probe leaves the database as it found it.
						fbDbTrans.Rollback();
					}
				}
			}
            System.Diagnostics.Trace.WriteLine(string.Format("(FB) ReadOnly [{0}]", bReadOnly), CATEGORY);
			return bReadOnly;
		}

		/// <summary>
		/// Runs the configured DDL for every matching configured database inside one transaction,
		/// then commits and writes the version row in a second transaction. The version row uses
		/// the GUID and table from schemaDetails. A new database GUID is returned through
		/// schemaDetails.DbGuid. The method returns true or throws.
		/// </summary>
		public bool CreateSchema(String connectionString, Schema schemaConfiguration, 
            ref SchemaDetails schemaDetails)
		{
            String sqlCmd = null;
			bool bCreated = false;

            // Both values must already be set, normally by GetSchemaDetails. The version row is
            // keyed on schemaGuid and written to the table named by dleTable.
            string schemaGuid = schemaDetails.SchemaGuid;
            string dleTable = schemaDetails.DleTable;

            // Takes the Version of the matching configured database. If several match, the last
            // one in array order is what gets written.
            int dbVersion = 0;
            // Records that the DDL transaction has been committed. After that point the catch
            // blocks must not call Rollback on it, and a failed version insert leaves the created
            // objects in place without a version row.
            bool ddlCommitted = false;

			System.Diagnostics.Trace.WriteLine("(FB) CreateSchema()", CATEGORY);

			//Create connection
			using (FbConnection fbDbCnn = fbBuilder.CreateConnection(connectionString))
			{
				// Open sits outside the try below, so a connection failure here propagates
				// unwrapped rather than as ManagementException.
				fbDbCnn.Open();
                using (FbTransaction fbDbTrans = fbDbCnn.BeginTransaction())
                {
					try
					{
						for (int j = 0; j < schemaConfiguration.Databases.Length; j++)
						{
							if (schemaConfiguration.Databases[j].ID.Contains(schemaDetails.DbType.ToString()) ||
							    schemaConfiguration.Databases[j].ID.Contains(schemaDetails.MetaEngine.ToString()))
							{
								// Object kinds run in a fixed order: functions, generators,
								// tables, then foreign keys and triggers that refer to tables,
								// then stored procedures last. An object that references another
								// is therefore created after the thing it uses.
								dbVersion = schemaConfiguration.Databases[j].Version;

								//Functions
								System.Diagnostics.Trace.WriteLine(string.Format("(FB) Create [{0}] Functions >>"
									, schemaConfiguration.Databases[j].Functions.Length), CATEGORY);
								
								for (int k = 0; k < schemaConfiguration.Databases[j].Functions.Length; k++)
								{
									sqlCmd = schemaConfiguration.Databases[j].Functions[k].SQL.Data;
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                    {
                                        fbCmd.Transaction = fbDbTrans;
										fbCmd.ExecuteNonQuery();
									}
									
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Function [{0}] >> Created"
										, schemaConfiguration.Databases[j].Functions[k].Name), CATEGORY);
								}

								//Generators
								System.Diagnostics.Trace.WriteLine(string.Format("(FB) Create [{0}] Generators >>"
									, schemaConfiguration.Databases[j].Generators.Length), CATEGORY);
								for (int k = 0; k < schemaConfiguration.Databases[j].Generators.Length; k++)
								{
									// Steps run in array order. Their Number is only written to
									// the trace, not used to sort them.
									for (int w = 0; w < schemaConfiguration.Databases[j].Generators[k].Steps.Length; w++)
									{
										sqlCmd = schemaConfiguration.Databases[j].Generators[k].Steps[w].SQL.Data;
										using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                        {
                                            fbCmd.Transaction = fbDbTrans;
											fbCmd.ExecuteNonQuery();
										}
										
										System.Diagnostics.Trace.WriteLine(String.Format("(FB) Generator [{0}] >> Step [{1}] Completed"
											, schemaConfiguration.Databases[j].Generators[k].Name
											, schemaConfiguration.Databases[j].Generators[k].Steps[w].Number), CATEGORY);
									}
									
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Generator [{0}] >> Created"
										, schemaConfiguration.Databases[j].Generators[k].Name), CATEGORY);
								}

								//Tables
								System.Diagnostics.Trace.WriteLine(string.Format("(FB) Create [{0}] Tables >>"
									, schemaConfiguration.Databases[j].Tables.Length), CATEGORY);
								for (int k = 0; k < schemaConfiguration.Databases[j].Tables.Length; k++)
								{
									for (int w = 0; w < schemaConfiguration.Databases[j].Tables[k].Steps.Length; w++)
									{
										// Each step's SQL text runs as it is under the DDL
										// transaction. Any failing step throws and rolls back
										// every object created so far in this call.
										sqlCmd = schemaConfiguration.Databases[j].Tables[k].Steps[w].SQL.Data;
										using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                        {
                                            fbCmd.Transaction = fbDbTrans;
											fbCmd.ExecuteNonQuery();
										}
										
										System.Diagnostics.Trace.WriteLine(String.Format("(FB) Table [{0}] >> Step [{1}] Completed"
											, schemaConfiguration.Databases[j].Tables[k].Name
											, schemaConfiguration.Databases[j].Tables[k].Steps[w].Number), CATEGORY);
									}
									
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Table [{0}] >> Created"
										, schemaConfiguration.Databases[j].Tables[k].Name), CATEGORY);
								}

								//Foreign Key
								System.Diagnostics.Trace.WriteLine(string.Format("(FB) Create [{0}] Foreign Keys >>"
									, schemaConfiguration.Databases[j].Foreign_Keys.Length), CATEGORY);
								for (int k = 0; k < schemaConfiguration.Databases[j].Foreign_Keys.Length; k++)
								{
									sqlCmd = schemaConfiguration.Databases[j].Foreign_Keys[k].SQL.Data;
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                    {
                                        fbCmd.Transaction = fbDbTrans;
										fbCmd.ExecuteNonQuery();
									}
									
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Foreign Key [{0}] on Table [{1}] >> Created"
                                        , schemaConfiguration.Databases[j].Foreign_Keys[k].Name
                                        , schemaConfiguration.Databases[j].Foreign_Keys[k].Table), CATEGORY);
								}

								//Triggers
								System.Diagnostics.Trace.WriteLine(string.Format("(FB) Create [{0}] Triggers >>"
									, schemaConfiguration.Databases[j].Triggers.Length), CATEGORY);
								for (int k = 0; k < schemaConfiguration.Databases[j].Triggers.Length; k++)
								{
									sqlCmd = schemaConfiguration.Databases[j].Triggers[k].SQL.Data;
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                    {
                                        fbCmd.Transaction = fbDbTrans;
										fbCmd.ExecuteNonQuery();
									}
									
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Trigger [{0}] >> Created"
										, schemaConfiguration.Databases[j].Triggers[k].Name), CATEGORY);
								}

								//Stored Procs
								System.Diagnostics.Trace.WriteLine(string.Format("(FB) Create [{0}] Stored Procedures >>"
									, schemaConfiguration.Databases[j].StoredProcs.Length), CATEGORY);
								for (int k = 0; k < schemaConfiguration.Databases[j].StoredProcs.Length; k++)
								{
									sqlCmd = schemaConfiguration.Databases[j].StoredProcs[k].SQL.Data;
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                    {
                                        fbCmd.Transaction = fbDbTrans;
										fbCmd.ExecuteNonQuery();
									}
									
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Stored Procedure [{0}] >> Created"
										, schemaConfiguration.Databases[j].StoredProcs[k].Name), CATEGORY);
								}
							}
						}

						// The DDL is committed before the version row is written: Firebird cannot write
						// rows into a table created by the same, uncommitted transaction. The version
						// row therefore goes in a transaction of its own.
						fbDbTrans.Commit();
						ddlCommitted = true;

						//Insert version for this schema guid
						System.Guid guid = System.Guid.NewGuid();	//generate new guid for database
						string dbGuid = guid.ToString();

                        //Version Table record
                        sqlCmd = "INSERT INTO \"{0}\" VALUES (@ID, @VERSION, @GUID)";
						// The INSERT has no column list, so it depends on the version table's
						// columns being ID, VERSION and GUID in that order. VERSION is bound as a
						// string.
						sqlCmd = String.Format(sqlCmd, dleTable);

						// A new transaction on the same connection, opened only after the DDL
						// commit, so the version table written here already exists in committed
						// form.
						using (FbTransaction versionTrans = fbDbCnn.BeginTransaction())
						using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
					    {
						    fbCmd.Transaction = versionTrans;
						    fbCmd.Parameters.AddWithValue("@ID", schemaGuid);
						    fbCmd.Parameters.AddWithValue("@VERSION", dbVersion.ToString());
						    fbCmd.Parameters.AddWithValue("@GUID", dbGuid);
						    fbCmd.ExecuteNonQuery();
						    versionTrans.Commit();
					    }
						
						// Logged only after versionTrans has committed, so the trace never reports
						// a version row that was rolled back.
						System.Diagnostics.Trace.WriteLine(String.Format("(FB) Version table updated with latest schema details >> id [{0}], version [{1}], guid [{2}]", schemaGuid, dbVersion, dbGuid), CATEGORY);

						schemaDetails.DbGuid = dbGuid;
						bCreated = true;
						
						System.Diagnostics.Trace.WriteLine("(FB) CreateSchema successful", CATEGORY);
					}
					catch (FbException ex)
					{
                        if (!ddlCommitted) fbDbTrans.Rollback();
					    System.Diagnostics.Trace.WriteLine("Error: (FB) CreateSchema. RollingBack " + ex.Message, CATEGORY);
					    throw new ManagementException(ManagementError.QueryFailed, ex);
					}
					catch (DataException ex)
					{
                        if (!ddlCommitted) fbDbTrans.Rollback();
					    System.Diagnostics.Trace.WriteLine("Error: (FB) CreateSchema. RollingBack " + ex.Message, CATEGORY);
					    throw new ManagementException(ManagementError.QueryFailed, ex);
					}
					catch (System.Exception ex)
					{
                        if (!ddlCommitted) fbDbTrans.Rollback();
					    System.Diagnostics.Trace.WriteLine("Error: (FB) CreateSchema. RollingBack " + ex.Message, CATEGORY);
					    throw new ManagementException(ManagementError.QueryFailed, ex);
					}
				}
			}

			return bCreated;
		}

		/// <summary>
		/// Drops the configured objects of each matching configured database in one transaction.
		/// The order is triggers, foreign keys, stored procedures, functions, tables, generators.
		/// Each object is looked up in a Firebird system table first and dropped only if found, so
		/// missing objects are skipped. Any failure rolls back every drop.
		/// </summary>
		public bool DeleteSchema(String connectionString, Schema schemaConfiguration, SchemaDetails schemaDetails)
		{
            String sqlCmd = null;
			String schemaGuid = schemaDetails.SchemaGuid;
			bool bDeleted = false;
			object obj = null;

			System.Diagnostics.Trace.WriteLine("(FB) DeleteSchema()", CATEGORY);
			//Create connection
			using (FbConnection fbDbCnn = fbBuilder.CreateConnection(connectionString))
			{
				fbDbCnn.Open();
				using (FbTransaction fbDbTrans = fbDbCnn.BeginTransaction())
				{
					try
					{
						for (int j = 0; j < schemaConfiguration.Databases.Length; j++)
						{
							if (schemaConfiguration.Databases[j].ID.Contains(schemaDetails.DbType.ToString()) ||
							    schemaConfiguration.Databases[j].ID.Contains(schemaDetails.MetaEngine.ToString()))
							{
								System.Diagnostics.Trace.WriteLine("(FB) Delete Triggers >>", CATEGORY);
								obj = null;
								for (int k = 0; k < schemaConfiguration.Databases[j].Triggers.Length; k++)
								{
									// ExecuteScalar returns the first column of the first row, or
									// null when no row matches. A non-null obj is therefore the
									// test for "trigger exists".
									sqlCmd = "SELECT * FROM RDB$TRIGGERS WHERE RDB$TRIGGER_NAME = @NAME";

									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                    {
                                        fbCmd.Transaction = fbDbTrans;
										fbCmd.Parameters.AddWithValue("@NAME", schemaConfiguration.Databases[j].Triggers[k].Name);
										obj = fbCmd.ExecuteScalar();
									}

									// Triggers go first because they are attached to tables that
									// are dropped later in this method.
									if(obj != null)
									{
										sqlCmd = String.Format("DROP TRIGGER \"{0}\"", schemaConfiguration.Databases[j].Triggers[k].Name);
										using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
										{
											fbCmd.Transaction = fbDbTrans;
											fbCmd.ExecuteNonQuery();
										}
									}
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Trigger [{0}] >> Deleted [{1}]"
										, schemaConfiguration.Databases[j].Triggers[k].Name
										, (obj != null ? "OK" : "NotFound")), CATEGORY);
								}

								System.Diagnostics.Trace.WriteLine("(FB) Delete Foreign Keys >>", CATEGORY);
								obj = null;
								for (int k = 0; k < schemaConfiguration.Databases[j].Foreign_Keys.Length; k++)
								{
									// Foreign keys are found by type, table and constraint name
									// together. They are dropped before any table so that no table
									// is still referenced by another when it is dropped.
									sqlCmd = "SELECT * FROM RDB$RELATION_CONSTRAINTS WHERE RDB$CONSTRAINT_TYPE = 'FOREIGN KEY' AND RDB$RELATION_NAME = @TABLE AND RDB$CONSTRAINT_NAME = @NAME";
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
									{
										fbCmd.Transaction = fbDbTrans;
										fbCmd.Parameters.AddWithValue("@TABLE", schemaConfiguration.Databases[j].Foreign_Keys[k].Table);
										fbCmd.Parameters.AddWithValue("@NAME", schemaConfiguration.Databases[j].Foreign_Keys[k].Name);
										obj = fbCmd.ExecuteScalar();

										if (obj != null)
										{
											sqlCmd = String.Format("ALTER TABLE \"{0}\" DROP CONSTRAINT \"{1}\"",
												schemaConfiguration.Databases[j].Foreign_Keys[k].Table, schemaConfiguration.Databases[j].Foreign_Keys[k].Name);
											using (FbCommand fbCmd2 = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
											{
												fbCmd2.Transaction = fbDbTrans;
												fbCmd2.ExecuteNonQuery();
											}
										}
									}
									
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Foreign key [{0}] on table [{1}] >> Deleted [{2}]"
										, schemaConfiguration.Databases[j].Foreign_Keys[k].Name
										, schemaConfiguration.Databases[j].Foreign_Keys[k].Table
										, (obj != null ? "OK" : "NotFound")), CATEGORY);
								}

								System.Diagnostics.Trace.WriteLine("(FB) Delete Stored Procedures >>", CATEGORY);
								obj = null;
								// Procedures are dropped from the last configured to the first. A
								// procedure that calls one defined earlier in the list is
								// therefore gone before the one it depends on.
								for (int k = (schemaConfiguration.Databases[j].StoredProcs.Length - 1); k >= 0; k--)
								{
									sqlCmd = "SELECT * FROM RDB$PROCEDURES WHERE RDB$PROCEDURE_NAME = @NAME";
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
									{
										fbCmd.Transaction = fbDbTrans;
										fbCmd.Parameters.AddWithValue("@NAME", schemaConfiguration.Databases[j].StoredProcs[k].Name);
										obj = fbCmd.ExecuteScalar();
									}

									if (obj != null)
									{
										sqlCmd = String.Format("DROP PROCEDURE \"{0}\"", schemaConfiguration.Databases[j].StoredProcs[k].Name);
										using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
										{
											fbCmd.Transaction = fbDbTrans;
											fbCmd.ExecuteNonQuery();
										}
									}
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Procedure [{0}] >> Deleted [{1}]"
										, schemaConfiguration.Databases[j].StoredProcs[k].Name
										, (obj != null ? "OK" : "NotFound")), CATEGORY);
								}

								System.Diagnostics.Trace.WriteLine("(FB) Delete Functions >>", CATEGORY);
								obj = null;
								for (int k = 0; k < schemaConfiguration.Databases[j].Functions.Length; k++)
								{
									sqlCmd = "SELECT * FROM RDB$FUNCTIONS WHERE RDB$FUNCTION_NAME = @NAME";
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                    {
                                        fbCmd.Transaction = fbDbTrans;
										fbCmd.Parameters.AddWithValue("@NAME", schemaConfiguration.Databases[j].Functions[k].Name);
										obj = fbCmd.ExecuteScalar();
									}

									if (obj != null)
									{
										// External functions are removed with DROP EXTERNAL
										// FUNCTION. The trace below is written only for functions
										// that existed.
										sqlCmd = String.Format("DROP EXTERNAL FUNCTION \"{0}\"", schemaConfiguration.Databases[j].Functions[k].Name);
										using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                        {
                                            fbCmd.Transaction = fbDbTrans;
											fbCmd.ExecuteScalar();
										}

										System.Diagnostics.Trace.WriteLine(String.Format("(FB) Function [{0}] >> Deleted [{1}]"
											, schemaConfiguration.Databases[j].Functions[k].Name
											, (obj != null ? "OK" : "NotFound")), CATEGORY);
									}
								}

								System.Diagnostics.Trace.WriteLine("(FB) Delete Tables >>", CATEGORY);
								obj = null;
								for (int k = 0; k < schemaConfiguration.Databases[j].Tables.Length; k++)
								{
									sqlCmd = "SELECT * FROM RDB$RELATIONS WHERE RDB$RELATION_NAME = @NAME";
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                    {
                                        fbCmd.Transaction = fbDbTrans;
										fbCmd.Parameters.AddWithValue("@NAME", schemaConfiguration.Databases[j].Tables[k].Name);
										obj = fbCmd.ExecuteScalar();
									}

									if (obj != null)
									{
										// Tables are dropped after triggers, foreign keys and
										// procedures, so nothing still depends on them.
										sqlCmd = String.Format("DROP TABLE \"{0}\"", schemaConfiguration.Databases[j].Tables[k].Name);

										using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                        {
                                            fbCmd.Transaction = fbDbTrans;
											fbCmd.ExecuteNonQuery();
										}
									}
									
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Table [{0}] >> Deleted [{1}]"
										, schemaConfiguration.Databases[j].Tables[k].Name
										, (obj != null ? "OK" : "NotFound")), CATEGORY);
								}

								System.Diagnostics.Trace.WriteLine("(FB) Delete Generators >>", CATEGORY);
								obj = null;
								for (int k = 0; k < schemaConfiguration.Databases[j].Generators.Length; k++)
								{
									sqlCmd = "SELECT * FROM RDB$GENERATORS WHERE RDB$GENERATOR_NAME = @NAME";
									using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                    {
                                        fbCmd.Transaction = fbDbTrans;
										fbCmd.Parameters.AddWithValue("@NAME", schemaConfiguration.Databases[j].Generators[k].Name);
										obj = fbCmd.ExecuteScalar();
									}

									if (obj != null)
									{
										// Generators go last, after the tables and triggers that
										// may use them.
										sqlCmd = String.Format("DROP GENERATOR \"{0}\"", schemaConfiguration.Databases[j].Generators[k].Name);

										using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                        {
                                            fbCmd.Transaction = fbDbTrans;
											fbCmd.ExecuteNonQuery();
										}
									}
									
									System.Diagnostics.Trace.WriteLine(String.Format("(FB) Generator [{0}] >> Deleted [{1}]"
										, schemaConfiguration.Databases[j].Generators[k].Name
										, (obj != null ? "OK" : "NotFound")), CATEGORY);
								}
							}
						}
						
						// A single commit makes all drops take effect together. Until then, any
						// error returns the database to its state before the call.
						fbDbTrans.Commit();
						bDeleted = true;
						
						System.Diagnostics.Trace.WriteLine("(FB) DeleteSchema successful", CATEGORY);
					}
					catch (FbException ex)
					{
						fbDbTrans.Rollback();
						System.Diagnostics.Trace.WriteLine("Error: (FB) DeleteSchema. Rolling back " + ex.Message, CATEGORY);
						throw new ManagementException(ManagementError.QueryFailed, ex);
					}
					catch (DataException ex)
					{
						fbDbTrans.Rollback();
						System.Diagnostics.Trace.WriteLine("Error: (FB) DeleteSchema. Rolling back " + ex.Message, CATEGORY);
						throw new ManagementException(ManagementError.QueryFailed, ex);
					}
				}
			}

			return bDeleted;
		}

		/// <summary>
		/// Applies every configured upgrade whose Version is greater than schemaDetails.DbVersion,
		/// in configuration array order. It runs each upgrade's steps and then writes that version
		/// into the version table, all in one transaction. With DbVersion 3 and upgrades 3, 4 and
		/// 5, only 4 and 5 run and the stored version ends at 5.
		/// </summary>
		public bool UpgradeSchema(String connectionString, Schema schemaConfiguration, SchemaDetails schemaDetails)
		{
            String sqlCmd = null;
			bool bUpgraded = false;

			int dbVersion = schemaDetails.DbVersion;
			String schemaGuid = schemaDetails.SchemaGuid;
            String dleTable = schemaDetails.DleTable;

			System.Diagnostics.Trace.WriteLine("(FB) UpgradeSchema()", CATEGORY);
			
			using (FbConnection fbDbCnn = fbBuilder.CreateConnection(connectionString))
			{
				fbDbCnn.Open();
				using (FbTransaction fbDbTrans = fbDbCnn.BeginTransaction())
				{
					try
					{
						for (int j = 0; j < schemaConfiguration.Databases.Length; j++)
						{
							if (schemaConfiguration.Databases[j].ID.Contains(schemaDetails.DbType.ToString()) ||
							    schemaConfiguration.Databases[j].ID.Contains(schemaDetails.MetaEngine.ToString()))
							{
								//Upgrades
								for (int k = 0; k < schemaConfiguration.Databases[j].Upgrades.Length; k++)
								{
									// The test compares against the starting DbVersion, not the
									// last applied version. The order of application therefore
									// comes only from the order of the Upgrades array.
									if (schemaConfiguration.Databases[j].Upgrades[k].Version > dbVersion)
									{
										System.Diagnostics.Trace.WriteLine(string.Format("(FB) Upgrading to version [{0}]. Number of steps to execute [{1}] >>"
											, schemaConfiguration.Databases[j].Upgrades[k].Version
											, schemaConfiguration.Databases[j].Upgrades[k].Steps.Length), CATEGORY);
										
										for (int w = 0; w < schemaConfiguration.Databases[j].Upgrades[k].Steps.Length; w++)
										{
											sqlCmd = schemaConfiguration.Databases[j].Upgrades[k].Steps[w].SQL.Data;
											using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                            {
                                                fbCmd.Transaction = fbDbTrans;
												fbCmd.ExecuteNonQuery();
											}
											
											System.Diagnostics.Trace.WriteLine(String.Format("(FB) Step [{0}] Completed"
												, schemaConfiguration.Databases[j].Upgrades[k].Steps[w].Number), CATEGORY);
										}
										
										System.Diagnostics.Trace.WriteLine(String.Format("(FB) Upgrade to version [{0}] >> Completed"
											, schemaConfiguration.Databases[j].Upgrades[k].Version), CATEGORY);

										//Version Table record
                                        sqlCmd = String.Format("UPDATE \"{0}\" SET VERSION = {1} WHERE ID = @ID ",
											dleTable, schemaConfiguration.Databases[j].Upgrades[k].Version);

										// The version number is written into the SQL as an integer
										// literal while ID is bound as a parameter. Updating after
										// each upgrade keeps the row in step with the last applied
										// upgrade inside the same transaction.
										using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                                        {
                                            fbCmd.Transaction = fbDbTrans;
											fbCmd.Parameters.AddWithValue("@ID", schemaGuid);
											fbCmd.ExecuteNonQuery();
										}
										
										System.Diagnostics.Trace.WriteLine(String.Format("(FB) Version table updated with schema details >> guid [{0}], version [{1}]",
											schemaGuid, schemaConfiguration.Databases[j].Upgrades[k].Version), CATEGORY);
									}
								}
							}
						}
						
						// Only this commit makes any upgrade visible. A failure in any step of any
						// version rolls back all steps and version updates from this call.
						fbDbTrans.Commit();
						bUpgraded = true;

						System.Diagnostics.Trace.WriteLine("(FB) Upgrade Schema successful", CATEGORY);
					}
					catch (FbException ex)
					{
						fbDbTrans.Rollback();
						System.Diagnostics.Trace.WriteLine("Error: (FB) UpgradeSchema. Rolling back " + ex.Message, CATEGORY);
						throw new ManagementException(ManagementError.QueryFailed, ex);
					}
					catch (DataException ex)
					{
						fbDbTrans.Rollback();
						System.Diagnostics.Trace.WriteLine("Error: (FB) UpgradeSchema. Rolling back " + ex.Message, CATEGORY);
						throw new ManagementException(ManagementError.QueryFailed, ex);
					}
					catch (Exception ex)
					{
						fbDbTrans.Rollback();
						System.Diagnostics.Trace.WriteLine("Error: (FB) UpgradeSchema. Rolling back " + ex.Message, CATEGORY);
						throw new ManagementException(ManagementError.QueryFailed, ex);
					}
				}
			}

			return bUpgraded;
		}

		/// <summary>
		/// Checks that every configured column exists with its type, then every stored procedure,
		/// function, generator and trigger, stopping at the first one missing. On success it reads
		/// the database GUID from the version table, or creates and stores one. It then fills
		/// FirstMsgID, plus LastMsgID and TotalMessages when checkFS is true.
		/// </summary>
		public bool VerifySchema(String connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails, bool checkFS)
		{
			bool bVerified = true;
            DataRow[] rows = null;
			DataTable schema = null;
			// Reused for each object kind. It holds TableDetails entries for columns and plain
			// names for the other kinds, and is cleared before each new kind.
			ArrayList collection = new ArrayList();
			TableDetails routine = null;
			int totalTableFound = 0;
			string filter = String.Empty;

			//for database guid
			string schemaGuid = schemaDetails.SchemaGuid;
			string sqlCmd = String.Empty;
			string guid = String.Empty;

			FbConnection fbDbCnn = null;

			try
			{
				System.Diagnostics.Trace.WriteLine("(FB) Verify schema >> ", CATEGORY);

				//Create connection
				using (fbDbCnn = fbBuilder.CreateConnection(connectionString))
				{
					//Open connection
					fbDbCnn.Open();

					//Tables
					System.Diagnostics.Trace.WriteLine("(FB) Getting list of supported tables ", CATEGORY);
					for (int j = 0; j < schemaConfiguration.Databases.Length; j++)
					{
						if (schemaConfiguration.Databases[j].ID.Contains(schemaDetails.DbType.ToString()) ||
							schemaConfiguration.Databases[j].ID.Contains(schemaDetails.MetaEngine.ToString()))
						{
							//get number of tables
							for (int k = 0; k < schemaConfiguration.Databases[j].Tables.Length; k++)
							{
								// Set on every pass to the table count. It feeds only the trace
								// below and is never used to decide anything.
								totalTableFound = schemaConfiguration.Databases[j].Tables.Length;
								
								//generate list of columns
								for (int w = 0; w < schemaConfiguration.Databases[j].Tables[k].Rows.Length; w++)
								{
									routine = new TableDetails(schemaConfiguration.Databases[j].Tables[k].Name
											, schemaConfiguration.Databases[j].Tables[k].Rows[w].Name
											, schemaConfiguration.Databases[j].Tables[k].Rows[w].Type);

									collection.Add(routine);
								}
							}

							// Unlike create, delete and upgrade, verification reads only the first
							// matching configured database.
							break;
						}
					}

					System.Diagnostics.Trace.WriteLine(String.Format("(FB) Checking which tables exist. [{0}] found in xml file", totalTableFound), CATEGORY);
					// Loads column metadata for the whole database into one DataTable. Each
					// configured column is then checked in memory with DataTable.Select rather
					// than with a query of its own.
					schema = fbDbCnn.GetSchema("Columns");
					
					// The loop stops at the first missing column because bVerified is part of the
					// condition, and every later object kind is then skipped as well.
					for (int k = 0; ((k < collection.Count) && (bVerified != false)); k++)
					{
						// The filter uses DataTable.Select expression syntax. A match needs the
						// column name, the data type as the driver reports it, and the table name
						// all to be equal.
						filter = String.Format("COLUMN_NAME = '{0}' AND COLUMN_DATA_TYPE = '{1}' AND TABLE_NAME = '{2}'"
							, ((TableDetails)collection[k]).Column
							, ((TableDetails)collection[k]).Type
							, ((TableDetails)collection[k]).Name);
							
						rows = schema.Select(filter);

						// Collection entries are grouped by table because columns were added table
						// by table. A change of name therefore marks the end of the previous
						// table, which is logged as found.
						if (k > 0 && ((TableDetails)collection[k]).Name.CompareTo(((TableDetails)collection[k-1]).Name) != 0)
						{
							System.Diagnostics.Trace.WriteLine(String.Format("(FB) Table [{0}] >> Found [{1}]", ((TableDetails)collection[k-1]).Name, bVerified), CATEGORY);
						}

						if (rows.Length <= 0)
						{
							bVerified = false;
							System.Diagnostics.Trace.WriteLine(String.Format("(FB) Table [{0}] >> Found [{1}]", ((TableDetails)collection[k]).Name, bVerified), CATEGORY);
						}

						// The final table has no next entry to trigger the log above, so it is
						// logged here when all columns were found.
						if (k == (collection.Count - 1))
						{
							if(bVerified)
								System.Diagnostics.Trace.WriteLine(String.Format("(FB) Table [{0}] >> Found [{1}]", ((TableDetails)collection[k]).Name, bVerified), CATEGORY);
						}
					}
					
					//Stored Procedures
					if (bVerified)
					{
						System.Diagnostics.Trace.WriteLine("(FB) Getting list of stored procedures ", CATEGORY);
						collection.Clear();
						filter = String.Empty;

						for (int j = 0; j < schemaConfiguration.Databases.Length; j++)
						{
							if (schemaConfiguration.Databases[j].ID.Contains(schemaDetails.DbType.ToString()) ||
								schemaConfiguration.Databases[j].ID.Contains(schemaDetails.MetaEngine.ToString()))
							{
								for (int k = 0; k < schemaConfiguration.Databases[j].StoredProcs.Length; k++)
								{
									collection.Add(schemaConfiguration.Databases[j].StoredProcs[k].Name);
								}

								break;
							}
						}

						System.Diagnostics.Trace.WriteLine(String.Format("(FB) Checking which stored procedures exist. [{0}] found in xml file", collection.Count), CATEGORY);
						// The procedure names from the configuration are matched against
						// PROCEDURE_NAME in the driver's Procedures metadata collection.
						schema = fbDbCnn.GetSchema("Procedures");
						
						for (int k = 0; ((k < collection.Count) && (bVerified != false)); k++)
						{
							filter = String.Format("PROCEDURE_NAME = '{0}'", collection[k]);
							rows = schema.Select(filter);

							if (rows.Length <= 0)
							{
								bVerified = false;
							}
						System.Diagnostics.Trace.WriteLine(String.Format("(FB) Stored Procedure [{0}] >> Found [{1}]", collection[k], bVerified), CATEGORY);
						}
					}
					
					//Functions
					if (bVerified)
					{
						System.Diagnostics.Trace.WriteLine("(FB) Getting list of Functions ", CATEGORY);
						filter = String.Empty;
						collection.Clear();

						for (int j = 0; j < schemaConfiguration.Databases.Length; j++)
						{
							if (schemaConfiguration.Databases[j].ID.Contains(schemaDetails.DbType.ToString()) ||
								schemaConfiguration.Databases[j].ID.Contains(schemaDetails.MetaEngine.ToString()))
							{
								for (int k = 0; k < schemaConfiguration.Databases[j].Functions.Length; k++)
								{
									collection.Add(schemaConfiguration.Databases[j].Functions[k].Name);
								}

								break;
							}
						}

						System.Diagnostics.Trace.WriteLine(String.Format("(FB) Checking which Functions exist. [{0}] found in xml file", collection.Count), CATEGORY);
						schema = fbDbCnn.GetSchema("Functions");
						for (int k = 0; ((k < collection.Count) && (bVerified != false)); k++)
						{
							filter = String.Format("FUNCTION_NAME = '{0}'", collection[k]);
							rows = schema.Select(filter);

							if (rows.Length <= 0)
							{
								bVerified = false;
							}
							System.Diagnostics.Trace.WriteLine(String.Format("(FB) Function [{0}] >> Found [{1}]", collection[k], bVerified), CATEGORY);
						}
					}

					//Generators
					if (bVerified)
					{
						System.Diagnostics.Trace.WriteLine("(FB) Getting list of Generators ", CATEGORY);
						filter = String.Empty;
						collection.Clear();

						for (int j = 0; j < schemaConfiguration.Databases.Length; j++)
						{
							if (schemaConfiguration.Databases[j].ID.Contains(schemaDetails.DbType.ToString()) ||
								schemaConfiguration.Databases[j].ID.Contains(schemaDetails.MetaEngine.ToString()))
							{
								for (int k = 0; k < schemaConfiguration.Databases[j].Generators.Length; k++)
								{
									collection.Add(schemaConfiguration.Databases[j].Generators[k].Name);
								}
								break;
							}
						}

						System.Diagnostics.Trace.WriteLine(String.Format("(FB) Checking which Generators exist. [{0}] found in xml file", collection.Count), CATEGORY);
						schema = fbDbCnn.GetSchema("Generators");
						for (int k = 0; ((k < collection.Count) && (bVerified != false)); k++)
						{
							filter = String.Format("GENERATOR_NAME = '{0}'", collection[k]);
							rows = schema.Select(filter);

							if (rows.Length <= 0)
							{
								bVerified = false;
							}
							
							System.Diagnostics.Trace.WriteLine(String.Format("(FB) Generator [{0}] >> Found [{1}]", collection[k], bVerified), CATEGORY);
						}
					}

					//Triggers
					if (bVerified)
					{
						System.Diagnostics.Trace.WriteLine("(FB) Getting list of Triggers ", CATEGORY);
						filter = String.Empty;
						collection.Clear();

						for (int j = 0; j < schemaConfiguration.Databases.Length; j++)
						{
							if (schemaConfiguration.Databases[j].ID.Contains(schemaDetails.DbType.ToString()) ||
								schemaConfiguration.Databases[j].ID.Contains(schemaDetails.MetaEngine.ToString()))
							{
								for (int k = 0; k < schemaConfiguration.Databases[j].Triggers.Length; k++)
								{
									collection.Add(schemaConfiguration.Databases[j].Triggers[k].Name);
								}

								break;
							}
						}

						System.Diagnostics.Trace.WriteLine(String.Format("(FB) Checking which Triggers exist. [{0}] found in xml file", collection.Count), CATEGORY);
						schema = fbDbCnn.GetSchema("Triggers");
						for (int k = 0; ((k < collection.Count) && (bVerified != false)); k++)
						{
							filter = String.Format("TRIGGER_NAME = '{0}'", collection[k]);
							rows = schema.Select(filter);

							if (rows.Length <= 0)
							{
								bVerified = false;
							}
							System.Diagnostics.Trace.WriteLine(String.Format("(FB) Trigger [{0}] >> Found [{1}]",collection[k], bVerified), CATEGORY);
						}
					}
					
					if (bVerified)
					{
						System.Diagnostics.Trace.WriteLine("(FB) Getting database Guid >>", CATEGORY);
						
						// An empty GUID is treated the same as none. Convert.ToString of a null
						// scalar gives an empty string, so a missing row also ends up in the
						// generation branch.
						sqlCmd = String.Format("SELECT GUID FROM \"{0}\" WHERE GUID != '' AND ID = @ID",
							schemaDetails.DleTable);
						using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
						{
							fbCmd.Parameters.AddWithValue("@ID", schemaDetails.SchemaGuid);
							guid = Convert.ToString(fbCmd.ExecuteScalar());
						}

						// When no GUID is stored, a new one is generated and written to this
						// schema's row, so later calls report the same database GUID.
						if (guid.CompareTo(string.Empty) == 0)
						{
							guid = System.Guid.NewGuid().ToString();
							sqlCmd = String.Format("UPDATE \"{0}\" SET GUID = @GUID WHERE ID = @ID",
								schemaDetails.DleTable);
							using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
							{
								fbCmd.Parameters.AddWithValue("@GUID", guid);
								fbCmd.Parameters.AddWithValue("@ID", schemaDetails.SchemaGuid);
								fbCmd.ExecuteNonQuery();
							}
						}

						System.Diagnostics.Trace.WriteLine(String.Format("(FB) Database guid >> [{0}]", guid), CATEGORY);
						schemaDetails.DbGuid = guid;
						// Each of these helpers opens its own connection, separate from the one
						// used for verification.
						schemaDetails.FirstMsgID = GetFirstMsgId(connectionString);

						if (checkFS)
						{
							schemaDetails.LastMsgID = GetLastMsgId(connectionString);
							schemaDetails.TotalMessages = GetTotalMessages(connectionString);
						}

					}
				}

				// Verification failure is reported through the return value, not an exception.
				// Exceptions are kept for driver and data errors.
				System.Diagnostics.Trace.WriteLine(string.Format("(FB) Verify Schema {0}", (bVerified ? "Successful" : "Failed")), CATEGORY);
			}
			catch (FbException ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Verifying Schema. Error execute: " + ex.Message, CATEGORY);
				throw new ManagementException(ManagementError.QueryFailed, ex);
			}
			catch (DataException ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Verifying Schema. Error execute: " + ex.Message, CATEGORY);
				throw new ManagementException(ManagementError.QueryFailed, ex);
			}

			return bVerified;
		}

        /// <summary>
        /// Rehashes the token of every user from DumpUsers, plus the preloaded FULLACCESS entry
        /// under key 0. The new hashes are written back through UpdateUser in one transaction.
        /// Returns true after the commit, or throws ManagementException for driver and data errors.
        /// </summary>
        public bool UpdateTokens(String connectionString, SchemaDetails schemaDetails)
        {
            bool bSuccess = false;
            Hashtable userColl = new Hashtable();
            // Key 0 is preloaded for FULLACCESS. Hashtable.Add throws ArgumentException on a
            // duplicate key, so DumpUsers must not return USRID 0 or a repeated USRID.
            userColl.Add(0, "FULLACCESS");

            System.Diagnostics.Trace.WriteLine("(FB) UpdateTokens", CATEGORY);

            //Create connection
            using (FbConnection fbDbCnn = fbBuilder.CreateConnection(connectionString))
            {
                fbDbCnn.Open();
                using (FbTransaction fbDbTrans = fbDbCnn.BeginTransaction())
                {
                    try
                    {
                        //get all users except FULLACCESS
                        using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, "DumpUsers"))
                        {
                            fbCmd.Transaction = fbDbTrans;
                            // Only the first result set is read, one row per user, giving its
                            // numeric USRID and NAME.
                            using (IDataReader reader = fbCmd.ExecuteReader(CommandBehavior.SingleResult))
                            {
                                while (reader.Read())
                                {
                                    int containerId = reader.GetInt32(reader.GetOrdinal("USRID"));
                                    string azToken = reader.GetString(reader.GetOrdinal("NAME"));
                                    userColl.Add(containerId, azToken);
                                }
                            }
                            System.Diagnostics.Trace.WriteLine(String.Format("(FB) Number of users found [{0}] ", userColl.Count), CATEGORY);
                        }

                        //update azToken and token fields in the table using our "new" hash algorithm
                        using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, "UpdateUser"))
                        {
                            AdaToken token;

                            foreach (object key in userColl.Keys)
                            {
                                // HashCallback returns the fixed full-access token for FULLACCESS
                                // and a hash of the name for everyone else.
                                token = HashCallback(userColl[key].ToString());

                                fbBuilder.AddParamToSqlCmd(fbCmd, "@USRID", FbDbType.Integer, 0, ParameterDirection.Input, (int)key);
                                fbBuilder.AddParamToSqlCmd(fbCmd, "@HASH", FbDbType.BigInt, 0, ParameterDirection.Input, (long)token);
                                fbCmd.Transaction = fbDbTrans;
                                fbCmd.ExecuteNonQuery();
                            }
                        }

                        // All token updates commit together. An error partway through rolls back
                        // every user's update.
                        fbDbTrans.Commit();
                        bSuccess = true;
                        System.Diagnostics.Trace.WriteLine("(FB) UpdateTokens successful", CATEGORY);
                    }
                    catch (FbException ex)
                    {
                        fbDbTrans.Rollback();
                        System.Diagnostics.Trace.WriteLine("Error: (FB) UpdateTokens. Rolling back. Error execute: {0}" + ex.Message, CATEGORY);
                        throw new ManagementException(ManagementError.QueryFailed, ex);
                    }
                    catch (DataException ex)
                    {
                        fbDbTrans.Rollback();
                        System.Diagnostics.Trace.WriteLine("Error: (FB) UpdateTokens. Rolling back. Error execute: {0}" + ex.Message, CATEGORY);
                        throw new ManagementException(ManagementError.QueryFailed, ex);
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Refreshes stored folder ids and paths for every user listed by DUMPTAGUSERS. For each
        /// stored folder, it takes the first current folder from CoreFolderLister with the same id
        /// or the same path, compared case-insensitively. That folder's id, path and date are
        /// written through UPDATEUSERFOLDERS in one transaction.
        /// </summary>
        public bool UpdateFolders(String connectionString, SchemaDetails schemaDetails)
        {
            bool bSuccess = false;
            Dictionary<string, List<Folder>> userColl = new Dictionary<string, List<Folder>>();

            System.Diagnostics.Trace.WriteLine("(FB) UpdateFolders", CATEGORY);

            //Create connection
            using (FbConnection fbDbCnn = fbBuilder.CreateConnection(connectionString))
            {
                fbDbCnn.Open();
                using (FbTransaction fbDbTrans = fbDbCnn.BeginTransaction())
                {
                    try
                    {
                        CoreFolderLister emr = CoreFolderLister.CreateInstance();

                        //get all users except FULLACCESS
                        using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, "DUMPTAGUSERS"))
                        {
                            fbCmd.Transaction = fbDbTrans;
                            using (IDataReader reader = fbCmd.ExecuteReader(CommandBehavior.SingleResult))
                            {
                                string user = String.Empty;
                                while (reader.Read())
                                {
                                    user = reader.GetString(reader.GetOrdinal("USERGUID"));
                                    // Trimmed because the id comes from a fixed-width CHAR column
                                    // padded with spaces. The untrimmed value would not match ids
                                    // from the folder lister.
                                    string folderId = reader.GetString(reader.GetOrdinal("FOLDERID")).Trim();
                                    string folderPath = reader.GetString(reader.GetOrdinal("FOLDERVALUE"));

                                    if (!userColl.ContainsKey(user))
                                    {
                                        // Rows are grouped by user GUID so the lister is called
                                        // once per user, not once per row.
                                        userColl.Add(user, new List<Folder>());
                                    }
                                    userColl[user].Add(new Folder(folderId, null, folderPath, null));
                                }
                            }
                            System.Diagnostics.Trace.WriteLine(String.Format("(FB) Number of users found [{0}] ", userColl.Count), CATEGORY);
                        }

                        foreach (KeyValuePair<string, List<Folder>> kPair in userColl)
                        {
                            List<Folder> folders = emr.ListAllFolders(kPair.Key);
                            // A null list from the lister means this user's folders are left
                            // unchanged.
                            if (folders != null)
                            {
                                foreach (Folder ff in kPair.Value)
                                {
                                    foreach (Folder f in folders)
                                    {
                                        // Matching on either the id or the path lets a renamed or
                                        // moved folder be found as long as one of the two is
                                        // unchanged.
                                        if (f.FolderId.Equals(ff.FolderId, System.StringComparison.InvariantCultureIgnoreCase) || f.FolderValue.Equals(ff.FolderValue, System.StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, "UPDATEUSERFOLDERS"))
                                            {
                                                fbBuilder.AddParamToSqlCmd(fbCmd, "@USRID", FbDbType.VarChar, 255, ParameterDirection.Input, kPair.Key);
                                                fbBuilder.AddParamToSqlCmd(fbCmd, "@CONTAINERKEY", FbDbType.Char, 44, ParameterDirection.Input, f.FolderId);
                                                fbBuilder.AddParamToSqlCmd(fbCmd, "@TAGVALUE", FbDbType.VarChar, 500, ParameterDirection.Input, f.FolderValue);
                                                fbBuilder.AddParamToSqlCmd(fbCmd, "@FOLDERDATE", FbDbType.TimeStamp, 0, ParameterDirection.Input, f.FolderDate);
                                                fbCmd.Transaction = fbDbTrans;
                                                fbCmd.ExecuteNonQuery();
                                                System.Diagnostics.Trace.WriteLine(String.Format("(FB) Folder [{0}] [{1}] updated in database [{2}] with path [{3}]", f.FolderId, ff.FolderValue, schemaDetails.DbGuid, f.FolderValue), CATEGORY);
                                                // This break stops at the first matching current
                                                // folder, so each stored folder gets at most one
                                                // update.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        fbDbTrans.Commit();
                        bSuccess = true;
                        System.Diagnostics.Trace.WriteLine("(FB) UpdateFolders successful", CATEGORY);
                    }
                    catch (FbException ex)
                    {
                        fbDbTrans.Rollback();
                        System.Diagnostics.Trace.WriteLine("Error: (FB) UpdateFolders. Rolling back. Error execute: {0}" + ex.Message, CATEGORY);
                        throw new ManagementException(ManagementError.QueryFailed, ex);
                    }
                    catch (DataException ex)
                    {
                        fbDbTrans.Rollback();
                        System.Diagnostics.Trace.WriteLine("Error: (FB) UpdateFolders. Rolling back. Error execute: {0}" + ex.Message, CATEGORY);
                        throw new ManagementException(ManagementError.QueryFailed, ex);
                    }
                }
            }

            return bSuccess;
        }

		/// <summary>
		/// Runs the DatabaseStats procedure and reads one row of message count and first and last
		/// message dates. File name, creation time and size come from the database file itself.
		/// Returns null when the procedure gives no row.
		/// </summary>
		public Statistics GetDbStats(string connectionString, SchemaDetails schemaDetails)
		{
			Statistics stats = null;
			FbConnection fbDbCnn = null;

			try
			{
				System.Diagnostics.Trace.WriteLine("(FB) Getting FB Database Statistics >>", CATEGORY);

				//Create connection
				using (fbDbCnn = fbBuilder.CreateConnection(connectionString))
				{
					//Open connection
					fbDbCnn.Open();

					using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, "DatabaseStats"))
					{
						using (IDataReader fbDataReader = fbCmd.ExecuteReader(CommandBehavior.SingleResult))
						{
							if (fbDataReader.Read())
							{
                                System.Diagnostics.Trace.WriteLine("(FB) Getting File Info >>", CATEGORY);
								stats = new Statistics();
								// The path comes from the connection's Database value, so the
								// figures describe the file at that path as seen from this
								// process.
								FileInfo fileInfo = new FileInfo(fbDbCnn.Database);
								stats.DatabaseDate = fileInfo.CreationTime;
                                System.Diagnostics.Trace.WriteLine(String.Format("(FB) File Creation date >> {0}",stats.DatabaseDate), CATEGORY);
								// Bytes are turned into megabytes with two decimals, rounding
								// halves away from zero. For example, 2,621,440 bytes / 1024 /
								// 1024 = 2.5, shown as "2.5 MB".
								stats.DatabaseSize = String.Format("{0} MB", Math.Round((double)(fileInfo.Length/1024f/1024f),(int)2,MidpointRounding.AwayFromZero));
								stats.DatabaseName = fileInfo.Name;
                                System.Diagnostics.Trace.WriteLine("(FB) Getting Database Statistics >>", CATEGORY);
								stats.MessagesCount = (int)fbDataReader.GetInt32 (fbDataReader.GetOrdinal("MSGCOUNT"));
								
								//first message date
                                int ord = (int)fbDataReader.GetOrdinal ("FIRSTMESSAGE");
								// A NULL date, as when no messages are stored, leaves FirstDate
								// unset instead of throwing from GetDateTime.
								if(!fbDataReader.IsDBNull(ord))
								{
									stats.FirstDate = fbDataReader.GetDateTime(ord);
                                    System.Diagnostics.Trace.WriteLine(String.Format("(FB) First Message date >> {0}", stats.FirstDate), CATEGORY);
								}
								//last message date
                                ord = (int)fbDataReader.GetOrdinal ("LASTMESSAGE");
								if(!fbDataReader.IsDBNull(ord))
								{
									stats.LastDate = fbDataReader.GetDateTime(ord);
                                    System.Diagnostics.Trace.WriteLine(String.Format("(FB) Last message Date >> {0}", stats.LastDate), CATEGORY);
								}
							}
						}
					}
				}

                // stats is null when the procedure returned no row, and the trace then shows an
                // empty name.
                System.Diagnostics.Trace.WriteLine(String.Format("(FB) Get Database Statistics for [{0}] >> Successful", stats != null ? stats.DatabaseName : null), CATEGORY);
            }
			catch (FbException ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Get Db Statistics. Error execute: " + ex.Message, CATEGORY);
				throw new ManagementException(ManagementError.QueryFailed, ex);
			}
			catch(DataException ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Get Db Statistics Error execute: " + ex.Message, CATEGORY);
				throw new ManagementException(ManagementError.QueryFailed, ex);
			}

			return stats;
		}

        /// <summary>
        /// Never opens the connection. It builds one only to read the database path from the
        /// connection string, and returns a single entry whose third argument is true when no file
        /// exists at that path. FbException and DataException map to ConnectionFailed, and any
        /// other exception maps to PathNotFound.
        /// </summary>
        public DatabaseDetails[] GetDatabases(string connectionString, SchemaDetails schemaDetails)
		{
			FbConnection fbDbCnn = null;
            List<DatabaseDetails> dbs = new List<DatabaseDetails>();

			try
			{
				System.Diagnostics.Trace.WriteLine("(FB) Get Database list >>", CATEGORY);

                using (fbDbCnn = fbBuilder.CreateConnection(connectionString))
                {
                    dbs.Add(new DatabaseDetails(fbDbCnn.Database, null, !File.Exists (fbDbCnn.Database)));
                }

                System.Diagnostics.Trace.WriteLine("(FB) Get Database list >> Successful", CATEGORY);
			}
			catch(FbException ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Get Database list " + ex.Message, CATEGORY);
				throw new ManagementException(ManagementError.ConnectionFailed, ex);
			}
			catch (DataException ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Get Database list " + ex.Message, CATEGORY);
				throw new ManagementException(ManagementError.ConnectionFailed, ex);
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: (FB) Get Database list " + ex.Message, CATEGORY);
				throw new ManagementException(ManagementError.PathNotFound, ex);
			}

            return dbs.ToArray();
        }

        public void TestArchivingUser(string connectionString, SchemaDetails schemaDetails)
        {
        }

        public void TestBrowsingUser(string connectionString, SchemaDetails schemaDetails)
        {
        }

        public bool CreateArchivingUser(string connectionString, string login, string password, SchemaDetails schemaDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool CreateBrowsingUser(string connectionString, string login, string password, SchemaDetails schemaDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool UpdateSchema(String connectionString, Schema schemaConfiguration, String schemaGuid)
        {
            throw new Exception("The method or operation is not implemented.");
        }

		public String[] GetServers(SchemaDetails schemaDetails)
		{
            throw new Exception("The method or operation is not implemented.");
        }

        public bool CheckServerRoleMember(string connectionString, string login, bool sysadmin, SchemaDetails schemaDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool CreateDatabase(string connectionString, string databaseName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetServerName(string connectionString, SchemaDetails schemaDetails)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #region Ada HashCallback

        /// <summary>
        /// Maps a user name to its token. The exact string FULLACCESS gets the instance's
        /// FullAccessToken, and every other name is hashed with HashString. Failures are traced and
        /// then thrown again to the caller.
        /// </summary>
        private AdaToken HashCallback(string userId)
        {
            AdaToken hash;
            
            try
            {
                AdaAuthentication aa = AdaAuthentication.CreateInstance();
                if (userId.CompareTo("FULLACCESS") == 0)
                {
                    hash = aa.FullAccessToken;
                }
                else
                {
                    hash = aa.HashString(userId);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: (FB) Ada HashCallback - {0}", ex.Message), CATEGORY);
                throw ex;
            }
            return hash;
        }
        #endregion

        #region Get Information for Firebird
        /// <summary>
        /// Returns MIN(ID) from ARC, or null when ARC is empty and MIN gives NULL. The query runs
        /// twice, once for the NULL test and once for the value. The unboxing cast succeeds only if
        /// the driver returns an Int32.
        /// </summary>
        private int? GetFirstMsgId(string connectionString)
        {
            int? firstMsg = null;

            string sqlCmd = string.Empty;
            FbConnection fbDbCnn = null;

            try
            {
                System.Diagnostics.Trace.WriteLine("(FB) Getting First Message Id >>", CATEGORY);
                using (fbDbCnn = fbBuilder.CreateConnection(connectionString))
                {
                    //Open connection
                    fbDbCnn.Open();

                    sqlCmd = "SELECT MIN(ID) FROM ARC";

                    using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                    {
                        // Convert.IsDBNull is the check for the SQL NULL that MIN returns over an
                        // empty table.
                        if(!Convert.IsDBNull(fbCmd.ExecuteScalar()))
                        { 
                            firstMsg = (int?)fbCmd.ExecuteScalar();
                        }
                        else
                        {
                            firstMsg = null;
                        }
                    }
                }

                System.Diagnostics.Trace.WriteLine(string.Format("(FB) Getting First Message Id [{0}] >> Successful", firstMsg), CATEGORY);
            }
            catch (FbException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: (FB) Get First Message Id: " + ex.Message, CATEGORY);
                throw new ManagementException(ManagementError.QueryFailed, ex);
            }
            catch (DataException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: (FB) Get First Message Id: " + ex.Message, CATEGORY);
                throw new ManagementException(ManagementError.QueryFailed, ex);
            }

            return firstMsg;
        }

        /// <summary>
        /// Mirrors GetFirstMsgId with MAX(ID): null for an empty ARC table, and otherwise the
        /// highest id from a second execution of the same query.
        /// </summary>
        private int? GetLastMsgId(string connectionString) 
        {
            int? lastMsg = null;

            string sqlCmd = string.Empty;
            FbConnection fbDbCnn = null;

            try
            {
                System.Diagnostics.Trace.WriteLine("(FB) Getting Last Message Id >>", CATEGORY);
                using (fbDbCnn = fbBuilder.CreateConnection(connectionString))
                {
                    //Open connection
                    fbDbCnn.Open();

                    sqlCmd = "SELECT MAX(ID) FROM ARC";

                    using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                    {
                        if (!Convert.IsDBNull(fbCmd.ExecuteScalar()))
                        {
                            lastMsg = (int?)fbCmd.ExecuteScalar();
                        }
                        else
                        {
                            lastMsg = null;
                        }
                    }
                }

                System.Diagnostics.Trace.WriteLine(string.Format("(FB) Getting Last Message Id [{0}] >> Successful", lastMsg), CATEGORY);
            }
            catch (FbException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: (FB) Get Last Message Id: " + ex.Message, CATEGORY);
                throw new ManagementException(ManagementError.QueryFailed, ex);
            }
            catch (DataException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: (FB) Get Last Message Id: " + ex.Message, CATEGORY);
                throw new ManagementException(ManagementError.QueryFailed, ex);
            }

            return lastMsg;
        }

        /// <summary>
        /// Counts ARC rows on a connection of its own. An empty table gives 0.
        /// </summary>
        private int GetTotalMessages(string connectionString)
        {
            int totalMsgs = 0;
            string sqlCmd = string.Empty;
            FbConnection fbDbCnn = null;

            try
            {
                System.Diagnostics.Trace.WriteLine("(FB) Getting Number of Messages >>", CATEGORY);
                using (fbDbCnn = fbBuilder.CreateConnection(connectionString))
                {
                    //Open connection
                    fbDbCnn.Open();

                    // COUNT over an empty ARC table returns 0, not NULL; in dialect 3 it is a BIGINT.
                    sqlCmd = "SELECT COUNT(ID) FROM ARC";

                    using (FbCommand fbCmd = fbBuilder.PrepareCommand(fbDbCnn, CommandType.Text, sqlCmd))
                    {
                        // Convert.ToInt32 narrows the 64-bit count, and throws OverflowException
                        // if the count exceeds Int32.MaxValue.
                        totalMsgs = Convert.ToInt32(fbCmd.ExecuteScalar());
                    }
                }

                System.Diagnostics.Trace.WriteLine(string.Format("(FB) Getting Number of Messages [{0}] >> Successful", totalMsgs), CATEGORY);
            }
            catch (FbException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: (FB) Get Number of Messages: " + ex.Message, CATEGORY);
                throw new ManagementException(ManagementError.QueryFailed, ex);
            }
            catch (DataException ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: (FB) Get Number of Messages: " + ex.Message, CATEGORY);
                throw new ManagementException(ManagementError.QueryFailed, ex);
            }

            return totalMsgs;
        }
        #endregion
    }
}
