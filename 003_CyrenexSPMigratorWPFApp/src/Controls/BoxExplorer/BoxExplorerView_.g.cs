#pragma warning disable 1591

namespace Cyrenex.SPMigrator.WPF.App.Controls.BoxExplorer {
    using System;
    
    
    /// <summary>
    /// BoxExplorerView
    /// </summary>
    public class BoxExplorerView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Media.Animation.BeginStoryboard ReverseAnimation_BeginStoryboard;
        
        internal Xceed.Wpf.Toolkit.BusyIndicator busyLoading;
        
        internal System.Windows.Controls.Grid grdResourceExplorer;
        
        internal System.Windows.Controls.RowDefinition PropRow;
        
        internal System.Windows.Controls.Grid grdConnection;
        
        internal System.Windows.Controls.Button RollUp;
        
        internal System.Windows.Controls.Button RefreshCollection;
        
        internal System.Windows.Controls.DataGrid siteclmLst;
        
        internal System.Windows.Controls.DataGrid usersDataGrid;
        
        internal System.Windows.Controls.Border PropGrid;

        private bool _contentLoaded;

        /// <summary>
        /// BoxExplorerView
        /// </summary>
        public BoxExplorerView() {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Cyrenex.SPMigrator.WPF.App;component/controls/boxexplorer/boxexplorerview.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Controls\BoxExplorer\BoxExplorerView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ReverseAnimation_BeginStoryboard = ((System.Windows.Media.Animation.BeginStoryboard)(target));
            return;
            case 2:
            this.busyLoading = ((Xceed.Wpf.Toolkit.BusyIndicator)(target));
            return;
            case 3:
            this.grdResourceExplorer = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.PropRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 5:
            this.grdConnection = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.RollUp = ((System.Windows.Controls.Button)(target));
            return;
            case 7:
            this.RefreshCollection = ((System.Windows.Controls.Button)(target));
            return;
            case 8:
            this.siteclmLst = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 9:
            this.usersDataGrid = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 10:
            this.PropGrid = ((System.Windows.Controls.Border)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
