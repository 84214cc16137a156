/*
 * Keeps a local SQL Server Compact cache of file records in a password-protected .sdf file holding
 * three tables: FILES for current records, FILEHISTORY for removed ones and VERSION for the schema
 * version. Initialise creates the file and tables, so the other methods rely on it having run. If
 * the file is missing, Initialise builds it from the new-schema script. Otherwise it checks the
 * table count, recreates the file when that check fails, reads the stored version and applies each
 * pending upgrade script in its own transaction. Each data method opens its own connection through
 * the cached provider factory, runs one parameterised command and closes the connection before
 * returning. Most failures are logged and turned into false or null results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Linq;
using System.IO;
using System.Reflection;
using BradaTro.Common.Utilities.Database;
using BradaTro.Common.Utilities.Logging;
using BradaTro.GARMETIX.Agent.LocalCache.Base;

using System.Data.SqlServerCe;

namespace BradaTro.GARMETIX.Agent.LocalCache
{
	/// <summary>
	/// Implements ILocalCache on top of a single SQL Server Compact file. The folder for that file
	/// comes from the constructor, while schema scripts are read from a settings folder next to the
	/// executing assembly, so the two locations are independent.
	/// </summary>
	public class LocalDB : ILocalCache
	{
		#region privates

		/// <summary>
		/// Version number written into the VERSION row when a database is freshly created. Upgrade
		/// scripts then raise it from there.
		/// </summary>
		private const int SCHEMA_VERSION = 1;
		private const string SCHEMA_CONFIG_FILENAME = "SchemaConfig.xml";
		/// <summary>
		/// Combined into the connection string, so every open and the initial CreateDatabase call
		/// use the same password.
		/// </summary>
		private const string PASSWORD = "DB_PASSWORD_PLACEHOLDER";
		private const string CACHE_FILENAME = "GARMETIXCache.sdf";

		// Used to verify integrity
		private const int TABLE_COUNT = 3;

		/// <summary>
		/// Folder that holds the cache file, set once in the constructor. Initialise creates this
		/// folder when it is missing.
		/// </summary>
		private string dbPath;
		private string schemaFolder;
		private string dataFolder;
		private ILogger logger;
		private DbProviderFactory dbFactory;
		private SchemaConfig schemaConfig;

		/// <summary>
		/// Full path of the .sdf file. Initialise checks this path for existence and deletes the
		/// file here when the integrity check fails.
		/// </summary>
		public string DatabaseFilePath { get { return Path.Combine(dbPath, CACHE_FILENAME); } }

		public int SchemaVersion { get { return SCHEMA_VERSION; } }

		private string SchemaConfigFileName { get { return SCHEMA_CONFIG_FILENAME; } }

		/// <summary>
		/// Computed on first use and cached. Scripts and SchemaConfig.xml are looked up in a Schema
		/// subfolder of DataFolder.
		/// </summary>
		private string SchemaFolder
		{
			get
			{
				if (schemaFolder == null)
				{
					schemaFolder = Path.Combine(DataFolder, "Schema");
				}
				return schemaFolder;
			}
		}

		/// <summary>
		/// Resolved once from the assembly's own folder plus the SettingsDir setting, defaulting to
		/// "Data\\". Because Path.Combine returns the second argument unchanged when it is rooted,
		/// an absolute SettingsDir replaces the assembly folder entirely.
		/// </summary>
		private string DataFolder
		{
			get
			{
				if (dataFolder == null)
				{
					dataFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), new Common.Utilities.ConfigKey("SettingsDir").GetAsString("Data\\"));
				}
				return dataFolder;
			}
		}

		/// <summary>
		/// Loaded lazily on first use. Both creation (GetNewSchema) and upgrades
		/// (GetUpgradeSchemata, LoadSchema) go through this one cached instance.
		/// </summary>
		private SchemaConfig SchemaConfig
		{
			get
			{
				if (schemaConfig == null)
				{
					schemaConfig = SchemaConfig.Load(Path.Combine(SchemaFolder, SchemaConfigFileName));
				}
				return schemaConfig;
			}
		}

		/// <summary>
		/// Invariant name used to look up the ADO.NET provider factory. The SQL CE 4.0 provider
		/// must be registered for DbProviderFactories.GetFactory to find it.
		/// </summary>
		public string Provider { get { return "System.Data.SqlServerCe.4.0"; } }

		/// <summary>
		/// Factory obtained once and reused for every connection, command and parameter this class
		/// creates.
		/// </summary>
		private DbProviderFactory MetaDbFactory
		{
			get
			{
				if (dbFactory == null)
				{
					dbFactory = DbProviderFactories.GetFactory(Provider);
				}
				return dbFactory;
			}
		}

		/// <summary>
		/// Max Database Size is given in megabytes for SQL Server Compact. The data source path is
		/// quoted so that folders with spaces still parse.
		/// </summary>
		private string DatabaseConnectionString { get { return string.Format("DataSource=\"{0}\";Max Database Size=4091; Password='{1}';", Path.Combine(dbPath, CACHE_FILENAME), PASSWORD); } }

		/// <summary>
		/// Key of the single row in the VERSION table. InsertVersion writes it and UpdateVersion
		/// matches on it.
		/// </summary>
		private string VersionID { get { return "version"; } }

		/// <summary>
		/// Member names double as column names: GetFileFromStringProperty upper-cases them
		/// (FilePath becomes FILEPATH, Hash becomes HASH). Renaming a member therefore changes the
		/// generated SQL.
		/// </summary>
		private enum StringProperty
		{
			FilePath,
			FileName,
			Hash,
		}

		#endregion privates
						
		#region publics

		/// <summary>
		/// The constructor for the local DB
		/// </summary>
		/// <param name="databasePath">Path to the database file.</param>
		/// <param name="loggerName">Name of the logger.</param>
		public LocalDB(string databasePath, string loggerName)
		{
			// Only the logger and path are stored here. Nothing touches the database until
			// Initialise or another method is called.
			logger = new DebugLogger(loggerName);
			dbPath = databasePath;			
		}

		/// <summary>
		/// Initialises the local cache, and does any available schema upgrades. 
		/// </summary>
		/// <returns></returns>
		public bool Initialise()
		{
			try
			{
				if (!File.Exists(DatabaseFilePath))
				{
					logger.Info("Creating local database");

					// CreateDirectory also builds any missing parent folders, so a nested cache
					// path works on first run.
					if (!Directory.Exists(dbPath))
					{
						Directory.CreateDirectory(dbPath);
					}
					CreateLocalDatabase();
				}
				else
				{
					logger.Info("Local database already exists. Verifying integrity...");

					// A file that cannot be opened, has a wrong password or holds the wrong number
					// of tables fails this check, because VerifyIntegrity returns false on any
					// exception.
					if (!VerifyIntegrity())
					{
						logger.Error("Database failed integrity check. Recreating database.");
						// After recreation the code still falls through to the version check
						// below. A rebuilt file starts at SCHEMA_VERSION and can then be upgraded
						// in the same call.
						File.Delete(DatabaseFilePath);
						CreateLocalDatabase();
					}
					else
					{
						logger.Info("Database integrity check successfully completed.");
					}
					
					// Returns -1 when the VERSION table has no rows. That value is passed
					// unchanged to GetUpgradeSchemata.
					int currentVersion = CheckDatabaseSchemaVersion();

					logger.Info("Current database version: {0}", currentVersion);

					SchemaFile[] upgradeSchema = SchemaConfig.GetUpgradeSchemata(currentVersion);
					if (upgradeSchema.Length > 0)
					{
						logger.Info("Upgrading schema.");
						DbProviderFactory metaDbFactory = MetaDbFactory;
						// One connection and one command are reused for every upgrade step. Only
						// the transaction attached to the command changes per step.
						using (DbConnection c = metaDbFactory.CreateConnection())
						{
							c.ConnectionString = DatabaseConnectionString;
							c.Open();

							using (DbCommand command = metaDbFactory.CreateCommand())
							{
								command.Connection = c;

								for (int i = 0; i < upgradeSchema.Length; i++)
								{
									SchemaFile schemaFile = upgradeSchema[i];
									int newVersion = schemaFile.Version;

									logger.Info("Upgrading to version {0}", schemaFile.Version);
									// Each version gets its own transaction, so a script and its
									// version bump commit together. Example: upgrading 1 to 3
									// commits version 2 first; if version 3 fails, only that step
									// is rolled back and the stored version stays 2.
									using (DbTransaction transaction = c.BeginTransaction())
									{
										command.Transaction = transaction;

										try
										{
											ExecuteSchemaScript(command, schemaFile);
											// UpdateVersion builds its own command, so the same
											// connection and transaction must be passed in for the
											// bump to share the script's transaction.
											UpdateVersion(metaDbFactory, newVersion, c, transaction);

											transaction.Commit();

											logger.Info("Successfully upgraded to version: {0}", newVersion);
										}
										catch (Exception ex)
										{
											logger.Error("Failed to upgrade to version {0}: {1}", newVersion, ex.ToString());
											transaction.Rollback();
											// Stops at the first failing step and skips the
											// remaining upgrades. Later Initialise calls retry
											// from the last committed version.
											return false;
										}
									}
								}
								logger.Info("Schema upgrade successfully completed.");
							}
						}
					}
					else
					{
						logger.Info("Schema is up to date; no upgrade needed.");
					}
				}
				return true;
			}
			catch (Exception e)
			{
				// Exceptions rethrown by CreateLocalDatabase, and any I/O or connection failure,
				// end up here and make Initialise return false.
				logger.Error("Local cache initialisation failed: {0}", e.ToString());
				return false;
			}
		}

		/// <summary>
		/// Creates the local database if it doesn't exist.
		/// </summary>
		private void CreateLocalDatabase()
		{
			try
			{
				// SqlCeEngine creates the empty .sdf file using the same connection string, and
				// therefore the same password and size limit, that later connections use.
				try 
				{
					using (SqlCeEngine engine = new SqlCeEngine(DatabaseConnectionString))
					{
						engine.CreateDatabase();
					}
				}
				catch (SqlCeException ex)
				{
					// An exception is only fatal when no file was produced. If the file exists
					// anyway, the method logs the current directory and carries on with the schema
					// script.
					if (!File.Exists(DatabaseFilePath))
					{
						logger.Error("CreateDatabase failed unexpectedly: {0}", ex.Message);
						throw;
					} 
					else 
					{
						logger.Warning("An exception was caught but the database was created anyway.");
						logger.Warning(ex.Message);
						logger.Info(System.IO.Directory.GetCurrentDirectory());
					}
				}
				logger.Info("Created database file.");

				// The new-schema script builds the full current schema directly. Upgrade scripts
				// are not replayed for a new file.
				SchemaFile schemaFile = SchemaConfig.GetNewSchema();
				DbProviderFactory metaDbFactory = MetaDbFactory;

				using (DbConnection c = metaDbFactory.CreateConnection())
				{
					c.ConnectionString = DatabaseConnectionString;
					c.Open();
					// This command is created from the connection rather than the factory. The
					// Connection assignment below repeats what CreateCommand already set.
					using (DbCommand command = c.CreateCommand())
					{
						command.Connection = c;

						// Schema creation and version insertion run in two separate transactions.
						// A failure in either is logged and rolled back here without being
						// rethrown, so the method continues to the next step.
						using (DbTransaction transaction = c.BeginTransaction())
						{					
							try
							{
								command.Transaction = transaction;
		
								ExecuteSchemaScript(command, schemaFile);
								
								transaction.Commit();
								
								logger.Info("Local database successfully created.");
							}
							catch (Exception ex)
							{
								logger.Error("Failed to create local database: {0}", ex.ToString());
								transaction.Rollback();
							}
						}

						using (DbTransaction transaction = c.BeginTransaction())
						{
							try
							{
								logger.Info("Inserting database schema version: {0}", SchemaVersion);

								command.Transaction = transaction;
								// Writes SchemaVersion, not the version carried by the new-schema
								// file. A database built here is always recorded as version 1.
								InsertVersion(metaDbFactory, SchemaVersion, c, transaction);

								transaction.Commit();
								logger.Info("Successfully inserted schema version.");
							}
							catch (Exception ex)
							{
								logger.Error("Failed to insert local database version: {0}", ex.ToString());
								transaction.Rollback();
							}							
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error("Failed to create local database: {0}", ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Inserts the version in the DB.
		/// </summary>
		/// <param name="factory">Provider</param>
		/// <param name="conn">DB connection</param>
		/// <param name="transaction">Transaction, can be null.</param>
		private void InsertVersion(DbProviderFactory factory, int version, DbConnection conn, DbTransaction transaction = null)
		{
			// Builds a fresh command, so callers must supply both the connection and, when inside
			// a transaction, that same transaction.
			using (DbCommand command = factory.CreateCommand())
			{
				command.Connection = conn;

				if (transaction != null)
				{
					command.Transaction = transaction;
				}
	
				command.Parameters.Add(SqlHelper.CreateParamString(factory, "@ID", 10, VersionID));
				command.Parameters.Add(SqlHelper.CreateParamInt32(factory, "@VERSION", version));
				// VERSION is quoted as a column name so it is not read as a keyword. The table
				// name is left unquoted.
				command.CommandText = "INSERT INTO VERSION(ID, \"VERSION\") VALUES(@ID, @VERSION);";
				
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Updates the version in the database. 
		/// </summary>
		/// <param name="factory">Provider</param>
		/// <param name="newVersion">new version id.</param>
		/// <param name="conn">DB connection</param>
		/// <param name="transaction">Transaction, can be null.</param>
		private void UpdateVersion(DbProviderFactory factory, int newVersion, DbConnection conn, DbTransaction transaction = null)
		{
			using (DbCommand command = factory.CreateCommand())
			{
				command.Connection = conn;

				if (transaction != null)
				{
					command.Transaction = transaction;
				}

				command.Parameters.Add(SqlHelper.CreateParamInt32(factory, "@VERSION", newVersion));
				command.Parameters.Add(SqlHelper.CreateParamString(factory, "@ID", 10, VersionID));
				// The update matches on the "version" ID row. If that row is missing, the
				// statement affects nothing and no error is raised, because the affected-row count
				// is ignored.
				command.CommandText = "UPDATE VERSION SET \"VERSION\" = @VERSION WHERE ID = @ID;";

				command.ExecuteNonQuery();
			}
		}

		#region Schema Upgrading

		/// <summary>
		/// Executes the schema.
		/// </summary>
		/// <param name="command">SQL Command.</param>
		/// <param name="schemaFile">Schema file</param>
		private void ExecuteSchemaScript(DbCommand command, SchemaFile schemaFile)
		{
			// Load the SQL file as one huge string..
			string schemaScript = SchemaConfig.LoadSchema(SchemaFolder, schemaFile);
			// Markers are matched exactly and case-sensitively. Example: "CREATE TABLE A
			// (...);\n--SPLIT\nCREATE TABLE B (...);" yields two statements. RemoveEmptyEntries
			// drops only zero-length pieces, such as one before a leading marker; whitespace-only
			// pieces are kept.
			string[] seperator = new string[] { "--SPLIT" };
			// Split them up into individual statements for debugging purposes. Also allows us to create multiple tables in one file.
			string[] scripts = schemaScript.Split(seperator, StringSplitOptions.RemoveEmptyEntries);

			// All statements run on the caller's command, and therefore inside whatever
			// transaction the caller attached to it.
			SqlHelper.ExecuteNonQueries(command, logger, scripts);
		}

		/// <summary>
		/// Checks the local database version.
		/// </summary>
		/// <returns>The database schema version.</returns>
		public int CheckDatabaseSchemaVersion()
		{
			DbProviderFactory metaDbFactory = MetaDbFactory;			
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				const string commandText = "SELECT VERSION FROM VERSION";
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();
				using (DbCommand command = metaDbFactory.CreateCommand())
				{
					command.CommandText = commandText;
					command.Connection = conn;
					using (DbDataReader reader = command.ExecuteReader())
					{
						// Starts at -1 so an empty VERSION table is reported as -1. If several
						// rows exist, the loop leaves the value from the last row read.
						int version = -1;
						int versionIdx = reader.GetOrdinal("VERSION");
						while(reader.Read())
						{
							version = Convert.ToInt32(reader.GetInt32(versionIdx));
						}
						return version;
					}
				}
			}
		}

		/// <summary>
		/// Verify the integrity of the DB. 
		/// </summary>
		/// <remarks>Counts the tables in the database.</remarks>
		/// <returns>Returns true if there are 3 tables in the database.</returns>
		public bool VerifyIntegrity()
		{
			int count = 0;
			try
			{
				DbProviderFactory metaDbFactory = MetaDbFactory;
				using (DbConnection conn = metaDbFactory.CreateConnection())
				{
					// Counts every non-view entry in the information schema, so it measures total
					// tables rather than checking particular table names.
					const string commandText = "SELECT COUNT(*) FROM information_schema.tables WHERE TABLE_TYPE <> 'VIEW'";
					conn.ConnectionString = DatabaseConnectionString;
					conn.Open();
					using (DbCommand command = metaDbFactory.CreateCommand())
					{
						command.CommandText = commandText;
						command.Connection = conn;
						count = Convert.ToInt32(command.ExecuteScalar());
					}
				}
				// Exactly TABLE_COUNT passes. Example: a file holding only FILES and VERSION
				// counts 2 and fails.
				return (count == TABLE_COUNT);
			}
			catch (Exception e)
			{
				logger.Error("Error while trying to verify the integrity of local cache: {0}", e.Message);
				return false;
			}
		}

		#endregion Schema Upgrading

		#endregion publics

		#region File operations

		/// <summary>
		/// Checks if a file exists in the current database.
		/// </summary>
		/// <param name="file">GARMETIXFile object</param>
		/// <returns>Returns true if a file exists</returns>
		private bool FileExists(GARMETIXFile file)
		{
			// Relies on GetID returning -1 both for "not found" and for a query error, so a lookup
			// failure also reads as "does not exist".
			return GetID(file.Path, file.Name) >= 0;
		}

		/// <summary>
		/// Gets the ID of a file in the database. 
		/// </summary>
		/// <param name="path">File path</param>
		/// <param name="fileName">File name</param>
		/// <returns>The ID of a file, or -1 in case of failure. </returns>
		private int GetID(string path, string fileName)
		{
			// FILENAME is also selected so the loop below can compare it again in C#.
			string commandText = "SELECT ID, FILENAME FROM FILES WHERE FILEPATH = @PATH AND FILENAME = @FILENAME";
			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();
				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					DbParameter param_path = SqlHelper.CreateParamString(metaDbFactory, "@PATH", 350, path);
					DbParameter param_fileName = SqlHelper.CreateParamString(metaDbFactory, "@FILENAME", 350, fileName);

					cmd.CommandText = commandText;
					cmd.Parameters.Add(param_path);
					cmd.Parameters.Add(param_fileName);
					cmd.Connection = conn;
					try
					{
						using (DbDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								int fileID = reader.GetInt32(0);
								string dbFileName = reader.GetString(1);
								// This comparison is ordinal and case-sensitive. A row returned by
								// the query counts only if its stored name matches fileName
								// exactly; the first such row's ID is returned.
								if (fileName == dbFileName)
								{
									return fileID;
								}
							}
						}

					}
					catch (DbException e)
					{
						logger.Error("Error while checking if file {0} exists: {1}", path, e.ToString());
					}
					// Reached when no row matches exactly or when the query throws a DbException.
					// Connection errors raised by Open are not caught here and propagate.
					return -1;

				}
			}
		}

		/// <summary>
		/// Inserts a file to the database
		/// </summary>
		/// <param name="path">File path</param>
		/// <param name="fileName">File name</param>
		/// <param name="hash">File hash</param>
		/// <param name="status">File status</param>
		/// <returns>True if the file was added, false if not.</returns>
		public bool AddFile(string path, string fileName, string hash, GARMETIXStatus status, GARMETIXLocalStatus localStatus, DateTime lastModified, string dbGuid, int bradatroId, DateTime archivedDate, string bradatroHash)
		{
			// Wraps the values in a GARMETIXFile and defers to the object overload, which does the
			// duplicate check and the insert.
			return AddFile(new GARMETIXFile(path, fileName, hash, status, localStatus, lastModified, dbGuid, bradatroId, archivedDate, bradatroHash));
		}

		public bool AddFile(GARMETIXFile file)
		{
			// Duplicates are judged by path plus exact file name only. Hash, DbGuid and MARCID
			// play no part in the check.
			if (!FileExists(file))
			{
				const string commandText = "INSERT INTO FILES(FILEPATH, FILENAME, HASH, STATUS, LOCALSTATUS, LASTMODIFIED, DBGUID, MARCID, ARCHIVEDDATE, MARCHASH) VALUES(@PATH, @FILENAME, @HASH, @STATUS, @LOCALSTATUS, @LASTMODIFIED, @DBGUID, @MARCID, @ARCHIVEDDATE, @MARCHASH);";
				DbProviderFactory metaDbFactory = MetaDbFactory;
				using (DbConnection conn = metaDbFactory.CreateConnection())
				{
					conn.ConnectionString = DatabaseConnectionString;
					conn.Open();
					using (DbCommand cmd = metaDbFactory.CreateCommand())
					{
						// Enum values are stored as upper-case names, for example Uploaded becomes
						// "UPLOADED". GetFilesFromReader parses them back ignoring case.
						string fileStatus = file.Status.ToString().ToUpperInvariant();
						string localFileStatus = file.LocalStatus.ToString().ToUpperInvariant();
						DbParameter param_path = SqlHelper.CreateParamString(metaDbFactory, "@PATH", 350, file.Path);
						DbParameter param_name = SqlHelper.CreateParamString(metaDbFactory, "@FILENAME", 350, file.Name);
						DbParameter param_hash = SqlHelper.CreateParamString(metaDbFactory, "@HASH", 100, file.Hash);
						DbParameter param_status = SqlHelper.CreateParamString(metaDbFactory, "@STATUS", 10, fileStatus);
						DbParameter param_localStatus = SqlHelper.CreateParamString(metaDbFactory, "@LOCALSTATUS", 10, localFileStatus);
						DbParameter param_lastModified = SqlHelper.CreateParamDate(metaDbFactory, "@LASTMODIFIED", file.LastModified);
						DbParameter param_dbGuid = SqlHelper.CreateParamString(metaDbFactory, "@DBGUID", 100, file.DbGuid);
						DbParameter param_bradatroId = SqlHelper.CreateParamInt32(metaDbFactory, "@MARCID", file.BradatroId);
						// DateTime.MinValue lies below the SqlDateTime range, so it is mapped to
						// SqlDateTime.MinValue. Any other date is cast explicitly, and that cast
						// throws for dates before 1753.
						DbParameter param_archivedDate = SqlHelper.CreateParamDate(metaDbFactory, "@ARCHIVEDDATE", file.ArchivedDate == DateTime.MinValue ? SqlDateTime.MinValue : (SqlDateTime)file.ArchivedDate);
						// A null MARC hash is stored as an empty string, while the other string
						// values are passed through as given.
						DbParameter param_bradatroHash = SqlHelper.CreateParamString(metaDbFactory, "@MARCHASH", 100, file.BradatroHash ?? string.Empty);

						cmd.CommandText = commandText;
						cmd.Parameters.Add(param_path);
						cmd.Parameters.Add(param_name);
						cmd.Parameters.Add(param_hash);
						cmd.Parameters.Add(param_status);
						cmd.Parameters.Add(param_localStatus);
						cmd.Parameters.Add(param_lastModified);
						cmd.Parameters.Add(param_dbGuid);
						cmd.Parameters.Add(param_bradatroId);
						cmd.Parameters.Add(param_archivedDate);
						cmd.Parameters.Add(param_bradatroHash);
						cmd.Connection = conn;
						try
						{
							cmd.ExecuteNonQuery();
							logger.Info("Successfully added file with hash [{0}].", file.Hash);
							// Dirty is cleared only after the insert succeeds, so a failed insert
							// leaves the object marked as changed.
							file.Dirty = false;
							return true;
						}
						catch (DbException e)
						{
							logger.Error("Could not add file to database: {0}", e.ToString());
							return false;
						}
					}
				}
			}
			logger.Error("Could not add file to database, file already exists.");
			return false;
		}

		/// <summary>
		/// Edits a file record, specifically the path.
		/// </summary>
		/// <param name="oldPath">The old path of the file.</param>
		/// <param name="oldFileName">The old name of the file.</param>
		/// <param name="hash">Hash of the file.</param>
		/// <param name="status">File status.</param>
		/// <returns>True if the file was edited, false if not.</returns>
		public bool EditFile(string oldPath, string oldFileName, string hash, GARMETIXStatus status, GARMETIXLocalStatus localStatus, DateTime lastModified, string dbGuid, int bradatroId, DateTime archivedDate, string bradatroHash, string newPath = null, string newFileName = null)
		{
			// Passing null for newPath or newFileName keeps the old value, because the GARMETIXFile
			// overload falls back on each separately.
			return EditFile(oldPath, oldFileName, new GARMETIXFile(newPath, newFileName, hash, status, localStatus, lastModified, dbGuid, bradatroId, archivedDate, bradatroHash));
		}

		public bool EditFile(string oldPath, string oldFileName, GARMETIXFile file)
		{
			// A null Path or Name on the new object keeps the old value. Example: old "C:\\a\\"
			// and "x.txt" with only the name set to "y.txt" updates the row to "C:\\a\\" and
			// "y.txt".
			string path = (file.Path == null) ? oldPath : file.Path;
			string fileName = (file.Name == null) ? oldFileName : file.Name;
			// The row is located by its old path and name, then updated by ID. A rename therefore
			// changes the key columns of that same row.
			int id = GetID(oldPath, oldFileName);
			if (id >= 0) // file exists
			{
				// Every column is overwritten, so any field left unset on the passed object
				// replaces the stored value, except path and name, which fall back as above.
				const string commandText = "UPDATE FILES SET FILEPATH = @PATH, FILENAME = @FILENAME, HASH = @HASH, STATUS = @STATUS, LOCALSTATUS = @LOCALSTATUS, LASTMODIFIED = @LASTMODIFIED, DBGUID = @DBGUID, MARCID = @MARCID, ARCHIVEDDATE = @ARCHIVEDDATE, MARCHASH = @MARCHASH WHERE ID = @ID;";
				DbProviderFactory metaDbFactory = MetaDbFactory;
				using (DbConnection conn = metaDbFactory.CreateConnection())
				{
					conn.ConnectionString = DatabaseConnectionString;
					conn.Open();
					using (DbCommand cmd = metaDbFactory.CreateCommand())
					{
						string fileStatus = file.Status.ToString().ToUpperInvariant();
						string fileLocalStatus = file.LocalStatus.ToString().ToUpperInvariant();
						DbParameter param_id = SqlHelper.CreateParamInt32(metaDbFactory, "@ID", id);
						DbParameter param_path = SqlHelper.CreateParamString(metaDbFactory, "@PATH", 350, path);
						DbParameter param_name = SqlHelper.CreateParamString(metaDbFactory, "@FILENAME", 350, fileName);
						DbParameter param_hash = SqlHelper.CreateParamString(metaDbFactory, "@HASH", 100, file.Hash);
						DbParameter param_status = SqlHelper.CreateParamString(metaDbFactory, "@STATUS", 10, fileStatus);
						DbParameter param_localStatus = SqlHelper.CreateParamString(metaDbFactory, "@LOCALSTATUS", 10, fileLocalStatus); 
						DbParameter param_lastModified = SqlHelper.CreateParamDate(metaDbFactory, "@LASTMODIFIED", file.LastModified);
						DbParameter param_dbGuid = SqlHelper.CreateParamString(metaDbFactory, "@DBGUID", 100, file.DbGuid);
						DbParameter param_bradatroId = SqlHelper.CreateParamInt32(metaDbFactory, "@MARCID", file.BradatroId);
						DbParameter param_archivedDate = SqlHelper.CreateParamDate(metaDbFactory, "@ARCHIVEDDATE", file.ArchivedDate == DateTime.MinValue ? SqlDateTime.MinValue : (SqlDateTime)file.ArchivedDate);
						DbParameter param_bradatroHash = SqlHelper.CreateParamString(metaDbFactory, "@MARCHASH", 100, file.BradatroHash ?? string.Empty);

						cmd.CommandText = commandText;
						cmd.Parameters.Add(param_id);
						cmd.Parameters.Add(param_path);
						cmd.Parameters.Add(param_name);
						cmd.Parameters.Add(param_hash);
						cmd.Parameters.Add(param_status);
						cmd.Parameters.Add(param_localStatus);
						cmd.Parameters.Add(param_lastModified);
						cmd.Parameters.Add(param_dbGuid);
						cmd.Parameters.Add(param_bradatroId);
						cmd.Parameters.Add(param_archivedDate);
						cmd.Parameters.Add(param_bradatroHash);
						cmd.Connection = conn;
						try
						{
							cmd.ExecuteNonQuery();
							logger.Info("Successfully edited file with hash [{0}]", file.Hash);
							file.Dirty = false;
							return true;
						}
						catch (DbException e)
						{
							logger.Error("Could not edit file: {0}", e.ToString());
							return false;
						}
					}
				}
			}
			logger.Error("Could not edit file since it does not exist in local database.");
			return false;
		}

		public bool DeleteFile(GARMETIXFile file)
		{
			// The object's BradatroId is an int and always non-null here. Deleting through this
			// overload therefore always adds the MARCID filter, and adds the DBGUID filter when
			// the GUID is not blank.
			return DeleteFile(file.Path, file.Name, file.BradatroId, file.DbGuid);
		}

		/// <summary>
		/// Deletes a file from the database.
		/// </summary>
		/// <param name="path">Path of the file.</param>
		/// <param name="fileName">File name of the file.</param>
		/// <returns>Returns true if successful, false if failure.</returns>
		public bool DeleteFile(string path, string fileName, int? bradatroId = null, string dbGuid = null)
		{
			string commandText = "DELETE FROM FILES WHERE FILEPATH = @PATH AND FILENAME = @FILENAME";
			// A null bradatroId and a null or whitespace dbGuid each widen the match. Example:
			// DeleteFile(p, n) removes every row with that path and name regardless of MARCID or
			// DBGUID.
			if (bradatroId != null)
			{
				commandText = commandText + " AND MARCID=@MARCID";
			}
			if (!string.IsNullOrWhiteSpace(dbGuid))
			{
				commandText = commandText + " AND DBGUID=@DBGUID";
			}

			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();
				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					if (bradatroId != null)
					{
						DbParameter param_bradatroId = SqlHelper.CreateParamInt32(metaDbFactory, "@MARCID", bradatroId.Value);
						cmd.Parameters.Add(param_bradatroId);	
					}
					
					if (!string.IsNullOrWhiteSpace(dbGuid))
					{
						DbParameter param_dbGuid = SqlHelper.CreateParamString(metaDbFactory, "@DBGUID", 100, dbGuid);
						cmd.Parameters.Add(param_dbGuid);	
					}

					DbParameter param_path = SqlHelper.CreateParamString(metaDbFactory, "@PATH", 350, path);
					DbParameter param_filename = SqlHelper.CreateParamString(metaDbFactory, "@FILENAME", 350, fileName);

					cmd.CommandText = commandText;
					cmd.Parameters.Add(param_path);
					cmd.Parameters.Add(param_filename);
					cmd.Connection = conn;
					try
					{
						// Returns false, without logging, when nothing matched. Only a DbException
						// is logged as an error.
						if (cmd.ExecuteNonQuery() > 0)
						{
							logger.Info("Successfully deleted file.");
							return true;
						}
						return false;
					}
					catch (DbException e)
					{
						logger.Error("Could not delete file: {0}", e.ToString());
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Adds a file to the history table.
		/// </summary>
		/// <param name="path">Path of the file.</param>
		/// <param name="fileName">File name of the file.</param>
		/// <returns>True if added, false if error.</returns>
		public bool AddFileToHistory(GARMETIXFile file)
		{
			return AddFileToHistory(file.Path, file.Name, file.DbGuid, file.BradatroId);
		}

		public bool AddFileToHistory(string path, string fileName, string dbGuid, int bradatroId)
		{
			// Inserts without checking for an existing row, so repeated calls add repeated history
			// entries.
			const string commandText = "INSERT INTO FILEHISTORY(FILEPATH, FILENAME, DBGUID, MARCID) VALUES(@PATH, @FILENAME, @DBGUID, @MARCID);";
			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();
				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					DbParameter param_path = SqlHelper.CreateParamString(metaDbFactory, "@PATH", 350, path);
					DbParameter param_fileName = SqlHelper.CreateParamString(metaDbFactory, "@FILENAME", 350, fileName);
					DbParameter param_dbGuid = SqlHelper.CreateParamString(metaDbFactory, "@DBGUID", 100, dbGuid);
					DbParameter param_bradatroId = SqlHelper.CreateParamInt32(metaDbFactory, "@MARCID", bradatroId);

					cmd.CommandText = commandText;
					cmd.Parameters.Add(param_path);
					cmd.Parameters.Add(param_fileName);
					cmd.Parameters.Add(param_dbGuid);
					cmd.Parameters.Add(param_bradatroId);
					cmd.Connection = conn;

					try
					{
						cmd.ExecuteNonQuery();
						logger.Info("Successfully added file to history.");
						return true;
					}
					catch (DbException e)
					{
						logger.Error("Could not add file to history table: {0}", e.ToString());
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Deletes a file from the history.
		/// </summary>
		/// <param name="path">Path of the file.</param>
		/// <param name="fileName">File name of the file.</param>
		/// <returns>True if suceeded, false if error.</returns>
		public bool DeleteFileFromHistory(string path, string fileName, int? bradatroId, string dbGuid = null)
		{
			// Uses the same filtering rules as DeleteFile. Here bradatroId has no default, so
			// callers must pass null explicitly to skip it.
			string commandText = "DELETE FROM FILEHISTORY WHERE FILEPATH = @PATH AND FILENAME = @FILENAME";
			// The condition text and the parameters are built separately. Each optional clause
			// must stay paired with its parameter, or the command will reference a missing name.
			if (bradatroId != null)
			{
				commandText = commandText + " AND MARCID=@MARCID";
			}
			if (!string.IsNullOrWhiteSpace(dbGuid))
			{
				commandText = commandText + " AND DBGUID=@DBGUID";
			}
			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();
				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					if (bradatroId != null)
					{
						DbParameter param_bradatroId = SqlHelper.CreateParamInt32(metaDbFactory, "@MARCID", bradatroId.Value);
						cmd.Parameters.Add(param_bradatroId);	
					}
					
					if (!string.IsNullOrWhiteSpace(dbGuid))
					{
						DbParameter param_dbGuid = SqlHelper.CreateParamString(metaDbFactory, "@DBGUID", 100, dbGuid);
						cmd.Parameters.Add(param_dbGuid);	
					}
					DbParameter param_path = SqlHelper.CreateParamString(metaDbFactory, "@PATH", 350, path);
					DbParameter param_filename = SqlHelper.CreateParamString(metaDbFactory, "@FILENAME", 350, fileName);
					cmd.Parameters.Add(param_path);
					cmd.Parameters.Add(param_filename);
					cmd.CommandText = commandText;
					cmd.Connection = conn;
					try
					{
						if (cmd.ExecuteNonQuery() > 0)
						{
							logger.Info("Successfully deleted file from history table.");
							return true;
						}
						return false;
					}
					catch (DbException e)
					{
						logger.Error("Could not delete file from history table: {0}", e.ToString());
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Gets a list of files from history table.
		/// </summary>
		/// <returns>A list of files (deleted) in the history table.</returns>
		public List<GARMETIXFile> GetFilesFromHistory()
		{
			// Returns an empty list when the table is empty and null when the query throws a
			// DbException. Callers must handle both results.
			List<GARMETIXFile> result = new List<GARMETIXFile>();
			const string commandText = "SELECT * FROM FILEHISTORY";
			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();
				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					cmd.CommandText = commandText;
					cmd.Connection = conn;
					try
					{
						using (DbDataReader reader = cmd.ExecuteReader())
						{
							// ToList runs while the reader is still open, which the lazy iterator
							// needs.
							result = GetFilesHistoryFromReader(reader).ToList();
						}

					}
					catch (DbException e)
					{
						logger.Error("Error while getting list of files from history table: {0}", e.ToString());
						return null;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets a file by its path.
		/// </summary>
		/// <param name="path">File's path.</param>
		/// <param name="fileName">File's name.</param>
		/// <returns>The file in the database.</returns>
		public GARMETIXFile GetFileByPath(string path, string fileName)
		{
			// Produces "SELECT * FROM FILES WHERE FILEPATH = @VALUEPARAM AND FILENAME =
			// @VALUEPARAM2".
			return GetFileFromStringProperty(StringProperty.FilePath, StringProperty.FileName, path, fileName);
		}

		/// <summary>
		/// Get a file by hash.
		/// </summary>
		/// <param name="hash">File hash.</param>
		/// <returns></returns>
		public GARMETIXFile GetFileByHash(string hash)
		{
			// With no second value, the second property is ignored and only "HASH = @VALUEPARAM"
			// is used.
			return GetFileFromStringProperty(StringProperty.Hash, StringProperty.Hash, hash);
		}

		/// <summary>
		/// Gets a file by a String property. Currently supports only Path or Hash.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="propertyValue">Value of the property.</param>
		/// <returns>The file object matching.</returns>
		private GARMETIXFile GetFileFromStringProperty(StringProperty property, StringProperty property2, string propertyValue, string propertyValue2 = null)
		{
			GARMETIXFile result = null;
			// The {0} and {1} placeholders are filled only with enum-derived column names. The
			// looked-up values themselves always go through parameters.
			string commandText = "SELECT * FROM FILES WHERE {0} = @VALUEPARAM";
			if (propertyValue2 != null)
			{
				commandText = commandText + " AND {1} = @VALUEPARAM2";
			}
			string propName = null;
			string propName2 = null;
			switch (property)
			{
				case StringProperty.FilePath:
					propName = property.ToString().ToUpperInvariant();
					// FileName is added as the second column only after a FilePath first column.
					// For a Hash lookup the string.Format call below has no {1} to fill.
					if (property2 == StringProperty.FileName && propertyValue2 != null)
					{
						propName2 = property2.ToString().ToUpperInvariant();
					}
					commandText = string.Format(commandText, propName, propName2);
					break;
				case StringProperty.Hash:
					propName = property.ToString().ToUpperInvariant();
					commandText = string.Format(commandText, propName);
					break;
				// A first property of FileName, or any unhandled value, makes the lookup return
				// null without touching the database.
				default:
					return null;
			}
			
			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();

				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					if (propertyValue2 != null)
					{
						// Parameter size follows the column: 350 for path or name columns, 100
						// otherwise.
						DbParameter param_value2 = SqlHelper.CreateParamString(metaDbFactory, "@VALUEPARAM2", property2 == StringProperty.FileName ? 350 : 100, propertyValue2);
						cmd.Parameters.Add(param_value2);	
					}

					DbParameter param_value = SqlHelper.CreateParamString(metaDbFactory, "@VALUEPARAM", property == StringProperty.FilePath ? 350 : 100, propertyValue);

					cmd.CommandText = commandText;
					cmd.Parameters.Add(param_value);
					cmd.Connection = conn;
					try
					{
						using (DbDataReader reader = cmd.ExecuteReader())
						{
							// Takes the last matching row. With no match, Last throws
							// InvalidOperationException, which the catch below logs, so result
							// stays null.
							result = GetFilesFromReader(reader).Last();
						}
					}
					catch (Exception e)
					{
						logger.Error("Could not get file by {0}: {1}", property.ToString().ToUpper(), e.ToString());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Get all the files from the local cache. Optionally, filter the files by path.
		/// </summary>
		/// <param name="path">Local file path.</param>
		/// <returns>A list of files</returns>
		public List<GARMETIXFile> GetFiles(string path = null)
		{
			List<GARMETIXFile> result = new List<GARMETIXFile>();

			string commandText = null;

			if (path == null)
			{
				commandText = "SELECT * FROM FILES";
			}
			else
			{
				commandText = "SELECT * FROM FILES WHERE FILEPATH LIKE @PATH";
				// Turns the folder into a LIKE prefix. Example: "C:\\Docs" becomes "C:\\Docs\\%",
				// matching files directly in that folder and in any subfolder, but not
				// "C:\\Docs2".
				path = ((path.EndsWith(Path.DirectorySeparatorChar.ToString())) ? path : path + Path.DirectorySeparatorChar) + '%';
			}

			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();

				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					if (path != null)
					{
						DbParameter param_path = SqlHelper.CreateParamString(metaDbFactory, "@PATH", 350, path);
						cmd.Parameters.Add(param_path);
					}

					cmd.CommandText = commandText;
					cmd.Connection = conn;
					try
					{
						using (DbDataReader reader = cmd.ExecuteReader())
						{
							// Returns an empty list for no rows and null only on a DbException.
							result = GetFilesFromReader(reader).ToList();
						}
					}
					catch (DbException e)
					{
						logger.Error("Error while getting list of files from database: {0}", e.ToString());
						return null;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets files from a data reader. 
		/// </summary>
		/// <param name="reader">Data reader object.</param>
		/// <returns></returns>
		private IEnumerable<GARMETIXFile> GetFilesFromReader(DbDataReader reader)
		{
			// Because this is an iterator, the null check and the ordinal lookups run on the first
			// MoveNext rather than at the call. The reader must still be open when the results are
			// enumerated.
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			int pathIdx = reader.GetOrdinal("FILEPATH");
			int nameIdx = reader.GetOrdinal("FILENAME");
			int hashIdx = reader.GetOrdinal("HASH");
			int statusIdx = reader.GetOrdinal("STATUS");
			int localStatusIdx = reader.GetOrdinal("LOCALSTATUS");
			int lModifiedIdx = reader.GetOrdinal("LASTMODIFIED");
			int dbGuidIdx = reader.GetOrdinal("DBGUID");
			int bradatroIdIdx = reader.GetOrdinal("MARCID");
			int archivedDateIdx = reader.GetOrdinal("ARCHIVEDDATE");
			int bradatroHashIdx = reader.GetOrdinal("MARCHASH");
			while (reader.Read())
			{
				string filepath = reader.GetString(pathIdx);
				string fileName = reader.GetString(nameIdx);
				string filehash = reader.GetString(hashIdx);
				string filestatus = reader.GetString(statusIdx);
				GARMETIXStatus parsedFileStatus;
				// If a stored status does not parse, TryParse leaves the enum at its default value
				// and the row is still returned.
				Enum.TryParse(filestatus, true, out parsedFileStatus);
				string localFilestatus = reader.GetString(localStatusIdx);
				GARMETIXLocalStatus parsedLocalFileStatus;
				Enum.TryParse(localFilestatus, true, out parsedLocalFileStatus);
				// All columns are read with typed getters, so a NULL in any of them throws during
				// enumeration instead of producing a partial record.
				DateTime fileLastModified = reader.GetDateTime(lModifiedIdx);
				string fileDbGuid = reader.GetString(dbGuidIdx);
				int fileBradatroId = reader.GetInt32(bradatroIdIdx);
				DateTime fileArchivedDate = reader.GetDateTime(archivedDateIdx);
				string fileBradatroHash = reader.GetString(bradatroHashIdx);

				yield return new GARMETIXFile(filepath, fileName, filehash, parsedFileStatus, parsedLocalFileStatus, fileLastModified, fileDbGuid, fileBradatroId, fileArchivedDate, fileBradatroHash);
			}
		}

		/// <summary>
		/// History rows keep only path, name, DbGuid and MARCID. The other fields are filled with
		/// fixed defaults: status Uploaded, local status Normal, MinValue dates and null hashes.
		/// </summary>
		private IEnumerable<GARMETIXFile> GetFilesHistoryFromReader(DbDataReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			int pathIdx = reader.GetOrdinal("FILEPATH");
			int nameIdx = reader.GetOrdinal("FILENAME");
			int dbGuidIdx = reader.GetOrdinal("DBGUID");
			int bradatroIdIdx = reader.GetOrdinal("MARCID");
			while (reader.Read())
			{
				string filepath = reader.GetString(pathIdx);
				string fileName = reader.GetString(nameIdx);
				string filehash = null;
				GARMETIXStatus parsedFileStatus = GARMETIXStatus.Uploaded;
				GARMETIXLocalStatus parsedLocalFileStatus = GARMETIXLocalStatus.Normal;
				DateTime fileLastModified = DateTime.MinValue;
				string fileDbGuid = reader.GetString(dbGuidIdx);
				int fileBradatroId = reader.GetInt32(bradatroIdIdx);
				DateTime fileArchivedDate = DateTime.MinValue;
				string fileBradatroHash = null;

				yield return new GARMETIXFile(filepath, fileName, filehash, parsedFileStatus, parsedLocalFileStatus, fileLastModified, fileDbGuid, fileBradatroId, fileArchivedDate, fileBradatroHash);
			}
		}
		
		/// <summary>
		/// Deletes files whose path matches the path.
		/// </summary>
		/// <param name="path">Path of the file.</param>
		/// <returns>True if the operation succeeds.</returns>
		public bool DeleteFiles(string path)
		{
			// Uses the same prefix rule as GetFiles, so all records under the folder tree are
			// removed. Returns true even when no row matched.
			path = ((path.EndsWith(Path.DirectorySeparatorChar.ToString())) ? path : path + Path.DirectorySeparatorChar) + '%';
			const string commandText = "DELETE FROM FILES WHERE FILEPATH LIKE @PATH";
			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();
				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					DbParameter param_path = SqlHelper.CreateParamString(metaDbFactory, "@PATH", 350, path);
					cmd.CommandText = commandText;
					cmd.Parameters.Add(param_path);
					cmd.Connection = conn;
					try
					{
						cmd.ExecuteNonQuery();
						return true;
					}
					catch (DbException e)
					{
						logger.Error("Could not delete files from database: {0}", e.ToString());
						return false;
					}
				}
			}
		}

		public bool DeleteFilesByDbGuid(string dbGuid)
		{
			// Returns true whether or not any row was deleted. Only a DbException gives false.
			const string commandText = "DELETE FROM FILES WHERE DBGUID=@DBGUID";
			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();
				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					DbParameter param_dbGuid = SqlHelper.CreateParamString(metaDbFactory, "@DBGUID", 100, dbGuid);
					cmd.Parameters.Add(param_dbGuid);
					cmd.CommandText = commandText;
					cmd.Connection = conn;
					try
					{
						cmd.ExecuteNonQuery();
						return true;
					}
					catch (DbException e)
					{
						logger.Error("Could not delete files from database: {0}", e.ToString());
						return false;
					}
				}
			}
		}
			
		/// <summary>
		/// Resets the metadata and history table.
		/// </summary>
		/// <returns>Success or failure.</returns>
		public bool Reset()
		{
			// The two deletes run on one connection with no transaction. If the FILES delete
			// fails, history is left untouched; if only the FILEHISTORY delete fails, FILES has
			// already been emptied.
			string commandText = "DELETE FROM FILES";	
			DbProviderFactory metaDbFactory = MetaDbFactory;
			using (DbConnection conn = metaDbFactory.CreateConnection())
			{
				conn.ConnectionString = DatabaseConnectionString;
				conn.Open();
				using (DbCommand cmd = metaDbFactory.CreateCommand())
				{
					cmd.CommandText = commandText;
					cmd.Connection = conn;
					try
					{
						cmd.ExecuteNonQuery();
					}
					catch (DbException e)
					{
						logger.Error("Could not truncate FILES table: {0}", e.ToString());
						return false;
					}
				}
				commandText = "DELETE FROM FILEHISTORY";
				
				using(DbCommand cmd = metaDbFactory.CreateCommand())
				{
					cmd.CommandText = commandText;
					cmd.Connection = conn;
					try
					{
						cmd.ExecuteNonQuery();
						// True is returned only after both tables have been cleared. The VERSION
						// table is not touched, so the schema version survives a reset.
						return true;
					}
					catch (DbException e)
					{
						logger.Error("Could not truncate FILEHISTORY table: {0}", e.ToString());
						return false;
					}
				}
			}
		}

		#endregion File Operations
	}
}
