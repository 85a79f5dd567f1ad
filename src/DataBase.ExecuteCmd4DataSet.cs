/*
 * Runs a select command on its own new connection opened from strConn and returns a new filled
 * DataSet; the connection is closed even when Fill throws.
 */
using System.Data;
using System.Data.OleDb;

namespace CopyPP
{
	#region 操作数据库的类
	public partial class DataBase
	{
		public DataSet ExecuteCmd4DataSet (OleDbCommand cmd)
		{
			OleDbConnection con4DataSet = new OleDbConnection(strConn);
			cmd.Connection = con4DataSet;
			con4DataSet.Open();
			OleDbDataAdapter adapter = new OleDbDataAdapter (cmd);
			DataSet ds = new DataSet();
			try
			{
				adapter.Fill (ds);
			}
			finally
			{
				con4DataSet.Close();
			}
			return ds;
		}
	}
	#endregion
}
