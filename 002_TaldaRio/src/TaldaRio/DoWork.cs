using System;
using System.IO;
using System.Threading;
using ActiveDatabaseSoftware.ActiveQueryBuilder;

namespace TaldaRio {
    /// <summary>
    /// Perform the actual work for a background thread
    /// </summary>
    class DoWork {
        private TaldaRio.BuildQueryProgress m_Progress;

        private QueryBuilder m_QB;

        private double my_start_time;

        /// <summary>
        /// Runs on the worker thread started by Go. Whatever the outcome, RunComplete is reached
        /// only after at least one second has passed since construction or the last status update.
        /// </summary>
        private void RunThread() {
            try {
                m_QB.InitializeDatabaseSchemaTree();                 
            } catch (Exception ex) {
                // A failure whose message names the unsupported Foreign_Keys schema is not
                // reported or logged; the progress form still gets RunComplete.
                if (!ex.Message.Contains("The Foreign_Keys OleDbSchemaGuid is not a supported schema")) {
                    m_Progress.setErrored();
                    WriteErrorLog(ex, m_QB);
                }
            } finally {
                double now;
                TimeSpan diff = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);
                now = diff.TotalSeconds;
                // e need at least n seconds to show our metadata loading... if we finish too quickly, then we have a form.Show() call that
                // may fail if the form is being shown as disposed on the main thread
                while (now - my_start_time <= 1) {
                    diff = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);
                    now = diff.TotalSeconds;
                }
                m_Progress.RunComplete();
            }
        }

        /// <summary>
        /// Raised for each metadata item as it loads. Status and cancel are checked at most once a
        /// second; after each check the clock restarts from that moment.
        /// </summary>
        private void CheckStatus(Object sender, MetadataItem item, MetadataType metadataType) {
            double now;
            TimeSpan diff = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);
            now = diff.TotalSeconds;
            if (now - my_start_time > 1) {
                if (m_Progress.bCancelled) {
                    // Throwing from the handler aborts InitializeDatabaseSchemaTree, and the catch
                    // in RunThread then logs it as an error.
                    throw new AstException("User cancelled on table:" + item.Name);
                }
                m_Progress.setStatus("Loading Table " + item.Name);
                my_start_time = now;
            }
        }

        #region Private_Constructor
        private DoWork(BuildQueryProgress p, QueryBuilder qb) {
            m_Progress = p;
            m_QB = qb;
            // Subscribes before the thread starts so the first item loaded already reports
            // progress.
            m_QB.MetadataContainer.ItemMetadataLoading += new ItemMetadataLoadEventHandler(CheckStatus);
            TimeSpan diff = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);
            my_start_time = diff.TotalSeconds;
        }
        #endregion

        /// <summary>
        /// Initialize the catalog in a background thread
        /// </summary>
        /// <param name="p"> </param>
        /// <param name="qb"> </param>
        public static void Go(TaldaRio.BuildQueryProgress p, QueryBuilder qb) {
            // Each call starts a new foreground thread, so the process stays alive until the
            // schema load ends.
            DoWork dw = new DoWork(p, qb);
            Thread t = new Thread(new ThreadStart(dw.RunThread));
            t.Start();
        }

        /// <summary>
        /// Writes error information to a log in ProgramData
        /// </summary>
        /// <param name="ex">The exception caught.</param>
        /// <param name="qb">The QueryBuilder object that caused the error.</param>
        public static void WriteErrorLog(Exception ex, QueryBuilder qb) {
            try {
                var ErrorLogLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Dalladex\ErrorLogs\DalladexGUI\");
                Directory.CreateDirectory(ErrorLogLocation);

                // The Ticks value in the name keeps each log in its own file, unless two are
                // written within the same tick.
                StreamWriter sw = new StreamWriter(ErrorLogLocation + "AQB_" + DateTime.Now.Ticks.ToString() + ".log");
                sw.WriteLine("Database Provider: {0}", qb.MetadataProvider.ToString());
                sw.WriteLine("Connection String: {0}", HidePassword(qb.MetadataProvider.Connection.ConnectionString));
                sw.WriteLine("Error Message: {0}", ex.Message);
                sw.WriteLine("Stack Trace: {0}", ex.StackTrace);
                sw.Close();
            } catch (Exception) { }
        }

        /// <summary>
        /// Returns the connection string with its password hidden
        /// </summary>
        private static string HidePassword(string connectionString) {
            try {
                var builder = new System.Data.Common.DbConnectionStringBuilder();
                builder.ConnectionString = connectionString;
                // Only these two key names are masked; a password under any other key is written
                // unchanged.
                foreach (string key in new[] { "Password", "Pwd" }) {
                    if (builder.ContainsKey(key)) builder[key] = "*****";
                }
                return builder.ConnectionString;
            } catch (ArgumentException) {
                return "(not shown)";
            }
        }
    }
}
