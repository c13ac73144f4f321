/*
 * Defines FluentValidation rules for the Alfresco connection dialog's view model: the site URL,
 * user name and password must be non-empty, and the site URL must also parse as an absolute URI.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AlfrescoConnectionDialog
{
    using FluentValidation;
    using System;

    public class AddConnectionValidator : AbstractValidator<AlfrescoConnectionDialogViewModel>
    {
        public AddConnectionValidator()
        {
            RuleFor(p => p.SiteUrl).NotNull().NotEmpty();

            RuleFor(p => p.SiteUrl).Must(url => IsValidUrl(url)).WithMessage("Invalid Site Url");

            RuleFor(p => p.UserName).NotNull().NotEmpty();

            RuleFor(p => p.Password).NotNull().NotEmpty();
        }

        private bool IsValidUrl(string url)
        {
            Uri uriResult;
            // Only absolute URIs pass, so a relative path such as "/share" fails.
            return !string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out uriResult);
        }
    }
}
