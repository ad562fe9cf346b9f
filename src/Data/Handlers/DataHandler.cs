/*
 * Generic read access over DallanixContext. Each query starts from the entity set without tracking
 * and adds one Include for every requested path, each lambda turned into a dotted string path.
 * Find then takes the first match, or null when none match, while FindList loads all matches into
 * a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Dallanix.Data.Handlers
{
    /// <summary>
    /// IDataHandler on PostgreSQL. Entities are read without tracking, so each call sees the store as
    /// it is.
    /// </summary>
    public class DataHandler<T> : IDataHandler<T> where T : class
    {
        private readonly DallanixContext _context;

        public DataHandler(DallanixContext context)
        {
            _context = context;
        }

        public T Find(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes)
        {
            return Query(includes).FirstOrDefault(predicate);
        }

        public IEnumerable<T> FindList(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes)
        {
            return Query(includes).Where(predicate).ToList();
        }

        private IQueryable<T> Query(Expression<Func<T, object>>[] includes)
        {
            IQueryable<T> query = _context.Set<T>().AsNoTracking();
            foreach (var include in includes)
            {
                // A string path is used so that a path through Select, which a plain lambda
                // Include cannot name, still loads.
                query = query.Include(PathOf(include.Body));
            }
            return query;
        }

        /// <summary>
        /// Turns c => c.A.B or c => c.A.Select(p => p.B) into the path "A.B".
        /// </summary>
        private static string PathOf(Expression expression)
        {
            switch (expression)
            {
                // A conversion node around the body is stepped through to the member access inside
                // it.
                case UnaryExpression convert:
                    return PathOf(convert.Operand);
                case LambdaExpression lambda:
                    return PathOf(lambda.Body);
                case MethodCallExpression select:
                    // For c => c.CompanySubscription.Select(p => p.PackageList), argument 0 gives
                    // "CompanySubscription" and the lambda in argument 1 gives "PackageList",
                    // which together make "CompanySubscription.PackageList".
                    return PathOf(select.Arguments[0]) + "." + PathOf(select.Arguments[1]);
                case MemberExpression member:
                    // Recursion stops at the lambda parameter: c.Company.CompanyPreferences gives
                    // "Company", then "Company.CompanyPreferences".
                    return member.Expression is ParameterExpression ? member.Member.Name : PathOf(member.Expression) + "." + member.Member.Name;
                default:
                    // Any other shape, such as a constant or an indexer, is refused with
                    // NotSupportedException.
                    throw new NotSupportedException("Include path " + expression);
            }
        }
    }
}
