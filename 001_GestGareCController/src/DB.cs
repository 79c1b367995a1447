/*
 * Provides MySQL data access in which every method opens its own connection from the stored
 * connection string, runs one statement, script or query, and disposes the connection, so no state
 * is shared between calls beyond that string and they can be called in any order. DeleteData,
 * InsertData and UpDateData turn a DataTable into SQL text column by column, reading values only
 * from row 0, writing some numeric values straight into the text and binding the rest as numbered
 * parameters. The select helpers fill a new DataTable through an adapter. Most methods report
 * failure by returning false or null instead of throwing, but EseguiScript rethrows and
 * InsertDataConVettori has no catch at all.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace GestGareC_Controller
{
    public class DB
    {
        string connectionString;
        string connessioneremota;
        string connectionEP;

        /// <summary>
        /// Only the connection string is kept; each call builds and disposes its own
        /// MySqlConnection, so no open connection survives between calls.
        /// </summary>
        public DB(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public bool DeleteData(string tableName, DataTable DTKey)
        {
            
            string columns = "";
            string values = "";
            string value1 = "";
            int c = 0;
            try {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand("", connection);
                    foreach (DataColumn dc in DTKey.Columns)
                    {
                        c++;
                        values += "`" + dc.ColumnName + "` = ";
                        // A DBNull key value becomes an empty string here, so an Int32 key with no
                        // value leaves nothing after "=" and the statement fails, which returns
                        // false.
                        value1 = DTKey.Rows[0][dc.ColumnName].ToString();

                        // Int32 values are written into the text as they are, while every other
                        // type, including other numeric types, is bound as a string parameter
                        // whose name uses the counter c so each name is unique.
                        if ((dc.DataType.ToString() == "System.Int32"))
                        {
                            values += value1;
                        }
                        else
                        {
                            values += "@Key" + c;
                            cmd.Parameters.AddWithValue("@Key" + c, value1);
                        }
                        // The counter check puts AND between conditions but not after the last
                        // one.
                        if (c < DTKey.Columns.Count)
                            values += " AND ";
                    }
                    string sql = "DELETE FROM  " + tableName + " WHERE " + values;
                    cmd.CommandText = sql;
                    // The count of affected rows is not checked, so the method returns true even
                    // when no row matched the key.
                    cmd.ExecuteNonQuery();
                    connection.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool InsertData(string tableName, DataTable DT)
        {
            string columns = "";
            string values = "";
            string value = "";

            int c = 0;
            try
            {
                int tot = DT.Columns.Count;

                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    string sql = "";
                    MySqlCommand cmd = new MySqlCommand("", connection);
                    columns = "(";
                    values = "(";
                    foreach (DataColumn dc in DT.Columns)
                    {                        
                        c++;
                        columns += "`" + dc.ColumnName + "`";
                        if (c < tot)
                            columns += ", ";
                        value = DT.Rows[0][dc.ColumnName].ToString();
                        if ((dc.DataType.ToString() == "System.Int32"))
                        {
                            // A DBNull Int32 turns into an empty string, and the SQL literal NULL
                            // is written in its place.
                            values += value.Length == 0 ? "NULL" : value;
                        }
                        else if ((dc.DataType.ToString() == "System.Double") || (dc.DataType.ToString() == "System.Decimal"))
                        {
                            // ToString uses the current culture, which may give a comma as decimal
                            // separator, and SQL needs a dot, so 12,5 becomes 12.5.
                            values += value.Replace(",",".");
                        }
                        else
                        {
                            values += "@Value" + c;
                            // DateTime and bool values are bound as the original objects, so the
                            // provider receives typed values instead of culture-formatted strings.
                            // Every other non-numeric type is bound as its string form.
                            cmd.Parameters.AddWithValue("@Value" + c, (dc.DataType == typeof(DateTime) || dc.DataType == typeof(bool)) ? DT.Rows[0][dc.ColumnName] : value);
                        }
                        if (c < tot)
                            values += ", ";
                    }
                    // The column list begins with "(", so joining it straight after the table name
                    // without a space still gives valid SQL.
                    sql = "INSERT INTO " + tableName + columns + ") VALUES " + values + ")";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    connection.Close();
                }
                return true;
            }
            catch (Exception Ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Reads a script file by name from the fixed folder C:/GestGare25 and runs it with "$$" as
        /// the statement delimiter, so bodies that contain semicolons, such as procedure
        /// definitions, are not split. Exceptions, including a missing file, reach the caller.
        /// </summary>
        public void EseguiScript(string sql)
        {

            using (var conn = new MySqlConnection(connectionString))
            {
                try
                {
                    MySqlScript script = new MySqlScript(conn, File.ReadAllText($@"C:/GestGare25/{sql}"));
                    script.Delimiter = "$$";

                    script.Execute();
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
        }
        
        public void InsertDataConVettori(string tableName, string[] columnName, string[] data)
        {
            using(MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();

                string sql = "";

                sql = "INSERT INTO " + tableName + " (";
                for(int i = 0; i < columnName.Length; i++)
                {
                    sql += " " + columnName[i] + " " + (i == (columnName.Length - 1) ? "" : " , ");
                }

                
                sql += " ) VALUES ( ";
                
                for(int i = 0; i < data.Length; i++)
                {
                    sql += "@Data" + i.ToString().Trim() + " " + (i == (data.Length - 1) ? "" : " , ");

                }
                sql = sql + ")";
                
                MySqlCommand command = new MySqlCommand(sql, connection);


                for(int i = 0; i < data.Length; i++)
                {
                    command.Parameters.AddWithValue("@Data"+i.ToString().Trim(), data[i]);
                }

                command.ExecuteNonQuery();
                connection.Close();
            }
        }

        /// <summary>
        /// The SET list comes from row 0 of DT and the WHERE conditions from row 0 of DTKey, all
        /// bound on one command. Type handling matches InsertData for SET and DeleteData for WHERE,
        /// but column names here are not backtick-quoted. Returns false on any exception and true
        /// otherwise, even if no row matched.
        /// </summary>
        public bool UpDateData(string tableName, DataTable DT, DataTable DTKey)
        {

            string columns = "";
            string values = "";
            string value = "";
            int c = 0;
            try {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    string sql = "";
                    MySqlCommand cmd = new MySqlCommand("", connection);

                    foreach (DataColumn dc in DT.Columns)
                    {
                        c++;
                        columns += dc.ColumnName + " = ";
                        value = DT.Rows[0][dc.ColumnName].ToString();
                        if ((dc.DataType.ToString() == "System.Int32"))
                        {
                            columns += value.Length == 0 ? "NULL" : value;
                        }
                        else if ((dc.DataType.ToString() == "System.Double") || (dc.DataType.ToString() == "System.Decimal"))
                        {
                            columns += value.Replace(",", ".");
                        }
                        else
                        {
                            columns += "@Value" + c;
                            cmd.Parameters.AddWithValue("@Value" + c, (dc.DataType == typeof(DateTime) || dc.DataType == typeof(bool)) ? DT.Rows[0][dc.ColumnName] : value);
                        }
                        if (c < DT.Columns.Count)
                            columns += ", ";
                    }
                    // Resetting c is possible because key parameters use the @Key prefix and SET
                    // parameters use @Value, so the names cannot clash.
                    c = 0;
                    foreach (DataColumn dc in DTKey.Columns)
                    {
                        c++;
                        values += dc.ColumnName + " =";
                        value = DTKey.Rows[0][dc.ColumnName].ToString();

                        if ((dc.DataType.ToString() == "System.Int32"))
                        {
                            values += value;
                        }
                        else
                        {
                            values += "@Key" + c;
                            cmd.Parameters.AddWithValue("@Key" + c, value);
                        }
                        if (c < DTKey.Columns.Count)
                            values += " AND ";
                    }
                    sql = "UPDATE " + tableName + " SET " + columns + " WHERE " + values;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    connection.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public void sqlBulk()
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    MySqlBulkLoader bulk = new MySqlBulkLoader(connection);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Errore: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The adapter opens the closed connection for Fill and closes it again. It uses the
        /// default command timeout, unlike EseguiSelect, and returns null on any error, so callers
        /// must tell null apart from an empty table.
        /// </summary>
        public DataTable EP(string Q)
        {
            try
            {
                using (MySqlConnection CheckConnection = new MySqlConnection(connectionString))
                {
                    MySqlDataAdapter adapter = new MySqlDataAdapter();
                    adapter.SelectCommand = new MySqlCommand(Q, CheckConnection);
                    DataTable DT = new DataTable();
                    adapter.Fill(DT);
                    return DT;
                }
            }
            catch (Exception Ex)
            {
                return null;
            }
            
        }

        public async Task<DataTable> EseguiSelectAsync(string Q)
        {
            // The method has no await, so the query runs synchronously on the calling thread and
            // the returned task is already complete. An error gives null.
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    MySqlDataAdapter adapter = new MySqlDataAdapter();
                    adapter.SelectCommand = new MySqlCommand(Q, connection);
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
            catch (Exception ex)
            {
                string xx = ex.Message;
                return null;
            }
        }
        // Esegue una query generica senza restituire risultati
        public async Task<bool> EseguiQueryGenericaAsync(string Q)
        {
            // As in EseguiQueryGenerica, true only means no exception was raised, not that any row
            // was changed. With no await, the call blocks the caller.
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    if (connection.State == System.Data.ConnectionState.Closed)
                        connection.Open();

                    MySqlCommand command = new MySqlCommand(Q, connection);
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                return true; // Esecuzione completata con successo
            }
            catch (Exception ex)
            {
                return false; // Errore durante l'esecuzione
            }
        }

        public DataTable EseguiPivotIscrizioni(int anno, int gara)
        {
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    using (MySqlCommand command = new MySqlCommand("sp_pivot_iscrizioni", connection))
                    {
                        // A timeout of 0 lets the procedure run with no time limit.
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = 0; // Nessun timeout per la query

                        // Parametri per la stored procedure
                        command.Parameters.AddWithValue("@pAnno", anno);
                        command.Parameters.AddWithValue("@pGara", gara);

                        // Esegui la stored procedure e carica i risultati
                        using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
                        {
                            DataTable dt = new DataTable();
                            adapter.Fill(dt);
                            return dt;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string xx = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Same as EP except that the command has no time limit.
        /// </summary>
        public DataTable EseguiSelect(string Q)
        {
            try{
                using (MySqlConnection CheckConnection = new MySqlConnection(connectionString))
                {
                    MySqlDataAdapter adapter = new MySqlDataAdapter();
                    adapter.SelectCommand = new MySqlCommand(Q, CheckConnection);
                    adapter.SelectCommand.CommandTimeout = 0; // Deve preceedere il fill
                    DataTable DT = new DataTable();
                    adapter.Fill(DT);
                    return DT;
                }
            }
            catch (Exception Ex)
            {
                string ss = Ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Runs the text through MySqlScript on an opened connection with the default ";"
        /// delimiter, unlike the "$$" used by EseguiScript. Errors are printed to the console and
        /// not passed back.
        /// </summary>
        public void CreateProcedure(string sql)
        {
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    using (MySqlCommand command = new MySqlCommand(sql, connection))
                    {
                        connection.Open();
                        MySqlScript script = new MySqlScript(connection, sql);
                        script.Execute();
                    }
                }   
            }
            catch(Exception Ex)
            {
                Console.WriteLine(Ex.Message);
            }
        }


        /// <summary>
        /// Returns true when ExecuteNonQuery completes. Any exception gives false, and the error
        /// detail is discarded.
        /// </summary>
        public bool EseguiQueryGenerica(string Q)
        {
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    if (connection.State == System.Data.ConnectionState.Closed)
                        connection.Open();
                    
                    MySqlCommand command = new MySqlCommand(Q, connection);
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                return true;
            }
            catch (Exception Ex)
            {
                return false;
            }
        
        }

        /// <summary>
        /// Reads the Programma row for the year with the highest Gara and returns its value plus
        /// one as text, or "1" when the year has no rows. For example, a top value of 7 gives "8".
        /// The number is read by position from the third column, so it depends on the table's
        /// column order. A non-integer value or a query error returns null.
        /// </summary>
        public string UltimaGaraPerAnno(string anno)
        {
            try
            {
                using (MySqlConnection CheckConnection = new MySqlConnection(connectionString))
                {
                    MySqlDataAdapter adapter = new MySqlDataAdapter();
                    adapter.SelectCommand = new MySqlCommand("select * from Programma where Anno = @Anno order by Gara DESC limit 0,1", CheckConnection);
                    adapter.SelectCommand.Parameters.AddWithValue("@Anno", anno);
                    DataTable DT = new DataTable();
                    adapter.Fill(DT);
                    if (DT.Rows.Count == 0)
                    {
                        return "1";
                    }
                    else
                    {
                        return (Convert.ToInt32(DT.Rows[0][2].ToString().Trim()) + 1).ToString();
                    }
                }
            }
            catch (Exception Ex)
            {
                return null;
            }
        }
        /// <summary>
        /// The where and order strings are appended right after "from Programma " with no keywords
        /// or separators added, so callers must pass complete clauses, for example "where Anno =
        /// 2024 " and "order by Gara". The two dates come back formatted as day/month, and any
        /// error returns null.
        /// </summary>
        public DataTable CercaGaraRiassunto(string where, string order)
        {
            try
            {
                using (MySqlConnection CheckConnection = new MySqlConnection(connectionString))
                {
                    MySqlDataAdapter adapter = new MySqlDataAdapter();
                    adapter.SelectCommand = new MySqlCommand("Select ID, Anno,Gara,Denominazione1 'Descrizione',Specialita 'SP',DATE_FORMAT(Data_Inizio,'%d/%m') 'Data Inizio',DATE_FORMAT(Data_Fine,'%d/%m') 'Data Fine', Gara_Scorrere 'Scorrere' from Programma " + where + order, CheckConnection);
                    DataTable DT = new DataTable();
                    adapter.Fill(DT);
                    return DT;
                }
            }
            catch (Exception Ex)
            {
                return null;
            }
        }
    }
}
