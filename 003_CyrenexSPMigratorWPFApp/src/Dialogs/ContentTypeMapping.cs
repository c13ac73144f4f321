/*
 * Holds one row of the content type mapping dialog: a source content type and the destination type
 * paired with it. Each setter raises a change notification, so bound views refresh when a pairing
 * is made or cleared.
 */
using AutoMapper;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System.Windows;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using GongSolutions.Wpf.DragDrop;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class ContentTypeMapping : PropertyChangedBase
    {
        private VMContentType sourceContentType;
        public VMContentType SourceContentType
        {
            get { return sourceContentType; }
            set
            {
                sourceContentType = value;
                NotifyOfPropertyChange(() => SourceContentType);
            }
        }
        /// <summary>
        /// When this is null at save time, the saved pair records a null destination, which means
        /// unmapped.
        /// </summary>
        private VMContentType targetContentType;
        public VMContentType TargetContentType
        {
            get { return targetContentType; }
            set
            {
                targetContentType = value;
                NotifyOfPropertyChange(() => TargetContentType);
            }
        }

    }

}
