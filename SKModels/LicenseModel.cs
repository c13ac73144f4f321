using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The licence the program runs under, published at start so each screen switches its modules
    /// on or off. A module is on when one of its SKConstant.Packages ids is in Packages; a null
    /// Packages leaves the screens as they are.
    /// </summary>
    public class LicenseModel
    {
        public List<string> Packages { get; set; }

        /// <summary>The activation key the licence was granted for.</summary>
        public string LicenseKey { get; set; }

        /// <summary>A trial licence, as against a purchased one.</summary>
        public bool IsTrial { get; set; }
    }
}
