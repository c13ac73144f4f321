/*
 * View model for a database login pane. The user picks an authentication type and a server, which
 * can be found by SQL Server network enumeration, and connects to list the server's databases. The
 * user can then open one database to list its tables, search either list, refresh it or roll back
 * up to the databases. PrepareConnString fills connection strings from Constant templates, and
 * FetchDataFromServer reads them on a thread-pool task. DataItem holds the names and level being
 * shown, while rawDatabases and rawTables keep the full lists so a search can filter and later
 * restore them. ConnectToDataBase must run first, because FetchTables, SearchData, CloseSearch,
 * RefreshCollection and RollUp all dereference DataItem.
 */
using Microsoft.WindowsAzure.Storage;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyrenex.SPMigrator.Helper;

namespace Cyrenex.SPMigrator.WPF.App.Controls.DBServerLogin
{
    public  class DBServerLoginViewModel : ExplorerViewBase
    {
        /// <summary>
        /// To Store Database or connection Creditionals.
        /// </summary>
        public string DatabaseConnectionString { get; set; }
        /// <summary>
        /// To Store Tables or file Datbase connection Creditionals.
        /// </summary>
        public string TableConnectionString { get; set; }
        /// <summary>
        /// Filled in the constructor from every SQLAuthenticationType enum value, in declaration
        /// order, for the picker.
        /// </summary>
        private List<SQLAuthenticationType> sqlAuthenticationTypes;
        public List<SQLAuthenticationType> SQLAuthenticationTypes { get { return sqlAuthenticationTypes; } set { sqlAuthenticationTypes = value; NotifyOfPropertyChange(() => SQLAuthenticationTypes); } }
        private SQLAuthenticationType sqlAuthenticationType;
        /// <summary>
        /// Assigning a type first calls SetLoginDetails, which overwrites UserName and Password.
        /// Any credentials already typed are replaced on each change.
        /// </summary>
        public SQLAuthenticationType SQLAuthenticationType { get { return sqlAuthenticationType; } set { sqlAuthenticationType = value; SetLoginDetails(); NotifyOfPropertyChange(() => SQLAuthenticationType); } }
        private List<ServerInfo> serverInfos;
        public List<ServerInfo> ServerInfos { get { return serverInfos; } set { serverInfos = value; NotifyOfPropertyChange(() => ServerInfos); } }
        private string userName;
        /// <summary>
        /// UserName, Password, SelectedServer and AzureServerName also raise CanEnableConnect so
        /// the Connect button's enabled state is re-read on each edit.
        /// </summary>
        public string UserName { get { return userName; } set { userName = value; NotifyOfPropertyChange(() => CanEnableConnect); NotifyOfPropertyChange(() => UserName); } }
        private string password;
        public string Password { get { return password; } set { password = value; NotifyOfPropertyChange(() => CanEnableConnect); NotifyOfPropertyChange(() => Password); } }

        private List<string> dataBases;
        public List<string> DataBases { get { return dataBases; } set { dataBases = value; NotifyOfPropertyChange(() => DataBases); } }

        private string selectedDataBase;

        public string SelectedDataBase { get { return selectedDataBase; } set { selectedDataBase = value; NotifyOfPropertyChange(() => SelectedDataBase); } }

        private ServerInfo selectedServer;
        public ServerInfo SelectedServer { get { return selectedServer; } set { selectedServer = value; NotifyOfPropertyChange(() => CanEnableConnect); NotifyOfPropertyChange(() => SelectedServer); } }


        private string errorMessage;
        public string ErrorMessage { get { return errorMessage; } set { errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); } }
        public bool CanEnableConnect { get { return CanConnectToDB(); } }

        private List<string> tables;
        public List<string> Tables { get { return tables; } set { tables = value; NotifyOfPropertyChange(() => Tables); } }
        private bool isRollUpEnabled;
        public bool IsRollUpEnabled { get { return isRollUpEnabled; } set { isRollUpEnabled = value; NotifyOfPropertyChange(() => IsRollUpEnabled); } }
        /// <summary>
        /// Unfiltered table names from the last successful FetchTables. SearchData filters from
        /// here, so repeated searches do not narrow each other, and CloseSearch restores from here.
        /// </summary>
        private List<string> rawTables { get; set; }
        /// <summary>
        /// Unfiltered database names from the last successful ConnectToDataBase, used by
        /// SearchData, CloseSearch and RollUp the same way.
        /// </summary>
        private List<string> rawDatabases { get; set; }

        private string azureConnectionString;
        public string AzureConnectionString { get { return azureConnectionString; } set { azureConnectionString = value; NotifyOfPropertyChange(() => AzureConnectionString); } }

        private DataItem dataItem;
        public DataItem DataItem { get { return dataItem; } set { dataItem = value; NotifyOfPropertyChange(() => DataItem); } }


        private bool canShowDataItem;
        public bool CanShowDataItem { get { return canShowDataItem; } set { canShowDataItem = value; NotifyOfPropertyChange(() => CanShowDataItem); } }

        private bool isAzureLogin;
        public bool IsAzureLogin { get { return isAzureLogin; } set { isAzureLogin = value; NotifyOfPropertyChange(() => IsAzureLogin); } }

        private string azureServerName;
        public string AzureServerName { get { return azureServerName; } set { azureServerName = value; NotifyOfPropertyChange(() => CanEnableConnect); NotifyOfPropertyChange(() => AzureServerName); } }

        public DBServerLoginViewModel(MigrationConfigPackage migrationConfigPackage)
        {
            MigrationConfig = migrationConfigPackage;

            // Set before the rest so SetLoginDetails fills in the Local user name and password at
            // construction.
            SQLAuthenticationType = SQLAuthenticationType.Local;
            SQLAuthenticationTypes = Enum.GetValues(typeof(SQLAuthenticationType)).Cast<SQLAuthenticationType>().ToList();
            ServerInfos = new List<ServerInfo>();

            // A ServerInfo with no ServerName keeps CanEnableConnect false until a server is
            // chosen or enumerated.
            SelectedServer = new ServerInfo();
            DataBases = new List<string>();
            Tables = new List<string>();

            rawDatabases = new List<string>();
            rawTables = new List<string>();
        }
        /// <summary>
        /// To autofill User-Name and Password.
        /// </summary>
        private void SetLoginDetails()
        {
            switch (SQLAuthenticationType)
            {
                case SQLAuthenticationType.Local:
                    UserName = Environment.UserDomainName + @"\" + Environment.UserName;
                    Password = "XXXXXXXXXX";
                    break;
                default:
                    UserName = Password = string.Empty;
                    break;
            }
        }
        /// <summary>
        /// To restrict the Connect button.
        /// </summary>
        private bool CanConnectToDB()
        {
            // All three values must be non-empty. A null SelectedServer counts as an empty server
            // name.
            return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(SelectedServer?.ServerName);
        }
        /// <summary>
        /// To enable/ disable the connect button
        /// </summary>
        public void CanConnect()
        {
            // Re-raises the computed property so bindings query CanConnectToDB again.
            NotifyOfPropertyChange(() => CanEnableConnect);
        }
        /// <summary>
        /// To Fetch the availiable server
        /// </summary>
        public void GetSQLServers()
        {
            try
            {
                IsBusy = true;
                // Starting from a fresh list drops servers found by any earlier call.
                ServerInfos = new List<ServerInfo>();

                // Found servers replace any earlier ServerInfos rows. If enumeration
                // fails, the error is only logged and the rows added so far stay.
                using (var dtSources = SqlDataSourceEnumerator.Instance.GetDataSources())
                {
                    foreach (DataRow row in dtSources.Rows)
                    {
                        var instanceName = row["InstanceName"].ToString();
                        // For example, ServerName "SRV1" with InstanceName "SQLEXPRESS" gives
                        // "SRV1\SQLEXPRESS", and with an empty instance it gives just "SRV1".
                        var serverName = string.IsNullOrEmpty(instanceName)
                            ? row["ServerName"].ToString()
                            : row["ServerName"].ToString() + "\\" + row["InstanceName"].ToString();

                        // IsClustured is true only when the IsClustered cell holds the string
                        // "Yes". Any other value or DBNull gives false.
                        ServerInfos.Add(new ServerInfo { ServerName = serverName, InstanceName = instanceName, IsClustured = ("Yes".Equals(row["IsClustered"])) ? true : false, Version = row["Version"].ToString() });
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                // Rows were added to the list in place, which raises no change. Assigning a new
                // list goes through the setter so bound views refresh.
                ServerInfos = new List<ServerInfo>(ServerInfos);
                NotifyOfPropertyChange(() => CanEnableConnect);
                IsBusy = false;
            }
        }
        /// <summary>
        /// To prepare the connection string to connect to database
        /// </summary>
        private void PrepareConnString(string dataBaseName = null)
        {
            // Without a database name only DatabaseConnectionString is set, for listing databases.
            // With one, only TableConnectionString is set, for listing that database's tables.
            // When IsAzureLogin is false, the Server templates are used for the Azure
            // authentication type and the Local templates for the others.
            if (!IsAzureLogin)
            {
                if (string.IsNullOrEmpty(dataBaseName))
                    DatabaseConnectionString = string.Format(SQLAuthenticationType != SQLAuthenticationType.Azure ? Constant.LocalDatabaseConnString : Constant.ServerDatabaseConnString, SelectedServer?.ServerName, UserName, Password);
                else
                    TableConnectionString = string.Format(SQLAuthenticationType != SQLAuthenticationType.Azure ? Constant.LocalTablesConnString : Constant.ServerTablesConnString, SelectedServer?.ServerName, dataBaseName, UserName, Password);
            }
            else
            {
                if (string.IsNullOrEmpty(dataBaseName))
                    DatabaseConnectionString = string.Format(Constant.AzureDatabaseConnectionString, SelectedServer.ServerName, UserName, Password);
                else
                    TableConnectionString = string.Format(Constant.AzureTableConnectionString, SelectedServer.ServerName, dataBaseName, UserName, Password);
            }
        }
        /// <summary>
        /// Connecting to Sql Database
        /// </summary>
        public async Task ConnectToDataBase()
        {
            try
            {
                IsBusy = true;
                PrepareConnString();
                // The query runs on a thread-pool task so the UI stays responsive. Its exceptions
                // surface at the await and reach the catch below.
                var dataBases = await Task.Run(() => FetchDataFromServer(DatabaseConnectionString, false));
                DataItem = new DataItem(ItemType.Database, dataBases);

                // rawDatabases refers to the same list object as DataItem.Names. SearchData
                // assigns a new list to Names rather than changing this one, so the full list
                // survives.
                rawDatabases = DataItem.Names;
            }
            catch (Exception ex)
            {
                HasErrors = true;
                MigrationConfig.Logger.LogException(ex, "");
                ErrorMessage = SKHelper.GetExceptionMessage(ex);
            }
            finally
            {
                // On failure CanShowDataItem, NoItemsText and HasItems keep their earlier values.
                // HasErrors is then cleared so the next call starts from false.
                if (!HasErrors)
                {
                    CanShowDataItem = true;
                    NoItemsText = "No Databases Found";
                    // A null rawDatabases makes the lifted comparison false, so HasItems is false.
                    HasItems = rawDatabases?.Count > 0 ? true : false;
                }
                HasErrors = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// To fetch Tables from Sql Database
        /// </summary>
        public async Task FetchTables(string dataBaseName)
        {
            try
            {
                // Roll-up is enabled before the fetch and turned off again in the catch if the
                // fetch fails.
                IsBusy = IsRollUpEnabled = true;
                SelectedDataBase = dataBaseName;
                PrepareConnString(dataBaseName);
                // Requires DataItem from an earlier ConnectToDataBase. Otherwise the dereference
                // throws inside the try and the catch hits the same null.
                DataItem.Names = new List<string>(await Task.Run(() => FetchDataFromServer(TableConnectionString, true)));

                rawTables = DataItem.Names;
                DataItem.ItemType = ItemType.Table;
            }
            catch (Exception ex)
            {
                IsRollUpEnabled = false;
                // On failure the view stays at database level with no selected database. rawTables
                // keeps the tables of the previous successful fetch.
                DataItem.ItemType = ItemType.Database;
                SelectedDataBase = string.Empty;
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                // The interpolation gives "No Tables Found".
                NoItemsText = $"No {ItemType.Table}s Found";
                // After a failed fetch the level is Database, so HasItems is true whatever
                // rawTables holds.
                HasItems = (rawTables?.Count > 0 || DataItem.ItemType != ItemType.Table) ? true : false;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Connecting to Azure
        /// </summary>
        public async void ConnectToAzure()
        {
            try
            {
                IsBusy = true;
                if (!string.IsNullOrEmpty(AzureConnectionString))
                {

                    // loadTables defaults to false, so this lists database names over the given
                    // connection string and puts them into DataBases.
                    var tables = await Task.Run(() => FetchDataFromServer(AzureConnectionString));
                    if (tables != null)
                    {
                        DataBases = new List<string>(tables);
                        rawTables = Tables;
                        NoItemsText = string.Empty;
                    }
                    else
                    {
                        NoItemsText = "No Tables found";
                    }
                }
                else
                {
                    // An empty connection string only sets this message. No query is made.
                    ErrorMessage = "Please Enter a Connection string.";
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
                ErrorMessage = SKHelper.GetExceptionMessage(ex);
            }
            finally
            {
                IsBusy = false;
            }

        }
        /// <summary>
        /// To fetch the Databases/Table list from Server
        /// </summary>
        public List<string> FetchDataFromServer(string conString, bool loadTables = false)
        {
            // Opens a connection with conString and reads the first column of each row into a
            // list, in reader order. No rows gives an empty list. Open and query failures are not
            // caught here and pass to the caller. The using blocks dispose the reader, command and
            // connection even when an exception is thrown.
            var fetchedServerDatas = new List<string>();
            using (SqlConnection myConn = new SqlConnection(conString))
            {
                myConn.Open();
                // Only the fixed catalog view name is chosen by the flag. loadTables true reads
                // sys.Tables of the connection's database, and false reads sys.databases of the
                // server.
                using (SqlCommand oSQLCmd = new SqlCommand("SELECT name from " + (loadTables ? "sys.Tables" : "sys.databases")))
                {
                    oSQLCmd.Connection = myConn;
                    using (var dataReader = oSQLCmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            fetchedServerDatas.Add(dataReader[0].ToString());
                        }
                    }
                }
            }
            return fetchedServerDatas;
        }
        /// <summary>
        /// To Search the Databases/Table
        /// </summary>
        public void SearchData(KeyEventArgs e)
        {
            try
            {
                // Filtering happens only on Return with a non-blank SearchText. The match is a
                // case-insensitive substring test, so "sal" keeps "SalesDB" and drops "HR".
                if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                {
                    if (DataItem.ItemType == ItemType.Table)
                        DataItem.Names = rawTables?.Where(s => s.ToLower().Contains(SearchText.ToLower())).ToList();
                    else
                        DataItem.Names = rawDatabases?.Where(s => s.ToLower().Contains(SearchText.ToLower())).ToList();
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                // This runs for every key press, not just Return, so HasItems and NoItemsText are
                // recomputed from the current Names each time.
                NoItemsText = (DataItem.ItemType == ItemType.Database) ? "No Databases Found" : "No Tables Found";
                HasItems = (DataItem.Names.Count > 0) ? true : false;
                IsBusy = false;
            }
        }
        /// <summary>
        /// To close search box
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            // Puts back the full list for the current level, undoing any filter applied by
            // SearchData.
            DataItem.Names = (DataItem.ItemType == ItemType.Database) ? rawDatabases : rawTables;
            HasItems = DataItem.Names.Count > 0;
            // IsBusy stays true for one second after the list is restored. As an async void
            // method, callers cannot await this.
            await Task.Delay(1000);
            IsBusy = false;
        }
        /// <summary>
        /// To Refresh listing of Tables/Databases
        /// </summary>
        public async Task RefreshCollection()
        {
            try
            {
                IsBusy = true;

                // Reloads the level being shown: tables of SelectedDataBase, or the database list.
                // Both called methods catch their own exceptions, so this catch sees few failures.
                if (DataItem.ItemType == ItemType.Table)
                    await FetchTables(SelectedDataBase);
                else
                    await ConnectToDataBase();
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                // Search is always switched off after a refresh, and the reloaded list is shown
                // unfiltered.
                IsBusy = IsSearchEnabled = false;
            }
        }
        /// <summary>
        /// To Show the Databases List
        /// </summary>
        public void RollUp()
        {
            SelectedDataBase = string.Empty;
            // Setting the level before Names makes the ImagePath and HeaderName notifications fire
            // with the database values.
            DataItem.ItemType = ItemType.Database;
            DataItem.Names = rawDatabases;
            HasItems = DataItem.Names.Count > 0;
            IsRollUpEnabled = false;
        }
        /// <summary>
        /// To Reset the Login Page
        /// </summary>
        public void RefreshLogin()
        {
            // Resetting the server empties ServerName, so CanEnableConnect turns false until a new
            // server is picked.
            SelectedServer = new ServerInfo();
            if (IsAzureLogin)
            {
                // Assigning the type runs SetLoginDetails, which already clears the credentials
                // for any type other than Local. Local refills the Windows user and fixed
                // password.
                SQLAuthenticationType = SQLAuthenticationType.Azure;
                UserName = string.Empty;
                Password = string.Empty;
            }
            else SQLAuthenticationType = SQLAuthenticationType.Local;

            ErrorMessage = AzureConnectionString = SelectedDataBase = string.Empty;
        }
    }

    /// <summary>
    /// One enumerated server. ServerName holds the combined server\instance form when an instance
    /// exists.
    /// </summary>
    public class ServerInfo
    {
        public string ServerName { get; set; }
        public string InstanceName { get; set; }
        public bool IsClustured { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// The list currently shown, with its level. ItemType drives the header text and icon path.
    /// </summary>
    public class DataItem : Caliburn.Micro.PropertyChangedBase
    {
        private List<string> names;
        /// <summary>
        /// Also raises ItemType, so a new list makes bindings re-read the level and anything bound
        /// to it.
        /// </summary>
        public List<string> Names { get { return names; } set { names = value; NotifyOfPropertyChange(() => ItemType); NotifyOfPropertyChange(() => Names); } }
        /// <summary>
        /// Reading this calls SetDataItem, which also sets HeaderName as a side effect.
        /// </summary>
        public string ImagePath { get { return SetDataItem(ItemType); } }
        private ItemType itemType;
        public ItemType ItemType
        {
            get { return itemType; }
            set
            {
                itemType = value;
                // ImagePath is raised before HeaderName. Re-reading ImagePath updates HeaderName
                // first, so the HeaderName notification that follows carries the new text.
                NotifyOfPropertyChange(() => ImagePath);
                NotifyOfPropertyChange(() => HeaderName);
                NotifyOfPropertyChange(() => ItemType);
            }
        }
        private string headerName;
        public string HeaderName { get { return headerName; } set { headerName = value; NotifyOfPropertyChange(() => HeaderName); } }

        public DataItem(ItemType itemType, List<string> names)
        {
            ItemType = itemType;
            Names = names;
        }
        /// <summary>
        /// Returns an icon path relative to the view. For Database and Table it also sets the
        /// matching header, while any other level gives the empty image and leaves HeaderName as it
        /// was.
        /// </summary>
        private string SetDataItem(ItemType itemType)
        {
            var path = string.Empty;
            switch (itemType)
            {
                case ItemType.Database:
                    HeaderName = "Database Name";
                    path = "../../images/Database.png";
                    break;
                case ItemType.Table:
                    HeaderName = "Table Name";
                    path = "../../images/Table.png";
                    break;
                default:
                    path = "../../images/empty.png";
                    break;
            }
            return path;
        }
    }
}
