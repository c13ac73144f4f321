using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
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

        /// <summary>What on a list of the web (by id or url) may send mails while content is copied into it: alerts, event receivers, workflows.</summary>
        SKPitfall FindPitFalls(string listId);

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

        /// <summary>The server's web templates in the language lcid; a target's only those new sites can be made from.</summary>
        List<TemplateInfo> GetTemplateMappings(uint lcid, bool isTarget);

        /// <summary>The web's site columns, by group and title.</summary>
        List<SKField> GetSiteColumns();

        /// <summary>The web's site content types, by group and name, each with the columns its field links name.</summary>
        List<SKContentTypeBase> GetContentTypes();

        /// <summary>The content types of the web's list with the given id, each with the columns its field links name.</summary>
        List<SKContentType> GetListContentTypes(Guid listId);

        /// <summary>
        /// The columns of the web's list (by id) a column mapping offers: every column but the item ids and
        /// the file's place; computed columns only on the source side (isSource), where they are only read.
        /// </summary>
        List<SKField> GetColumnMappingFields(string listId, bool isSource = false);

        /// <summary>The columns of the list's content type (by id, else by name), each Required as the content type says; none when it has no such content type.</summary>
        List<SKField> GetContentTypeFields(Resource list, string contentTypeId);

        /// <summary>The content types of the web's list with the given id (else the given title), as the mapping dialogs list them.</summary>
        List<SKContentTypeBase> GetListContentTypes(Guid listId, string listTitle);

        /// <summary>The default view of the list a resource names (by id, else by URL or title).</summary>
        SKListViewDetail GetListView(Resource list);

        /// <summary>
        /// The folders, files and items directly in a folder of the list (its root folder when
        /// folderUrl is empty), one row each: ID, FileLeafRef, Title, FileRef, FSObjType, then the
        /// view's other fields.
        /// </summary>
        System.Data.DataTable GetListItems(Resource list, string folderUrl, SKListViewDetail view);

        /// <summary>Deletes the items (file reference -> item id) of the list; the ones that failed, one a line.</summary>
        Task<string> DeleteListItems(Resource list, Dictionary<string, string> itemUrls);

        /// <summary>The site's web and the webs above it (server-relative URLs, nearest first): where a list's dependencies may go.</summary>
        List<string> GetAccessibleParentWebs();

        /// <summary>
        /// The list's items within the options' date range (all when no range is on): the items picked
        /// (by id) when itemIds holds any, else those of folderUrl (the whole list when none), with their
        /// ids, names, titles, URLs, kinds and dates (the content options export them to Excel).
        /// </summary>
        Task<System.Data.DataTable> GetItemsBetweenRange(SKModels.MessageType.ContentMigrationTemplateMessage options, List<string> itemIds, Resource list, string folderUrl, string viewId);

        /// <summary>
        /// The items of each list (one table a list, keyed by its title) that pass the filter: with
        /// IsFilterByRangeEnabled, those whose Created or Modified date lies in the range.
        /// </summary>
        List<SKKeyValuePair<string, System.Data.DataTable>> GetListItemsBetweenRange(SKModels.Migration.IncreamentalCheck filter, List<Resource> lists);

        /// <summary>The site's users and groups whose name, login or mail holds the text (groups typed SharePointGroup).</summary>
        List<SKPeopleOrGroupInfo> GetUserOrGroups(string searchText);

        /// <summary>Whether the site still has the SharePoint group with this id.</summary>
        bool IsGroupAvailable(int groupId);

        /// <summary>The site's users whose accounts are gone from the directory (they cannot be resolved at a destination); stops when cancelled.</summary>
        List<SKPeopleOrGroupInfo> UnReslovedUsersInfo(System.Threading.CancellationToken token);

        /// <summary>The term store the site uses: its groups, their term sets and their terms.</summary>
        SKTermStore GetTermStore();

        /// <summary>The taggable terms of the term store whose label starts with the text, keywords first.</summary>
        Task<List<SKTaxKeyword>> GetEnterPriseKeywords(string searchText, SKTermStore termStore, string siteUrl);
    }
}
