/*
 * Holds a DataTable for the information dialog to display and raises a property-change
 * notification whenever it is replaced, including the initial assignment in the constructor.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services;
using System.Data;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.InformationDialog
{
    public class InfoDailogViewModel : DialogBase
    {


        private DataTable dataInfo;
        public DataTable DataInfo
        {
            get { return dataInfo; }
            set
            {

                this.dataInfo = value;
                NotifyOfPropertyChange(() => DataInfo);
            }
        }
        // Constructor.
        public InfoDailogViewModel(DataTable data)
        {
            // Assigns through the property, not the field, so the notification fires.
            this.DataInfo = data;
        }
      
    }
}
