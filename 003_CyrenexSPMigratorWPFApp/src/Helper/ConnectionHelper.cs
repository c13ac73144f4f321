/*
 * Builds and checks SharePoint connections for the migrator UI, from a Microsoft sign-in, stored
 * credentials or cookies read from an embedded WebView2 browser. FillAndGetConnection turns a
 * MicrosoftConnection plus a site URL into a Connection carrying cookies. The two IsExpired
 * overloads decide expiry by requesting a form digest, where an empty digest means expired. The
 * access-token path also renews tokens through IsExpiredAccessToken. GetConsentData drives login
 * and consent through CheckLoginAndConsentForSelectedConnection and returns a page response
 * whenever the user still has to act, or null when nothing is pending.
 */
using Autofac;
using Microsoft.Web.WebView2.Wpf;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
	public class ConnectionHelper
	{
		/// <summary>
		/// Cookies come from one of two sources: Office365 connections re-scope their existing
		/// cookies to path "/" and the site's cookie domain, and other types sign in with the
		/// display id and password. When a password is present, the cookies are fetched again below
		/// and replace the first set.
		/// </summary>
		private async Task<Connection> FillAndGetConnection(MicrosoftConnection microsoftConnection, string siteUrl, CyrenexBaseConfig cyrenexConfigPackage)
		{
			var newCookieColl = new List<Cookie>();

			if (microsoftConnection.AuthenticationType == AuthenticationType.Office365)
			{
				foreach (var item in microsoftConnection.Cookies.ToList())
				{
					newCookieColl.Add(new Cookie(item.Name, item.Value, "/", SKHelper.GetCookieDomainForOnline(siteUrl)));
				}
			}
			else
			{
				using (var spHelper = new SPHelperMethods(cyrenexConfigPackage))
				{
					newCookieColl = spHelper.GetCookiesForOnline(siteUrl, new Basic
					{
						UserName = microsoftConnection.DisplayableId,
						DecryptedPassword = microsoftConnection.Password
					});
				}
			}

			var connecton = new Connection
			{
				AuthenticationType = microsoftConnection.AuthenticationType,
				Credentials = string.IsNullOrEmpty(microsoftConnection.Password) ? null : new Basic { UserName = microsoftConnection.DisplayableId, DecryptedPassword = microsoftConnection.Password },
				Domain = SKHelper.GetDomianUrl(siteUrl),
				Environment = SharePointEnvironment.OnPremises,
				Id = new Guid().ToString(),
				IsAccessTokenAuth = true,
				IsCentralAdmin = false,
				IsFormsAuthentication = false,
				IsNetworkCredentials = false,
				IsNew = false,
				SiteUrl = siteUrl,
				RootSiteUrl = siteUrl,
				SharePointVersion = SharePointVersion.SP2016.ToString(),
				SPVersion = SharePointVersion.SP2016,
				SiteName = siteUrl,
				ServerExtentionVersion = "16.0.19520.12039",
				MicrosoftConnections = new List<MicrosoftConnection> { microsoftConnection },
				Cookies = newCookieColl
			};

			// The authentication page's Value, when not null, becomes the cookie domain; otherwise
			// the domain derived from the site URL is used. An empty or null cookie result leaves
			// the earlier cookies in place.
			if ((connecton.Credentials != null) && !string.IsNullOrEmpty(microsoftConnection.Password))
			{
				using (var rpc = new SKRemoteCall(connecton, cyrenexConfigPackage))
				{
					var result = await Task.Run(() => rpc.GetAuthenticationPage(siteUrl));
					if (result != null)
					{
						using (var skMigrationHelper = new SPHelperMethods(cyrenexConfigPackage))
						{
							var cookies = await Task.Run(() => skMigrationHelper.GetCookiesForOnline(siteUrl, connecton.Credentials));
							if (cookies != null && cookies.Count > 0)
							{
								var domain = result.Value ?? SKHelper.GetCookieDomainForOnline(siteUrl); 
								foreach (var c in cookies)
								{			
									c.Domain = domain;
								}
								connecton.Cookies = cookies;
							}
						}
					}
				}
			}

			return connecton;
		}

		/// <summary>
		/// The digest check runs first. The token check runs only when the digest succeeded and the
		/// connection uses access-token auth, so a failed digest returns true without touching
		/// tokens.
		/// </summary>
		public async Task<bool> IsExpired(Connection connection, CyrenexBaseConfig cyrenexBaseConfig)
		{
			var isExpired = true;
			using (var service = new SKWebService(connection, connection.SiteUrl, cyrenexBaseConfig))
			{
				var digest = await Task.Run(() => service.GetUpdatedFormDigest(false));
				isExpired = string.IsNullOrEmpty(digest);
			}

			if (isExpired || !connection.IsAccessTokenAuth)
				return isExpired;

			var isExpiredToken = await IsExpiredAccessToken(connection, cyrenexBaseConfig);
			return isExpired || isExpiredToken;

		}

		/// <summary>
		/// The first loop requests a fresh auth context for every MicrosoftConnection and keeps the
		/// refresh token of the last one that succeeds. Errors are gathered and thrown together
		/// only after every connection has been tried. With no refresh token at all, the connection
		/// counts as expired.
		/// </summary>
		private async Task<bool> IsExpiredAccessToken(Connection connection, CyrenexBaseConfig cyrenexBaseConfig)
		{
			var vaildRefreshToken = string.Empty;
			var errorMessage = string.Empty;
			foreach (var microsoftConnection in connection.MicrosoftConnections)
			{
				try
				{
					var module = cyrenexBaseConfig == null ? microsoftConnection.MigrationModule : cyrenexBaseConfig.GetMigrationConfigPackage().MigrationModule;
					var authContext = await Task.Run(() => microsoftConnection.NewConnectionForResource(connection.Credentials?.UserName, connection.Credentials?.Password, microsoftConnection.Resource, microsoftConnection.AuthenticationModule, module));
					vaildRefreshToken = authContext.PrivateRefreshToken;
				}
				catch (Exception ex)
				{
					errorMessage += $"\n{ex.GetExceptionMessage()}";
					cyrenexBaseConfig.Logger.LogException(ex, $"IsExpiredAccessToken: While checking expiration for resource '{microsoftConnection.Resource}' following exception occurred.");
				}
			}

			if (!string.IsNullOrEmpty(errorMessage))
				throw new Exception(errorMessage);

			if (string.IsNullOrEmpty(vaildRefreshToken))
				return true;

			// The second loop copies the new refresh token into each connection that holds a
			// different one. Failures here are only logged and do not make the result expired.
			foreach (var microsoftConnection in connection.MicrosoftConnections)
			{
				try
				{
					if (vaildRefreshToken != microsoftConnection.PrivateRefreshToken)
					{
						var module = cyrenexBaseConfig == null ? microsoftConnection.MigrationModule : cyrenexBaseConfig.GetMigrationConfigPackage().MigrationModule;
						await microsoftConnection.UpdateConnectionViaRefreshToken(vaildRefreshToken, module);
					}
				}
				catch (Exception ex)
				{
					cyrenexBaseConfig.Logger.LogException(ex, $"IsExpiredAccessToken: While updating cookies and access token for resource '{microsoftConnection.Resource}' following exception occurred.");
				}
			}
			return false;
		}

		/// <summary>
		/// The token check comes first. Only a live token leads on to resolving the root site
		/// through Graph, building a Connection for it, and confirming that SharePoint hands out a
		/// form digest.
		/// </summary>
		public async Task<bool> IsExpired(MicrosoftConnection microsoftConnection, CyrenexBaseConfig cyrenexBaseConfig)
		{
			var isExpired = await microsoftConnection.IsExpired(cyrenexBaseConfig.GetMigrationConfigPackage().MigrationModule);
			if (!isExpired)
			{
				using (var client = new GraphBaseClient(microsoftConnection, cyrenexBaseConfig))
				{
					var url = await client.GetRootsiteurl();
					Connection connection = await FillAndGetConnection(microsoftConnection, url, cyrenexBaseConfig);

					using (var service = new SKWebService(connection, url, cyrenexBaseConfig))
					{
						var digest = await Task.Run(() => service.GetUpdatedFormDigest(true));
						isExpired = string.IsNullOrEmpty(digest);
					}
				}
			}
			return isExpired;
		}

		/// <summary>
		/// A 302 Found response means sign-in finished without user interaction: the "code" query
		/// parameter of the Location header is exchanged into the connection's Microsoft
		/// connections and null is returned. Any other response is handed back so the caller can
		/// show it.
		/// </summary>
		private async Task<SKPageResponse> CheckLoginAndConsentForSelectedConnection(Connection connection, bool isConsentRequired = false)
		{
			var loginResponse = await Task.Run(() => new OAuth2V2(Cyrenex.SPMigrator.Helper.Common.Authentication.AuthenticationModule.SKMigratorApp)
					.Login(connection.Credentials.UserName, connection.Credentials.Password, null, isConsentRequired));
			if (loginResponse.StatusCode == HttpStatusCode.Found)
			{
				var code = HttpUtility.ParseQueryString(new Uri(loginResponse.Headers["Location"]).Query).Get("code");
				await connection.AddOrUpdateMicrosoftConnections(new SharePointAuth(), code);
				return null;
			}
			else
			{
				return loginResponse;
			}
		}

		public async Task<SKPageResponse> GetConsentData(Connection connection)
		{
			if (connection.AuthenticationType == AuthenticationType.Office365 || !connection.IsAccessTokenAuth)
				return null;

			var loginResponse = await CheckLoginAndConsentForSelectedConnection(connection);
			if (loginResponse != null)
				return loginResponse;
			var spConnectionScopes = new SharePointAuth().Scopes.Select(s => s.GetLastSplitValue("/"));
			var microsoftConnectionScopes = connection.MicrosoftConnections.FirstOrDefault().Scopes.Select(s => s.GetLastSplitValue("/"));

			var connectionScopeDifference = spConnectionScopes.Except(microsoftConnectionScopes).Count();
			if (connectionScopeDifference != 0 )
            {
				var loginResponseAfterConsent = await CheckLoginAndConsentForSelectedConnection(connection, true);
				if (loginResponseAfterConsent != null)
					return loginResponseAfterConsent;
			}


			// A missing tenant id is filled in from Graph's current user before a
			// manage.office.com audit token is added. Any failure here, including having no
			// Microsoft connections at all, falls back to a consent login.
			try
			{
				if (connection.MicrosoftConnections?.Count > 0)
				{
					if (string.IsNullOrEmpty(connection.MicrosoftConnections.FirstOrDefault().TenantId))
					{
						var msConnection = await connection.GetGraphAuthContext();
						using (var teamsClient = new GraphBaseClient(msConnection, MigratorClientContext.Current.CyrenexBaseConfig))
						{
							var currentUser = await teamsClient.GetCurrentUser();
							connection.MicrosoftConnections.FirstOrDefault().TenantId = currentUser.TenantId;
						}
					}

					var officeManageApiCon = OAuth2.GetAuditReportsToken("https://manage.office.com", connection.MicrosoftConnections.FirstOrDefault().TenantId);
					connection.MicrosoftConnections.Add(officeManageApiCon);
				}
				else { throw new Exception(); }
			}
			catch (Exception)
			{
				var loginResponseAfterConsent = await CheckLoginAndConsentForSelectedConnection(connection, true);
				if (loginResponseAfterConsent != null)
					return loginResponseAfterConsent;
			}

			return null;
		}
		/// <summary>
		/// Returns null for a missing source or URL, for URLs that don't match, for null cookies
		/// and for any exception (which is logged).
		/// </summary>
		public static async Task<CookieCollection> FetchCookiesFromWebView2(WebView2 webView2, string spUrl, ISKLogger iskLogger)
		{
			try
			{
				if (string.IsNullOrEmpty(webView2.Source?.AbsoluteUri) || string.IsNullOrEmpty(spUrl))
				{
					return null;
				}

				var navigatedURL = Uri.UnescapeDataString(webView2.Source.AbsoluteUri.ToLower());
				var loginURL = Uri.UnescapeDataString(spUrl.ToLower());
				if (navigatedURL.Contains(loginURL.TrimEnd('/')) || loginURL.Contains(navigatedURL.TrimEnd('/')) ||
					 SKHelper.IsLoginUrlContainsNavSPAdminURL(navigatedURL, loginURL))
				{
					var cookies = await webView2.CoreWebView2.CookieManager.GetCookiesAsync(webView2.Source.ToString());

					if (cookies != null)
					{
						CookieCollection cookieCollection = new CookieCollection();
						foreach (var cookie in cookies)
						{
							var netcookie = cookie.ToSystemNetCookie();
							// Every converted cookie is given path "/" so it applies across the
							// whole site and not only the page it was read from.
							netcookie.Path = "/";
							cookieCollection.Add(netcookie);
						}
						return cookieCollection;
					}
				}
				return null;

			}
			catch (Exception ex)
			{
				iskLogger.LogException(ex, "");
				return null;
			}
		}
	}
}
