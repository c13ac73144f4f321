namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    public partial class LineSeriesControlView
    {
        /// <summary>
        /// The code-behind only loads the XAML (the widget's title, actions and line chart).
        /// </summary>
        public LineSeriesControlView()
        {
            InitializeComponent();
        }
    }
}
