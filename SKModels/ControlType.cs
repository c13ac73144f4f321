namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Kind of input a filterable column offers; it decides which filter operators apply.
    /// </summary>
    public enum ControlType
    {
        Text,
        MultifieldText,
        Note,
        User,
        Metadata,
        MultifieldNumber,
        ChoiceText,
        ChoiceNumber,
        DateTime
    }
}
