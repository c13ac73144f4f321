/*
 * A content control that acts as a dialog shell with a Title and a close-button visibility, both
 * held as dependency properties so templates and bindings can use them. The static constructor
 * points its default style key at its own type, so WPF looks up its look in the theme resources
 * for CommonDialog rather than ContentControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls.CommonDialog
{
    public class CommonDialog : ContentControl
    {
        #region Variables
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(CommonDialog));

        public Visibility CloseVisibility
        {
            get { return (Visibility)this.GetValue(CloseVisibilityProperty); }
            set
            {
                this.SetValue(CloseVisibilityProperty, value);
            }
        }

        /// <summary>
        /// When nothing sets it, the default metadata keeps the close button Visible.
        /// </summary>
        public static readonly DependencyProperty CloseVisibilityProperty =
            DependencyProperty.Register("CloseVisibility", typeof(Visibility), typeof(CommonDialog), new PropertyMetadata(Visibility.Visible));
        #endregion

        #region Constructor
        static CommonDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CommonDialog), new FrameworkPropertyMetadata(typeof(CommonDialog)));
        }
        #endregion
    }
}
