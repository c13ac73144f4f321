using System;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Turns values read from spreadsheets into SharePoint values.</summary>
    public interface ISKExcelToSPImporter : IDisposable
    {
        /// <summary>The login names of the users (or groups) a value names, comma separated, in order.</summary>
        Task<string> GetUserOrGroupLoginNames(string names, bool isGroup = false);
    }
}
