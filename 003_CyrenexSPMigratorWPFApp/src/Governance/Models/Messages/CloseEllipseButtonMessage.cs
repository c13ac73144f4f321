/*
 * A message holding only the Guid of the view model meant to receive it.
 */
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages
{
    public class CloseEllipseButtonMessage
    {
        /// <summary>
        /// The message receiver.
        /// </summary>
        public Guid ViewModelId
        {
            get; set;
        }
    }
}
