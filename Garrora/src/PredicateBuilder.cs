using System;
using System.Linq.Expressions;

namespace Garrora
{
    /// <summary>
    /// <para>
    /// Class to Build predicates rather than using the AND & OR operators on ternary filters
    /// Example
    /// </para>
    /// 
    /// <para>
    /// Expression befor refactoring
    /// </para>
    /// 
    /// <para>
    /// Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xr299001 = (r, m) => ((r.CurrencyCode == ccy &&
    ///                                                                      (r.Date1 < m.Date ||
    ///                                                                      (r.Date1 == m.Date && r.Time1 < m.Time)) &&
    ///                                                                      (r.Date2 > m.Date ||
    ///                                                                      (r.Date2 == m.Date && r.Time2 >= m.Time)))); 
    /// </para>
    /// 
    /// <para>Expression after refactoring with use of PredicatBuilder and And Or
    /// </para>
    /// <para> Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xr = (c1, __) => c1.CurrencyCode == ccy;</para>
    /// <para>   Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xra = (c, m) => c.Date1 < m.Date;</para>
    /// <para>  Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xrb = (c, m) => c.Date1 == m.Date && c.Time1 < m.Time;</para>
    /// <para>  Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xrc = (c, m) => c.Date2 > m.Date;</para>
    /// <para>  Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xrd = (c, m) => c.Date2 == m.Date && c.Time2 >= m.Time;</para>
    /// <para>  Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xre = xrb.Or(xra);</para>
    /// <para>  Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xrf = xrd.Or(xrc);</para>
    /// <para>  Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xrg = xr.And(xre);</para>
    /// <para>  Expression<Func<TInstrumentExchangeRate, TErrorMessage, bool>> xrh = xrg.And(xrf);</para>  
    /// <para> return xrh;</para>
    /// </summary>
    public static class PredicateBuilder
    {
        /// <summary>
        /// Seeds for chaining: start an Or chain from False and an And chain from True.
        /// </summary>
        public static Expression<Func<T, bool>> True<T>() { return f => true; }
        public static Expression<Func<T, bool>> False<T>() { return f => false; }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1,
                                                            Expression<Func<T, bool>> expr2)
        {
            // expr2 is invoked with expr1's parameters, so both bodies share one parameter list.
            // Some LINQ providers cannot translate InvocationExpression.
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters);
            return Expression.Lambda<Func<T, bool>>
                  (Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1,
                                                             Expression<Func<T, bool>> expr2)
        {
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters);
            return Expression.Lambda<Func<T, bool>>
                  (Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
        }
    }
}
