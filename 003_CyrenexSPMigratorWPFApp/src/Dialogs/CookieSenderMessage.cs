using Cyrenex.SPMigrator.Helper.Common;
using System;
using System.Net;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// What the browser sign-in (BrowserLoginDialogViewModel) sends back to the add-connection view
    /// model that opened it (ViewModelId): the site's cookies, the Microsoft (Graph) sign-in when one
    /// was asked for and finished, the site URL as the server named it and any error; or, when the
    /// user cleared the browser's cookies, only that.
    /// </summary>
    public class CookieSenderMessage
    {
        public CookieSenderMessage(Guid viewModelId, bool isCookiesCleared)
        {
            ViewModelId = viewModelId;
            IsCookiesCleared = isCookiesCleared;
        }

        public CookieSenderMessage(Guid viewModelId, CookieCollection cookies, MicrosoftConnection microsoftConnection)
        {
            ViewModelId = viewModelId;
            Cookies = cookies;
            MicrosoftConnection = microsoftConnection;
        }

        public Guid ViewModelId { get; }

        public bool IsCookiesCleared { get; }

        /// <summary>Null when the sign-in captured none.</summary>
        public CookieCollection Cookies { get; }

        public MicrosoftConnection MicrosoftConnection { get; }

        public string ErrorMsg { get; set; }

        public string SiteUrl { get; set; }
    }
}
