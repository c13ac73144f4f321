// Stand-in for Caliburn.Micro 3.x AssemblySource: the assemblies searched for views.
using System.Collections.Generic;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class AssemblySource
    {
        public static readonly List<Assembly> Instance = new List<Assembly>();
    }
}
