using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>
    /// Reads a SharePoint site's content (webs, lists, items, fields) for the explorers and dialogs,
    /// through the connection it was made with.
    /// </summary>
    public interface ISPDataProvider : IDisposable
    {
        /// <summary>The site the provider reads.</summary>
        string SiteUrl { get; }

        /// <summary>The connection requests are sent with; an explorer replaces it once its cookies are fetched.</summary>
        Connection Connection { get; set; }

        /// <summary>The sub-webs of the site, by title.</summary>
        List<SKWeb> GetWebs();

        /// <summary>The lists and libraries of the site, by title.</summary>
        List<SKListBase> GetLists();
        /// <summary>One list of the web, by its id, with the properties the list properties dialog shows.</summary>
        SKListBase GetListProperty(string id);

        /// <summary>The farm's web applications.</summary>
        List<SKWebApplication> GetWebAppList();

        /// <summary>One entry (Id, Url, Title) for each site collection of the web application.</summary>
        List<NameValueCollection> GetSiteCollectionList(Resource webApplication);

        /// <summary>The root web of the site collection an entry of GetSiteCollectionList names; null when it is gone.</summary>
        SKWeb GetSiteCollection(string webApplicationId, NameValueCollection siteCollectionEntry);

        /// <summary>The tenant's site collections (personal OneDrive sites left out).</summary>
        List<Resource> GetOnlineSiteCollection();

        /// <summary>The tenant's personal OneDrive sites.</summary>
        Task<List<Resource>> GetOneDriveResources(Connection connection);

        /// <summary>The site's SharePoint groups, by name.</summary>
        List<SKPeopleOrGroupInfo> GetGroups();

        /// <summary>The site's users, by name.</summary>
        List<SKPeopleOrGroupInfo> GetUsers();

        /// <summary>The site's permission levels.</summary>
        List<SKPermission> GetPermissions();

        /// <summary>The members of a group of the site, read through the given connection.</summary>
        List<SKPeopleOrGroupInfo> GetGroupUsers(Connection connection, SKPeopleOrGroupInfo group);

        /// <summary>A group's settings; includeUsers reads its members too.</summary>
        SKGroup GetGroupProperty(SKPeopleOrGroupInfo group, bool includeUsers);

        /// <summary>Deletes the groups from the site.</summary>
        void DeleteGroups(List<SKPeopleOrGroupInfo> groups);

        /// <summary>Removes the users (by login name) from the site and its groups.</summary>
        void DeleteUsers(List<string> loginNames);

        /// <summary>Removes the users from the group with the given id.</summary>
        void DeleteGroupUsers(List<SKPeopleOrGroupInfo> users, int groupId);

        /// <summary>Deletes the permission levels from the site.</summary>
        void DeletePermissionLevels(List<SKPermission> permissions);

        /// <summary>The site's workflows (list and reusable), by name.</summary>
        List<SKWorkFlow> GetWorkflows();

        /// <summary>Deletes the workflow from the site.</summary>
        void DeleteWorkflow(SKWorkFlow workflow);

        /// <summary>The web at the provider's site URL.</summary>
        SKWeb GetWeb();

        /// <summary>The web's site columns, by group and title.</summary>
        List<SKField> GetSiteColumns();

        /// <summary>The web's site content types, by group and name, each with the columns its field links name.</summary>
        List<SKContentTypeBase> GetContentTypes();

        /// <summary>The content types of the web's list with the given id, each with the columns its field links name.</summary>
        List<SKContentType> GetListContentTypes(Guid listId);

        /// <summary>The default view of the list a resource names (by id, else by URL or title).</summary>
        SKListViewDetail GetListView(Resource list);

        /// <summary>
        /// The folders, files and items directly in a folder of the list (its root folder when
        /// folderUrl is empty), one row each: ID, FileLeafRef, Title, FileRef, FSObjType, then the
        /// view's other fields.
        /// </summary>
        System.Data.DataTable GetListItems(Resource list, string folderUrl, SKListViewDetail view);

        /// <summary>The term store the site uses: its groups, their term sets and their terms.</summary>
        SKTermStore GetTermStore();

        /// <summary>The taggable terms of the term store whose label starts with the text, keywords first.</summary>
        Task<List<SKTaxKeyword>> GetEnterPriseKeywords(string searchText, SKTermStore termStore, string siteUrl);
    }
}
