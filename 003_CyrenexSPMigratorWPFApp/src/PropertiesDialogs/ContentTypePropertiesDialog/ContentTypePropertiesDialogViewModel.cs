/*
 * Turns one content type into name/value rows for a properties dialog. The constructor only stores
 * the item, and PreparingProperties must then be awaited. That call runs GetPropertyAndValue on a
 * thread-pool task and assigns the result to ItemDetails, whose setter raises the change
 * notification. GetPropertyAndValue copies selected fields into a ContentTypeProperties object,
 * then walks its public properties by reflection. Each property becomes a PropertyValue whose
 * label is the property name spaced by a shared regex pattern. Until PreparingProperties finishes,
 * ItemDetails is null.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.ContentTypePropertiesDialog
{
    public class ContentTypePropertiesDialogViewModel : MetroDialogViewModel
    {
        #region Fields

        private BindableCollection<PropertyValue> itemDetails;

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
                // Raising the notification in the setter means replacing the whole collection, as
                // PreparingProperties does, is what updates bindings.
                NotifyOfPropertyChange(() => ItemDetails);
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ContentTypePropertiesDialogViewModel class.
        /// </summary>
        public ContentTypePropertiesDialogViewModel(SKContentTypeBase item)
        {
            Item = item;
        }

        /// <summary>
        /// Building the rows inside Task.Run keeps the reflection work off the calling thread;
        /// ItemDetails is assigned only after the await, so readers see either null or the complete
        /// list.
        /// </summary>
        public async Task PreparingProperties()
        {
            ItemDetails = await System.Threading.Tasks.Task.Run(() => new BindableCollection<PropertyValue>(GetPropertyAndValue(Item)));
        }

        #endregion Constructor

        #region Events

        #region Private Properties

        public SKContentTypeBase Item { get; set; }

        #endregion Private Properties

        #region Private Methods

        /// <summary>
        /// Prepares content type properties.
        /// </summary>
        /// <returns></returns>
        private List<PropertyValue> GetPropertyAndValue(SKContentTypeBase obj)
        {
            // Flattening into ContentTypeProperties fixes which fields appear. A null Web leaves
            // Url null, which the loop shows as an empty string instead of dropping the row. Id
            // and Scope are dereferenced directly, so both must be set on the item.
            ContentTypeProperties contentTypeProperties = new ContentTypeProperties()
            {
                ID = obj.Id.Value,
                Name = obj.Name,
                Group = obj.Group,
                Scope = obj.Scope.OriginalString,
                BuiltIn = obj.IsBuiltIn,
                Descirption = obj.Description,
                Url = obj.Web?.Url
            };

            List<PropertyValue> propertyValueList = new List<PropertyValue>();
            System.Reflection.PropertyInfo[] properties = contentTypeProperties.GetType().GetProperties();
            foreach (var item in properties)
            {
                // PropertyInfo.ToString() gives the type and then the name, such as
                // "System.Boolean BuiltIn"; the last space-separated token, "BuiltIn", is the
                // name.
                string propertyName = item.ToString().Split(' ').Last();
                // Every property yields a row, empty or not: a null value becomes an empty string
                // and the bool BuiltIn shows as "True" or "False".
                propertyValueList.Add(new PropertyValue()
                {
                    Property = Regex.Replace(propertyName, SKConstant.CamelCaseRegExPattern, "$1 $2"),
                    Value = item.GetValue(contentTypeProperties, null) != null ? item.GetValue(contentTypeProperties, null).ToString() : string.Empty
                });
            }
            return propertyValueList;
        }

        #endregion Private Methods

        #endregion Events
    }

    #region Class

    /// <summary>
    /// It holds a property name and its value
    /// </summary>
    public class PropertyValue
    {
        public string Property { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// It holds SiteColumn name and its type
    /// </summary>
    public class SiteColumn
    {
        public string Name { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// It holds content type properties
    /// </summary>
    public class ContentTypeProperties
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Descirption { get; set; }

        public string Group { get; set; }

        public string Url { get; set; }

        public string Scope { get; set; }

        public bool BuiltIn { get; set; }
    }

    #endregion Class
}
