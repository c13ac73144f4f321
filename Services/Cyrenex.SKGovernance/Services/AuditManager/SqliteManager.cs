/*
 * Keeps the data-collection jobs, the data collected for each site collection and user preferences
 * in one SQLite file, and maps rows to and from the model objects. The data methods do their
 * database work on the thread pool through Task.Run, each opening a fresh unpooled connection with
 * Open and disposing it before returning, so between calls the instance holds only the folder path
 * and a flag recording that the schema has run. All queries go through the shared helpers Open,
 * Command, Text, Date and Ticks. The job save and the site collection save each run in one
 * transaction, so a failure partway leaves the earlier rows in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Microsoft.Data.Sqlite;

namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>
    /// Keeps the local governance store as a SQLite database in the program's local store
    /// (AppData\Cyrenex\Governance\Governance.db): the DataCollectionJobs table holds the jobs, the
    /// Sites, Webs, Lists, Users, Groups (with GroupMembers), RoleAssignments, ContentTypes and Documents tables
    /// what the last run collected from each site collection (keyed by SiteId). The tables are made on first use.
    /// </summary>
    public partial class SqliteManager : ISqliteManager
    {
        /// <summary>
        /// DatabasePath joins this name to the folder chosen by the constructor.
        /// </summary>
        public const string DatabaseFileName = "Governance.db";

        /// <summary>
        /// Run by Open once per instance; every statement is IF NOT EXISTS, so running it against
        /// an existing file leaves tables and rows as they are. Dates are INTEGER ticks and
        /// booleans INTEGER 0 or 1. Every collected-data table carries SiteId, and each one except
        /// Sites has an index on it, since saving and reading go by site collection; in Sites,
        /// SiteId is the primary key, so it holds one row per site collection.
        /// </summary>
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS DataCollectionJobs (
    Id TEXT PRIMARY KEY, SiteColId TEXT, SiteColUrl TEXT, IsEntireTenantSync INTEGER NOT NULL, IsCentralAdmin INTEGER NOT NULL,
    IsSoftDelete INTEGER NOT NULL, Status INTEGER NOT NULL, ScheduleInterval INTEGER NOT NULL, IntervalConfiguration TEXT,
    ScheduledDate INTEGER NOT NULL, StartsFrom INTEGER NOT NULL, EndsOn INTEGER NOT NULL, LastRan INTEGER NOT NULL,
    MachineId TEXT, UserId TEXT, UserName TEXT);
CREATE TABLE IF NOT EXISTS Sites (
    SiteId TEXT PRIMARY KEY, JobId TEXT NOT NULL, Title TEXT, Url TEXT, SPSiteObject INTEGER NOT NULL,
    StorageUsed INTEGER NOT NULL, WebsCount INTEGER NOT NULL, LastSyncDate INTEGER NOT NULL, Template TEXT,
    Language INTEGER NOT NULL DEFAULT 0, SharingCapability INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Webs (
    SiteId TEXT NOT NULL, Id TEXT NOT NULL, Title TEXT, Url TEXT, ListsCount INTEGER NOT NULL, LibraryCount INTEGER NOT NULL,
    ItemsCount INTEGER NOT NULL, WebTemplate TEXT, Language INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Lists (
    SiteId TEXT NOT NULL, Id TEXT NOT NULL, WebId TEXT NOT NULL, Title TEXT, Url TEXT, IsLibrary INTEGER NOT NULL,
    ItemCount INTEGER NOT NULL, FolderCount INTEGER NOT NULL, Size INTEGER NOT NULL, UniquePermissionItemsCount INTEGER NOT NULL,
    LastItemModifiedDate INTEGER NOT NULL, Hidden INTEGER NOT NULL DEFAULT 0, EnableVersioning INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Users (
    SiteId TEXT NOT NULL, LoginName TEXT, Title TEXT, Email TEXT, IsExternal INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS Groups (
    SiteId TEXT NOT NULL, LoginName TEXT, Title TEXT);
CREATE TABLE IF NOT EXISTS GroupMembers (
    SiteId TEXT NOT NULL, GroupLoginName TEXT, LoginName TEXT);
CREATE TABLE IF NOT EXISTS RoleAssignments (
    SiteId TEXT NOT NULL, ObjectUrl TEXT, PrincipalName TEXT, IsGroup INTEGER NOT NULL, RoleDefinitions TEXT);
CREATE TABLE IF NOT EXISTS ContentTypes (
    SiteId TEXT NOT NULL, Id TEXT, Name TEXT, Description TEXT, GroupName TEXT, ParentContentTypeId TEXT, Hidden INTEGER NOT NULL,
    WebTitle TEXT, ListTitle TEXT, Scope TEXT, FieldsCount INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Documents (
    SiteId TEXT NOT NULL, Url TEXT, Name TEXT, Title TEXT, WebTitle TEXT, ListTitle TEXT, ListUrl TEXT, AuthorLoginName TEXT,
    AuthorTitle TEXT, AuthorEmail TEXT, LastModifiedDate INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS UserPreferences (
    Id TEXT PRIMARY KEY, UserLoginName TEXT, ConenctionType INTEGER NOT NULL, SiteUrl TEXT, TenantId TEXT, CanShowJobPopup INTEGER NOT NULL);
CREATE INDEX IF NOT EXISTS IX_Webs_SiteId ON Webs (SiteId);
CREATE INDEX IF NOT EXISTS IX_Lists_SiteId ON Lists (SiteId);
CREATE INDEX IF NOT EXISTS IX_Users_SiteId ON Users (SiteId);
CREATE INDEX IF NOT EXISTS IX_Groups_SiteId ON Groups (SiteId);
CREATE INDEX IF NOT EXISTS IX_RoleAssignments_SiteId ON RoleAssignments (SiteId);
CREATE INDEX IF NOT EXISTS IX_ContentTypes_SiteId ON ContentTypes (SiteId);
CREATE INDEX IF NOT EXISTS IX_GroupMembers_SiteId ON GroupMembers (SiteId);
CREATE INDEX IF NOT EXISTS IX_Documents_SiteId ON Documents (SiteId);";

        /// <summary>
        /// The job INSERT lists its VALUES in this order and ReadJobs reads these columns by
        /// ordinals 0 to 15, so all three must keep the same order.
        /// </summary>
        private const string JobColumns = "Id, SiteColId, SiteColUrl, IsEntireTenantSync, IsCentralAdmin, IsSoftDelete, Status, ScheduleInterval, "
                                          + "IntervalConfiguration, ScheduledDate, StartsFrom, EndsOn, LastRan, MachineId, UserId, UserName";

        // The tables of collected data that hold rows of one site collection.
        private static readonly string[] SiteTables = { "Sites", "Webs", "Lists", "Users", "Groups", "GroupMembers", "RoleAssignments", "ContentTypes", "Documents" };

        /// <summary>
        /// The folder holding the database file; Open creates it when it is missing.
        /// </summary>
        private readonly string _storeFolderPath;
        /// <summary>
        /// Set once the first Open on this instance has run Schema, so later opens skip it; each
        /// new instance runs the schema once more.
        /// </summary>
        private bool _schemaReady;

        /// <summary>
        /// Uses SKConstant.GovernanceStoragePath when it is set and not empty, else the Cyrenex and
        /// Governance folders under the ApplicationData special folder.
        /// </summary>
        public SqliteManager()
            : this(string.IsNullOrEmpty(SKConstant.GovernanceStoragePath)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex", "Governance")
                : SKConstant.GovernanceStoragePath)
        {
        }

        /// <summary>
        /// Nothing is opened or created here; the folder and the file appear on the first database
        /// call.
        /// </summary>
        public SqliteManager(string storeFolderPath)
        {
            _storeFolderPath = storeFolderPath;
        }

        /// <summary>
        /// Within this class only MoveInprogressSchedulesToCompleteAsync uses it, for its logger,
        /// and a null config or logger is tolerated there.
        /// </summary>
        public CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        private string DatabasePath => Path.Combine(_storeFolderPath, DatabaseFileName);

        /// <summary>
        /// Every job row, whatever its status, including soft-deleted ones.
        /// </summary>
        public Task<List<DataCollectionJob>> GetDataCollectionJobsAsync()
        {
            return Task.Run(() => ReadJobs<DataCollectionJob>(null));
        }

        /// <summary>
        /// Only jobs in the given status whose IsSoftDelete is 0, built as ScheduleJobView through
        /// the same mapping as the full job list.
        /// </summary>
        public Task<List<ScheduleJobView>> GetScheduleJobsAsync(ScheduledJobStatus status)
        {
            return Task.Run(() => ReadJobs<ScheduleJobView>(status));
        }

        /// <summary>
        /// A job with an empty id gets a new one before the task starts, so the caller's object
        /// carries the id as soon as this returns; a null job throws here at once. The existence
        /// check and the write share one transaction. With isUpdate false, an existing id makes the
        /// task fail and nothing is written, because the transaction is disposed without Commit;
        /// with isUpdate true, a missing id is simply inserted.
        /// </summary>
        public Task SaveOrUpdateDataCollectionJobAsync(DataCollectionJob job, bool isUpdate)
        {
            if (job.Id == Guid.Empty)
                job.Id = Guid.NewGuid();
            return Task.Run(() =>
            {
                using (var connection = Open())
                using (var transaction = connection.BeginTransaction())
                {
                    bool exists = Convert.ToInt64(Command(connection, transaction, "SELECT COUNT(*) FROM DataCollectionJobs WHERE Id = $id",
                                                          ("$id", job.Id.ToString())).ExecuteScalar()) > 0;
                    if (exists && !isUpdate)
                        throw new InvalidOperationException($"The data collection job {job.Id} already exists.");
                    // INSERT OR REPLACE swaps the whole row, so every column takes the job's
                    // current values; null strings become NULL through Command and dates go in as
                    // raw ticks.
                    Command(connection, transaction, $"INSERT OR REPLACE INTO DataCollectionJobs ({JobColumns}) VALUES "
                                                     + "($id, $siteColId, $siteColUrl, $tenant, $centralAdmin, $softDelete, $status, $interval, "
                                                     + "$intervalConfiguration, $scheduledDate, $startsFrom, $endsOn, $lastRan, $machineId, $userId, $userName)",
                        ("$id", job.Id.ToString()), ("$siteColId", job.SiteColId), ("$siteColUrl", job.SiteColUrl),
                        ("$tenant", job.IsEntireTenantSync), ("$centralAdmin", job.IsCentralAdmin), ("$softDelete", job.IsSoftDelete),
                        ("$status", (int)job.Status), ("$interval", (int)job.ScheduleInterval), ("$intervalConfiguration", job.IntervalConfiguration),
                        ("$scheduledDate", Ticks(job.ScheduledDate)), ("$startsFrom", Ticks(job.StartsFrom)), ("$endsOn", Ticks(job.EndsOn)),
                        ("$lastRan", Ticks(job.LastRan)), ("$machineId", job.MachineId), ("$userId", job.UserId), ("$userName", job.UserName))
                        .ExecuteNonQuery();
                    // Nothing is saved unless this line is reached.
                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Sets every job whose status is Inprogress or Running back to Scheduled in one UPDATE,
        /// whatever its IsSoftDelete, and logs the number of rows changed when it is above zero.
        /// For example, two Running jobs and one Inprogress job give a count of 3 and one log line.
        /// </summary>
        public Task MoveInprogressSchedulesToCompleteAsync()
        {
            return Task.Run(() =>
            {
                using (var connection = Open())
                {
                    int count = Command(connection, null, "UPDATE DataCollectionJobs SET Status = $scheduled WHERE Status IN ($inprogress, $running)",
                        ("$scheduled", (int)ScheduledJobStatus.Scheduled), ("$inprogress", (int)ScheduledJobStatus.Inprogress),
                        ("$running", (int)ScheduledJobStatus.Running)).ExecuteNonQuery();
                    if (count > 0)
                        CyrenexBaseConfig?.Logger?.LogInfoMessage($"[MoveInprogressSchedulesToCompleteAsync] {count} interrupted job(s) rescheduled");
                }
            });
        }

        public async Task<SiteCollectionData> GetActiveSCBySiteColIdAsync(string siteColId)
        {
            // A siteColId that is not a GUID gives null without touching the database.
            if (!Guid.TryParse(siteColId, out var siteId))
                return null;
            // The site collection counts as active when its Sites row joins a job row with
            // IsSoftDelete 0; a Sites row whose JobId matches no job gives a count of 0, and so
            // null.
            bool active = await Task.Run(() =>
            {
                using (var connection = Open())
                    return Convert.ToInt64(Command(connection, null, "SELECT COUNT(*) FROM Sites s JOIN DataCollectionJobs j ON j.Id = s.JobId "
                                                                     + "WHERE s.SiteId = $siteId AND j.IsSoftDelete = 0",
                                                   ("$siteId", siteId.ToString())).ExecuteScalar()) > 0;
            });
            // The check and the read use two separate connections, and the data is read in this
            // second step only when the check passed.
            return active ? await GetSiteCollectionDataAsync(siteId) : null;
        }

        /// <summary>
        /// Login name and site URL compare with NOCASE, which in SQLite folds only ASCII letters.
        /// Null arguments become empty strings and IFNULL reads a stored NULL SiteUrl as empty, so
        /// a null siteUrl finds a row saved without one. With several matching rows, the first one
        /// the query yields is returned, in no set order; with none, the result is null.
        /// </summary>
        public Task<UserPreference> GetUserPreference(ConnectionType connectionType, string siteUrl, string loginName)
        {
            return Task.Run(() =>
            {
                using (var connection = Open())
                using (var reader = Command(connection, null, "SELECT Id, UserLoginName, ConenctionType, SiteUrl, TenantId, CanShowJobPopup FROM UserPreferences "
                                                             + "WHERE UserLoginName = $login COLLATE NOCASE AND ConenctionType = $type AND IFNULL(SiteUrl, '') = $url COLLATE NOCASE",
                                            ("$login", loginName ?? string.Empty), ("$type", (int)connectionType), ("$url", siteUrl ?? string.Empty)).ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    return new UserPreference
                    {
                        Id = Guid.Parse(reader.GetString(0)),
                        UserLoginName = reader.IsDBNull(1) ? null : reader.GetString(1),
                        ConenctionType = (ConnectionType)reader.GetInt32(2),
                        SiteUrl = reader.IsDBNull(3) ? null : reader.GetString(3),
                        TenantId = reader.IsDBNull(4) ? null : reader.GetString(4),
                        CanShowJobPopup = reader.GetInt64(5) != 0
                    };
                }
            });
        }

        /// <summary>
        /// Null when the store holds no Sites row for the id; otherwise the site and all rows
        /// collected for it.
        /// </summary>
        public Task<SiteCollectionData> GetSiteCollectionDataAsync(Guid siteId)
        {
            return Task.Run(() =>
            {
                using (var connection = Open())
                    return ReadSiteCollectionData(connection, siteId.ToString());
            });
        }

        public Task SaveSiteCollectionDataAsync(SiteCollectionData data)
        {
            // Checked before Task.Run, so missing data or a missing Site throws to the caller at
            // once.
            if (data?.Site == null)
                throw new ArgumentException("The collected data names no site collection.", nameof(data));
            return Task.Run(() =>
            {
                // The GUID's string form is the key every site table uses, and it matches what
                // GetSiteCollectionDataAsync looks up.
                string siteId = data.Site.SiteId.ToString();
                using (var connection = Open())
                using (var transaction = connection.BeginTransaction())
                {
                    // The run replaces what the previous run collected for the site collection.
                    foreach (var table in SiteTables)
                        Command(connection, transaction, $"DELETE FROM {table} WHERE SiteId = $siteId", ("$siteId", siteId)).ExecuteNonQuery();

                    // The old Sites row was deleted above, so this insert does not collide with
                    // the SiteId primary key.
                    var site = data.Site;
                    Command(connection, transaction, "INSERT INTO Sites (SiteId, JobId, Title, Url, SPSiteObject, StorageUsed, WebsCount, LastSyncDate, Template, Language, "
                                                     + "SharingCapability) VALUES ($siteId, $jobId, $title, $url, $object, $storage, $webs, $lastSync, $template, $language, $sharing)",
                        ("$siteId", siteId), ("$jobId", data.JobId.ToString()), ("$title", site.Title), ("$url", site.Url),
                        ("$object", (int)site.SPSiteObject), ("$storage", site.StorageUsed), ("$webs", site.WebsCount),
                        ("$lastSync", Ticks(site.LastSyncDate)), ("$template", site.Template), ("$language", site.Language),
                        ("$sharing", (int)site.SharingCapability)).ExecuteNonQuery();
                    // Web ids are stored as GUID strings, and the read parses them back with
                    // Guid.Parse.
                    foreach (var web in data.Webs)
                        Command(connection, transaction, "INSERT INTO Webs (SiteId, Id, Title, Url, ListsCount, LibraryCount, ItemsCount, WebTemplate, Language) "
                                                         + "VALUES ($siteId, $id, $title, $url, $lists, $libraries, $items, $template, $language)",
                            ("$siteId", siteId), ("$id", web.Id.ToString()), ("$title", web.Title), ("$url", web.Url),
                            ("$lists", web.ListsCount), ("$libraries", web.LibraryCount), ("$items", web.ItemsCount),
                            ("$template", web.WebTemplate), ("$language", web.Language)).ExecuteNonQuery();
                    // List ids and web ids go in as GUID strings, and the read parses both back,
                    // so the stored values must stay GUID text.
                    foreach (var list in data.Lists)
                        Command(connection, transaction, "INSERT INTO Lists (SiteId, Id, WebId, Title, Url, IsLibrary, ItemCount, FolderCount, Size, "
                                                         + "UniquePermissionItemsCount, LastItemModifiedDate, Hidden, EnableVersioning) VALUES ($siteId, $id, $webId, $title, $url, "
                                                         + "$isLibrary, $items, $folders, $size, $unique, $lastModified, $hidden, $versioning)",
                            ("$siteId", siteId), ("$id", list.Id.ToString()), ("$webId", list.WebId.ToString()), ("$title", list.Title),
                            ("$url", list.Url), ("$isLibrary", list.IsLibrary), ("$items", list.ItemCount), ("$folders", list.FolderCount),
                            ("$size", list.Size), ("$unique", list.UniquePermissionItemsCount),
                            ("$lastModified", Ticks(list.LastItemModifiedDate)), ("$hidden", list.Hidden), ("$versioning", list.EnableVersioning)).ExecuteNonQuery();
                    foreach (var user in data.Users)
                        Command(connection, transaction, "INSERT INTO Users (SiteId, LoginName, Title, Email, IsExternal) "
                                                         + "VALUES ($siteId, $login, $title, $email, $external)",
                            ("$siteId", siteId), ("$login", user.LoginName), ("$title", user.Title), ("$email", user.Email),
                            ("$external", user.IsExternal)).ExecuteNonQuery();
                    // Memberships are stored per group by login names only; the read rebuilds them
                    // by matching those names against the Users and Groups rows of the same site
                    // collection.
                    foreach (var group in data.Groups)
                    {
                        Command(connection, transaction, "INSERT INTO Groups (SiteId, LoginName, Title) VALUES ($siteId, $login, $title)",
                            ("$siteId", siteId), ("$login", group.LoginName), ("$title", group.Title)).ExecuteNonQuery();
                        foreach (var member in group.Users)
                            Command(connection, transaction, "INSERT INTO GroupMembers (SiteId, GroupLoginName, LoginName) VALUES ($siteId, $group, $login)",
                                ("$siteId", siteId), ("$group", group.LoginName), ("$login", member.LoginName)).ExecuteNonQuery();
                    }
                    // Role definition names are joined with ';', so Full Control and Read become
                    // Full Control;Read; the read splits on ';' and drops empty entries.
                    foreach (var assignment in data.RoleAssignments)
                        Command(connection, transaction, "INSERT INTO RoleAssignments (SiteId, ObjectUrl, PrincipalName, IsGroup, RoleDefinitions) "
                                                         + "VALUES ($siteId, $url, $principal, $isGroup, $roles)",
                            ("$siteId", siteId), ("$url", assignment.ObjectUrl), ("$principal", assignment.PrincipalName),
                            ("$isGroup", assignment.IsGroup), ("$roles", string.Join(";", assignment.RoleDefinitions))).ExecuteNonQuery();
                    // Content type ids stay as text and are never parsed; contentType.Group goes
                    // to the GroupName column.
                    foreach (var contentType in data.ContentTypes)
                        Command(connection, transaction, "INSERT INTO ContentTypes (SiteId, Id, Name, Description, GroupName, ParentContentTypeId, Hidden, WebTitle, "
                                                         + "ListTitle, Scope, FieldsCount) VALUES ($siteId, $id, $name, $description, $group, $parent, $hidden, $webTitle, $listTitle, $scope, $fields)",
                            ("$siteId", siteId), ("$id", contentType.Id), ("$name", contentType.Name), ("$description", contentType.Description),
                            ("$group", contentType.Group), ("$parent", contentType.ParentContentTypeId), ("$hidden", contentType.Hidden),
                            ("$webTitle", contentType.WebTitle), ("$listTitle", contentType.ListTitle), ("$scope", contentType.Scope),
                            ("$fields", contentType.FieldsCount)).ExecuteNonQuery();
                    // The Name column receives document.Title and the Title column receives
                    // document.ItemTitle, and the read maps them back the same way. The author
                    // columns are NULL when the document has no File or its File has no Author.
                    foreach (var document in data.Documents)
                        Command(connection, transaction, "INSERT INTO Documents (SiteId, Url, Name, Title, WebTitle, ListTitle, ListUrl, AuthorLoginName, AuthorTitle, "
                                                         + "AuthorEmail, LastModifiedDate) VALUES ($siteId, $url, $name, $title, $webTitle, $listTitle, $listUrl, $login, "
                                                         + "$authorTitle, $email, $modified)",
                            ("$siteId", siteId), ("$url", document.ItemUrl), ("$name", document.Title), ("$title", document.ItemTitle),
                            ("$webTitle", document.WebTitle), ("$listTitle", document.ListTitle), ("$listUrl", document.ListUrl),
                            ("$login", document.File?.Author?.LoginName), ("$authorTitle", document.File?.Author?.Title),
                            ("$email", document.File?.Author?.Email), ("$modified", Ticks(document.LastModifiedDateTime))).ExecuteNonQuery();
                    // The deletes and inserts commit together; an exception before this line rolls
                    // them all back and leaves the previous run's data in place.
                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Creates the folder when it is missing and opens a connection with pooling off, so
        /// disposing the connection closes the database file. The caller owns and disposes the
        /// returned connection.
        /// </summary>
        private SqliteConnection Open()
        {
            Directory.CreateDirectory(_storeFolderPath);
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabasePath, Pooling = false }.ToString());
            connection.Open();
            if (!_schemaReady)
            {
                // The whole multi-statement schema text runs as one command.
                Command(connection, null, Schema).ExecuteNonQuery();
                _schemaReady = true;
            }
            return connection;
        }

        /// <summary>
        /// Null values are replaced by DBNull.Value so they are written as SQL NULL. The
        /// transaction is set on each command because Microsoft.Data.Sqlite requires it on commands
        /// run while a transaction is open on the connection.
        /// </summary>
        private static SqliteCommand Command(SqliteConnection connection, SqliteTransaction transaction, string sql, params (string Name, object Value)[] parameters)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// Shared by both job queries: a null status reads every row, and a given status reads only
        /// rows in that status that are not soft-deleted. ScheduledDate comes back with Unspecified
        /// kind and the other dates as Utc.
        /// </summary>
        private List<T> ReadJobs<T>(ScheduledJobStatus? status) where T : DataCollectionJob, new()
        {
            var jobs = new List<T>();
            using (var connection = Open())
            {
                var command = status == null
                    ? Command(connection, null, $"SELECT {JobColumns} FROM DataCollectionJobs")
                    : Command(connection, null, $"SELECT {JobColumns} FROM DataCollectionJobs WHERE Status = $status AND IsSoftDelete = 0", ("$status", (int)status.Value));
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        jobs.Add(new T
                        {
                            Id = Guid.Parse(reader.GetString(0)),
                            SiteColId = Text(reader, 1),
                            SiteColUrl = Text(reader, 2),
                            IsEntireTenantSync = reader.GetBoolean(3),
                            IsCentralAdmin = reader.GetBoolean(4),
                            IsSoftDelete = reader.GetBoolean(5),
                            Status = (ScheduledJobStatus)reader.GetInt32(6),
                            ScheduleInterval = (GovernanceScheduleInterval)reader.GetInt32(7),
                            IntervalConfiguration = Text(reader, 8),
                            ScheduledDate = Date(reader, 9, DateTimeKind.Unspecified),
                            StartsFrom = Date(reader, 10),
                            EndsOn = Date(reader, 11),
                            LastRan = Date(reader, 12),
                            MachineId = Text(reader, 13),
                            UserId = Text(reader, 14),
                            UserName = Text(reader, 15)
                        });
            }
            return jobs;
        }

        /// <summary>
        /// Reads the Sites row first and returns null when there is none; only then are the other
        /// tables read into the object's collections. Each reader is disposed before the next one
        /// opens on the same connection.
        /// </summary>
        private static SiteCollectionData ReadSiteCollectionData(SqliteConnection connection, string siteId)
        {
            SiteCollectionData data = null;
            using (var reader = Command(connection, null, "SELECT JobId, Title, Url, SPSiteObject, StorageUsed, WebsCount, LastSyncDate, Template, Language, SharingCapability "
                                                          + "FROM Sites WHERE SiteId = $siteId",
                                        ("$siteId", siteId)).ExecuteReader())
            {
                if (!reader.Read())
                    return null;
                data = new SiteCollectionData
                {
                    JobId = Guid.Parse(reader.GetString(0)),
                    Site = new SPO365TenantSite
                    {
                        SiteId = Guid.Parse(siteId),
                        Title = Text(reader, 1),
                        Url = Text(reader, 2),
                        SPSiteObject = (SharePointSiteObject)reader.GetInt32(3),
                        StorageUsed = reader.GetInt64(4),
                        WebsCount = reader.GetInt32(5),
                        LastSyncDate = Date(reader, 6),
                        Template = Text(reader, 7),
                        Language = reader.GetInt32(8),
                        SharingCapability = (SharingCapabilities)reader.GetInt32(9)
                    }
                };
            }
            // Webs take SiteId, content types take SiteUrl and documents take both from the Site
            // read above, since those tables do not store them.
            using (var reader = Command(connection, null, "SELECT Id, Title, Url, ListsCount, LibraryCount, ItemsCount, WebTemplate, Language FROM Webs WHERE SiteId = $siteId",
                                        ("$siteId", siteId)).ExecuteReader())
                while (reader.Read())
                    data.Webs.Add(new SPO365Web
                    {
                        Id = Guid.Parse(reader.GetString(0)), SiteId = data.Site.SiteId, Title = Text(reader, 1), Url = Text(reader, 2),
                        ListsCount = reader.GetInt32(3), LibraryCount = reader.GetInt32(4), ItemsCount = reader.GetInt32(5),
                        WebTemplate = Text(reader, 6), Language = reader.GetInt32(7)
                    });
            using (var reader = Command(connection, null, "SELECT Id, WebId, Title, Url, IsLibrary, ItemCount, FolderCount, Size, UniquePermissionItemsCount, "
                                                          + "LastItemModifiedDate, Hidden, EnableVersioning FROM Lists WHERE SiteId = $siteId", ("$siteId", siteId)).ExecuteReader())
                while (reader.Read())
                    data.Lists.Add(new SPO365List
                    {
                        Id = Guid.Parse(reader.GetString(0)), WebId = Guid.Parse(reader.GetString(1)), Title = Text(reader, 2), Url = Text(reader, 3),
                        IsLibrary = reader.GetBoolean(4), ItemCount = reader.GetInt32(5), FolderCount = reader.GetInt32(6), Size = reader.GetInt64(7),
                        UniquePermissionItemsCount = reader.GetInt32(8), LastItemModifiedDate = Date(reader, 9), Hidden = reader.GetBoolean(10),
                        EnableVersioning = reader.GetBoolean(11)
                    });
            // Users and groups get their PrincipalType here, since the tables do not store it.
            using (var reader = Command(connection, null, "SELECT LoginName, Title, Email, IsExternal FROM Users WHERE SiteId = $siteId", ("$siteId", siteId)).ExecuteReader())
                while (reader.Read())
                    data.Users.Add(new SMUser { LoginName = Text(reader, 0), Title = Text(reader, 1), Email = Text(reader, 2), IsExternal = reader.GetBoolean(3), PrincipalType = PrincipalType.User });
            using (var reader = Command(connection, null, "SELECT LoginName, Title FROM Groups WHERE SiteId = $siteId", ("$siteId", siteId)).ExecuteReader())
                while (reader.Read())
                    data.Groups.Add(new SMGroup { LoginName = Text(reader, 0), Title = Text(reader, 1), PrincipalType = PrincipalType.SharePointGroup });
            // A group's users are the site collection's users it holds; a user counts the groups holding it.
            using (var reader = Command(connection, null, "SELECT GroupLoginName, LoginName FROM GroupMembers WHERE SiteId = $siteId", ("$siteId", siteId)).ExecuteReader())
                while (reader.Read())
                {
                    // Each membership row searches the groups and users in turn by exact,
                    // case-sensitive login name; when names repeat, the first match wins. A row
                    // naming a group or user that was not read above is skipped and adds nothing.
                    var group = data.Groups.FirstOrDefault(g => g.LoginName == Text(reader, 0));
                    var user = data.Users.FirstOrDefault(u => u.LoginName == Text(reader, 1));
                    if (group == null || user == null)
                        continue;
                    // The user object from data.Users is the one added, so a user held by two
                    // groups appears in both lists and its GroupsCount rises by 2.
                    group.Users.Add(user);
                    user.GroupsCount++;
                }
            // A NULL or empty RoleDefinitions column gives an empty list.
            using (var reader = Command(connection, null, "SELECT ObjectUrl, PrincipalName, IsGroup, RoleDefinitions FROM RoleAssignments WHERE SiteId = $siteId",
                                        ("$siteId", siteId)).ExecuteReader())
                while (reader.Read())
                    data.RoleAssignments.Add(new SKMRoleAssignment
                    {
                        ObjectUrl = Text(reader, 0), PrincipalName = Text(reader, 1), IsGroup = reader.GetBoolean(2),
                        RoleDefinitions = (Text(reader, 3) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        // Only the assignments of objects with permissions of their own are collected.
                        HasUniqueRoleAssignments = true
                    });
            // Scope and FieldsCount are read as stored; a FieldsCount saved before that column
            // existed reads as its default of 0.
            using (var reader = Command(connection, null, "SELECT Id, Name, Description, GroupName, ParentContentTypeId, Hidden, WebTitle, ListTitle, Scope, FieldsCount "
                                                          + "FROM ContentTypes WHERE SiteId = $siteId", ("$siteId", siteId)).ExecuteReader())
                while (reader.Read())
                    data.ContentTypes.Add(new SPContentType
                    {
                        Id = Text(reader, 0), Name = Text(reader, 1), Description = Text(reader, 2), Group = Text(reader, 3),
                        ParentContentTypeId = Text(reader, 4), Hidden = reader.GetBoolean(5), SiteUrl = data.Site.Url, WebTitle = Text(reader, 6),
                        ListTitle = Text(reader, 7), Scope = Text(reader, 8), FieldsCount = reader.GetInt32(9)
                    });
            using (var reader = Command(connection, null, "SELECT Url, Name, Title, WebTitle, ListTitle, ListUrl, AuthorLoginName, AuthorTitle, AuthorEmail, LastModifiedDate "
                                                          + "FROM Documents WHERE SiteId = $siteId", ("$siteId", siteId)).ExecuteReader())
                while (reader.Read())
                {
                    // A NULL Url reads as empty. FolderUrl is the part before the last '/', so
                    // /sites/a/Docs/f.docx gives /sites/a/Docs, and a URL without '/' gives an
                    // empty string.
                    string url = Text(reader, 0) ?? string.Empty;
                    // File is always created; Author is built only when AuthorLoginName is not
                    // NULL, so an author title or email stored without a login is not read back.
                    data.Documents.Add(new SMItem
                    {
                        SiteId = data.Site.SiteId, SiteUrl = data.Site.Url, Url = url, ItemUrl = url, FolderUrl = url.Contains("/") ? url.Substring(0, url.LastIndexOf('/')) : string.Empty,
                        Title = Text(reader, 1), ItemTitle = Text(reader, 2), WebTitle = Text(reader, 3), ListTitle = Text(reader, 4), ListUrl = Text(reader, 5),
                        SPSiteObject = SharePointSiteObject.File,
                        File = new SMFile { Author = reader.IsDBNull(6) ? null : new SMUser { LoginName = Text(reader, 6), Title = Text(reader, 7), Email = Text(reader, 8), PrincipalType = PrincipalType.User } },
                        LastModifiedDateTime = Date(reader, 9)
                    });
                }
            return data;
        }

        /// <summary>
        /// Maps SQL NULL to null and reads any other value as a string.
        /// </summary>
        private static string Text(SqliteDataReader reader, int ordinal) => reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);

        // Dates are kept as ticks; the run and sync dates are UTC (DateTime.MinValue for none), the scheduled date as the user set it.
        private static long Ticks(DateTime value) => value.Ticks;

        /// <summary>
        /// The kind is not stored, so the value comes back marked with the given kind, Utc unless
        /// the caller passes another; the ticks themselves are returned unchanged.
        /// </summary>
        private static DateTime Date(SqliteDataReader reader, int ordinal, DateTimeKind kind = DateTimeKind.Utc) => new DateTime(reader.GetInt64(ordinal), kind);

        /// <summary>
        /// Each connection is opened and disposed inside its own call, so the instance holds
        /// nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
