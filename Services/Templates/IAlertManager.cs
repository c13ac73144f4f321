using Cyrenex.SPMigrator.SKModels;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.Services.Templates
{
    /// <summary>
    /// The migration alert rules the user keeps on the Settings screen.
    /// </summary>
    public interface IAlertManager
    {
        /// <summary>Every saved rule, in the order saved.</summary>
        List<Alert> GetAllAlerts();

        /// <summary>Saves the rule; one saved before under its ID is replaced.</summary>
        void SaveAlert(Alert alert);

        /// <summary>Removes the rule with the alert's ID and returns the alert it was given (null stays null).</summary>
        Alert DeleteAlert(Alert alert);

        /// <summary>Stores the alert's IsActive on the saved rule with its ID.</summary>
        void ChangeAlertStatus(Alert alert);
    }
}
