/// <summary>
/// Team migration wizard steps numbered 1 to 10 in order; zero matches no step.
/// </summary>
public enum TeamScreen
{
    SourceConnection = 1,
    SourceItems = 2,
    DestinationConnection = 3,
    TeamExplorer = 4,
    ListLibrayConfiguration = 5,
    UserConfiguration = 6,

    Mappings = 7,
    GlobalSettings = 8,
    ReviewScreen = 9,
    StartMigration = 10,
}
