using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// The Microsoft 365 sign-ins made during this run of the program without being saved; they
    /// are listed beside the saved accounts until the program closes.
    /// </summary>
    public interface ITemporaryMicrosoftConnectionManager
    {
        /// <summary>A copy of the sign-ins kept, in the order made; none gives an empty list.</summary>
        List<MicrosoftConnection> GetAllMicrosoftConnections();

        /// <summary>Keeps the sign-in; one kept before for the same account is replaced.</summary>
        void SaveMicrosoftConnection(MicrosoftConnection microsoftConnection);
    }
}
