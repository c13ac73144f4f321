namespace NormeZo.ChartControls
{
    /// <summary>
    /// Which points a chart puts in its tooltip.
    /// </summary>
    public enum TooltipSelectionMode
    {
        /// <summary>
        /// Only the hovered point (a pie slice).
        /// </summary>
        OnlySender,

        /// <summary>
        /// Every series' point at the hovered position (a column of a cartesian chart).
        /// </summary>
        SharedXValues
    }
}
