namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>A user or group of the source, and the target user or group it maps to.</summary>
    public class SKPeopleOrGroupInfo : SKSiteObject
    {
        /// <summary>The user's or group's id in its site.</summary>
        public int ID { get; set; }

        public string Name { get; set; }

        public string LoginName { get; set; }
        /// <summary>The id a Slack user is known by (a Slack mapping's source), else its name.</summary>
        public string NameOrId { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        public string MappedSourceUserOrGroup { get; set; }

        public string MappedDestUserOrGroup { get; set; }
        /// <summary>The images (by type: user, group ...) shown beside the mapped source and destination names.</summary>
        public string MappedSourceTypeImage { get; set; }
        public string MappedDestTypeImage { get; set; }

        public bool IsResolved { get; set; }

        /// <summary>"User", "Group", "SecurityGroup" or "SharePointGroup".</summary>
        public string Type { get; set; }

        /// <summary>In a mapping: the source user or group, and the target it maps to.</summary>
        public SKPeopleOrGroupInfo SourceUserOrGroup { get; set; }

        public SKPeopleOrGroupInfo DestUserOrGroup { get; set; }
    }
}
