/*
 * Turns one object into label/value rows for a details popup, and uses where the dialog was opened
 * from to choose which properties become rows. The constructor blocks on GetPropertyAndValue,
 * which reads the object's properties by reflection, gives selected ones readable labels and
 * attaches links to some rows. The resulting list becomes the bindable PropertyValues. For site
 * sharing settings, site values that are not set are filled in from the tenant settings passed to
 * the constructor. One row is fetched through a security manager service taken from the factory.
 * OpenUrl launches a row's link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using Cyrenex.SPMigrator.Helper.Common;
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels.Helper;
using System.Diagnostics;
using Autofac;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.PropertyDetailsDialog
{
    public class PropertyDetailsDialogViewModel : DialogBase
    {
        /// <summary>
        /// Backing field; the setter below raises a change notification so a bound list picks up a
        /// replaced collection.
        /// </summary>
        private BindableCollection<CustomPropertyValue> propertyValues;
        public BindableCollection<CustomPropertyValue> PropertyValues
        {
            get
            {
                return propertyValues;
            }
            set
            {
                propertyValues = value;
                NotifyOfPropertyChange(() => PropertyValues);
            }
        }
        /// <summary>
        /// Tenant-wide defaults consulted only in the SiteSharing case, whenever the site's own
        /// value is Uninitialized or its domain mode is neither AllowList nor BlockList.
        /// </summary>
        public TenantSharingSettings TenantSharingSettings { get; set; }
        /// <summary>
        /// Kept as a member because the SiteSharing branch reads sibling properties of the same
        /// settings object through GetPropertyValue.
        /// </summary>
        private SiteCollSharingSettings _siteCollSharingSettings { get; set; }
        /// <summary>
        /// Passed to HasMembersCanShare when the MembersCanShare row is built.
        /// </summary>
        public Connection Connection { get; set; }
        /// <summary>
        /// The optional arguments matter only for OpenedFrom.SiteSharing, which uses the factory,
        /// the connection and the tenant settings; the other cases need only property and
        /// openedFrom.
        /// </summary>
        public PropertyDetailsDialogViewModel(object property, OpenedFrom openedFrom, IMigrationBaseFactory migrationBaseFactory = null, Connection connection = null, TenantSharingSettings tenantSharingSettings = null)
        {
            HasItems = (property != null ) ;
            MigrationBaseFactory = migrationBaseFactory;
            Connection = connection;
            TenantSharingSettings = tenantSharingSettings;
            // Task.Run moves the async work onto a thread pool thread, so waiting on Result does
            // not need the calling thread to run its continuations; the constructor returns only
            // after every row has been built.
            PropertyValues = new BindableCollection<CustomPropertyValue>(Task.Run(async () => await GetPropertyAndValue(property, openedFrom)).Result);
            // The height is set before FetchResolutionsAndSetPopupMeasuremnets is called.
            PopupHeight = 600;
            FetchResolutionsAndSetPopupMeasuremnets();
        }

        /// <summary>
        /// Builds the rows for obj; a null obj gives an empty list, and so does any openedFrom
        /// value that no case handles; obj must be of the type that its case casts to, or the cast
        /// throws.
        /// </summary>
        private async Task<List<CustomPropertyValue>> GetPropertyAndValue(object obj, OpenedFrom openedFrom)
        {
            List<CustomPropertyValue> detailsList = new List<CustomPropertyValue>();
            if (obj == null)
                return detailsList;
            // Read once here and used by the role-assignment and external-user branches; the
            // SiteSharing branch reads properties from its cast object instead.
            PropertyInfo[] propInfo = obj.GetType().GetProperties();

            switch (openedFrom)
            {
                case OpenedFrom.ExternalUserPermission:
                case OpenedFrom.QACheckPermission:
                case OpenedFrom.ClonePermissions:
                    SKMRoleAssignment skmRoleAssignment = (SKMRoleAssignment)obj;
                    await Task.Run(() =>
                    {
                        foreach (PropertyInfo prop in propInfo)
                        {
                            // PropertyInfo.ToString yields the type followed by the name, such as
                            // "System.String WebTitle", so the last space-separated token is the
                            // property name.
                            string propName = prop.ToString().Split(' ').Last();

                            // Member is relabelled before the whitelist check below, so the check
                            // no longer matches it and the member is added only once, as its
                            // principal's Name.
                            if (propName == "Member")
                            {
                                propName = "User / Group";
                                SMPrincipal member = (prop.GetValue(obj, null)) != null ? (SMPrincipal)prop.GetValue(obj, null) : null;
                                detailsList.Add(new CustomPropertyValue() { Property = Regex.Replace(propName, SKConstant.CamelCaseRegExPattern, "$1 $2"), Value = member != null ? member.Name : string.Empty });
                            }
                            if (
                                propName == "Member" || propName == "Scope" || propName == "SPSiteObject" ||
                                propName == "RoleDefs" || propName == "WebTitle" || propName == "HasUniqueRoleAssignments" ||
                                propName == "ListTitle"
                                )
                            {
                                // Values are shown as their ToString text, and null or empty
                                // values produce no row at all; a boolean such as
                                // HasUniqueRoleAssignments always yields "True" or "False" and so
                                // always appears.
                                var pValue = (prop.GetValue(obj, null)) != null ? prop.GetValue(obj, null).ToString() : string.Empty;

                                if (!string.IsNullOrEmpty(pValue))
                                {


                                    // Maps property names to display labels; the labels set here,
                                    // such as "Title", "Web" and "List", are also the keys that
                                    // decide which link is attached below.
                                    if (propName == "Scope")
                                        propName = "Title";
                                    if (propName == "ListTitle")
                                        propName = "List";
                                    if (propName == "WebTitle")
                                        propName = "Web";
                                    if (propName == "SPSiteObject") propName = "Type";
                                    if (propName == "RoleDefs")
                                        propName = "Permission Level";
                                    if (propName == "HasUniqueRoleAssignments")
                                    {
                                        propName = "Has Unique Permissions";
                                    }
                                    // The label passes through the shared camel-case pattern,
                                    // replaced with "$1 $2", so run-together words get a space
                                    // between them.
                                    CustomPropertyValue item = new CustomPropertyValue() { Property = Regex.Replace(propName, SKConstant.CamelCaseRegExPattern, "$1 $2"), Value = pValue };
                                    // The Title row links to the item when ItemUrl is set, and
                                    // otherwise falls back to the list.
                                    if (propName == "Title")
                                    {
                                        if (!string.IsNullOrEmpty(skmRoleAssignment.ItemUrl))
                                        {
                                            Uri uri = new Uri(skmRoleAssignment.SiteUrl);
                                            item.Url = skmRoleAssignment.ItemUrl;
                                        }
                                        else
                                            item.Url = skmRoleAssignment.ListUrl;
                                    }
                                    if (propName == "Web")
                                        item.Url = skmRoleAssignment.SiteUrl;

                                    if (propName == "List" && !string.IsNullOrEmpty(pValue))
                                        item.Url = skmRoleAssignment.ListUrl;
                                    detailsList.Add(item);

                                }
                            }
                        }



                        // Clone permissions drop the unique-permissions row; FirstOrDefault gives
                        // null when no row has that label, and removing null from the list changes
                        // nothing.
                        if (openedFrom == OpenedFrom.ClonePermissions)
                        {
                            detailsList.Remove(detailsList.FirstOrDefault(s => s.Property == "Has Unique Permissions"));
                        }

                    });

                    break;

                case OpenedFrom.SiteSharing:
                    _siteCollSharingSettings = (SiteCollSharingSettings)obj;
                    // The lambda is async because the MembersCanShare row awaits a service call
                    // inside the loop.
                    await Task.Run(async () =>
                    {
                        foreach (PropertyInfo property in _siteCollSharingSettings.GetType().GetProperties())
                        {
                            string propName = property.ToString().Split(' ').Last();
                            if (propName == "SharingCapability")
                            {
                                propName = "Sharing outside your company";
                                // The row shows the enum's description text rather than its member
                                // name.
                                string itemValue = ((SharingCapabilities)property.GetValue(_siteCollSharingSettings, null)).GetEnumDescription();
                                detailsList.Add(new CustomPropertyValue() { Property = propName, Value = itemValue });
                            }
                            else if (propName == "DefaultSharingLinkType")
                            {
                                propName = "Default Sharing Link Type";
                                SharingLinkType linkType = ((SharingLinkType)property.GetValue(_siteCollSharingSettings, null));
                                // Fallback order for an unset site value: use the tenant default
                                // if it is Internal or Direct; otherwise derive the value from the
                                // site's capability. For example, a site with
                                // ExternalUserAndGuestSharing and a tenant default of neither gets
                                // AnonymousAccess, while any other capability gets Internal.
                                if (linkType == SharingLinkType.Uninitialized)
                                {
                                    if (TenantSharingSettings.DefaultSharingLinkType == SharingLinkType.Internal || TenantSharingSettings.DefaultSharingLinkType == SharingLinkType.Direct)
                                    {
                                        linkType = TenantSharingSettings.DefaultSharingLinkType;
                                    }
                                    else
                                    {
                                        var capability = ((SharingCapabilities)GetPropertyValue(_siteCollSharingSettings, "SharingCapability"));
                                        if (capability != SharingCapabilities.ExternalUserAndGuestSharing)
                                        {
                                            linkType = SharingLinkType.Internal;
                                        }
                                        else
                                        {
                                            linkType = SharingLinkType.AnonymousAccess;
                                        }
                                    }
                                }
                                // Shows both the member name and its description, joined as "Name
                                // - description".
                                detailsList.Add(new CustomPropertyValue() { Property = propName, Value = linkType.ToString() + " - " + linkType.GetEnumDescription() });
                            }
                            else if (propName == "DefaultLinkPermission")
                            {
                                propName = "Default Link Permission";
                                SharingPermissionType permissionType = ((SharingPermissionType)property.GetValue(_siteCollSharingSettings, null));
                                // An unset site permission is replaced by the tenant default
                                // without further checks, so TenantSharingSettings must be
                                // non-null here.
                                if (permissionType == SharingPermissionType.Uninitialized)
                                {
                                    permissionType = TenantSharingSettings.DefaultLinkPermission;
                                }
                                detailsList.Add(new CustomPropertyValue() { Property = propName, Value = permissionType.ToString() });
                            }
                            else if (propName == "SharingDomainRestrictionMode")
                            {
                                propName = "External sharing by domain";
                                var itemValue = string.Empty;
                                var restrictionMode = ((SharingDomainRestrictionModes)property.GetValue(_siteCollSharingSettings, null));
                                // Only AllowList and BlockList carry a site-level domain list; the
                                // list's ToString text, or an empty string when it is null, is
                                // appended after the sentence.
                                if (restrictionMode == SharingDomainRestrictionModes.AllowList)
                                {
                                    var list = GetPropertyValue(_siteCollSharingSettings, "SharingAllowedDomainList") != null ? GetPropertyValue(_siteCollSharingSettings, "SharingAllowedDomainList").ToString() : string.Empty;
                                    itemValue = "Allowed only with users from these domains " + list;
                                }
                                else if (restrictionMode == SharingDomainRestrictionModes.BlockList)
                                {
                                    var list = GetPropertyValue(_siteCollSharingSettings, "SharingBlockedDomainList") != null ? GetPropertyValue(_siteCollSharingSettings, "SharingBlockedDomainList").ToString() : string.Empty;
                                    itemValue = "Not allowed with users from these domains " + list;
                                }
                                else
                                {
                                    // With no site restriction, the tenant's mode decides, and the
                                    // row is added here directly; itemValue stays empty, so the
                                    // check below adds nothing a second time. If the tenant mode
                                    // is also neither list mode, no domain row is shown.
                                    if (TenantSharingSettings.SharingDomainRestrictionMode == SharingDomainRestrictionModes.AllowList)
                                    {
                                        detailsList.Add(new CustomPropertyValue() { Property = propName, Value = "Allowed only with users from these domains " + TenantSharingSettings.SharingAllowedDomainList });
                                    }
                                    else if (TenantSharingSettings.SharingDomainRestrictionMode == SharingDomainRestrictionModes.BlockList)
                                    {
                                        detailsList.Add(new CustomPropertyValue() { Property = propName, Value = "Not allowed with users from these domains " + TenantSharingSettings.SharingBlockedDomainList });
                                    }
                                }
                                if (!string.IsNullOrEmpty(itemValue))
                                {
                                    detailsList.Add(new CustomPropertyValue() { Property = propName, Value = itemValue });
                                }
                            }
                            else if (propName == "MembersCanShare")
                            {
                                propName = "Allowing non-owners to invite new users";
                                try
                                {
                                    // A service instance is resolved for each call and disposed
                                    // afterwards; any exception from it is logged, and the row is
                                    // skipped.
                                    using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                                    {
                                        var canShare = await securityManager.HasMembersCanShare(Connection, _siteCollSharingSettings.SiteCollection.SiteUrl);


                                        // A null result means the setting could not be determined,
                                        // so no row is added.
                                        if (canShare.HasValue)
                                        {
                                            detailsList.Add(new CustomPropertyValue() { Property = propName, Value = canShare.Value ? "Allowed" : "Not Allowed" });
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MigrationConfig.Logger.LogException(ex, "");
                                }
                            }
                            else if (propName == "SiteCollection")
                            {
                                // The site collection becomes a "Site Url" row whose link opens
                                // the same address.
                                var item = (SMResource)property.GetValue(_siteCollSharingSettings, null);
                                if (item != null)
                                {
                                    detailsList.Add(new CustomPropertyValue() { Property = "Site Url", Value = item.SiteUrl, Url = item.SiteUrl });
                                }
                            }
                        }
                    });
                    break;

                case OpenedFrom.ExternalUsers:

                    SMSiteUserInfo smSiteUserInfo = (SMSiteUserInfo)obj;

                    await Task.Run(() =>
                     {
                         foreach (PropertyInfo prop in propInfo)
                         {
                             string propName = prop.ToString().Split(' ').Last();

                             // External users show a fixed set of ten profile fields; unlike role
                             // assignments, empty values still produce a row with an empty string.
                             if (propName == "Title" || propName == "UserName" || propName == "FirstName" ||
                                 propName == "LastName" || propName == "SIPAddress" || propName == "WebSite" ||
                                 propName == "Department" || propName == "Office" || propName == "MobilePhone" || propName == "WorkPhone"
                                 )
                             {
                                 var pValue = (prop.GetValue(obj, null)) != null ? prop.GetValue(obj, null).ToString() : string.Empty;

                                 CustomPropertyValue item = new CustomPropertyValue() { Property = Regex.Replace(propName, SKConstant.CamelCaseRegExPattern, "$1 $2"), Value = pValue };
                                 detailsList.Add(item);
                             }
                         }
                     });
                    break;
            }


            return detailsList;
        }
        /// <summary>
        /// Returns the value of the first public property whose name matches exactly; if none
        /// matches, FirstOrDefault yields null and the call throws.
        /// </summary>
        public object GetPropertyValue(object obj, string propertyName)
        {
            return obj.GetType().GetProperties().FirstOrDefault(p => p.Name == propertyName).GetValue(obj, null);
        }

        /// <summary>
        /// Rows without a Url do nothing; any failure from Process.Start is caught and ignored, so
        /// nothing reaches the caller.
        /// </summary>
        public void OpenUrl(CustomPropertyValue propValue)
        {
            try
            {
                if (!string.IsNullOrEmpty(propValue.Url))
                {
                    Process.Start(propValue.Url);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
