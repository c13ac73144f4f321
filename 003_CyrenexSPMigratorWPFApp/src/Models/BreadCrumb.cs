/*
 * Holds one breadcrumb entry for data binding: a display name, an enum value and a flag for the
 * final entry. Each setter stores its value and then raises a change notification for that
 * property, even when the new value equals the old one.
 */
using Caliburn.Micro;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    public class BreadCrumb : PropertyChangedBase
    {
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        private Enum enumName;
        public Enum EnumName
        {
            get { return enumName; }
            set
            {
                enumName = value;
                NotifyOfPropertyChange(() => EnumName);
            }
        }

        private bool isLastRecord;
        public bool IsLastRecord
        {
            get { return isLastRecord; }
            set
            {
                isLastRecord = value;
                NotifyOfPropertyChange(() => IsLastRecord);
            }
        }
    }
}
