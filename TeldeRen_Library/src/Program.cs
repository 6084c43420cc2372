/*
 * Sets up a SQL Server database after install and points the installed app at it. Three script
 * files run in order: one creates the database through master, then two run inside the new
 * database. If any of them fails, a drop script runs through master, the failure is logged and the
 * install is rolled back and aborted. After that the app's config file gets the new connection
 * string and the four script files are deleted. Failures in those last two steps are logged and
 * rollback is requested, but nothing is rethrown.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Xml;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace TeldeRen_Library
{
    /// <summary>
    /// RunInstaller(true) makes the installation tools call this class when the assembly is
    /// installed.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class EasyInstaller : Installer
    {
        /// <summary>
        /// Created in InitializeComponent and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public EasyInstaller()
        {
            InitializeComponent();
        }

        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            // Context.Parameters returns null for a missing key, so a parameter that was not
            // passed throws NullReferenceException here, before any try block.
            string server = Context.Parameters["server"].ToString();
            string user = Context.Parameters["user"].ToString();
            string pwd = Context.Parameters["pwd"].ToString();
            string database = Context.Parameters["database"].ToString();
            // targetdir is joined to relative paths without a separator, so it must end in a
            // backslash: "C:\App\" gives "C:\App\Data\DataBaseCreate.txt".
            string targetdir = Context.Parameters["targetdir"].ToString();
            try
            {
                // The create script connects to master because the target database does not exist
                // yet; the next two name it directly.
                RunSql(@"server=" + server + @";database=master;User ID=" + user + @";Password=" + pwd + @";connect timeout=300;", database, targetdir + @"Data\DataBaseCreate.txt", targetdir);
                RunSql(@"server=" + server + @";database=" + database + @";User ID=" + user + @";Password=" + pwd + @";connect timeout=300;", database, targetdir + @"Data\DataBaseTable.txt", targetdir);
                RunSql(@"server=" + server + @";database=" + database + @";User ID=" + user + @";Password=" + pwd + @";connect timeout=300;", database, targetdir + @"Data\DataBaseInit.txt", targetdir);
            }
            catch (Exception e)
            {
                File.AppendAllText(targetdir + @"Install_Log.txt", "初始化数据库错误：\r\n" + e.ToString());
                RunSql(@"server=" + server + @";database=master;User ID=" + user + @";Password=" + pwd + @";connect timeout=300;", database, targetdir + @"Data\DataBaseDrop.txt", targetdir);
                base.Rollback(savedState);
                // The site is left unconfigured, with its scripts, and the install fails.
                throw new InstallException("初始化数据库错误", e);
            }

            try
            {
                // This uses the uid/pwd key form rather than User ID/Password. The empty namespace
                // selects the unprefixed XPath lookup in Config.
                Config(@"server=" + server + @";database=" + database + @";uid=" + user + @";pwd=" + pwd + @";", "", targetdir + @"Data\Config\App.Config");
            }
            catch (Exception e)
            {
                File.AppendAllText(targetdir + @"Install_Log.txt", "修改数据库连接错误：\r\n" + e.ToString());
                base.Rollback(savedState);
            }

            try
            {
                // File.Delete does not throw when a file is already absent.
                Delete(targetdir + @"Data\DataBaseCreate.txt");
                Delete(targetdir + @"Data\DataBaseTable.txt");
                Delete(targetdir + @"Data\DataBaseInit.txt");
                Delete(targetdir + @"Data\DataBaseDrop.txt");
            }
            catch (Exception e)
            {
                File.AppendAllText(targetdir + @"Install_Log.txt", "删除不需要的文件错误：\r\n" + e.ToString());
                base.Rollback(savedState);
            }
            base.OnAfterInstall(savedState);
        }

        /// <summary>
        /// Opens one connection, substitutes the $DataBaseName$ and $TargetDir$ placeholders, and
        /// runs each batch in turn on that connection. The first failing batch stops the rest and
        /// propagates to the caller after the finally block.
        /// </summary>
        private void RunSql(string connection, string dataBaseName, string fileName, string targetDir)
        {
            SqlConnection conn = new SqlConnection(connection);
            try
            {
                conn.Open();
                // With Multiline, ^ matches after any newline. "A\r\nGO\r\nB" splits into "A\r\n"
                // and "\r\nB", and the GO text itself is dropped.
                string[] s = Regex.Split(File.ReadAllText(fileName).Replace("$DataBaseName$", dataBaseName).Replace("$TargetDir$", targetDir), "^GO", RegexOptions.Multiline | RegexOptions.IgnoreCase);//按GO分割
                foreach (string sp in s)
                {
                    // A GO on the last line leaves a blank trailing piece, which is skipped here.
                    if (sp != null && sp.Trim() != "")
                    {
                        SqlCommand cmd = new SqlCommand(sp, conn);
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                }
            }
            finally
            {
                conn.Close();
                // A pooled connection to the new database would keep the drop script from running.
                SqlConnection.ClearPool(conn);
                conn.Dispose();
            }
        }

        /// <summary>
        /// Loads the XML file, finds the add element keyed ConnectionString under
        /// connectionSettings, and sets its value attribute to the new connection string.
        /// </summary>
        private void Config(string connection, string nameSpace, string fileName)
        {
            XmlNode xmlNode;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(fileName);
            if (nameSpace != null && nameSpace.Trim() != "")
            {
                XmlNamespaceManager nsm = new XmlNamespaceManager(xmlDoc.NameTable);
                nsm.AddNamespace("Belsalia", nameSpace);
                // The prefix lands after each slash, giving
                // "configuration/Belsalia:connectionSettings/Belsalia:add[...]", so the root step
                // stays unprefixed.
                xmlNode = xmlDoc.SelectSingleNode("configuration/connectionSettings/add[@key='ConnectionString']".Replace("/", "/Belsalia:"), nsm);
            }
            else
            {
                xmlNode = xmlDoc.SelectSingleNode("configuration/connectionSettings/add[@key='ConnectionString']");
            }
            if (xmlNode != null)
            {
                // An existing value is overwritten; if it is missing, a new attribute is appended.
                if (xmlNode.Attributes["value"] != null)
                {
                    xmlNode.Attributes["value"].InnerText = connection;
                }
                else
                {
                    XmlAttribute newAttr = xmlDoc.CreateAttribute("value");
                    newAttr.Value = connection;
                    xmlNode.Attributes.Append(newAttr);
                }
                // The file is written only when the node was found; otherwise it stays unchanged
                // and no error is raised.
                xmlDoc.Save(fileName);
            }
            xmlDoc = null;
        }

        private void Delete(string fileName)
        {
            File.Delete(fileName);
        }

        protected override void Dispose(bool disposing)
        {
            // components is only disposed on an explicit Dispose, not from a finalizer path.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
