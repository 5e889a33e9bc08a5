// Stand-in for Ardalis.Specification.EntityFrameworkCore, which no registry serves: only
// WithSpecification, applying the specification's where filters.
namespace Ardalis.Specification.EntityFrameworkCore;

public static class QueryableExtensions
{
    public static IQueryable<T> WithSpecification<T>(this IQueryable<T> source, ISpecification<T> specification)
        where T : class =>
        specification.WhereExpressions.Aggregate(source, (query, where) => query.Where(where.Filter));
}
