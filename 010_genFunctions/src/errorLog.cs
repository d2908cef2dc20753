/*
 * Writes messages to a Windows event log and, when logToDB is on and every connection setting is
 * filled in, also inserts them into a SQL Server table that it creates if it is missing. log
 * drives the nested layers: dataBUS chooses the identifier column type and value, dataDAO builds
 * the SQL, and dataDBconnection runs it on one SqlConnection. Failures caught on the database path
 * switch logToDB off on the shared errorLog and write the error to the event log only, so later
 * calls skip the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace genFunctions
{
    public class errorLog
    {
        /// <summary>
        /// logToDB turns an unset (null) _logToDB into false, so a new instance logs to the event
        /// log only.
        /// </summary>
        public bool? _logToDB { get; set; }
        public bool? logToDB { get { return _logToDB ?? false; } set { _logToDB = value; } }
        public dbConnData connData { get; set; }
        /// <summary>
        /// The constructor leaves this EventLog without a Source. EventLog.WriteEntry needs a
        /// Source, so callers assign one before calling log.
        /// </summary>
        public System.Diagnostics.EventLog eventLogObject { get; set; }

        public errorLog()
        {
            eventLogObject = new System.Diagnostics.EventLog();
            connData = new dbConnData();
        }

        public void log<T>(string message, T identificador = default(T))
        {
            // The event log entry is always written first, whatever happens on the database path
            // afterward.
            eventLogObject.WriteEntry(message);
            if (logToDB ?? false)
            {
                // This check can itself switch logToDB off when a setting is missing.
                if (isDBDataComplete())
                {
                    dataBUS myData = new dataBUS(this.connData, this);
                    // logToDB is checked again before each step. A failed select inside
                    // checkForTable, or a failed CreateTable, switches it off, and the later steps
                    // are then skipped. A failed select also reports "no table", so CreateTable
                    // runs only if logging is still on.
                    if (!myData.checkForTable(connData)) { if (logToDB ?? false) { myData.CreateTable(connData, message, identificador); } }
                    if (logToDB ?? false) {
                        // Messages are cut to their first 1000 characters, the size of the
                        // nvarchar(1000) text column that createTable defines.
                        myData.LogToDB(connData, message.Length > 1000 ? message.Substring(0, 1000) : message, identificador);
                    }
                }
            }
        }
        private bool isDBDataComplete()
        {
            bool response = false;

            try
            {
                // response becomes true when any of the eight settings tests as missing.
                response = connData.dbServer.IsNullOrEmpty() || connData.dbName.IsNullOrEmpty() || connData.dbUser.IsNullOrEmpty() || connData.dbsword.IsNullOrEmpty() || connData.dbTableSchema.IsNullOrEmpty() || connData.dbTableName.IsNullOrEmpty() || connData.dbIDFieldName.IsNullOrEmpty() || connData.dbTextFieldName.IsNullOrEmpty();

                if (response)
                {
                    // The throw goes to the catch below, which switches off database logging and
                    // writes the exception text to the event log. Because logToDB is then false,
                    // the nested log call does not come back into this check.
                    throw new CustomException("Missing data in database connection object exception.");
                }
            }
            catch (Exception e)
            {
                logToDB = false;
                log<int>(e.ToString());
            }
            // Returns true only when no setting was missing.
            return !response;

        }
        /// <summary>
        /// Each getter returns "" for an unset value, so callers never receive null from these
        /// properties.
        /// </summary>
        public class dbConnData
        {
            private string _dbName;
            private string _dbServer;
            private string _dbUser;
            private string _dbsword;
            private string _dbTableName;
            private string _dbTableSchema;
            private string _dbIDFieldName;
            private string _dbTextFieldName;
            #region "Getters and Setters"
            public string dbName
            {
                get { return _dbName ?? string.Empty; }
                set { _dbName = value; }
            }
            public string dbServer
            {
                get { return _dbServer ?? string.Empty; }
                set { _dbServer = value; }
            }
            public string dbUser
            {
                get { return _dbUser ?? string.Empty; }
                set { _dbUser = value; }
            }
            public string dbsword
            {
                get { return _dbsword ?? string.Empty; }
                set { _dbsword = value; }
            }
            public string dbTableSchema
            {
                get { return _dbTableSchema ?? string.Empty; }
                set { _dbTableSchema = value; }
            }
            public string dbTableName
            {
                get { return _dbTableName ?? string.Empty; }
                set { _dbTableName = value; }
            }
            public string dbIDFieldName
            {
                get { return _dbIDFieldName ?? string.Empty; }
                set { _dbIDFieldName = value; }
            }
            public string dbTextFieldName
            {
                get { return _dbTextFieldName ?? string.Empty; }
                set { _dbTextFieldName = value; }
            }
            #endregion
        }

        #region "Clases bajo desarrollo"

        /// <summary>
        /// Owns one SqlConnection built from the connection settings. Each query opens it when
        /// needed and closes it in finally, so nothing stays open between calls.
        /// </summary>
        internal class dataDBconnection
        {
            SqlDataAdapter myAdapter;
            SqlConnection conn;
            errorLog _errorLog;

            public dataDBconnection(dbConnData connData, errorLog _errorLogPar)
            {
                myAdapter = new SqlDataAdapter();
                _errorLog = _errorLogPar;
                // Only server, database, user and dbsword go into the connection string. The
                // schema, table and field settings are used by dataDAO when it builds SQL.
                SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder();
                connBuilder.DataSource = connData.dbServer;
                connBuilder.InitialCatalog = connData.dbName;
                connBuilder.UserID = connData.dbUser;
                connBuilder.Password = connData.dbsword;
                conn = new SqlConnection(connBuilder.ConnectionString);
            }
            SqlConnection openConnection()
            {
                // An already open connection is reused. Only a Closed or Broken one is opened.
                if (conn.State == ConnectionState.Closed || conn.State == ConnectionState.Broken)
                {
                    conn.Open();
                }
                return conn;
            }
            public DataTable executeSelectQuery(string _query, SqlParameter[] sqlParameter)
            {
                SqlCommand _sqlCommand = new SqlCommand();
                DataTable retTable = new DataTable();

                // retTable starts as null, so any path that does not reach Fill returns null.
                retTable = null;
                DataSet dProvider = new DataSet();

                SqlConnection myConnBis = new SqlConnection();
                try
                {
                    myConnBis = openConnection();
                    _sqlCommand.Connection = myConnBis;
                    _sqlCommand.CommandText = _query;
                    if (sqlParameter != null)
                    {
                        _sqlCommand.Parameters.AddRange(sqlParameter);
                    }
                    foreach (SqlParameter SQLParam in _sqlCommand.Parameters)
                    {
                        // ADO.NET does not send a parameter whose Value is null, so null is
                        // replaced with DBNull.Value. An example is the identifier in LogToDB when
                        // identificador is null.
                        if (SQLParam.Value == null)
                        {
                            SQLParam.Value = DBNull.Value;
                        }
                    }
                    myAdapter.SelectCommand = _sqlCommand;
                    myAdapter.Fill(dProvider);
                    // The count and data-type queries each produce one result table, and this
                    // returns the first.
                    retTable = dProvider.Tables[0];
                }
                catch (SqlException ex1)
                {
                    // logToDB is switched off before logging, so these two calls write only to the
                    // event log and do not try the database again.
                    _errorLog.logToDB = false;
                    _errorLog.log<int>(ex1.Message);
                    _errorLog.log<int>("Error - Connection.executeSelectQuery - Query: " + _query + " \nException: " + ex1.StackTrace.ToString());
                    return null;
                }
                finally
                {
                    // Runs on success and also after the return null above, so the shared
                    // connection is always closed.
                    myConnBis.Close();
                }

                return retTable;

            }
            public bool executeInsertQuery(string _query, SqlParameter[] sqlParameter)
            {
                SqlCommand _sqlCommand = new SqlCommand();
                SqlConnection myConnBis = new SqlConnection();
                try
                {
                    myConnBis = openConnection();
                    _sqlCommand.Connection = myConnBis;
                    _sqlCommand.CommandText = _query;
                    if (sqlParameter != null)
                    {
                        _sqlCommand.Parameters.AddRange(sqlParameter);
                    }
                    foreach (SqlParameter SQLParam in _sqlCommand.Parameters)
                    {
                        if (SQLParam.Value == null)
                        {
                            SQLParam.Value = DBNull.Value;
                        }
                    }
                    myAdapter.InsertCommand = _sqlCommand;
                    _sqlCommand.ExecuteNonQuery();
                }
                catch (SqlException ex1)
                {
                    _errorLog.logToDB = false;
                    _errorLog.log<int>(ex1.Message);
                    _errorLog.log<int>("Error - Connection.executeInsertQuery - Query: " + _query + " \nException: \n" + ex1.StackTrace.ToString());
                    return false;
                }
                finally
                {
                    myConnBis.Close();
                }
                // true means the command ran without a SqlException. Other exception types
                // propagate to the caller.
                return true;
            }
            public bool executeUpdateQuery(string _query, SqlParameter[] sqlParameter)
            {
                SqlCommand _sqlCommand = new SqlCommand();
                SqlConnection myConnBis = new SqlConnection();
                try
                {
                    myConnBis = openConnection();
                    _sqlCommand.Connection = myConnBis;
                    _sqlCommand.CommandText = _query;
                    _sqlCommand.Parameters.AddRange(sqlParameter);
                    myAdapter.UpdateCommand = _sqlCommand;
                    _sqlCommand.ExecuteNonQuery();
                }
                catch (SqlException ex1)
                {
                    // Unlike the select and insert paths, this one leaves logToDB unchanged, so
                    // with database logging on, these log calls also attempt the database.
                    _errorLog.log<int>(ex1.Message);
                    _errorLog.log<int>("Error - Connection.executeUpdateQuery - Query: " + _query + " \nException: " + ex1.StackTrace.ToString());
                    return false;
                }
                finally
                {
                    myConnBis.Close();
                }

                return true;

            }

        }
        /// <summary>
        /// Turns dataDAO results into decisions for log: whether the table exists, which identifier
        /// column type to create, and what identifier text to insert.
        /// </summary>
        internal class dataBUS
        {
            dataDAO _DAO;
            errorLog _errorLog;

            public dataBUS(dbConnData connData, errorLog _errorLogPar)
            {
                _errorLog = _errorLogPar;
                _DAO = new dataDAO(connData, _errorLog);
            }
            public bool checkForTable(dbConnData connData)
            {
                DataTable result;
                int numTables = 0;
                result = _DAO.checkForTable(connData);
                if (result != null)
                {
                    if (result.Rows.Count > 0)
                    {
                        foreach (DataRow theRow in result.Rows)
                        {
                            // The count query returns one row. If the select failed (null result),
                            // numTables stays 0, and the method reports that no table exists.
                            numTables = Convert.ToInt32(theRow["numTables"]);
                        }
                    }

                }
                if (numTables > 0)
                {
                    return true;
                }
                return false;
            }
            public void CreateTable<T>(dbConnData connData, string message, T identificador)
            {
                string fieldType = string.Empty;

                try
                {
                    // Picks the identifier column type from the runtime type of identificador. An
                    // int such as the default 0 from log<int> gives "int", and a string or
                    // anything else gives "nvarchar(25)". A null identificador, such as the
                    // default from log<string>, makes Switch throw, and the catch below then
                    // disables database logging.
                    new TypeSwitch()
                    .Case<System.Int32>(x => fieldType = "int")
                    .Case<System.String>(x => fieldType = "nvarchar(25)")
                    .Default<object>(x => fieldType = "nvarchar(25)")
                    .Switch(identificador);
                    // A false result from createTable (a caught SqlException) becomes an exception
                    // here, so the catch switches off database logging.
                    if (!_DAO.createTable(connData, fieldType))
                    {
                        throw new CustomException("Could not create table.");
                    }
                }
                catch (Exception e)
                {
                    _errorLog.logToDB = false;
                    _errorLog.log<int>(e.Message);
                }

            }
            public void LogToDB<T>(dbConnData connData, string message, T identificador)
            {
                try
                {
                    string columnDataType = string.Empty;
                    // The identifier value is shaped to fit the existing column's DATA_TYPE, not
                    // the generic type of this call, because the table may already exist.
                    DataTable columnDataTypeDT = _DAO.checkcolumnDataType(connData);
                    string indexFieldData = string.Empty;

                    if (columnDataTypeDT != null)
                    {
                        if (columnDataTypeDT.Rows.Count > 0)
                        {
                            foreach (DataRow theRow in columnDataTypeDT.Rows)
                            {
                                columnDataType = Convert.ToString(theRow["DATA_TYPE"]);
                            }
                        }
                    }

                    // With an nvarchar column, "42" and "abc" are kept as they are, and null stays
                    // null. With an int column, "42" is kept, while null or a value failing
                    // isInteger becomes "0".
                    if (columnDataType != "int")
                    {
                        indexFieldData = identificador == null ? null : identificador.ToString();
                    }
                    else
                    {
                        indexFieldData = identificador != null && identificador.ToString().isInteger() ? identificador.ToString() : "0";
                    }

                    if (!_DAO.LogToDB(connData, indexFieldData, message)) { throw new CustomException("Could not insert in database log."); }
                }
                catch (Exception e)
                {
                    _errorLog.logToDB = false;
                    _errorLog.log<int>(e.Message);
                }

            }
        }
        /// <summary>
        /// Builds the SQL text and parameters for the four database operations and passes them to
        /// dataDBconnection.
        /// </summary>
        internal class dataDAO
        {
            dataDBconnection conn;
           

            public dataDAO(dbConnData connData, errorLog _errorLog)
            {
                conn = new dataDBconnection(connData, _errorLog);
            }
            private static string quoteName(string name)
            {
                // Wraps a configured name in brackets and doubles any ']' inside it, so "my]tbl"
                // becomes "[my]]tbl]" and is read as one identifier.
                return "[" + name.Replace("]", "]]") + "]";
            }
            public bool createTable(dbConnData connData, string indexDataType)
            {
                // Creates the table with the identifier column of the chosen type, an
                // nvarchar(1000) text column and an eventTime datetime column. It then adds a
                // nonclustered index named "index_" plus the identifier field. For schema dbo,
                // table errLog, field id and type int, the SQL begins "Create table [dbo].[errLog]
                // ([id] int, ...".
                string myQuery = string.Format(
                    "Create table " + quoteName(connData.dbTableSchema) + "." + quoteName(connData.dbTableName) + " (" + quoteName(connData.dbIDFieldName) + " " +
                    indexDataType + ",  "
                    + quoteName(connData.dbTextFieldName) + " nvarchar(1000), eventTime datetime); " +
                    "CREATE NONCLUSTERED INDEX " + quoteName("index_" + connData.dbIDFieldName) + " ON " + quoteName(connData.dbTableSchema) + "." + quoteName(connData.dbTableName) + " (" + quoteName(connData.dbIDFieldName) + ");"
                    );
                SqlParameter[] prms = new SqlParameter[0];
                // The DDL has no result set, so it runs through the non-query insert path.
                return this.conn.executeInsertQuery(myQuery, prms);
            }
            /// <summary>
            /// The insert has no column list, so values go by position into the three columns from
            /// createTable: identifier, text, then getdate() for eventTime.
            /// </summary>
            public bool LogToDB(dbConnData connData, string indexID, string message)
            {
                // The insert names the configured schema, like createTable.
                string myQuery =
                    "insert " + quoteName(connData.dbTableSchema) + "." + quoteName(connData.dbTableName) + " values (@indexID, @message, getdate())";

                SqlParameter[] prms = new SqlParameter[]
                {
                    new SqlParameter("@indexID", (object)indexID),
                    new SqlParameter("@message", (object)message)
                };
                return this.conn.executeInsertQuery(myQuery, prms);
            }
            public DataTable checkForTable(dbConnData connData)
            {
                // Returns one row whose numTables is 0 when the configured schema and table are
                // not found.
                string myQuery =
                    "SELECT count(*) as numTables FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @tableSchema AND  TABLE_NAME = @tableName";
                SqlParameter[] prms = new SqlParameter[]
                {
                    new SqlParameter("@tableSchema", (object)connData.dbTableSchema),
                    new SqlParameter("@tableName", (object)connData.dbTableName)
                };
                return this.conn.executeSelectQuery(myQuery, prms);
            }
            public DataTable checkcolumnDataType(dbConnData connData)
            {
                // Filters on table and column name only, not schema, so a same-named table in
                // another schema can add rows. dataBUS keeps the type from the last row.
                string myQuery =
                    "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName AND COLUMN_NAME = @columnName";
                SqlParameter[] prms = new SqlParameter[]
                {
                    new SqlParameter("@tableName", (object)connData.dbTableName),
                    new SqlParameter("@columnName", (object)connData.dbIDFieldName)
                };
                return this.conn.executeSelectQuery(myQuery, prms);
            }
        }
        #endregion
    }
}
