using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>The Microsoft 365 accounts the user signed in with and saved, kept between runs of the program.</summary>
    public interface IMicrosoftConnectionManager
    {
        /// <summary>Every saved account, in the order saved; none gives an empty list.</summary>
        List<MicrosoftConnection> GetAllMicrosoftConnection();

        /// <summary>Saves the account; one saved before with the same account name is replaced.</summary>
        void SaveMicrosoftConnection(MicrosoftConnection microsoftConnection);

        /// <summary>Removes the saved account; false when there was none.</summary>
        bool DeleteMicrosoftConnection(MicrosoftConnection microsoftConnection);
    }
}
