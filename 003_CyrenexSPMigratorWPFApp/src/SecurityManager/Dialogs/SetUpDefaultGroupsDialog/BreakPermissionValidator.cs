/*
 * Validates the set-up-default-groups dialog model: for each of the visitors, members and owners
 * roles flagged as a new group, the typed name must be non-empty and must not match any name in
 * the model's Groups list. The three checks share one body and differ only in which rule uses
 * them.
 */
using System.Linq;
using FluentValidation;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.SetUpDefaultGroupsDialog
{
    public class BreakPermissionValidator : AbstractValidator<SetUpDefaultGroupsDialogViewModel>
    {
        public BreakPermissionValidator()
        {
            // The When condition covers both NotEmpty and Must, so with the flag off the name is
            // not checked at all; WithMessage replaces only the Must failure text, and an empty
            // name keeps the default NotEmpty message.
            RuleFor(p => p.VisitorsNewGroupName).NotEmpty().Must(IsValidVisitorsGroup).When(e=>e.IsNewVisitorsGroup).WithMessage("Group name is already exists");
            RuleFor(p => p.MembersNewGroupName).NotEmpty().Must(IsValidMembersGroup).When(e => e.IsNewMembersGroup).WithMessage("Group name is already exists");
            RuleFor(p => p.OwnersNewGroupName).NotEmpty().Must(IsValidOwnersGroup).When(e => e.IsNewOwnersGroup).WithMessage("Group name is already exists");
        }

        /// <summary>
        /// A null Groups list fails the check, so every new name is rejected until groups are set.
        /// </summary>
        private bool IsValidVisitorsGroup(SetUpDefaultGroupsDialogViewModel vm, string groupName)
        {
            return vm.Groups != null && !vm.Groups.Any(grp => grp.Name.EqualsInvariantNullCompatible(groupName));
        }
        private bool IsValidMembersGroup(SetUpDefaultGroupsDialogViewModel vm, string groupName)
        {
            return vm.Groups != null && !vm.Groups.Any(grp => grp.Name.EqualsInvariantNullCompatible(groupName));
        }
        private bool IsValidOwnersGroup(SetUpDefaultGroupsDialogViewModel vm, string groupName)
        {
            return vm.Groups != null && !vm.Groups.Any(grp => grp.Name.EqualsInvariantNullCompatible(groupName));
        }
    }
}
