/*
 * Field type kinds a source column can have, from integers and text to keywords.
 */
using System;

namespace Cyrenex.SPMigrator.Connectors.Models
{
    public enum SCFieldTypeKind
    {
        Integer,
        Text,
        Note,
        DateTime,
        Choice,
        Boolean,
        Number,
        URL,
        Attachments,
        EnterpriseKeywords
    }
}
