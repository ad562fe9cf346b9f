using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Dallanix.Data
{
    /// <summary>
    /// Reads entities of one type; each include names a navigation path to load with them, such as
    /// c => c.Company.CompanyPreferences or c => c.CompanySubscription.Select(p => p.PackageList).
    /// </summary>
    public interface IDataHandler<T> where T : class
    {
        T Find(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes);
        IEnumerable<T> FindList(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes);
    }
}
