/*
 * Fixed colour values stored as "#RRGGBB" hex strings: general palette names first, then names for
 * run outcomes such as success, error, skipped, cancelled, partially copied and started.
 */
namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static class ChartColor
    {
        public const string Green = "#01b8aa";
        public const string Orange = "#f2c80f";
        public const string Red = "#fd625e";
        public const string Teal = "#3599b8";
        public const string Gray = "#7f898a";
        public const string Purple = "#a66999";
        public const string LightOrange = "#fe9666";
        public const string DarkGray = "#374649";
        public const string LightTeal = "#8ad4eb";
        public const string DarkRed = "#FF0000";
        public const string Blue = "#0078D4";
        public const string RoyalBlue = "#C61919";
        public const string TeamsBlue = "#4b55bb";
        public const string LightPurple = "#b148d2";
        public const string SteelBlue = "#4682B4";
        public const string Indigo = "#4B0082";
        public const string OliveGreen = "#6B8E23";
        /// <summary>
        /// From here down the members are named after an outcome rather than a hue. Because they
        /// are const, each value is compiled into any caller that reads it, so changing one means
        /// rebuilding those callers.
        /// </summary>
        public const string Success = "#55BC53";
        public const string Error = "#CD3301";
        public const string Warning = "#FC9C0A";
        public const string Skipped = "#D7D7D7";
        public const string Cancelled = "#FE7142";
        public const string PartiallyCopied = "#858632";
        public const string Started = "#6599FF";
    }
}
