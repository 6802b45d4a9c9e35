using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CodeBuilder.beans;
using CodeBuilder.io;
using CodeBuilder.utls;
using Xunit;

namespace CodeBuilder.Tests
{
    /// <summary>
    /// The user's jobs, each through Form1 as the program joins it, against the SQL Server stand-in.
    /// </summary>
    public class JobTests : IClassFixture<StandIn>
    {
        private readonly StandIn standIn;

        public JobTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        private static T Get<T>(Form1 form, string field)
        {
            // GetField gives null for a name that doesn't exist, so a renamed control surfaces as
            // a NullReferenceException here.
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static string TestConnection(Form1 form)
        {
            // The method takes no arguments. An exception it throws arrives wrapped in a
            // TargetInvocationException.
            return (string)typeof(Form1).GetMethod("TestConnection", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
        }

        private static string GetStringBuilder(Form1 form)
        {
            return typeof(Form1).GetMethod("GetStringBuilder", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null).ToString();
        }

        /// <summary>While the returned timer runs, each MessageBox shown is answered as the user's OK does.</summary>
        private static Timer AnswerMessageBoxes()
        {
            // This is the Windows Forms timer, so Tick runs on the UI thread's message loop every
            // 50 ms until the caller disposes it.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // The list is copied first, because closing a form removes it from OpenForms while
                // it is being enumerated.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    open.Close();
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>The window as it starts, pointed at the stand-in.</summary>
        private Form1 Start()
        {
            Form1 form = new Form1();
            form.Show();
            Get<TextBox>(form, "txtServerName").Text = standIn.Server;
            return form;
        }

        /// <summary>SQL Server authentication, database Shop, then 登陆.</summary>
        private Form1 LogIn()
        {
            Form1 form = Start();
            // Index 1 is SQL Server authentication. Setting it runs the change handler, which
            // tests the connection to master and fills the database list, so Shop can be selected
            // next.
            Get<ComboBox>(form, "cboAuthentication").SelectedIndex = 1;
            Get<ComboBox>(form, "cboDatabaseName").SelectedItem = "Shop";
            // PerformClick runs the login handler synchronously, so the panels and namespaces are
            // set when LogIn returns.
            Get<Button>(form, "btnLoad").PerformClick();
            return form;
        }

        [Fact]
        public void StartShowsTheConnectionPanel()
        {
            using (Form1 form = new Form1())
            {
                Assert.Equal(16, form.Icon.Width);
                form.Show();
                Assert.True(Get<Panel>(form, "panel1").Visible);
                Assert.False(Get<Panel>(form, "panel2").Visible);
                Assert.Equal(".", Get<TextBox>(form, "txtServerName").Text);
                Assert.Equal("sa", Get<TextBox>(form, "txtUserName").Text);
                Assert.Equal("sa", Get<TextBox>(form, "txtPassword").Text);
            }
        }

        [Fact]
        public void TestConnectionGivesTheServersAnswer()
        {
            // 测试连接 shows what TestConnection returns in a MessageBox.
            using (Form1 form = Start())
            {
                // This is the exact text TestConnection returns when the connection opens.
                Assert.Equal("连接正常！", TestConnection(form));
                Get<TextBox>(form, "txtPassword").Text = "wrong";
                Assert.Contains("Login failed for user 'sa'.", TestConnection(form));
            }
        }

        [Fact]
        public void AuthenticationSwitchesTheBoxesAndListsTheDatabases()
        {
            using (Form1 form = Start())
            using (AnswerMessageBoxes())
            {
                ComboBox authentication = Get<ComboBox>(form, "cboAuthentication");
                ComboBox databases = Get<ComboBox>(form, "cboDatabaseName");
                authentication.SelectedIndex = 0;
                Assert.False(Get<TextBox>(form, "txtUserName").Enabled);
                Assert.False(Get<TextBox>(form, "txtPassword").Enabled);
                // Windows authentication asks for the Windows account, not sa; the stand-in takes
                // only SQL logins, so nothing is listed.
                Assert.Equal("server=" + standIn.Server + ";database=master;integrated security=true;", GetStringBuilder(form));
                Assert.Empty(databases.Items);
                authentication.SelectedIndex = 1;
                Assert.True(Get<TextBox>(form, "txtUserName").Enabled);
                Assert.True(Get<TextBox>(form, "txtPassword").Enabled);
                Assert.Equal(new[] { "请选择数据库名称", "master", "Shop" }, databases.Items.Cast<string>());
                // Switching to SQL authentication also leaves DBHelper pointing at master with the
                // entered user and password.
                Assert.Equal("server=" + standIn.Server + ";database=master;uid=sa;pwd=sa;", DBHelper.DBConnectionString);

                // With a wrong password the handler clears the list, its test fails and it ends in a
                // MessageBox: the same steps up to that.
                Get<TextBox>(form, "txtPassword").Text = "wrong";
                // The list is cleared here by hand, taking the handler's place so that no
                // MessageBox opens.
                databases.Items.Clear();
                Assert.NotEqual("连接正常！", TestConnection(form));
                Assert.Empty(databases.Items);
            }
        }

        [Fact]
        public void LogInShowsTheNamespaces()
        {
            using (Form1 form = LogIn())
            {
                Assert.False(Get<Panel>(form, "panel1").Visible);
                Assert.True(Get<Panel>(form, "panel2").Visible);
                Assert.Equal("Shop.Models", Get<TextBox>(form, "txtModels").Text);
                Assert.Equal("Shop.DAL", Get<TextBox>(form, "txtDAL").Text);
                Assert.Equal("Shop.BLL", Get<TextBox>(form, "txtBLL").Text);
                Assert.Contains("database=Shop;", DBHelper.DBConnectionString);
            }
        }

        [Fact]
        public void GenerateWritesThreeLayersThatCompile()
        {
            // A fresh folder under the temp path keeps this run apart from files left by earlier
            // runs.
            string path = Path.Combine(Path.GetTempPath(), "codebuilder-" + Guid.NewGuid().ToString("N"));
            using (Form1 form = LogIn())
            {
                // 生成 after its FolderBrowserDialog, in the handler's order.
                IList<SQLTable> tables = TablesUtils.GetTables();
                // This must run after LogIn, because the generated DBHelper embeds the connection
                // string, which now names Shop.
                DBHelperWrite.WriteDBHelper(path, Get<TextBox>(form, "txtDAL").Text.Trim());
                foreach (SQLTable table in tables)
                {
                    // For each table, TableWrite runs first, then ServicesWrite, then
                    // ManagerWrite, because each later writer reads the MyNameSpace fields set by
                    // the earlier ones for its using lines.
                    TableWrite.WriteTable(path, Get<TextBox>(form, "txtModels").Text.Trim(), table);
                    ServicesWrite.BeanServicesWrite(path, Get<TextBox>(form, "txtDAL").Text.Trim(), table);
                    ManagerWrite.WriteManage(path, Get<TextBox>(form, "txtBLL").Text.Trim(), table);
                }
            }
            string[] files = Directory.GetFiles(path, "*.cs", SearchOption.AllDirectories);
            // Ordinal order puts D before O before U, and "Orders." before "OrdersM" because '.'
            // sorts before 'M'.
            Assert.Equal(new[] { "DBHelper.cs", "Orders.cs", "OrdersManager.cs", "OrdersServices.cs", "Users.cs", "UsersManager.cs", "UsersServices.cs" },
                files.Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            string orders = File.ReadAllText(files.Single(f => f.EndsWith("OrdersServices.cs")));
            Assert.Contains("insert into Orders values(@userId,@Total,@Paid)", orders);
            // The userId foreign key column is loaded as a Users entity through its key, and its
            // value is converted from the column's own name.
            Assert.Contains("temp.UserId = UsersServices.GetUsersByKey(Convert.ToInt32(dr[\"userId\"]));", orders);
            Assert.Contains("public Users UserId { get; set; }", File.ReadAllText(files.Single(f => f.EndsWith("Orders.cs"))));

            // This needs the Mono C# compiler mcs on the PATH. Each file path is quoted, and only
            // System.Data.dll is referenced besides the defaults.
            Process mcs = Process.Start(new ProcessStartInfo("mcs", "-target:library -r:System.Data.dll -out:\"" + path + "/generated.dll\" \"" + string.Join("\" \"", files) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Both outputs are read before WaitForExit and are shown as the assertion message if
            // compilation fails.
            string output = mcs.StandardOutput.ReadToEnd() + mcs.StandardError.ReadToEnd();
            mcs.WaitForExit();
            Assert.True(mcs.ExitCode == 0, output);
            // The DateTime filter of GetAny tests a value that is set, not one that can never be null.
            Assert.DoesNotContain("CS0472", output);
            // The folder is removed only when every assertion above has passed.
            Directory.Delete(path, true);
        }

        [Fact]
        public void ReturnGoesBackToTheConnectionPanel()
        {
            using (Form1 form = LogIn())
            {
                // The return button is clicked synchronously, so the panels have switched back by
                // the next line.
                Get<Button>(form, "btnReturn").PerformClick();
                Assert.True(Get<Panel>(form, "panel1").Visible);
                Assert.False(Get<Panel>(form, "panel2").Visible);
            }
        }
    }
}
