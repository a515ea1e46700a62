/*
 * Drives the query builder dialog and the connection tester against a live test database, acting
 * on each modal dialog from a Windows Forms timer while the call that shows it blocks. Each test
 * gets a fresh temp folder and a cleared default-tab registry value, which Dispose puts back, and
 * starts with no cached table list for the default connection. Drive runs Step actions, built by
 * On, on the newest visible form of the matching type, reaching private controls by reflection
 * through Field, and collects every message box it closes. The two 32-bit tests go through a
 * helper process instead, and in one a separate thread clicks the helper's window with xdotool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Microsoft.Win32;
using TaldaRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The query builder dialog and the connection test against the PostgreSQL test database that
    /// .ci/run makes (tests/database.sql), reached through unixODBC and the psqlODBC driver. The
    /// dialogs are opened as the code opens them and worked through their controls (no other test
    /// runs meanwhile: tests/xunit.runner.json).
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The code under test reads its default tab from this key, and
        /// DefaultTabBox_NextDialogOpensOnThatTab checks what the dialog writes there.
        /// </summary>
        private const string strRegistryKey = "SOFTWARE\\TELBELOR\\Dalladex";
        /// <summary>
        /// Per-test folder, ending in a directory separator, given to the code under test as its
        /// temp path; ClickOkInTheHelper also finds this test's helper process by it.
        /// </summary>
        private readonly string m_strTempPath;
        /// <summary>
        /// The default-tab value found before the test, or null if there was none, so Dispose can
        /// restore it.
        /// </summary>
        private readonly object m_oSavedDefaultTab;

        public DatabaseTests()
        {
            // The "N" format gives 32 hex digits without hyphens, so no two test instances share a
            // folder.
            m_strTempPath = Path.Combine(Path.GetTempPath(), "db_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_strTempPath);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strRegistryKey))
            {
                // Saved and then removed so every test starts from the dialog's own choice of tab;
                // DeleteValue with false doesn't throw when the value is absent.
                m_oSavedDefaultTab = key.GetValue("QueryBuilderDefault");
                key.DeleteValue("QueryBuilderDefault", false);
                // Flush commits the removal before the code under test opens the same key.
                key.Flush();
            }
            // With no cache file for the default connection, the dialog has to load the table list
            // from the database, which is what TablesTab_ChosenTableIsTheResult checks.
            if (File.Exists(CacheFile(OdbcConnection())))
                File.Delete(CacheFile(OdbcConnection()));
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strRegistryKey))
            {
                // With no saved value, whatever the test wrote, such as "SQL" or "Table", is
                // removed; otherwise the saved value is written back.
                if (m_oSavedDefaultTab == null)
                    key.DeleteValue("QueryBuilderDefault", false);
                else
                    key.SetValue("QueryBuilderDefault", m_oSavedDefaultTab);
                key.Flush();
            }
            // The recursive delete also removes anything the code under test left in the folder.
            Directory.Delete(m_strTempPath, true);
        }

        // The settings .ci/run gives the test database, with the same defaults.
        private static string Setting(string strName, string strDefault)
        {
            // An unset or empty variable falls back to the default, so the tests need no setup
            // where the database uses the defaults.
            string strValue = Environment.GetEnvironmentVariable(strName);
            return string.IsNullOrEmpty(strValue) ? strDefault : strValue;
        }

        private static string OdbcConnection(string strPassword = null)
        {
            // A password argument replaces only Pwd, so OdbcConnection("wrong") names the same
            // server, database and user but fails authentication.
            return "odbc:Driver={PostgreSQL Unicode};Server=" + Setting("DATABASE_TEST_SERVER", "localhost")
                + ";Database=" + Setting("DATABASE_TEST_NAME", "taldario_test")
                + ";Uid=" + Setting("DATABASE_TEST_USER", "taldario")
                + ";Pwd=" + (strPassword ?? Setting("DATABASE_TEST_PASSWORD", "taldario_pw"));
        }

        /// <summary>
        /// The table list cache of a connection: under the user's application data, named by the
        /// SHA-256 of the connection string the dialog uses (without "odbc:").
        /// </summary>
        private static string CacheFile(string strConnection)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Substring(5) drops the five characters of "odbc:", and the rest is hashed as
                // UTF-8; because Pwd is part of that text, each password gets its own cache file.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(strConnection.Substring(5)));
                // BitConverter.ToString gives uppercase hex pairs joined by hyphens, so removing
                // the hyphens leaves a 64-character name before ".txt".
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalladex", "VQBCache",
                    BitConverter.ToString(hash).Replace("-", "") + ".txt");
            }
        }

        private static T Field<T>(object o, string strName)
        {
            // GetField searches only the runtime type; a name with no matching field makes it
            // return null, so the call ends in NullReferenceException, and a field of another type
            // fails the cast.
            return (T)o.GetType().GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
        }

        private static void Click(object form, string strButton)
        {
            // PerformClick raises the button's Click as a user's click would, so OK and Cancel
            // close the dialog through its own handlers.
            Field<Button>(form, strButton).PerformClick();
        }

        private static void SelectTab(BuildQuery bq, string strTab)
        {
            // Setting SelectedTab raises the tab control's selection events, so the dialog reacts
            // as if the user had clicked that tab.
            Field<TabControl>(bq, "tabControl1").SelectedTab = Field<TabPage>(bq, strTab);
        }

        private static bool IsOnTab(BuildQuery bq, string strTab)
        {
            return Field<TabControl>(bq, "tabControl1").SelectedTab == Field<TabPage>(bq, strTab);
        }

        private static void SelectTable(BuildQuery bq, string strTable)
        {
            // The item index is taken from the name's position in LoadTables, so the list view
            // rows must follow the order LoadTables returns, and a missing name gives -1; clearing
            // first leaves exactly one row selected.
            ListView list = Field<ListView>(bq, "listBox_Tables");
            list.SelectedIndices.Clear();
            list.SelectedIndices.Add(Array.IndexOf(bq.LoadTables(), strTable));
        }

        private static List<string> GridValues(BuildQuery bq)
        {
            List<string> values = new List<string>();
            // Column 0 holds the parameter name and column 2 its value; a cell with no value joins
            // as empty, so an unfilled p_id reads "p_id=".
            foreach (DataGridViewRow row in Field<DataGridView>(bq, "dataGridView_Sprocs").Rows)
                values.Add(row.Cells[0].Value + "=" + row.Cells[2].Value);
            return values;
        }

        private static void SelectSproc(BuildQuery bq, string strName)
        {
            ListBox list = Field<ListBox>(bq, "listBox_Sprocs");
            // FindStringExact returns -1 when nothing matches, which leaves no item selected; a
            // match changes the selection and the grid is refilled for that procedure.
            list.SelectedIndex = list.FindStringExact(strName);
        }

        /// <summary>
        /// Makes the call while a timer works the modal dialogs it opens: each step runs once on
        /// the newest visible form of its type, in order; message boxes are closed and their
        /// "caption: text" kept. A step that fails closes its form and fails the test.
        /// </summary>
        private static List<string> Drive(Action call, params Step[] steps)
        {
            List<string> messages = new List<string>();
            List<Exception> failures = new List<Exception>();
            int nStep = 0;
            // True from the moment a step is queued until its action returns, so no later step
            // starts while an earlier one is still inside its action, for example one whose Test
            // click opened a message box.
            bool bBusy = false;
            // The 60-second limit runs from here and covers all the steps of one Drive call, not
            // each dialog separately.
            Stopwatch watch = Stopwatch.StartNew();
            using (Timer timer = new Timer())
            {
                // The timer ticks on this UI thread and keeps firing while call() is blocked,
                // because each modal dialog runs its own message loop.
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    Form top = null;
                    // OpenForms lists forms in the order they were opened, so the last visible one
                    // is the newest, normally the modal dialog on top.
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.Visible)
                            top = form;
                    }
                    if (top == null)
                        return;
                    // Message boxes are matched by type name and closed on any tick, even while a
                    // step is running, so a step that opens one is not left waiting on it.
                    if (top.GetType().Name == "MessageBoxForm")
                    {
                        // Text is the box's caption and msgbox_text its message, read by
                        // reflection.
                        messages.Add(top.Text + ": " + Field<string>(top, "msgbox_text"));
                        top.Close();
                    }
                    else if (watch.Elapsed.TotalSeconds > 60)
                    {
                        // Past the limit, every tick closes the top form and records a failure, so
                        // a dialog that no step handles cannot hang the run; only the first
                        // failure is rethrown.
                        failures.Add(new TimeoutException("dialog left open: " + top.Text));
                        top.Close();
                    }
                    else if (!bBusy && nStep < steps.Length && steps[nStep].Type.IsInstanceOfType(top))
                    {
                        // nStep advances before the action runs, so each step runs once even if
                        // its form stays open afterwards.
                        Step step = steps[nStep++];
                        bBusy = true;
                        // BeginInvoke runs the step after this tick returns, on the form's thread,
                        // so the step can open nested modal loops while the timer keeps ticking.
                        top.BeginInvoke((MethodInvoker)delegate
                        {
                            try
                            {
                                step.Action(top);
                            }
                            catch (Exception ex)
                            {
                                failures.Add(ex);
                                // Closing the form ends its modal loop, so call() returns and the
                                // failure is reported without waiting for the time limit.
                                top.Close();
                            }
                            // Reached after success and after failure alike, because the catch
                            // doesn't rethrow.
                            bBusy = false;
                        });
                    }
                };
                timer.Start();
                // Blocks until the last dialog the call opened has closed; the using disposes the
                // timer whether the call returns or throws.
                call();
            }
            // Failures are checked before the step count, so a failed step reports its own error,
            // carried as the inner exception.
            if (failures.Count > 0)
                throw new Exception("dialog step failed", failures[0]);
            // A step whose form never appeared leaves nStep short and fails here.
            Assert.Equal(steps.Length, nStep);
            return messages;
        }

        /// <summary>
        /// Pairs a form type with the action to run on it; On builds these, and Drive consumes them
        /// in order.
        /// </summary>
        private class Step
        {
            public Type Type;
            public Action<Form> Action;
        }

        private static Step On<T>(Action<T> action) where T : Form
        {
            // The cast cannot fail, because Drive checks Type.IsInstanceOfType before it calls the
            // action.
            return new Step { Type = typeof(T), Action = form => action((T)form) };
        }

        private CallBuildQuery CallBuildQuery(string strConnection, string strPrevQuery)
        {
            // Constructing CallBuildQuery shows the dialog and returns once it has closed, which
            // is why the tests build it inside Drive and read m_strResult and m_strQuery
            // afterwards.
            return new CallBuildQuery(23, strConnection, strPrevQuery, "", m_strTempPath, null, null, new Point(400, 300));
        }

        [Fact]
        public void TablesTab_ChosenTableIsTheResult()
        {
            string strConnection = OdbcConnection();
            CallBuildQuery call = null;
            // call is assigned inside the lambda and read only after Drive returns, once the
            // dialog has closed.
            Drive(() => call = CallBuildQuery(strConnection, ""), On<BuildQuery>(bq =>
            {
                SelectTab(bq, "tabPage_Tables");
                // The constructor deleted this connection's cache, so this list came from the
                // database, and the label reports it as freshly cached.
                Assert.Contains("public.city_customers", bq.LoadTables());
                Assert.StartsWith("Table List is Cached.  Last Refresh ", Field<Label>(bq, "labelTableCacheTime").Text);
                SelectTable(bq, "public.customers");
                Click(bq, "button_OK");
            }));
            // The result joins the connection string and the chosen table with "|".
            Assert.Equal(strConnection + "|public.customers", call.m_strResult);
            // The list shown on the tab was saved to the file that CacheFile names.
            Assert.Contains("public.customers", File.ReadAllLines(CacheFile(strConnection)));
        }

        /// <summary>
        /// The cached list is shown until Refresh reloads it from the database; a connection that
        /// fails shows the driver's error in place of the list.
        /// </summary>
        [Fact]
        public void TablesTab_CacheRefreshAndError()
        {
            string strConnection = OdbcConnection();
            // The cache file is written before the dialog opens, so the dialog shows its made-up
            // table instead of querying the database.
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile(strConnection)));
            File.WriteAllText(CacheFile(strConnection), "old.table\n");
            // With the previous query naming a cached table, the dialog opens on the tables tab
            // with that table selected.
            Drive(() => CallBuildQuery(strConnection, "old.table"), On<BuildQuery>(bq =>
            {
                Assert.True(IsOnTab(bq, "tabPage_Tables"));
                Assert.Equal(new[] { "old.table" }, bq.LoadTables());
                Assert.Equal("old.table", bq.m_tableSelected);
                Click(bq, "buttonTableCacheRefresh");
                // Refresh replaces the cached list with the database's list, which drops the
                // made-up table.
                Assert.Contains("public.customers", bq.LoadTables());
                Assert.DoesNotContain("old.table", bq.LoadTables());
                Click(bq, "button_Cancel");
            }));
            // The refreshed list stays on disk even though the dialog was cancelled.
            Assert.DoesNotContain("old.table", File.ReadAllLines(CacheFile(strConnection)));

            string strWrong = OdbcConnection("wrong");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strRegistryKey))
                key.SetValue("QueryBuilderDefault", "Table");
            Drive(() => CallBuildQuery(strWrong, ""), On<BuildQuery>(bq =>
            {
                TextBox error = Field<TextBox>(bq, "textBoxError");
                Assert.True(error.Visible);
                Assert.StartsWith("Get Table List Error: ", error.Text);
                Assert.Contains("password authentication failed", error.Text);
                Click(bq, "button_Cancel");
            }));
            // A list that failed to load leaves no cache file for the wrong password's connection
            // string, whose hash differs from the right one's.
            Assert.False(File.Exists(CacheFile(strWrong)));
        }

        [Fact]
        public void SqlTab_TestReportsTheDriverAndTextIsTheResult()
        {
            CallBuildQuery call = null;
            // Each of the three Test clicks opens a message box, which Drive closes and records in
            // order.
            List<string> messages = Drive(() => call = CallBuildQuery(OdbcConnection(), ""), On<BuildQuery>(bq =>
            {
                SelectTab(bq, "tabPage_SQL");
                RichTextBox text = Field<RichTextBox>(bq, "richTextBox_SQL");
                text.Text = "SELECT nope FROM customers";
                Click(bq, "buttonTest");
                // Test reads the statement's description only: it runs nothing.
                text.Text = "DELETE FROM customers WHERE id = 3";
                Click(bq, "buttonTest");
                text.Text = "SELECT name FROM customers WHERE city = 'Leeds'";
                Click(bq, "buttonTest");
                Click(bq, "button_OK");
            }));
            Assert.Equal(3, messages.Count);
            // The first SELECT names an unknown column, so the driver's error comes back under the
            // error caption.
            Assert.StartsWith("Test Query Error: ", messages[0]);
            Assert.Contains("column \"nope\" does not exist", messages[0]);
            Assert.StartsWith("Test Query Success: ", messages[1]);
            // The row with id 3 is still there after the DELETE was tested.
            Assert.Equal(1, new DataWrapC(OdbcConnection() + "|SELECT id FROM customers WHERE id = 3", "", 23).GetNumRecords());
            // m_strQuery holds the editor's text as it stood at OK, not the statements tested
            // before it.
            Assert.Equal("SELECT name FROM customers WHERE city = 'Leeds'", call.m_strQuery);
        }

        [Fact]
        public void SprocsTab_ExecOpensItsProcedureAndValuesAreKept()
        {
            CallBuildQuery call = null;
            // An EXEC previous query opens the procedures tab with that procedure chosen and its
            // arguments placed in the grid, one per parameter.
            Drive(() => call = CallBuildQuery(OdbcConnection(), "EXEC public.move_city 'Leeds', 'Hull'"), On<BuildQuery>(bq =>
            {
                Assert.True(IsOnTab(bq, "tabPage_Sprocs"));
                Assert.Equal("public.move_city", Field<ListBox>(bq, "listBox_Sprocs").SelectedItem);
                Assert.Equal(new[] { "p_city='Leeds'", "p_new_city='Hull'" }, GridValues(bq));

                // p_city (text) is carried to the next procedure; what is typed there is kept.
                SelectSproc(bq, "public.add_customer");
                Assert.Equal(new[] { "p_id=", "p_name=", "p_city='Leeds'" }, GridValues(bq));
                DataGridView grid = Field<DataGridView>(bq, "dataGridView_Sprocs");
                // grid[column, row]: column 2 of rows 0 and 1 sets the values of p_id and p_name.
                grid[2, 0].Value = "4";
                grid[2, 1].Value = "'Di'";
                SelectSproc(bq, "public.move_city");
                // Switching back shows move_city's values unchanged; switching to add_customer
                // again brings back 4 and 'Di', as the result below shows.
                Assert.Equal(new[] { "p_city='Leeds'", "p_new_city='Hull'" }, GridValues(bq));
                SelectSproc(bq, "public.add_customer");
                Click(bq, "button_OK");
            }));
            // The query lists the grid's values after the procedure name, in parameter order,
            // separated by ", ".
            Assert.Equal("EXEC public.add_customer 4, 'Di', 'Leeds'", call.m_strQuery);
            // The database takes it (as CALL); described only, so nothing is added.
            new DataWrapC(OdbcConnection() + "|" + call.m_strQuery, "<FormatSpecificOptions><MetadataOnly>true</MetadataOnly></FormatSpecificOptions>", 23);
        }

        [Fact]
        public void VisualQueryBuilder_LoadsWithProgressAndGivesItsSql()
        {
            CallBuildQuery call = null;
            bool bProgressShown = false;
            // The progress dialog appears first, so it takes the first step; that step only
            // records that the dialog appeared and leaves it to close on its own.
            Drive(() => call = CallBuildQuery(OdbcConnection(), "SELECT name, city FROM customers"),
                On<BuildQueryProgress>(progress => bProgressShown = true),
                On<BuildQuery>(bq =>
                {
                    Assert.True(IsOnTab(bq, "tabPage_VisualQuery"));
                    TreeView tree = null;
                    // Keeps the last TreeView among the builder's direct child controls; the
                    // children of its first root node are the tables it loaded.
                    foreach (Control control in Field<Control>(bq, "queryBuilder1").Controls)
                        tree = (control as TreeView) ?? tree;
                    Assert.Contains("public.customers", tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                    Click(bq, "button_OK");
                }));
            Assert.True(bProgressShown);
            // OK on the builder tab gives the builder's SQL, which here equals the SELECT it was
            // given.
            Assert.Equal("SELECT name, city FROM customers", call.m_strQuery);
        }
    

        /// <summary>
        /// Cancel on the progress dialog removes the builder's tab and the query opens in the SQL
        /// editor; a SELECT the builder can't read opens there too, after its parsing error.
        /// </summary>
        [Fact]
        public void VisualQueryBuilder_CancelOrUnreadableSqlOpensTheSqlEditor()
        {
            Drive(() => CallBuildQuery(OdbcConnection(), "SELECT name FROM customers"),
                On<BuildQueryProgress>(progress => progress.Controls.OfType<Button>().Single().PerformClick()),
                On<BuildQuery>(bq =>
                {
                    // Cancelling removes the builder tab altogether, rather than just moving away
                    // from it.
                    Assert.False(Field<TabControl>(bq, "tabControl1").TabPages.Contains(Field<TabPage>(bq, "tabPage_VisualQuery")));
                    Assert.True(IsOnTab(bq, "tabPage_SQL"));
                    Assert.Equal("SELECT name FROM customers", Field<RichTextBox>(bq, "richTextBox_SQL").Text);
                    Click(bq, "button_Cancel");
                }));

            CallBuildQuery call = null;
            // The builder cannot parse the trailing WHERE, so its error box appears and the dialog
            // opens on the SQL tab.
            List<string> messages = Drive(() => call = CallBuildQuery(OdbcConnection(), "SELECT name FROM customers WHERE"),
                On<BuildQuery>(bq =>
                {
                    Assert.True(IsOnTab(bq, "tabPage_SQL"));
                    Click(bq, "button_OK");
                }));
            // Single also proves that no other message box appeared.
            Assert.StartsWith("Parsing error: ", messages.Single());
            // The text that couldn't be parsed is returned unchanged.
            Assert.Equal("SELECT name FROM customers WHERE", call.m_strQuery);
        }

        [Fact]
        public void DefaultTabBox_NextDialogOpensOnThatTab()
        {
            Drive(() => CallBuildQuery(OdbcConnection(), ""), On<BuildQuery>(bq =>
            {
                SelectTab(bq, "tabPage_SQL");
                CheckBox box = Field<CheckBox>(bq, "checkBoxDefaultTab");
                Assert.Equal("Open SQL Editor view by default", box.Text);
                Assert.False(box.Checked);
                // Checking the box on the SQL tab stores "SQL" as the default when the dialog
                // closes, even by Cancel.
                box.Checked = true;
                Click(bq, "button_Cancel");
            }));
            Assert.Equal("SQL", Registry.CurrentUser.OpenSubKey(strRegistryKey).GetValue("QueryBuilderDefault"));

            // A SELECT previous query would otherwise open the builder; with the stored default,
            // the dialog opens on the SQL tab with the SELECT in the editor.
            Drive(() => CallBuildQuery(OdbcConnection(), "SELECT name FROM customers"), On<BuildQuery>(bq =>
            {
                Assert.True(IsOnTab(bq, "tabPage_SQL"));
                Assert.Equal("SELECT name FROM customers", Field<RichTextBox>(bq, "richTextBox_SQL").Text);
                CheckBox box = Field<CheckBox>(bq, "checkBoxDefaultTab");
                Assert.True(box.Checked);
                box.Checked = false;
                Click(bq, "button_Cancel");
            }));
            // Unchecking stores "None" instead of removing the value.
            Assert.Equal("None", Registry.CurrentUser.OpenSubKey(strRegistryKey).GetValue("QueryBuilderDefault"));
        }

        /// <summary>
        /// An "aka:" alias opens the connection it names and stays the alias in the result; an
        /// alias that names nothing is opened as it is and fails with the driver's error.
        /// </summary>
        [Fact]
        public void AliasConnection_IsTranslatedFirst()
        {
            // A GUID-based name cannot clash with an entry already in the shared aliases file.
            string strAlias = "test" + Guid.NewGuid().ToString("N");
            // The aliases file in the user's application data is shared with the code under test,
            // so the entry is removed in finally even if the dialog fails.
            IniFile aliases = new IniFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalladex", "Aliases.ini"), true);
            aliases.Write("Aliases", strAlias, OdbcConnection());
            CallBuildQuery call = null;
            try
            {
                Drive(() => call = CallBuildQuery("aka:" + strAlias, ""), On<BuildQuery>(bq =>
                {
                    SelectTab(bq, "tabPage_Tables");
                    SelectTable(bq, "public.customers");
                    Click(bq, "button_OK");
                }));
                // What the dialog gives opens through the alias.
                Assert.Equal("name", new DataWrapC(call.m_strResult, "", 23).GetFieldInfo(1).strFieldName);
            }
            finally
            {
                aliases.DeleteKey("Aliases", strAlias);
            }
            // The result keeps the "aka:" text, not the connection it stood for.
            Assert.Equal("aka:" + strAlias + "|public.customers", call.m_strResult);

            // Called without Drive: with the alias removed, the constructor has to throw before
            // any dialog opens, because nothing would close one.
            Exception error = Assert.ThrowsAny<Exception>(() => CallBuildQuery("aka:" + strAlias, ""));
            Assert.StartsWith("Connection Error:", error.Message);
        }

        [Fact]
        public void TestDatabaseConnections_OdbcSucceedsOrGivesTheDriversError()
        {
            string strError = "";
            // On success TestConnection returns true and leaves strError as it was given.
            Assert.True(new TestDatabaseConnections(OdbcConnection(), 23, m_strTempPath).TestConnection(ref strError));
            Assert.Equal("", strError);
            // The same strError is reused; on failure it holds the driver's message.
            Assert.False(new TestDatabaseConnections(OdbcConnection("wrong"), 23, m_strTempPath).TestConnection(ref strError));
            Assert.Contains("password authentication failed", strError);
        }

        /// <summary>
        /// Each format turns its text into a provider connection: the ODBC formats (23, 26) drop
        /// their prefix in any case and open through ODBC; Access and Excel paths get the Jet or
        /// ACE provider, ADO drops its unwanted settings, and these, like Oracle, end in their
        /// provider's own error here.
        /// </summary>
        [Fact]
        public void TestDatabaseConnections_PrefixRulesPerFormat()
        {
            // Drops "odbc:" so each case can put its own prefix in front.
            string strDriverConnection = OdbcConnection().Substring(5);
            string strError = "";
            // The prefix is also recognised in upper case, and format 26 takes "sdbc:" to the same
            // ODBC connection.
            Assert.True(new TestDatabaseConnections("ODBC:" + strDriverConnection, 23, m_strTempPath).TestConnection(ref strError));
            Assert.True(new TestDatabaseConnections("sdbc:" + strDriverConnection, 26, m_strTempPath).TestConnection(ref strError));
            Assert.Equal("", strError);

            // Each entry maps a format number to its input text and to the connection string
            // TestConnection should build from it; for format 18, removing Asynchronous Processing
            // and Integrated Security keeps their separators, which leaves
            // "Provider=SQLOLEDB;;;Data Source=db".
            var expected = new Dictionary<int, string[]>
            {
                { 1, new[] { "base.mdb", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=base.mdb" } },
                { 24, new[] { "base.accdb", "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=base.accdb" } },
                { 8, new[] { "book.xls", "Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=\"Excel 8.0;IMEX=1;Locale Identifier=1033\";Data Source=book.xls" } },
                { 50, new[] { "book.xlsx", "Provider=Microsoft.ACE.OLEDB.12.0;Extended Properties=\"Excel 12.0;IMEX=1;Locale Identifier=1033\";Data Source=book.xlsx" } },
                { 18, new[] { "odb:Provider=SQLOLEDB;Asynchronous Processing=0;Integrated Security=\"\";Data Source=db", "Provider=SQLOLEDB;;;Data Source=db" } },
                { 17, new[] { "oci:scott/tiger@orcl", "scott/tiger@orcl" } },
            };
            foreach (var format in expected)
            {
                TestDatabaseConnections test = new TestDatabaseConnections(format.Value[0], format.Key, m_strTempPath);
                // Reset each time so that each format's own error is checked.
                strError = "";
                Assert.False(test.TestConnection(ref strError));
                Assert.NotEqual("", strError);
                // m_strConnection, read by reflection after the attempt, holds the string built
                // from the input.
                Assert.Equal(format.Value[1], Field<string>(test, "m_strConnection"));
            }
        }

        /// <summary>
        /// A "32bit:" connection in this 64-bit process is tested by the bin32 helper, which sends
        /// back the driver's error.
        /// </summary>
        [Fact]
        public void CallConnection32_HelperTestsA32BitConnection()
        {
            // A temp folder with a space, as under a Windows user's profile.
            string strTempPath = Path.Combine(m_strTempPath, "First Last") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(strTempPath);
            string strError = "";
            bool bWrongPassword = true;
            bool bRight = false;
            // With no steps, Drive only closes and records message boxes, so Assert.Empty shows
            // the 32-bit path opened none.
            List<string> messages = Drive(() =>
            {
                // Without the optional "odbc:" prefix.
                bWrongPassword = new TestDatabaseConnections("32bit:" + OdbcConnection("wrong").Substring(5), 23, strTempPath).TestConnection(ref strError);
                string strNoError = "";
                bRight = new TestDatabaseConnections("32bit:" + OdbcConnection(), 23, strTempPath).TestConnection(ref strNoError);
                // A failure here, inside the call, propagates out of Drive after the timer has
                // been disposed.
                Assert.Equal("", strNoError);
            });
            Assert.Empty(messages);
            Assert.False(bWrongPassword);
            Assert.Contains("password authentication failed", strError);
            Assert.True(bRight);
        }
    

        private static string Run(string strFile, string strArgs)
        {
            ProcessStartInfo info = new ProcessStartInfo(strFile, strArgs);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // Output is read to the end before WaitForExit, so a child that writes more than the
            // pipe holds cannot block both processes; Trim drops the final newline.
            using (Process process = Process.Start(info))
            {
                string strOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return strOutput.Trim();
            }
        }

        /// <summary>
        /// Clicks OK on the query builder window that the helper process shows, one not among
        /// those already there (through X with xdotool; the button sits 245, 35 from the window's
        /// bottom right corner, once laid out), again each second while it stays open; a helper
        /// still running after 30 tries is ended so that the test fails.
        /// </summary>
        private void ClickOkInTheHelper(object windowsBefore)
        {
            // The title is anchored at both ends, so only windows with exactly this title match.
            string strSearch = "search --onlyvisible --name \"^Choose Table or Specify Query$\"";
            string strWindow = null;
            // Waits up to 600 × 100 ms, that is 60 seconds, for a window id not in windowsBefore,
            // so a dialog that was already open isn't clicked; splitting empty output yields "",
            // which FirstOrDefault skips.
            for (int nWait = 0; nWait < 600 && strWindow == null; nWait++)
            {
                Thread.Sleep(100);
                strWindow = Run("xdotool", strSearch).Split('\n').Except((string[])windowsBefore).FirstOrDefault(id => id != "");
            }
            // A one-second pause lets the dialog lay out its buttons before the first click.
            Thread.Sleep(1000);
            // Repeats while the window still turns up in the search; a null strWindow never
            // matches, so then the loop does nothing.
            for (int nTry = 0; nTry < 30 && Run("xdotool", strSearch).Split('\n').Contains(strWindow); nTry++)
            {
                // --shell prints KEY=VALUE lines, and each value is parsed as an integer.
                Dictionary<string, int> geometry = Run("xdotool", "getwindowgeometry --shell " + strWindow).Split('\n')
                    .Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]));
                // Example: in a 900 by 600 window the click lands at 655, 565.
                Run("xdotool", "mousemove --window " + strWindow + " " + (geometry["WIDTH"] - 245) + " " + (geometry["HEIGHT"] - 35) + " click 1");
                Thread.Sleep(1000);
            }
            // Matching m_strTempPath in the command line limits this to this test's helper; if the
            // click worked, the helper has exited and nothing matches.
            foreach (string strProcess in Directory.GetDirectories("/proc"))
            {
                int nId;
                if (int.TryParse(Path.GetFileName(strProcess), out nId) && File.Exists(strProcess + "/cmdline")
                    && File.ReadAllText(strProcess + "/cmdline").Contains("DalladexConnect32.exe") && File.ReadAllText(strProcess + "/cmdline").Contains(m_strTempPath))
                    Process.GetProcessById(nId).Kill();
            }
        }

        /// <summary>
        /// A "32bit:" connection in this 64-bit process opens the query builder in the bin32
        /// helper; the query chosen there comes back with the connection as it was given.
        /// </summary>
        [Fact]
        public void CallBuildQuery_32BitConnectionGoesThroughTheHelper()
        {
            // The thread gets the window ids listed before the call, so it waits for a window that
            // appears afterwards.
            Thread clicker = new Thread(ClickOkInTheHelper);
            clicker.Start(Run("xdotool", "search --onlyvisible --name \"^Choose Table or Specify Query$\"").Split('\n'));
            // Blocks this thread until the helper is done, while the clicker thread answers its
            // dialog.
            CallBuildQuery call = CallBuildQuery("32bit:" + OdbcConnection(), "SELECT name, city FROM customers");
            clicker.Join();
            Assert.Equal("SELECT name, city FROM customers", call.m_strQuery);
            // The result keeps the "32bit:" connection exactly as it was given.
            Assert.Equal("32bit:" + OdbcConnection() + "|SELECT name, city FROM customers", call.m_strResult);
        }
    }
}
