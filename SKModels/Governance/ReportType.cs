namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// How a governance report or chart is built: from rows, predefined queries, SQL or NoSQL stores, relations or activity.
    /// </summary>
    public enum ReportType
    {
        Relation,
        Activity,
        Row,
        BarChart,
        NoSQL,
        SQL,
        Predefined,
        Predefined2,
        Overview,
        // A custom chart over the audit log's rows (the audit grid lists them).
        Audit,
        // The activity search's report: every activity row, with the activity report's columns.
        Complete = Activity
    }
}
