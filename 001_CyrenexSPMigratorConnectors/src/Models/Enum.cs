/*
 * An empty class with no members, data or behavior.
 */
using System;

namespace Cyrenex.SPMigrator.Connectors.Models
{
    public class Enum
    {

    }
}
