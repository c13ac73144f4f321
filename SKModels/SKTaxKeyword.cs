namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>A managed keyword of the term store's keyword set, as the keyword picker shows it.</summary>
    public class SKTaxKeyword
    {
        /// <summary>The term's id; null for a keyword typed in that does not exist yet.</summary>
        public string Id { get; set; }

        /// <summary>The keyword's text.</summary>
        public string Value { get; set; }

        /// <summary>Whether the term is a keyword (not merely a term that matched the text).</summary>
        public bool IsKeyword { get; set; }
    }
}
