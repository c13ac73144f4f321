/*
 * Checks the add-connection form with FluentValidation: the site URL must be present and parse as
 * an absolute URI, and user name and password are required only when the authentication type is
 * Credentials.
 */
using FluentValidation;
using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    public class AddConnectionValidator : AbstractValidator<AddConnectionViewModel>
    {
        public AddConnectionValidator()
        {
            RuleFor(p => p.SiteUrl).NotNull().NotEmpty();
            RuleFor(p => p.SiteUrl).Must(IsValidUrl).WithMessage("Invalid Site Url");
            RuleFor(p => p.UserName).NotNull().NotEmpty().When(p => p.AuthenticationType == AuthenticationType.Credentials);
            RuleFor(p => p.Password).NotNull().NotEmpty().When(p => p.AuthenticationType == AuthenticationType.Credentials);
        }

        private bool IsValidUrl(string url)
        {
            // A null or empty URL is rejected before parsing, and TryCreate reports failure
            // instead of throwing.
            return !string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out _);
        }
    }
}
