namespace NormeZo.Models.Charts
{
    /// <summary>
    /// Where a chart writes the value of a bar.
    /// </summary>
    public enum ShowValueOn
    {
        /// <summary>
        /// No value inside the bar.
        /// </summary>
        None,

        /// <summary>
        /// Value inside the bar (each part of a stacked bar).
        /// </summary>
        Legend,

        /// <summary>
        /// Value above the bar.
        /// </summary>
        AboveLegend,

        /// <summary>
        /// Value inside and above the bar.
        /// </summary>
        All
    }
}
