// Stand-in for ApServerProvider.RemotingProxy, the client of the MES application server, and
// for the server's SQL Server database, neither of which is on these machines. It runs the T-SQL
// that it is given on a local SQLite database (Mono.Data.Sqlite), adapting the dialect by rules
// at run time, and does the work of the stored procedure sys_create_orderno. Only the members
// that the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace ApServerProvider
{
    public class RemotingProxy : ICloneable, IDisposable
    {
        private string _database;
        private SqliteConnection _connection;
        private SqliteTransaction _transaction;

        public RemotingProxy(string database, string userId)
        {
            _database = database;
            UserID = userId;
            _connection = new SqliteConnection("Data Source=" + database);
            _connection.Open();
            // Every clone has its own connection: wait for another one's write lock.
            using (SqliteCommand cmd = new SqliteCommand("PRAGMA busy_timeout=10000", _connection))
                cmd.ExecuteNonQuery();
        }

        public string UserID { get; private set; }

        public DateTime GetServerTime()
        {
            return DateTime.Now;
        }

        public object Clone()
        {
            return new RemotingProxy(_database, UserID);
        }

        public void BeginTrans()
        {
            _transaction = _connection.BeginTransaction();
        }

        public void Commit()
        {
            _transaction.Commit();
            _transaction = null;
        }

        public void Rollback()
        {
            if (_transaction != null)
                _transaction.Rollback();
            _transaction = null;
        }

        public void Dispose()
        {
            Rollback();
            _connection.Dispose();
        }

        public DataTable GetDataTable(string sql)
        {
            return GetDataTable(sql, null);
        }

        public DataTable GetDataTable(string sql, Hashtable param)
        {
            DataTable dt = new DataTable();
            using (SqliteCommand cmd = CreateCommand(sql, param))
            using (SqliteDataAdapter da = new SqliteDataAdapter(cmd))
                da.Fill(dt);
            return dt;
        }

        public object GetScalar(string sql)
        {
            return GetScalar(sql, null);
        }

        public object GetScalar(string sql, Hashtable param)
        {
            if (Regex.IsMatch(sql, @"^\s*exec\s+sys_create_orderno\s+@Type\s*,\s*@Prefix\s*,\s*''\s*$", RegexOptions.IgnoreCase))
                return CreateOrderNo(param["@Type"].ToString(), param["@Prefix"].ToString());
            using (SqliteCommand cmd = CreateCommand(sql, param))
                return cmd.ExecuteScalar();
        }

        public void ExecuteSqlTransaction(List<string> listSql, List<Hashtable> listParam)
        {
            bool isOwnTransaction = _transaction == null;
            if (isOwnTransaction)
                BeginTrans();
            try
            {
                for (int i = 0; i < listSql.Count; i++)
                    using (SqliteCommand cmd = CreateCommand(listSql[i], listParam[i]))
                        cmd.ExecuteNonQuery();
                if (isOwnTransaction)
                    Commit();
            }
            catch
            {
                if (isOwnTransaction)
                    Rollback();
                throw;
            }
        }

        private SqliteCommand CreateCommand(string sql, Hashtable param)
        {
            SqliteCommand cmd = new SqliteCommand(ToSqlite(sql), _connection, _transaction);
            if (param != null)
                foreach (DictionaryEntry de in param)
                    cmd.Parameters.AddWithValue(de.Key.ToString(), de.Value);
            return cmd;
        }

        //sys_create_orderno: 前缀 + yyyyMMdd + 当日流水号, 总长度为类型中的数字("sn13": 13位)
        private string CreateOrderNo(string type, string prefix)
        {
            string strDate = GetServerTime().ToString("yyyyMMdd");
            Hashtable param = new Hashtable(3);
            param.Add("@type", type);
            param.Add("@prefix", prefix);
            param.Add("@ymd", strDate);
            ExecuteSqlTransaction(new List<string> {
                "INSERT OR IGNORE INTO sys_orderno (type,prefix,ymd,seq) VALUES (@type,@prefix,@ymd,0)",
                "UPDATE sys_orderno SET seq=seq+1 WHERE type=@type AND prefix=@prefix AND ymd=@ymd" },
                new List<Hashtable> { param, param });
            string strSeq = GetScalar("SELECT seq FROM sys_orderno WHERE type=@type AND prefix=@prefix AND ymd=@ymd", param).ToString();
            int iLength = Convert.ToInt32(Regex.Match(type, @"\d+").Value) - prefix.Length - strDate.Length;
            return prefix + strDate + strSeq.PadLeft(iLength, '0');
        }

        //T-SQL -> SQLite
        private static string ToSqlite(string sql)
        {
            sql = sql.Trim();
            Match top = Regex.Match(sql, @"^SELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bTOP\s+\d+\s", "", RegexOptions.IgnoreCase);
            if (top.Success)
                sql += " LIMIT " + top.Groups[1].Value;
            sql = Regex.Replace(sql, @"^DELETE\s+(?!FROM\s)", "DELETE FROM ", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"CONVERT\s*\(\s*VARCHAR\s*\(\s*10\s*\)\s*,\s*GETDATE\s*\(\s*\)\s*,\s*(111|108)\s*\)",
                m => m.Groups[1].Value == "111" ? "strftime('%Y/%m/%d','now','localtime')" : "strftime('%H:%M:%S','now','localtime')",
                RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bNEWID\s*\(\s*\)", m => "'" + Guid.NewGuid().ToString().ToUpper() + "'", RegexOptions.IgnoreCase);

            // RIGHT(x,n) -> substr(x,-n): x may hold nested parentheses.
            Match right;
            while ((right = Regex.Match(sql, @"\bRIGHT\s*\(", RegexOptions.IgnoreCase)).Success)
            {
                int start = right.Index + right.Length, end = start, comma = -1, depth = 1;
                bool isQuoted = false;
                for (; depth > 0; end++)
                {
                    char c = sql[end];
                    if (c == '\'')
                        isQuoted = !isQuoted;
                    else if (isQuoted)
                        continue;
                    else if (c == '(')
                        depth++;
                    else if (c == ')')
                        depth--;
                    else if (c == ',' && depth == 1)
                        comma = end;
                }
                sql = sql.Substring(0, right.Index) + "substr(" + sql.Substring(start, comma - start) + ",-"
                    + sql.Substring(comma + 1, end - 2 - comma).Trim() + ")" + sql.Substring(end);
            }
            return sql;
        }
    }
}
