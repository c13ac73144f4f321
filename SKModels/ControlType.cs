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
        DateTime,
        // Inputs of the Security Manager's grid filters and saved views.
        TextBox,
        PeoplePicker,
        Toggle,
        ComboBox,
        DatePicker,
        DatepickerWithDuration,
        TimeSpan,
        MultiSelect,
        MultiSelectComboBox,
        CheckBox,
        Number,
        TrueFalse,
        File,
        Hyperlink
    }
}
