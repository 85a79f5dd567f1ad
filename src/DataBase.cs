/*
 * Opens an Access .mdb database through OLE DB and runs SQL against it, picking the ACE 12.0
 * provider in a 64-bit process and Jet 4.0 otherwise. Each constructor builds the connection
 * string once into strConn and wraps it in the shared connection con. Open, Close,
 * ExecuteCmd4Reader, ExecuteCmdNonQuery and ExecuteCmd4DataSet use that shared connection. The
 * remaining query methods build their own connection from strConn for each call and close it in a
 * finally block. ExecuteCmd4Reader does not open con itself, so the caller must call Open first
 * and Close after reading.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace CopyPP
{
    public partial class DataBase
    {
        /// <summary>
        /// Connection string built by whichever constructor ran; methods that need an isolated
        /// connection create a new one from it.
        /// </summary>
        private string strConn;        
        /// <summary>
        /// Shared connection, created closed. ExecuteCmdNonQuery and ExecuteCmd4DataSet open it
        /// themselves, so they throw if it is still open from an earlier Open call.
        /// </summary>
        private OleDbConnection con;
        /// <summary>
        /// 获取操作系统位数
        /// </summary>
        /// <returns></returns>
        public int GetSystemBit()
        {
            // IntPtr.Size gives the bitness of the running process, not of Windows: a 32-bit
            // process on 64-bit Windows gets 32 and therefore the Jet provider.
            return System.IntPtr.Size == 8 ? 64 : 32;
        }
        /// <summary>
        /// 是否win8及以后
        /// </summary>
        /// <returns></returns>
        public bool isWin8()
        {            
            Version vs = System.Environment.OSVersion.Version;
            Version v = new Version("6.2");
            // Version.CompareTo checks major, then minor, then build; 6.1.7601 is below 6.2 and
            // gives false, while 6.2.9200 is at or above it and gives true.
            if (vs.CompareTo(v) >= 0)
                return true;
            return false;
        }
        /// <summary>
        /// 默认
        /// 用的是config.mdb数据库的默认密码连接数据。
        /// </summary>
        public DataBase()
        {
            // The database is config.mdb in the application's startup folder.
            strConn = "Provider = Microsoft.Jet.Oledb.4.0;Data Source = " + Application.StartupPath + "\\config.mdb;Jet OLEDB:Database Password=DB_PASSWORD_PLACEHOLDER";
            // Jet 4.0 has no 64-bit build, so a 64-bit process gets ACE 12.0 on any Windows version.
            if(GetSystemBit()==64)
            {
                strConn = "Provider = Microsoft.ACE.OLEDB.12.0;Data Source = " + Application.StartupPath + "\\config.mdb;Jet OLEDB:Database Password=DB_PASSWORD_PLACEHOLDER";
            }
            // Only constructed here; no connection is opened until a method needs one.
            con = new OleDbConnection(strConn);
        }
        /// <summary>
        /// 创建一个数据库对象
        /// </summary>
        /// <param name="conStr">数据库路径</param>
        public DataBase(string conStr)
        {
            // conStr is a file name relative to the startup folder; "data\\a.mdb" becomes
            // StartupPath\data\a.mdb.
            strConn = "Provider = Microsoft.Jet.Oledb.4.0;Data Source = " + Application.StartupPath + "\\" + conStr + ";Jet OLEDB:Database Password=DB_PASSWORD_PLACEHOLDER";
            if(GetSystemBit()==64)
            {
                strConn = "Provider = Microsoft.ACE.OLEDB.12.0;Data Source = " + Application.StartupPath + "\\" + conStr + ";Jet OLEDB:Database Password=DB_PASSWORD_PLACEHOLDER";
            }
            con = new OleDbConnection(strConn);
        }
        /// <summary>
        /// 用于特殊情况。
        /// </summary>
        /// <param name="conStr">数据库路径</param>
        /// <param name="type">类型</param>
        public DataBase(string conStr, int type)
        {
            // Unlike the one-argument constructor, conStr is used as the full Data Source path
            // with nothing prepended.
            strConn = "Provider = Microsoft.Jet.Oledb.4.0;Data Source = " + conStr + ";Jet OLEDB:Database Password=DB_PASSWORD_PLACEHOLDER";
            if (GetSystemBit() == 64)
            {
                strConn = "Provider = Microsoft.ACE.OLEDB.12.0;Data Source = " + conStr + ";Jet OLEDB:Database Password=DB_PASSWORD_PLACEHOLDER";
            }
            con = new OleDbConnection(strConn);
        }
        /// <summary>
        /// 带密码的数据库
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="pwd"></param>
        public DataBase(string conStr, string pwd)
        {
            if(GetSystemBit()==64)
            {
                // pwd is inserted verbatim into the connection string, and the file is still
                // resolved relative to the startup folder.
                strConn = "Provider = Microsoft.ACE.OLEDB.12.0;Data Source = " + Application.StartupPath + "\\" + conStr + ";Jet OLEDB:Database Password=" + pwd;
            }
            else
            {
                strConn = "Provider = Microsoft.Jet.Oledb.4.0;Data Source = " + Application.StartupPath + "\\" + conStr + ";Jet OLEDB:Database Password=" + pwd;
            }
            con = new OleDbConnection(strConn);
        }
        /// <summary>
        /// 打开数据库连接
        /// </summary>
        public void Open()
        {
            con.Open();
        }
        /// <summary>
        /// 用于关闭数据库操作。关闭数据库的函数为con.Close();
        /// 只有进行完全部数据操作后关闭
        /// </summary>
        public void Close()
        {
            con.Close();
        }
        /// <summary>
        /// DataReader数据集，使用结果:cmd.Connection.Close();
        /// </summary>
        /// <param name="cmd">SQL命令</param>
        /// <returns>OleDbDataReader数据集</returns>
        public OleDbDataReader ExecuteCmd4Reader(OleDbCommand cmd)
        {
            cmd.Connection = con;
            // The reader runs on the shared connection, which must already be open; closing it
            // afterwards is left to the caller.
            return cmd.ExecuteReader();
        }
        /// <summary>
        /// 使用CommandText
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public int ExecuteCmdNonQuery(OleDbCommand cmd)
        {
            cmd.Connection = con;
            // Opened outside the try, so an open failure propagates directly with nothing to
            // close.
            con.Open();
            int temp = 0;
            try
            {
                // Holds the affected-row count reported by the provider, which is the method's
                // return value.
                temp = cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Only the message is carried over into a plain Exception; the original exception
                // type is not passed on.
                throw new Exception(e.Message);
            }
            finally
            {
                con.Close();
            }
            return temp;
        }
        /// <summary>
        /// DataReaderd数据集，对数据库进行建立缓存。使用结果:dtTemp.Rows[1]["dir_path"].ToString();
        /// </summary>
        /// <param name="cmd">SQL命令</param>
        /// <returns>返回DataSet数据集</returns>
        public DataSet ExecuteCmd4DataSet(OleDbCommand cmd, string dataMember)
        {
            cmd.Connection = con;
            // Because the connection is opened before Fill, the adapter leaves it open, and it is
            // closed in the finally block.
            con.Open();
            OleDbDataAdapter oleDbAdapter = new OleDbDataAdapter(cmd);
            DataSet dsTemp = new DataSet();
            try
            {
                // Rows land in a table named dataMember inside the returned DataSet.
                oleDbAdapter.Fill(dsTemp, dataMember);
            }
            finally
            {
                con.Close();
            }
            return dsTemp;
        }
        /// <summary>
        /// 获取插入数据的ID。
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public object ExecuteCmdScalar(OleDbCommand cmd)
        {
            // This local connection shadows the field, so the scalar query never touches the
            // shared connection's state.
            OleDbConnection con = new OleDbConnection(strConn);
            cmd.Connection = con;
            con.Open();
            object reObj;
            try
            {
                // ExecuteScalar returns the first column of the first row, or null when the query
                // yields no rows.
                reObj = cmd.ExecuteScalar();
            }
            finally
            {
                con.Close();
            }
            return reObj;
        }

        /// <summary>
        /// SQL语句看上去可以有很多，实际上每条语句最终以分号结束，所有语句都做成数组，执行SQL语句。
        /// </summary>
        /// <param name="cmds"></param>
        /// <returns></returns>     
        public int ExecuteCmds(OleDbCommand[] cmds)
        {
            OleDbConnection dbConnection = new OleDbConnection(strConn);
            try
            {
                dbConnection.Open();
            }
            catch (OleDbException oe)
            {
                throw new Exception(oe.Message);
            }
            // All commands share this transaction, so either every statement is committed together
            // or, on an OleDbException, all are rolled back.
            OleDbTransaction dbTransaction = dbConnection.BeginTransaction();
            try
            {
                foreach (OleDbCommand cmd in cmds)
                {
                    // Each command is rebound to this method's connection and transaction,
                    // overwriting whatever Connection it carried.
                    cmd.Connection = dbConnection;
                    cmd.Transaction = dbTransaction;
                    cmd.ExecuteNonQuery();
                }
                dbTransaction.Commit();
                // Success always reports 0; with an empty array the empty transaction commits and
                // 0 is returned.
                return 0;
            }
            catch (OleDbException ce)
            {
                dbTransaction.Rollback();
                throw new Exception(ce.Message);
            }
            finally
            {
                dbConnection.Close();
            }
        }

        /// <summary>
        /// 使用字符串，执行SQL语句。
        /// </summary>
        /// <param name="strOleDb">SQL字符串</param>
        /// <returns></returns>
        public int ExecuteNonQuery(string strOleDb)
        {
            OleDbConnection dbConnection = new OleDbConnection(strConn);
            OleDbCommand dbCmd = new OleDbCommand(strOleDb, dbConnection);
            dbConnection.Open();
            try
            {
                dbCmd.ExecuteNonQuery();
            }
            finally
            {
                dbConnection.Close();
            }
            // Returns 0 whatever the row count, so callers cannot learn how many rows changed.
            return 0;
        }

        /// <summary>
        /// 事务处理。
        /// 如果做的是查询操作，不能使用事务，返回的是空集。
        /// 如果做的是增、删、改操作，可以使用事务。
        /// </summary>
        /// <param name="strOleDbs">SQL字符串，字符串数组</param>
        /// <returns></returns>     
        public int ExecuteOleDbs(string[] strOleDbs)
        {
            OleDbConnection dbConnection = new OleDbConnection(strConn);
            OleDbCommand dbCmd = new OleDbCommand();
            try
            {
                dbConnection.Open();
            }
            catch (OleDbException oe)
            {
                throw new Exception(oe.Message);
            }
            // As in ExecuteCmds, the strings run as one unit: an OleDbException on any of them
            // rolls back all earlier ones before rethrowing.
            OleDbTransaction dbTransaction = dbConnection.BeginTransaction();
            try
            {
                dbCmd.Connection = dbConnection;
                dbCmd.Transaction = dbTransaction;
                foreach (string strOleDb in strOleDbs)
                {
                    // One command object is reused, with only its text swapped for each statement.
                    dbCmd.CommandText = strOleDb;
                    dbCmd.ExecuteNonQuery();
                }
                dbTransaction.Commit();
                return 0;
            }
            catch (OleDbException ce)
            {
                dbTransaction.Rollback();
                throw new Exception(ce.Message);
            }
            finally
            {
                dbCmd.Dispose();
                dbConnection.Close();
            }
        }
        /// <summary>
        /// 使用DataAdapter。
        /// </summary>
        /// <param name="strOleDb">SQL字符串</param>
        /// <returns></returns>
        public DataSet Execute4DataSet(string strOleDb)
        {
            OleDbConnection connection = new OleDbConnection(strConn);
            connection.Open();
            // The connection is opened before the adapter is built, so Fill keeps it open until
            // the finally block closes it.
            OleDbDataAdapter adapter = new OleDbDataAdapter(strOleDb, connection);
            DataSet ds = new DataSet();
            try
            {
                // With no table name given, Fill puts the results in the DataSet's default table,
                // named "Table".
                adapter.Fill(ds);
            }
            finally
            {
                connection.Close();
            }
            return ds;
        }

    }
}
