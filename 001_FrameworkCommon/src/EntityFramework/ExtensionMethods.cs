using System.Data.Objects;
using System.Linq;

namespace Framework.Common.EntityFramework
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns new result set that contains related objects eagerly loaded with the original set
        /// </summary>
        public static IQueryable<TSource> Include<TSource>(this IQueryable<TSource> source, string path)
        {
            // Only ObjectQuery supports Include. Any other IQueryable is returned unchanged and
            // the path is ignored.
            var objectQuery = source as ObjectQuery<TSource>;
            return objectQuery != null ? objectQuery.Include(path) : source;
        }
    }
}
