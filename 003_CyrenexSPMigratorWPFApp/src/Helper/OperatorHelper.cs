/*
 * Maps the logical and filter operator enums to query text and chooses which filter operators each
 * kind of field control may offer.
 */
using Cyrenex.SPMigrator.SKModels;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public class OperatorHelper
    {
        /// <summary>
        /// Unrecognised values fall back to "Or", with a capital O, unlike the lowercase "or" for
        /// LogicalOperator.Or.
        /// </summary>
        public static string GetLogicalOperatorAsString(LogicalOperator logicalOperator)
        {
            switch (logicalOperator)
            {
                case LogicalOperator.And:
                    return "and";
                case LogicalOperator.Or:
                    return "or";
                default:
                    return "Or";
            }
        }

        /// <summary>
        /// Several operators share one token, so the returned text alone cannot tell them apart.
        /// "Like ", "In " and "Not In " carry a trailing space, while the comparison symbols do
        /// not. Values not listed map to "=".
        /// </summary>
        public static string GetFilterOperatorAsString(FilterOperator filterOperator)
        {
            switch (filterOperator)
            {
                case FilterOperator.Equals:
                    return "=";
                case FilterOperator.NotEqualTo:
                    return "<>";
                case FilterOperator.GreaterThan:
                    return ">";
                case FilterOperator.GreaterThanorEqualTo:
                    return ">=";
                case FilterOperator.LessThan:
                    return "<";
                case FilterOperator.LessThanorEqualTo:
                    return "<=";
                case FilterOperator.IsNull:
                    return "Is NULL";
                case FilterOperator.IsNotNull:
                    return "Is Not NULL";
                case FilterOperator.Contains:
                // Contains and BeginsWith both give "Like ", so they differ only in the text
                // placed after the token.
                case FilterOperator.BeginsWith:
                    return "Like ";
                case FilterOperator.EqualToAny:
                // EqualToAll maps to the same "In " as EqualToAny.
                case FilterOperator.EqualToAll:
                    return "In ";
                case FilterOperator.NotEqualToAny:
                    return "Not In ";
                default:
                    return "=";
            }
        }

        /// <summary>
        /// Each call returns a new list, so callers may change it freely. Control types not listed
        /// get an empty list, meaning they offer no operator.
        /// </summary>
        public static List<FilterOperator> GetFilterOperators(ControlType controlType)
        {
            switch (controlType)
            {
                case ControlType.Text:
                case ControlType.MultifieldText:
                case ControlType.User:
                    return new List<FilterOperator>
                    {
                        FilterOperator.Contains,
                        FilterOperator.BeginsWith,
                        FilterOperator.Equals,
                        FilterOperator.NotEqualTo,
                        FilterOperator.IsNotNull,
                        FilterOperator.IsNull
                    };
                // Metadata fields get only null checks and any-of matching, with no direct
                // equality.
                case ControlType.Metadata:
                    return new List<FilterOperator>
                    {
                        FilterOperator.IsNotNull,
                        FilterOperator.IsNull
                        , FilterOperator.EqualToAny
                        , FilterOperator.NotEqualToAny
                    };
                // Number fields are the only ones given the ordering comparisons.
                case ControlType.MultifieldNumber:
                    return new List<FilterOperator>
                    {
                        FilterOperator.Equals,
                        FilterOperator.NotEqualTo,
                        FilterOperator.IsNotNull,
                        FilterOperator.IsNull
                        ,FilterOperator.GreaterThanorEqualTo
                        ,FilterOperator.GreaterThan
                        ,FilterOperator.LessThanorEqualTo
                        ,FilterOperator.LessThan
                    };
                case ControlType.ChoiceText:
                case ControlType.ChoiceNumber:
                    return new List<FilterOperator>
                    {
                        FilterOperator.Equals,
                        FilterOperator.NotEqualTo,
                        FilterOperator.IsNotNull,
                        FilterOperator.IsNull
                        , FilterOperator.EqualToAny
                        , FilterOperator.NotEqualToAny
                    };
                // Note fields allow only equality and inequality, with no null checks.
                case ControlType.Note: return new List<FilterOperator> { FilterOperator.Equals, FilterOperator.NotEqualTo };
                default:
                    return new List<FilterOperator>();
            }
        }

    }
}
