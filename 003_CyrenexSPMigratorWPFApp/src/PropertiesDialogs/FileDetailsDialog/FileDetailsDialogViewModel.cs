using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.ContentTypePropertiesDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.FileDetailsDialog
{
    /// <summary>
    /// Dialog listing the properties of one file, read by reflection from its FileInformation.
    /// </summary>
    public class FileDetailsDialogViewModel : MetroDialogViewModel
    {
        #region Fields

        private BindableCollection<PropertyValue> fileProperties;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the file information.
        /// </summary>
        /// <value>
        /// The file information.
        /// </value>
        public FileInformation FileInformation { get; set; }

        /// <summary>
        /// Retreiving Properties of the object
        /// </summary>
        public BindableCollection<PropertyValue> FileProperties
        {
            get
            {
                return fileProperties;
            }
            set
            {
                fileProperties = value;
                NotifyOfPropertyChange(() => FileProperties);
            }
        }

        /// <summary>
        /// Gets or sets the parent view model identifier.
        /// </summary>
        /// <value>
        /// The parent view model identifier.
        /// </value>
        private Guid _parentViewModelId { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDetailsDialogViewModel" /> class.
        /// </summary>
        /// <param name="fileInformation">The file information.</param>
        /// <param name="parentVmId">The parent vm identifier.</param>
        public FileDetailsDialogViewModel(FileInformation fileInformation, Guid parentVmId)
        {
            _parentViewModelId = parentVmId;
            FileInformation = fileInformation;
        }

        public async Task PreparingProperties()
        {
            // FileInformation must not be null, since GetPropertyAndValue calls GetType on it.
            // Reflection runs on a thread-pool thread.
            FileProperties = await System.Threading.Tasks.Task.Run(() => new BindableCollection<PropertyValue>(GetPropertyAndValue(FileInformation)));
        }

        #endregion Constructor

        #region Private Method

        /// <summary>
        /// Retrieving file properties
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private List<PropertyValue> GetPropertyAndValue(object obj)
        {
            List<PropertyValue> propertyValueList = new List<PropertyValue>();
            System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties();
            foreach (var item in properties)
            {
                // Only properties declared exactly as ImageSource are skipped; a property declared
                // as a subclass would still be listed.
                if (item.PropertyType != typeof(System.Windows.Media.ImageSource))
                {
                    string propertyName = item.ToString().Split(' ').Last();
                    propertyValueList.Add(new PropertyValue()
                    {
                        Property = Regex.Replace(propertyName, SKConstant.CamelCaseRegExPattern, "$1 $2"),
                        Value = item.GetValue(obj, null) != null ? (propertyName.Equals("Size") ? FileSizeConverter.SizeConverter(Convert.ToDouble(item.GetValue(obj, null))) : (item.GetValue(obj, null).ToString())) : string.Empty
                    });
                }
            }
            return propertyValueList;
        }

        #endregion Private Method
    }
}
