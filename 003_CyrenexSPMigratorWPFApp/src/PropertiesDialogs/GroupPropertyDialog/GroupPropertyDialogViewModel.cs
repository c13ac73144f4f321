/*
 * Prepares the data shown in a group's properties dialog. The constructor keeps the group as Item,
 * copies its users into Users for a separate listing, and fixes the icon path and type label.
 * PreparingProperties must then be awaited to fill ItemDetails. It reflects over the group's
 * runtime type on a thread-pool task and skips the user list and any SKPeopleOrGroupInfo-typed
 * property. Each remaining property becomes a PropertyValue with a regex-spaced label and its
 * ToString value, or an empty string when null.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.ContentTypePropertiesDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.GroupPropertyDialog
{
    public class GroupPropertyDialogViewModel : MetroDialogViewModel
    {
        #region Fields

        private BindableCollection<PropertyValue> itemDetails;
        private List<SKUser> users;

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

        public List<SKUser> Users
        {
            get
            {
                return users;
            }
            set
            {
                users = value;
                NotifyOfPropertyChange(() => Users);
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupPropertyDialogViewModel"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public GroupPropertyDialogViewModel(SKGroup item)
        {
            Item = item;

            // A null user list leaves Users null rather than empty. Otherwise Users is a new list
            // holding the same SKUser objects, so later adds or removals on the group's own list
            // do not change it.
            if (item.Users != null)
                Users = new List<SKUser>(item.Users);

            // The component path points into this assembly's Images folder; Type is a fixed label
            // because this dialog only takes an SKGroup.
            ImageSource = @"/Cyrenex.SPMigrator.WPF.App;component/Images/Group64.png";
            Type = "Group";
        }

        public async Task PreparingProperties()
        {
            ItemDetails = await System.Threading.Tasks.Task.Run(() => new BindableCollection<PropertyValue>(GetPropertyAndValue(Item)));
        }

        #endregion Constructor

        #region Private Method

        public string ImageSource { get; set; }

        public string Type { get; set; }

        public object Item { get; set; }

        /// <summary>
        /// Retrieving group properties
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private List<PropertyValue> GetPropertyAndValue(object obj)
        {
            List<PropertyValue> propertyValueList = new List<PropertyValue>();
            System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties();
            foreach (var item in properties)
            {
                // Filtering by declared property type keeps the member list and any
                // SKPeopleOrGroupInfo property out of the rows; the members are exposed through
                // Users instead.
                if ((item.PropertyType != typeof(List<SKUser>)) && (item.PropertyType != typeof(SKPeopleOrGroupInfo)))
                {
                    string propertyName = item.ToString().Split(' ').Last();
                    // Unlike the site item dialog, a null value still gets a row here, shown as an
                    // empty string.
                    propertyValueList.Add(new PropertyValue()
                    {
                        Property = Regex.Replace(propertyName, SKConstant.CamelCaseRegExPattern, "$1 $2"),
                        Value = item.GetValue(obj, null) != null ? item.GetValue(obj, null).ToString() : string.Empty
                    });
                }
            }
            return propertyValueList;
        }

        #endregion Private Method
    }
}
