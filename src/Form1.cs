/*
 * Runs a two-step window for generating three-layer code from a SQL Server database. The first
 * panel collects server, authentication mode and credentials, builds a connection string in
 * GetStringBuilder and checks it in TestConnection by opening a connection. A successful login
 * stores that string in DBHelper.DBConnectionString. The table queries made later by
 * btnGenerate_Click read that stored string, so login has to succeed first. The second panel takes
 * three namespace names and an output folder, then writes one DBHelper file plus a model, service
 * and manager file per table. Navigation only toggles which of the two overlapping panels is
 * visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using CodeBuilder.beans;
using CodeBuilder.io;
using CodeBuilder.utls;

namespace CodeBuilder
{
    public class Form1 : Form
    {
        /// <summary>
        /// panel1 and panel2 sit at nearly the same location and size, so the handlers show exactly
        /// one at a time to switch steps.
        /// </summary>
        private Panel panel1;
        private Label lblAuthentication;
        private Label lblServerName;
        private Label lblPassword;
        private Label lblUserName;
        private Label lblDatabaseName;
        private ComboBox cboAuthentication;
        private TextBox txtPassword;
        private TextBox txtUserName;
        private TextBox txtServerName;
        private Button btnLoad;
        private Button btnTestConnection;
        private Panel panel2;
        private Button btnGenerate;
        private TextBox txtBLL;
        private TextBox txtDAL;
        private TextBox txtModels;
        private Label lblDAL;
        private Label lblBLL;
        private Label lblModels;
        private Button btnReturn;
        private FolderBrowserDialog folderBrowserDialog1;
        private ComboBox cboDatabaseName;
        private IContainer components = null;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            txtServerName.Text = ".";
            btnLoad.Focus();
            panel1.Visible = true;
            panel2.Visible = false;
        }

        /// <summary>
        /// 切换身份验证方式并加载数据库列表
        /// </summary>
        private void cboAuthentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing first makes Items.Count zero, so the test below and the stored string both
            // target master rather than a database from the previous mode.
            cboDatabaseName.Items.Clear();
            // DropDownList style limits the choice to the two designer items, so any other
            // selection means SQL Server authentication.
            if (cboAuthentication.SelectedItem.ToString() == "Windows 身份验证")
            {
                txtUserName.Enabled = false;
                txtPassword.Enabled = false;
            }
            else
            {
                txtUserName.Enabled = true;
                txtPassword.Enabled = true;
            }
            // Callers compare against the exact success text, because on failure TestConnection
            // returns the exception message instead.
            string result = TestConnection();
            if (result == "连接正常！")
            {
                DBHelper.DBConnectionString = GetStringBuilder().ToString();
                IList<string> databases = DataBaseUtls.GetDataBase(txtServerName.Text.Trim(), txtUserName.Text.Trim(), txtPassword.Text.Trim());
                // Index 0 is a prompt, selected below, so until the user picks a database
                // cboDatabaseName.Text is this prompt and GetStringBuilder passes it as the
                // database name.
                cboDatabaseName.Items.Add("请选择数据库名称");
                foreach (string database in databases)
                {
                    cboDatabaseName.Items.Add(database);
                }
                cboDatabaseName.SelectedIndex = 0;
            }
            else
            {
                MessageBox.Show("数据库连接不正确！请测试……");
            }
        }

        private void btnTestConnection_Click(object sender, EventArgs e)
        {
            MessageBox.Show(TestConnection());
        }

        /// <summary>
        /// 拼接连接字符串
        /// </summary>
        private StringBuilder GetStringBuilder()
        {
            string server = txtServerName.Text.Trim();
            string user = txtUserName.Text.Trim();
            string password = txtPassword.Text.Trim();
            string database = "";
            // While the list is empty, the connection goes to master. With the defaults this gives
            // "server=.;database=master;uid=sa;pwd=sa;", and Windows authentication gives
            // "integrated security=true" in place of uid and pwd.
            if (cboDatabaseName.Items.Count > 0)
            {
                database = cboDatabaseName.Text;
            }
            else
            {
                database = "master";
            }
            // Each value is quoted where it holds a ';', '=' or quote, so it stays one setting.
            StringBuilder sb = new StringBuilder();
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "server", server);
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "database", database);
            if (cboAuthentication.Text == "Windows 身份验证")
            {
                DbConnectionStringBuilder.AppendKeyValuePair(sb, "integrated security", "true");
            }
            else
            {
                DbConnectionStringBuilder.AppendKeyValuePair(sb, "uid", user);
                DbConnectionStringBuilder.AppendKeyValuePair(sb, "pwd", password);
            }
            // AppendKeyValuePair separates pairs with ';' but adds none after the last pair, which
            // this closes.
            sb.Append(";");
            return sb;
        }

        /// <summary>
        /// 测试数据库连接
        /// </summary>
        private string TestConnection()
        {
            // A failed open never throws out of here; the result is either the success text or the
            // caught exception's message.
            string connStr = GetStringBuilder().ToString();
            string result = "";
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(connStr);
                if (conn != null)
                {
                    conn.Open();
                    result = "连接正常！";
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            // conn stays null only if the SqlConnection constructor itself threw, for example on a
            // malformed string; otherwise it is closed and disposed after both success and
            // failure.
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
            return result;
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            string result = TestConnection();
            if (result == "连接正常！")
            {
                // btnGenerate_Click later reads tables through DBHelper, so this assignment is
                // what lets generation work.
                DBHelper.DBConnectionString = GetStringBuilder().ToString();
                panel1.Visible = false;
                panel2.Visible = true;
                string database = "";
                // This repeats GetStringBuilder's choice: picking Shop gives Shop.Models, Shop.DAL
                // and Shop.BLL, and an empty list gives master.Models and so on.
                if (cboDatabaseName.Items.Count > 0)
                {
                    database = cboDatabaseName.Text;
                }
                else
                {
                    database = "master";
                }
                // This is skipped only when the combo box text is empty, which leaves the designer
                // defaults Models, DAL and BLL.
                if (database != "")
                {
                    txtModels.Text = database + ".Models";
                    txtDAL.Text = database + ".DAL";
                    txtBLL.Text = database + ".BLL";
                }
                panel2.Show();
            }
            else
            {
                MessageBox.Show("没有数选择据库名称，或连接不正确！请测试……");
            }
        }

        private void btnGenerate_Click(object sender, EventArgs e)
        {
            DialogResult chosen = folderBrowserDialog1.ShowDialog();
            string path = chosen == DialogResult.OK ? folderBrowserDialog1.SelectedPath : "";
            // An empty path means no folder has been chosen, or the dialog was cancelled, and
            // nothing is written.
            if (path != "")
            {
                string modelsNamespace = txtModels.Text.Trim();
                string dalNamespace = txtDAL.Text.Trim();
                string bllNamespace = txtBLL.Text.Trim();
                // These tables come from the connection string stored at the last successful
                // login, not from the current text boxes.
                IList<SQLTable> tables = TablesUtils.GetTables();
                // The shared helper is written once into the DAL namespace, then each table gets
                // its model, service and manager files in that order.
                DBHelperWrite.WriteDBHelper(path, dalNamespace);
                foreach (SQLTable table in tables)
                {
                    TableWrite.WriteTable(path, modelsNamespace, table);
                    ServicesWrite.BeanServicesWrite(path, dalNamespace, table);
                    ManagerWrite.WriteManage(path, bllNamespace, table);
                }
                MessageBox.Show("生成所有的类和方法了！", "最新消息");
            }
            else
            {
                MessageBox.Show("没有选择保存文件夹！", "最新消息");
            }
        }

        private void btnReturn_Click(object sender, EventArgs e)
        {
            // Entered values and the stored connection string are kept, so going back and logging
            // in again starts from them.
            panel1.Visible = true;
            panel2.Visible = false;
            panel1.Show();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// cboAuthentication starts with no selection, so its Text is empty and GetStringBuilder
        /// uses uid and pwd until the user picks a mode. AcceptButton makes Enter trigger
        /// btnLoad_Click.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.panel1 = new Panel();
            this.cboDatabaseName = new ComboBox();
            this.btnLoad = new Button();
            this.btnTestConnection = new Button();
            this.cboAuthentication = new ComboBox();
            this.txtPassword = new TextBox();
            this.txtUserName = new TextBox();
            this.txtServerName = new TextBox();
            this.lblDatabaseName = new Label();
            this.lblPassword = new Label();
            this.lblUserName = new Label();
            this.lblAuthentication = new Label();
            this.lblServerName = new Label();
            this.panel2 = new Panel();
            this.btnReturn = new Button();
            this.btnGenerate = new Button();
            this.txtBLL = new TextBox();
            this.txtDAL = new TextBox();
            this.txtModels = new TextBox();
            this.lblDAL = new Label();
            this.lblBLL = new Label();
            this.lblModels = new Label();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.FromArgb(0, 192, 192);
            this.panel1.BorderStyle = BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.cboDatabaseName);
            this.panel1.Controls.Add(this.btnLoad);
            this.panel1.Controls.Add(this.btnTestConnection);
            this.panel1.Controls.Add(this.cboAuthentication);
            this.panel1.Controls.Add(this.txtPassword);
            this.panel1.Controls.Add(this.txtUserName);
            this.panel1.Controls.Add(this.txtServerName);
            this.panel1.Controls.Add(this.lblDatabaseName);
            this.panel1.Controls.Add(this.lblPassword);
            this.panel1.Controls.Add(this.lblUserName);
            this.panel1.Controls.Add(this.lblAuthentication);
            this.panel1.Controls.Add(this.lblServerName);
            this.panel1.Location = new Point(2, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(455, 148);
            this.panel1.TabIndex = 0;
            // 
            // cboDatabaseName
            // 
            this.cboDatabaseName.ForeColor = Color.Red;
            this.cboDatabaseName.FormattingEnabled = true;
            this.cboDatabaseName.Location = new Point(123, 61);
            this.cboDatabaseName.Name = "cboDatabaseName";
            this.cboDatabaseName.Size = new Size(138, 20);
            this.cboDatabaseName.TabIndex = 12;
            // 
            // btnLoad
            // 
            this.btnLoad.Location = new Point(329, 101);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new Size(88, 23);
            this.btnLoad.TabIndex = 11;
            this.btnLoad.Text = "登    陆";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new EventHandler(this.btnLoad_Click);
            // 
            // btnTestConnection
            // 
            this.btnTestConnection.Location = new Point(329, 17);
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Size = new Size(88, 23);
            this.btnTestConnection.TabIndex = 10;
            this.btnTestConnection.Text = "测试连接";
            this.btnTestConnection.UseVisualStyleBackColor = true;
            this.btnTestConnection.Click += new EventHandler(this.btnTestConnection_Click);
            // 
            // cboAuthentication
            // 
            this.cboAuthentication.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboAuthentication.ForeColor = Color.Red;
            this.cboAuthentication.FormattingEnabled = true;
            this.cboAuthentication.Items.AddRange(new object[] {
            "Windows 身份验证",
            "SQL Server 身份验证"});
            this.cboAuthentication.Location = new Point(123, 34);
            this.cboAuthentication.Name = "cboAuthentication";
            this.cboAuthentication.Size = new Size(138, 20);
            this.cboAuthentication.TabIndex = 9;
            this.cboAuthentication.Tag = "";
            this.cboAuthentication.SelectedIndexChanged += new EventHandler(this.cboAuthentication_SelectedIndexChanged);
            // 
            // txtPassword
            // 
            this.txtPassword.ForeColor = Color.Red;
            this.txtPassword.Location = new Point(123, 114);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(138, 21);
            this.txtPassword.TabIndex = 8;
            this.txtPassword.Text = "sa";
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // txtUserName
            // 
            this.txtUserName.ForeColor = Color.Red;
            this.txtUserName.Location = new Point(123, 87);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new Size(138, 21);
            this.txtUserName.TabIndex = 7;
            this.txtUserName.Text = "sa";
            // 
            // txtServerName
            // 
            this.txtServerName.ForeColor = Color.Red;
            this.txtServerName.Location = new Point(123, 7);
            this.txtServerName.Name = "txtServerName";
            this.txtServerName.Size = new Size(138, 21);
            this.txtServerName.TabIndex = 5;
            this.txtServerName.Text = ".";
            // 
            // lblDatabaseName
            // 
            this.lblDatabaseName.AutoSize = true;
            this.lblDatabaseName.Location = new Point(34, 67);
            this.lblDatabaseName.Name = "lblDatabaseName";
            this.lblDatabaseName.Size = new Size(83, 12);
            this.lblDatabaseName.TabIndex = 4;
            this.lblDatabaseName.Text = "数据库名称 ：";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(34, 117);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(83, 12);
            this.lblPassword.TabIndex = 3;
            this.lblPassword.Text = "密      码 ：";
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new Point(34, 92);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new Size(83, 12);
            this.lblUserName.TabIndex = 2;
            this.lblUserName.Text = "用  户  名 ：";
            // 
            // lblAuthentication
            // 
            this.lblAuthentication.AutoSize = true;
            this.lblAuthentication.Location = new Point(34, 42);
            this.lblAuthentication.Name = "lblAuthentication";
            this.lblAuthentication.Size = new Size(83, 12);
            this.lblAuthentication.TabIndex = 1;
            this.lblAuthentication.Text = "身 份 验 证：";
            // 
            // lblServerName
            // 
            this.lblServerName.AutoSize = true;
            this.lblServerName.Location = new Point(34, 17);
            this.lblServerName.Name = "lblServerName";
            this.lblServerName.Size = new Size(83, 12);
            this.lblServerName.TabIndex = 0;
            this.lblServerName.Text = "服务器名称 ：";
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.FromArgb(0, 192, 192);
            this.panel2.BorderStyle = BorderStyle.Fixed3D;
            this.panel2.Controls.Add(this.btnReturn);
            this.panel2.Controls.Add(this.btnGenerate);
            this.panel2.Controls.Add(this.txtBLL);
            this.panel2.Controls.Add(this.txtDAL);
            this.panel2.Controls.Add(this.txtModels);
            this.panel2.Controls.Add(this.lblDAL);
            this.panel2.Controls.Add(this.lblBLL);
            this.panel2.Controls.Add(this.lblModels);
            this.panel2.Location = new Point(2, 5);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(455, 148);
            this.panel2.TabIndex = 1;
            // 
            // btnReturn
            // 
            this.btnReturn.Location = new Point(328, 16);
            this.btnReturn.Name = "btnReturn";
            this.btnReturn.Size = new Size(88, 23);
            this.btnReturn.TabIndex = 12;
            this.btnReturn.Text = "返回上一步";
            this.btnReturn.UseVisualStyleBackColor = true;
            this.btnReturn.Click += new EventHandler(this.btnReturn_Click);
            // 
            // btnGenerate
            // 
            this.btnGenerate.Location = new Point(328, 80);
            this.btnGenerate.Name = "btnGenerate";
            this.btnGenerate.Size = new Size(88, 23);
            this.btnGenerate.TabIndex = 11;
            this.btnGenerate.Text = "生    成";
            this.btnGenerate.UseVisualStyleBackColor = true;
            this.btnGenerate.Click += new EventHandler(this.btnGenerate_Click);
            // 
            // txtBLL
            // 
            this.txtBLL.ForeColor = Color.Red;
            this.txtBLL.Location = new Point(135, 88);
            this.txtBLL.Name = "txtBLL";
            this.txtBLL.Size = new Size(138, 21);
            this.txtBLL.TabIndex = 7;
            this.txtBLL.Text = "BLL";
            // 
            // txtDAL
            // 
            this.txtDAL.ForeColor = Color.Red;
            this.txtDAL.Location = new Point(135, 51);
            this.txtDAL.Name = "txtDAL";
            this.txtDAL.Size = new Size(138, 21);
            this.txtDAL.TabIndex = 6;
            this.txtDAL.Text = "DAL";
            // 
            // txtModels
            // 
            this.txtModels.ForeColor = Color.Red;
            this.txtModels.Location = new Point(135, 14);
            this.txtModels.Name = "txtModels";
            this.txtModels.Size = new Size(138, 21);
            this.txtModels.TabIndex = 5;
            this.txtModels.Text = "Models";
            // 
            // lblDAL
            // 
            this.lblDAL.AutoSize = true;
            this.lblDAL.Location = new Point(34, 54);
            this.lblDAL.Name = "lblDAL";
            this.lblDAL.Size = new Size(89, 12);
            this.lblDAL.TabIndex = 4;
            this.lblDAL.Text = "DAO命名空间 ：";
            // 
            // lblBLL
            // 
            this.lblBLL.AutoSize = true;
            this.lblBLL.Location = new Point(34, 91);
            this.lblBLL.Name = "lblBLL";
            this.lblBLL.Size = new Size(95, 12);
            this.lblBLL.TabIndex = 2;
            this.lblBLL.Text = "逻辑命名空间 ：";
            // 
            // lblModels
            // 
            this.lblModels.AutoSize = true;
            this.lblModels.Location = new Point(34, 17);
            this.lblModels.Name = "lblModels";
            this.lblModels.Size = new Size(95, 12);
            this.lblModels.TabIndex = 0;
            this.lblModels.Text = "实体命名空间 ：";
            // 
            // Form1
            // 
            this.AcceptButton = this.btnLoad;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlText;
            this.ClientSize = new Size(460, 155);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ASP.NET三层代码生成器";
            this.Load += new EventHandler(this.Form1_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
