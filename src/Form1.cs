/*
 * Upgrades an installed program in place, all inside Form1_Load. It reads the program's id,
 * version and file names from the first row of the local ver table, then picks a notice text by id
 * and version. It downloads the new executable to a temporary file, kills running processes with
 * the recorded name, and swaps the file in. It then sets version to new_ver in the table, starts
 * the new program and exits.
 */
using System;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Net;
using System.Diagnostics;
using System.Security.Cryptography;
using System.IO;

/// <summary>
/// 软件更新类
/// </summary>
namespace CopyPP
{
	/// <summary>
	/// Form1 的摘要说明。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.TabControl tabCtl;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.TabPage tabLog;
		private System.Windows.Forms.CheckBox ckStart;
		private System.Windows.Forms.StatusBar statusBar1;

		public Form1()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.tabCtl = new System.Windows.Forms.TabControl();
			this.tabLog = new System.Windows.Forms.TabPage();
			this.txtLog = new System.Windows.Forms.TextBox();
			this.ckStart = new System.Windows.Forms.CheckBox();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.tabCtl.SuspendLayout();
			this.tabLog.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabCtl
			// 
			this.tabCtl.Controls.Add(this.tabLog);
			this.tabCtl.Location = new System.Drawing.Point(0, 0);
			this.tabCtl.Name = "tabCtl";
			this.tabCtl.SelectedIndex = 0;
			this.tabCtl.Size = new System.Drawing.Size(600, 408);
			this.tabCtl.TabIndex = 0;
			this.tabCtl.Click += new System.EventHandler(this.tabCtl_Click);
			// 
			// tabLog
			// 
			this.tabLog.Controls.Add(this.txtLog);
			this.tabLog.Location = new System.Drawing.Point(4, 21);
			this.tabLog.Name = "tabLog";
			this.tabLog.Size = new System.Drawing.Size(592, 383);
			this.tabLog.TabIndex = 0;
			this.tabLog.Text = "日志";
			// 
			// txtLog
			// 
			this.txtLog.BackColor = System.Drawing.Color.White;
			this.txtLog.Location = new System.Drawing.Point(0, 0);
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLog.Size = new System.Drawing.Size(576, 250);
			this.txtLog.TabIndex = 0;
			this.txtLog.Text = "";
			// 
			// ckStart
			// 
			this.ckStart.ForeColor = System.Drawing.Color.Red;
			this.ckStart.Location = new System.Drawing.Point(432, 304);
			this.ckStart.Name = "ckStart";
			this.ckStart.TabIndex = 8;
			this.ckStart.Text = "启动选中帐号";
			this.ckStart.Visible = false;
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 275);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(600, 22);
			this.statusBar1.TabIndex = 1;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(600, 297);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.tabCtl);
			this.Controls.Add(this.ckStart);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "软件自动升级程序";
			this.Click += new System.EventHandler(this.Form1_Click);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Validated += new System.EventHandler(this.Form1_Validated);
			this.Activated += new System.EventHandler(this.Form1_Activated);
			this.tabCtl.ResumeLayout(false);
			this.tabLog.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}
		const int MaxPageSize=1024*500;
		const int MaxGoodsIdLen=40;
		const int BytesPerRead=1024;

		private void Form1_Load(object sender, System.EventArgs e)
		{			
			ShowLog("开始自动升级软件......",1);
						
			DataBase dataBase = new DataBase("ver.mdb");
			OleDbCommand cmd = new OleDbCommand("select soft_id,version,soft_name,file_name,en_name from ver");
			dataBase.Open();
			// Only the first row is read, and by column position. The select list must keep this
			// order: two Int32 columns, then three string columns.
			OleDbDataReader read = dataBase.ExecuteCmd4Reader(cmd);
			read.Read();
			int cur_soft_id =  read.GetInt32(0);
			int version=read.GetInt32(1);
			string name=read.GetString(2);
			string filename=read.GetString(3);
			// file_name is taken as relative to the upgrader's own startup folder.
			filename=Application.StartupPath+"\\"+filename;			
			string enname=read.GetString(4);
			read.Close();			
			dataBase.Close();

			string tip="";
			// The notice depends on id and version thresholds. The check at 189 runs after this
			// chain and can replace it: for id 1 at version 30, this branch sets a notice, and
			// then 189 overwrites it because 30 is also <= 36.
			if ( (1==cur_soft_id && version<=31) || (3==cur_soft_id && version<=29) )
			{
				tip="\r\n新功能:1.上架顺序优化 2.可以设置是否每次运行都自动清理推荐 ";
			}
			else if ( (5==cur_soft_id && version<=27) )
			{
				tip="\r\n新功能:1.可以设置是否每次运行都自动清理推荐 ";
			}
			else if ( (6==cur_soft_id && version<=27) )
			{
				tip="\r\n拍拍复制已重写核心代码，所有类目属性重新收集，复制更准确，由于数据库调整比较大，不能自动升级，只能手工升级。升级方法：１、重新运行本软件记一下注册码。２、删除原有软件。３、从弹出的地址下载最新版，还是用原来的注册码。 ";
				// For id 6 the upgrade is manual. A download page opens, version is set to new_ver
				// so the upgrade is not offered again, and the app exits without downloading.
				System.Diagnostics.Process.Start("http://downloads.example/soft/ppCopy.rar");  //此次大改动，提示可到官网下载，且必须删除原有版本，重新下载
				
				cmd.CommandText="update ver set version=new_ver";dataBase.ExecuteCmdNonQuery(cmd);
				ExitApp();
				return;
			}
			if ( (1==cur_soft_id && version<=36) )
			{
				tip="\r\n更新:解决了由于淘宝升级导致的不能推荐的问题. ";
			}
			
			if ( (2==cur_soft_id && version<=77) )  // 1512类目错误
			{
				// For id 2 up to version 77, rows with cid '1512' are deleted from ppcat and
				// ppoption through a DataBase made with its parameterless constructor.
				DataBase mydb=new DataBase();OleDbCommand mycmd=new OleDbCommand("delete from [ppcat] where cid='1512'");mydb.ExecuteCmdNonQuery(mycmd);
				mycmd.CommandText="delete from ppoption where cid='1512'";mydb.ExecuteCmdNonQuery(mycmd);
			}
			MessageBox.Show("升级程序准备开始下载最新版软件，请点击“确定”开始下载，可能要３０秒～２分钟才能下载完（视网速而定），在此期间请不要再运行本软件，下载完成后软件会自动运行。"+tip);
			ShowLog("正在结束本软件已运行的实例",1);
			string filew="http://downloads.example/soft/update/"+enname+".exe";
			ShowLog("正在下载最新版程序",1);
			WebClient webClient=new WebClient();
			// The download finishes before any process is killed or file deleted, so a failed
			// download leaves the old executable untouched.
			webClient.DownloadFile(filew,filename+".tmp");  //下载新的到临时文件
			// Processes are matched by the soft_name column, not by the file name.
			Process [] processes=Process.GetProcessesByName(name);
			foreach ( Process proc in processes)
			{
				proc.Kill();
			}
			// Gives the killed processes a second to release the executable before it is deleted.
			Thread.Sleep(1000);
			File.Delete(filename);	//删除旧的
            File.Move(filename+".tmp",filename);//更改文件名				
			// The stored version changes only after the new file is in place.
			cmd.CommandText="update ver set version=new_ver";dataBase.ExecuteCmdNonQuery(cmd);
			Process.Start(filename);//自动运行成功后退出升级程序
			ExitApp();
		}



		//log信息
		private void ShowLog(string log,int type)
		{
			// Once the log passes 20000 characters it is cleared, so its size stays bounded.
			if (this.txtLog.TextLength>20000)
			{
				this.txtLog.Text="";
				this.txtLog.Clear();
			}
			
			log = DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss]")+log+"\r\n";
			
			try
			{
				this.txtLog.AppendText(log);

				// The status bar holds only the newest timestamped line.
				this.statusBar1.Text = log;
			}
			catch(Exception)
			{
			}	
		}
		public void ExitApp() {
			System.Windows.Forms.Application.ExitThread();
			System.Windows.Forms.Application.Exit();
			this.Dispose();
		}
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.Closing -= new System.ComponentModel.CancelEventHandler(this.Form1_Closing);  // Mono's Application.Exit raises Closing again
			this.ExitApp();
		}

		private void Form1_Activated(object sender, System.EventArgs e)
		{
			// Processes pending window messages.
			Application.DoEvents();
		}

		private void Form1_Validated(object sender, System.EventArgs e)
		{
			Application.DoEvents();
		}

		private void Form1_Click(object sender, System.EventArgs e)
		{
			Application.DoEvents();
		}

		private void tabCtl_Click(object sender, System.EventArgs e)
		{
			Application.DoEvents();
		}
	}
}
