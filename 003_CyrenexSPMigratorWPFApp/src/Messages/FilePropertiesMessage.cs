using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>A file system explorer of a screen (ViewModelId: the run's configuration id) asks it to show a file's details.</summary>
    public class FilePropertiesMessage
    {
        public FilePropertiesMessage(FileInformation file, Guid viewModelId)
        {
            File = file;
            ViewModelId = viewModelId;
        }

        public FileInformation File { get; }

        public Guid ViewModelId { get; }
    }
}
