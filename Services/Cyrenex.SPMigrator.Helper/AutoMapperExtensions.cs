using System.Collections.Generic;
using System.Linq;
using AutoMapper;

namespace Cyrenex.SPMigrator.Helper
{
    /// <summary>
    /// Converts objects between the screens' models and the shared/saved models through the
    /// program's AutoMapper maps (declared once at the start by the app's AutoMapperBootstrapper).
    /// </summary>
    public static class AutoMapperExtensions
    {
        /// <summary>The object converted to T by its map; null stays null.</summary>
        public static T MapTo<T>(this object source)
        {
            return source == null ? default(T) : Mapper.Map<T>(source);
        }

        /// <summary>Each item converted to TDestination, in order; a null collection gives an empty list.</summary>
        public static List<TDestination> MapCollectionTo<TSource, TDestination>(this IEnumerable<TSource> source)
        {
            if (source == null)
                return new List<TDestination>();
            return source.Select(item => item == null ? default(TDestination) : Mapper.Map<TSource, TDestination>(item)).ToList();
        }
    }
}
