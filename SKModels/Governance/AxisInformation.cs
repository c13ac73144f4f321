namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A chart axis: the column it shows and how its values are aggregated.</summary>
    public class AxisInformation
    {
        public string Name { get; set; }
        public StringAggregate StringAggregate { get; set; }
    }
}
