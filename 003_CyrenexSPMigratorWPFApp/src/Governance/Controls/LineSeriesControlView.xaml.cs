namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    public partial class LineSeriesControlView
    {
        /// <summary>
        /// The code-behind only loads the XAML, which holds a single busy indicator.
        /// </summary>
        public LineSeriesControlView()
        {
            InitializeComponent();
        }
    }
}
