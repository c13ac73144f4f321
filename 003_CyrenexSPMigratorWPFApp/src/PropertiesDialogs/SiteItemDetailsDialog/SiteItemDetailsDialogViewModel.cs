/*
 * Prepares the rows, icon and type label for a properties dialog covering many kinds of site
 * objects. One constructor takes an already loaded object plus its SharePointSiteObject kind,
 * picks the icon and label in GetObjectType, and expects PreparingProperties to be awaited. The
 * other takes only a list, library or sub-site kind and expects LoadProperties, which fetches the
 * object through an SPDataProvider built by _spContentFactory. Both paths end in
 * GetPropertyAndValue on a thread-pool task. Fields, users and workflows are first copied into
 * display objects, then each public property with a non-null, non-empty value becomes a
 * PropertyValue in ItemDetails.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.ContentTypePropertiesDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.Services;

namespace Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.SiteItemDetailsDialog
{
    public class SiteItemDetailsDialogViewModel : MetroDialogViewModel
    {
        #region Fields

        private BindableCollection<PropertyValue> itemDetails;
        SharePointSiteObject objectType;
        private readonly MigrationConfigPackage MigrationConfig;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Retreiving Properties of the object
        /// </summary>
        public BindableCollection<PropertyValue> ItemDetails
        {
            get
            {
                return itemDetails;
            }
            set
            {
                itemDetails = value;
                NotifyOfPropertyChange(() => ItemDetails);
            }
        }

        /// <summary>
        /// The kind stored here steers both the icon choice in GetObjectType and the projection
        /// chosen in GetPropertyAndValue.
        /// </summary>
        public SharePointSiteObject ObjectType
        {
            get
            {
                return objectType;
            }
            set
            {
                objectType = value;
                NotifyOfPropertyChange(() => ObjectType);
            }
        }

        /// <summary>
        /// Passed on to each SPDataProvider that LoadProperties creates.
        /// </summary>
        public IMigrationBaseFactory MigrationBaseFactory { get; set; }

        #endregion Properties

        #region Delegate
        /// <summary>
        /// Each LoadProperties call runs this to create a new SPDataProvider from the connection,
        /// site URL and factory; nothing is kept between calls.
        /// </summary>
        private Func<Connection, string, IMigrationBaseFactory, ISPDataProvider> _spContentFactory = (connection, siteurl, baseFactory) =>
        {
            return new SPDataProvider(connection, siteurl, baseFactory);
        };
        #endregion Delegate

        #region Constructor

        /// <summary>
        /// This constructor used to load the properties for site objects
        /// </summary>
        /// <param name="item"></param>
        public SiteItemDetailsDialogViewModel(object item, SharePointSiteObject objectType = default(SharePointSiteObject), Guid parentViewModelId = new Guid(), IMigrationBaseFactory migrationBaseFactory = null)
        {
            ParentId = parentViewModelId;
            Item = item;
            ObjectType = objectType;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            MigrationBaseFactory = migrationBaseFactory;
            // Runs after ObjectType is assigned because GetObjectType reads it; item must be
            // non-null since its runtime type is inspected.
            GetObjectType(item);
        }

        /// <summary>
        /// Fills ItemDetails from Item on a thread-pool task; it pairs with the first constructor,
        /// the only one that sets Item.
        /// </summary>
        public async Task PreparingProperties()
        {
            ItemDetails = await System.Threading.Tasks.Task.Run(() => new BindableCollection<PropertyValue>(GetPropertyAndValue(Item)));
        }

        /// <summary>
        /// This constructor used to load alternate view for list and libraries
        /// </summary>
        /// <param name="type"></param>
        public SiteItemDetailsDialogViewModel(SharePointSiteObject type, Guid parentViewModelId = new Guid(), IMigrationBaseFactory migrationBaseFactory = null)
        {
            IsBusy = true;
            ParentId = parentViewModelId;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            MigrationBaseFactory = migrationBaseFactory;

            // Only List, Library, SubWeb and SubSite get an icon; any other kind leaves
            // ImageSource null.
            if (type == SharePointSiteObject.List)
                ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/list.png";
            else if (type == SharePointSiteObject.Library)
                ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/library.png";
            else if (type == SharePointSiteObject.SubWeb || type == SharePointSiteObject.SubSite)
                ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/Web64.png";

            // The enum name itself becomes the label, so SharePointSiteObject.Library gives
            // "Library". This constructor does not set ObjectType, so it keeps its default value
            // when GetPropertyAndValue later runs.
            Type = type.ToString();
            IsBusy = false;
        }

        /// <summary>
        /// GetListProperty(id) runs inside Task.Run together with the reflection, so both the fetch
        /// and the row building happen off the calling thread. ItemDetails is replaced only after
        /// both finish. An exception from the provider surfaces through the returned task.
        /// </summary>
        public async Task LoadProperties(Connection connection, string siteUrl, string id)
        {
            ItemDetails = await System.Threading.Tasks.Task.Run(() => new BindableCollection<PropertyValue>(GetPropertyAndValue(_spContentFactory(connection, siteUrl, MigrationBaseFactory).GetListProperty(id))));
        }

        #endregion Constructor

        #region private methods

        public string ImageSource { get; set; }

        public string Type { get; set; }

        public object Item { get; set; }

        /// <summary>
        /// Used to retrieve properties and returns value
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public List<PropertyValue> GetPropertyAndValue(object obj)
        {
            //Site Column
            switch (ObjectType)
            {
                // Site columns are projected into SKColumnProperties so the dialog shows a fixed
                // set of fields under readable names, such as the field's Title shown as Name.
                case SharePointSiteObject.SPField:
                    obj = GetSKSiteColumnProperties(obj);
                    break;

                // Users are projected into SKUserProperties, with ID converted to a string.
                case SharePointSiteObject.User:
                    obj = GetSkUserProperties(obj);
                    break;

                // Workflows are copied into a new SKWorkFlow holding only the listed fields;
                // anything not copied keeps its default and, when null, is dropped by the loop
                // below.
                case SharePointSiteObject.Workflow:
                    obj = GetSkWorkflowProperties(obj);
                    break;

                // Any other ObjectType, such as PermissionLevel, lists the object's own properties
                // as they are.
                default:
                    break;
            }

            List<PropertyValue> propertyValueList = new List<PropertyValue>();
            System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties();
            // Only null and the empty string are skipped, so a bool such as Hidden = false still
            // appears as "False".
            foreach (var item in properties)
            {
                // PropertyInfo.ToString() gives type then name, e.g. "System.String Email"; the
                // last token, "Email", is the name before regex spacing.
                string propertyName = item.ToString().Split(' ').Last();

                //add the property only when it has a non-empty value
                if (item.GetValue(obj, null) != null && !Equals(item.GetValue(obj, null), string.Empty))
                    propertyValueList.Add(new PropertyValue()
                    {
                        Property = Regex.Replace(propertyName, SKConstant.CamelCaseRegExPattern, "$1 $2"),
                        Value = item.GetValue(obj, null).ToString()
                    });
            }

            return propertyValueList;
        }

        /// <summary>
        /// Uses an as-cast, so an object of another type yields null here instead of throwing a
        /// cast exception.
        /// </summary>
        private object GetSkWorkflowProperties(object obj)
        {
            SKWorkFlow sKWorkFlow = obj as SKWorkFlow;

            if (sKWorkFlow == null)
                return null;

            return new SKWorkFlow()
            {
                ID = sKWorkFlow.ID,
                Name = sKWorkFlow.Name,
                WorkflowHistoryId = sKWorkFlow.WorkflowHistoryId,
                TaskListId = sKWorkFlow.TaskListId,
                AssociatedListId = sKWorkFlow.AssociatedListId,
                SPSiteObject = sKWorkFlow.SPSiteObject,
                Description = sKWorkFlow.Description,
                PlatformType = sKWorkFlow.PlatformType,
                Url = sKWorkFlow.Url,
                RestrictToType = sKWorkFlow.RestrictToType,
                IsReusable = sKWorkFlow.IsReusable,
            };
        }

        /// <summary>
        /// SPSiteObject is carried over, so the object's kind appears as one of the rows; an object
        /// that is not SKPeopleOrGroupInfo yields null.
        /// </summary>
        private object GetSkUserProperties(object obj)
        {
            SKPeopleOrGroupInfo user = obj as SKPeopleOrGroupInfo;
            if (user == null)
                return null;
            return new SKUserProperties()
            {
                ID = Convert.ToString(user.ID),
                Description = user.Description,
                Email = user.Email,
                LoginName = user.LoginName,
                Name = user.Name,
                SPSiteObject = user.SPSiteObject
            };
        }

        /// <summary>
        /// Maps field members to display names. Title becomes Name, FieldTypeAsString becomes Type,
        /// and Scope is reduced to its OriginalString. A missing ValidationInfo leaves both
        /// validation values null, so those rows are left out. Scope is dereferenced directly and
        /// must be set.
        /// </summary>
        private object GetSKSiteColumnProperties(object obj)
        {
            SKField skField = obj as SKField;
            if (skField == null)
                return null;

            return new SKColumnProperties()
            {
                ID = Convert.ToString(skField.Id),
                Name = skField.Title,
                BuiltIn = skField.IsBuiltIn,
                Description = skField.Description,
                Group = skField.Group,
                Hidden = skField.Hidden,
                EnforceUniqueValues = skField.EnforceUniqueValues,
                InternalName = skField.InternalName,
                Required = skField.Required,
                Scope = skField.Scope.OriginalString,
                Type = skField.FieldTypeAsString,
                ValidationFormula = skField.ValidationInfo?.Formula,
                ValidationMessage = skField.ValidationInfo?.Message
            };
        }

        /// <summary>
        /// Used to set skmodel object name and its image instance
        /// </summary>
        /// <param name="obj"></param>
        private void GetObjectType(object obj)
        {
            // Runtime-type checks and ObjectType checks run in a fixed order, and the first match
            // wins.
            Type type = obj.GetType();

            // SKGroup is tested before ObjectType, so a group gets the group icon whatever kind
            // was passed with it.
            if (type == typeof(SKGroup))
            {
                ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/group.png";
                Type = "Group";
                return;
            }
            // User, SPField and PermissionLevel are chosen by the passed kind alone, regardless of
            // the object's runtime type.
            switch (ObjectType)
            {
                case SharePointSiteObject.User:
                    ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/user.png";
                    Type = "User";
                    return;

                case SharePointSiteObject.SPField:
                    ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/siteColumn.png";
                    Type = "Site Column";
                    return;

                case SharePointSiteObject.PermissionLevel:
                    ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/permission.png";
                    Type = "Permission Level";
                    return;
            }

            // Term groups and term sets are recognised by runtime type; if nothing below matches
            // either, ImageSource and Type stay null.
            if (type == typeof(SKTermGroup))
            {
                ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/metadata.png";
                Type = "Managed Metadata";
            }
            else if (type == typeof(SKTermSet))
            {
                ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/termset.png";
                Type = "Term Set";
            }
            else if (ObjectType == SharePointSiteObject.Workflow)
            {
                // Workflow is tested after the term checks, so an SKTermGroup or SKTermSet passed
                // with kind Workflow still gets the term icon.
                ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/workflow.png";
                Type = "Workflow";
            }
        }

        #endregion private methods
    }

    #region Class

    /// <summary>
    /// It holds site column properties
    /// </summary>
    public class SKColumnProperties
    {
        /// <summary>
        /// Declaring a property on this class is enough to add a row, but its value has to be
        /// filled in GetSKSiteColumnProperties.
        /// </summary>
        public string Name { get; set; }

        public string ID { get; set; }

        public string Description { get; set; }

        public string InternalName { get; set; }

        public string Group { get; set; }

        public bool Hidden { get; set; }

        public bool Required { get; set; }

        public string Type { get; set; }

        public string Scope { get; set; }

        public bool BuiltIn { get; set; }

        public string DefaultValue { get; set; }

        public bool EnforceUniqueValues { get; set; }

        public string ValidationFormula { get; set; }

        public string ValidationMessage { get; set; }
    }

    /// <summary>
    /// It holds user properties
    /// </summary>
    public class SKUserProperties
    {
        /// <summary>
        /// Each public property of this class becomes one row labelled from its name; null or empty
        /// values are left out.
        /// </summary>
        public string LoginName { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public string ID { get; set; }

        public string Description { get; set; }

        public SharePointSiteObject SPSiteObject { get; set; }
    }

    #endregion Class
}
