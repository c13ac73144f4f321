/*
 * Dialog view model that holds a generated PowerShell script as bindable text and exports it to a
 * text file the user picks.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using Cyrenex.SPMigrator.Services.Factory;
using System;
using System.IO;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class PowerShellScriptGenerationDialogViewModel : DialogBase
    {
        private string script;
        public string Script
        {
            get { return script; }
            set { script = value; NotifyOfPropertyChange(() => Script); }
        }

        /// <summary>
        /// Runs the base parameterless constructor, so no event aggregator is subscribed.
        /// </summary>
        public PowerShellScriptGenerationDialogViewModel(IMigrationBaseFactory migrationBaseFactory)
        {
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
        }

        /// <summary>
        /// Writes only when the save dialog returns true, so cancelling or closing it writes
        /// nothing; StreamWriter overwrites an existing file, and WriteLine adds a line break after
        /// the script.
        /// </summary>
        public void ExportScript()
        {
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = "PowerShell Script",
                    DefaultExt = ".txt",
                    Filter = "Text files (*.txt)|*.txt"
                };

                bool? result = saveFileDialog.ShowDialog();

                if (result != null && result == true)
                {
                    using (StreamWriter outputFile = new StreamWriter(saveFileDialog.FileName))
                    {
                        outputFile.WriteLine(Script);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, which needs the factory's MigrationConfig to be non-null.
                MigrationConfig.Logger.LogException(ex);
            }
        }
    }
}
