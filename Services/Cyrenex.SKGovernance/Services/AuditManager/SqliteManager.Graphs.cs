/*
 * Stores saved charts and custom report modules in two more tables of the same SQLite file as the
 * governance store. Each method does its work on the thread pool through Task.Run, opens its own
 * connection through OpenGraphs and disposes it before the task ends. Charts are kept whole as
 * JSON and read back by deserializing that JSON, while report modules are kept column by column.
 * Both saves are upserts keyed on the id, so saving again with the same id replaces the stored
 * values instead of adding a row.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels.Governance;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>
    /// The Graphs table keeps each saved chart's settings (as JSON, keyed by its id, with its
    /// module); the ReportItems table the custom report modules.
    /// </summary>
    public partial class SqliteManager
    {
        /// <summary>
        /// Runs on every OpenGraphs call, after the main store schema; IF NOT EXISTS makes the
        /// repeats harmless. ReportModule is kept in its own column beside the JSON, but chart
        /// reads use only the JSON.
        /// </summary>
        private const string GraphSchema = @"
CREATE TABLE IF NOT EXISTS Graphs (Id TEXT PRIMARY KEY, ReportModule INTEGER NOT NULL, Json TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS ReportItems (Id TEXT PRIMARY KEY, ReportModule INTEGER NOT NULL, Title TEXT, Description TEXT);";

        /// <summary>
        /// Charts come back in rowid order, which is insertion order; an upsert that updates a row
        /// keeps its rowid, so a re-saved chart keeps its place. An empty table gives an empty
        /// list.
        /// </summary>
        public Task<List<GraphInformation>> GetGraphsAsync()
        {
            return Task.Run(() =>
            {
                var graphs = new List<GraphInformation>();
                using (var connection = OpenGraphs())
                using (var reader = Command(connection, null, "SELECT Json FROM Graphs ORDER BY rowid").ExecuteReader())
                    while (reader.Read())
                        graphs.Add(JsonConvert.DeserializeObject<GraphInformation>(reader.GetString(0)));
                return graphs;
            });
        }

        public Task SaveGraphAsync(GraphInformation graph)
        {
            // Checked before Task.Run, so a null chart throws to the caller at once instead of
            // faulting the returned task.
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            return Task.Run(() =>
            {
                using (var connection = OpenGraphs())
                    Command(connection, null, "INSERT INTO Graphs (Id, ReportModule, Json) VALUES ($id, $module, $json) "
                                              + "ON CONFLICT(Id) DO UPDATE SET ReportModule = excluded.ReportModule, Json = excluded.Json",
                        ("$id", graph.Id.ToString()), ("$module", (int)graph.ReportModule), ("$json", JsonConvert.SerializeObject(graph))).ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Deleting an id that is not stored changes nothing and raises no error.
        /// </summary>
        public Task DeleteGraphAsync(Guid id)
        {
            return Task.Run(() =>
            {
                using (var connection = OpenGraphs())
                    Command(connection, null, "DELETE FROM Graphs WHERE Id = $id", ("$id", id.ToString())).ExecuteNonQuery();
            });
        }

        public Task<List<ReportItem>> GetReportItemsAsync()
        {
            return Task.Run(() =>
            {
                var items = new List<ReportItem>();
                // Id must hold a GUID string or Guid.Parse throws; Text turns a NULL Title or
                // Description into null.
                using (var connection = OpenGraphs())
                using (var reader = Command(connection, null, "SELECT Id, ReportModule, Title, Description FROM ReportItems ORDER BY rowid").ExecuteReader())
                    while (reader.Read())
                        items.Add(new ReportItem
                        {
                            ID = Guid.Parse(reader.GetString(0)), ReportModule = (ReportModule)reader.GetInt32(1),
                            Title = Text(reader, 2), Description = Text(reader, 3)
                        });
                return items;
            });
        }

        public Task SaveReportItemAsync(ReportItem reportItem)
        {
            if (reportItem == null) throw new ArgumentNullException(nameof(reportItem));
            return Task.Run(() =>
            {
                // Null Title or Description values are written as SQL NULL by Command.
                using (var connection = OpenGraphs())
                    Command(connection, null, "INSERT INTO ReportItems (Id, ReportModule, Title, Description) VALUES ($id, $module, $title, $description) "
                                              + "ON CONFLICT(Id) DO UPDATE SET ReportModule = excluded.ReportModule, Title = excluded.Title, Description = excluded.Description",
                        ("$id", reportItem.ID.ToString()), ("$module", (int)reportItem.ReportModule), ("$title", reportItem.Title),
                        ("$description", reportItem.Description)).ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Open creates the folder and runs the main schema on this instance's first open, then the
        /// chart tables are made sure of; the caller owns and disposes the returned connection.
        /// </summary>
        private SqliteConnection OpenGraphs()
        {
            var connection = Open();
            Command(connection, null, GraphSchema).ExecuteNonQuery();
            return connection;
        }
    }
}
