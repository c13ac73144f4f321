/*
 * Checks the add-connection form: the site URL must be present and absolute, and user name and
 * password are required only for credentials-manager authentication.
 */
using FluentValidation;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    public class AddConnectionValidator : AbstractValidator<AddGovernanceConnectionViewModel>
    {

        public AddConnectionValidator()
        {
            RuleFor(p => p.SiteUrl).NotNull().NotEmpty();
            // This is a separate rule, so an empty URL also reports "Invalid Site Url".
            RuleFor(p => p.SiteUrl).Must(IsValidUrl).WithMessage("Invalid Site Url");

            When(p => p.AuthenticationType == SKModels.AuthenticationType.CredentialsManager, () =>
            {
                RuleFor(p => p.UserName).NotNull().NotEmpty();
            });

            When(p => p.AuthenticationType == SKModels.AuthenticationType.CredentialsManager, () =>
            {
                RuleFor(p => p.Password).NotNull().NotEmpty();
            });

        }

        private bool IsValidUrl(string url)
        {
            return !string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out _);
        }
    }
}
