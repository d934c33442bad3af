/*
 * Runs a projection over a SqoQuery<T1>, yielding T values from a ProjectionEnumerator built from
 * the projection columns and a row-mapping function. On each enumeration, sync or ToListAsync, it
 * first copies the source query's database handle onto the enumerator. It then sets the
 * enumerator's oid list to the source's filtered oids, or, when that result is null, to every
 * stored oid of type T1. The one enumerator created in the constructor is reused by every
 * enumeration. The query operators all hand this projected query to QueryOperators.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sqo;
using System.Linq.Expressions;
using System.Linq.Expressions;
using System.Collections;

internal sealed class ProjectedSqoQuery<T, T1> : ISqoQuery<T>
{/// <summary>
    /// Async version of Query
    /// </summary>
    public async Task<IList<T>> ToListAsync()
    {
        // This is set first because the fallback oid lookup below goes through the enumerator's
        // own handle.
        chsqEnum.siaqodb = this.sqoQuery.Siaqodb;

        // A null result means the source has no filter; an empty list is not null, so it is
        // assigned as is and does not trigger the fallback.
        List<int> pkList = await this.sqoQuery.GetFilteredOidsAsync();
        if (pkList != null)
        {
            chsqEnum.oidList = pkList;
        }
        else
        {
            // Without a filter, the oids come from the source type T1, not from the projected type
            // T.
            chsqEnum.oidList = await chsqEnum.siaqodb.GetOIDsOfTypeAsync<T1>();
        }

        if (chsqEnum == null)
            throw new System.InvalidOperationException();
        // The oids are fetched asynchronously, but the rows are drained synchronously through
        // MoveNext.
        List<T> list = new List<T>();
        while (chsqEnum.MoveNext())
        {
            list.Add(chsqEnum.Current);
        }
        return list;
    }
    /// <summary>
    /// Shared by every enumeration of this instance; each call overwrites its handle and oid list
    /// before use.
    /// </summary>
    private ProjectionEnumerator<T> chsqEnum;
    /// <summary>
    /// Supplies the database handle and the oid filter at enumeration time; the projection columns
    /// and function live in the enumerator.
    /// </summary>
    private SqoQuery<T1> sqoQuery;

    /// <summary>
    /// childblocks and func go straight to the enumerator; sqoQuery is only stored here and read
    /// when enumeration starts.
    /// </summary>
    public ProjectedSqoQuery(List<ProjectionColumn> childblocks, Func<ProjectionRow, T> func, SqoQuery<T1> sqoQuery)
    {
        this.chsqEnum = new ProjectionEnumerator<T>(childblocks, func);
        this.sqoQuery = sqoQuery;
    }
    /// <summary>
    /// The oid selection matches ToListAsync but is synchronous. The shared enumerator itself is
    /// returned rather than a new one, so two enumerations of this instance act on one object.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        chsqEnum.siaqodb = this.sqoQuery.Siaqodb;

        List<int> pkList = this.sqoQuery.GetFilteredOids();
        if (pkList != null)
        {
            chsqEnum.oidList = pkList;
        }
        else
        {
            chsqEnum.oidList = chsqEnum.siaqodb.GetOIDsOfType<T1>();
        }

        if (chsqEnum == null)
            throw new System.InvalidOperationException();
        return chsqEnum;

    }
    /// <summary>
    /// The non-generic path routes through the generic method so the handle and oid setup still
    /// run.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {

        return this.GetEnumerator();

    }

    #region ISqoQuery<T> Members


    /// <summary>
    /// Every operator passes this instance as its source, so predicates, selectors and keys apply
    /// to the projected T values, not to T1 objects.
    /// </summary>
    public ISqoQuery<T> SqoWhere(Expression<Func<T, bool>> expression)
    {
        return QueryOperators.SqoWhere<T>(this, expression);
    }

    public ISqoQuery<TRet> SqoSelect<TRet>(Expression<Func<T, TRet>> expression)
    {
        return QueryOperators.SqoSelect<T, TRet>(this, expression);
    }

    public ISqoQuery<TResult> SqoJoin<TInner, TKey, TResult>(IEnumerable<TInner> inner, Expression<Func<T, TKey>> outerKeySelector, Expression<Func<TInner, TKey>> innerKeySelector, Expression<Func<T, TInner, TResult>> resultSelector)
    {
        return QueryOperators.SqoJoin<T, TInner, TKey, TResult>(this, inner, outerKeySelector, innerKeySelector, resultSelector);
    }

    /// <summary>
    /// The count, first, any, last and single families each pair a sync call with an async one,
    /// with and without a predicate; all delegate unchanged.
    /// </summary>
    public int SqoCount()
    {
        return QueryOperators.SqoCount(this);
    }

    public Task<int> SqoCountAsync()
    {
        return QueryOperators.SqoCountAsync(this);
    }
    public int SqoCount(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoCount(this, predicate);
    }

    public Task<int> SqoCountAsync(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoCountAsync(this, predicate);
    }
    public T SqoFirstOrDefault()
    {
        return QueryOperators.SqoFirstOrDefault(this);
    }

    public System.Threading.Tasks.Task<T> SqoFirstOrDefaultAsync()
    {
        return QueryOperators.SqoFirstOrDefaultAsync(this);
    }
    public T SqoFirstOrDefault(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoFirstOrDefault(this, predicate);
    }

    public System.Threading.Tasks.Task<T> SqoFirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoFirstOrDefaultAsync(this, predicate);
    }
    public T SqoFirst()
    {
        return QueryOperators.SqoFirst(this);
    }

    public Task<T> SqoFirstAsync()
    {
        return QueryOperators.SqoFirstAsync(this);
    }
    public T SqoFirst(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoFirst(this, predicate);
    }

    public Task<T> SqoFirstAsync(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoFirstAsync(this, predicate);
    }

    public bool SqoAny()
    {
        return QueryOperators.SqoAny(this);
    }
    public Task<bool> SqoAnyAsync()
    {
        return QueryOperators.SqoAnyAsync(this);
    }

    public bool SqoAny(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoAny(this, predicate);
    }


    public Task<bool> SqoAnyAsync(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoAnyAsync(this, predicate);
    }
    public T SqoLast()
    {
        return QueryOperators.SqoLast(this);
    }
    public Task<T> SqoLastAsync()
    {
        return QueryOperators.SqoLastAsync(this);
    }

    public T SqoLast(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoLast(this, predicate);
    }
    public Task<T> SqoLastAsync(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoLastAsync(this, predicate);
    }

    public T SqoLastOrDefault()
    {
        return QueryOperators.SqoLastOrDefault(this);
    }

    public Task<T> SqoLastOrDefaultAsync()
    {
        return QueryOperators.SqoLastOrDefaultAsync(this);
    }
    public T SqoLastOrDefault(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoLastOrDefault(this, predicate);
    }

    public System.Threading.Tasks.Task<T> SqoLastOrDefaultAsync(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoLastOrDefaultAsync(this, predicate);
    }

    public T SqoSingle()
    {
        return QueryOperators.SqoSingle(this);
    }

    public Task<T> SqoSingleAsync()
    {
        return QueryOperators.SqoSingleAsync(this);
    }
    public T SqoSingle(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoSingle(this, predicate);
    }

    public Task<T> SqoSingleAsync(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoSingleAsync(this, predicate);
    }

    public T SqoSingleOrDefault()
    {
        return QueryOperators.SqoSingleOrDefault(this);
    }

    public Task<T> SqoSingleOrDefaultAsync()
    {
        return QueryOperators.SqoSingleOrDefaultAsync(this);
    }
    public T SqoSingleOrDefault(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoSingleOrDefault(this, predicate);
    }

    public Task<T> SqoSingleOrDefaultAsync(Expression<Func<T, bool>> predicate)
    {
        return QueryOperators.SqoSingleOrDefaultAsync(this, predicate);
    }

    /// <summary>
    /// count is passed through unchecked; the returned query wraps this projection rather than
    /// changing it.
    /// </summary>
    public ISqoQuery<T> SqoTake(int count)
    {
        return QueryOperators.SqoTake(this, count);
    }

    public Task<ISqoQuery<T>> SqoTakeAsync(int count)
    {
        return QueryOperators.SqoTakeAsync(this, count);
    }

    public ISqoQuery<T> SqoSkip(int count)
    {
        return QueryOperators.SqoSkip(this, count);
    }

    public Task<ISqoQuery<T>> SqoSkipAsync(int count)
    {
        return QueryOperators.SqoSkipAsync(this, count);
    }
    /// <summary>
    /// propName is passed through as given, with no check that T has such a member.
    /// </summary>
    public ISqoQuery<T> SqoInclude(string propName)
    {
        return QueryOperators.SqoInclude(this, propName);
    }
    public ISqoOrderedQuery<T> SqoOrderBy<TKey>(Expression<Func<T, TKey>> keySelector)
    {
        return QueryOperators.SqoOrderBy(this, keySelector);
    }

    public ISqoOrderedQuery<T> SqoOrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
    {
        return QueryOperators.SqoOrderByDescending(this, keySelector);
    }
    #endregion

    #region ISqoOrderedQuery<T> Members

    /// <summary>
    /// The as cast yields null unless this instance also implements ISqoOrderedQuery&lt;T&gt;,
    /// which the class does not declare directly; QueryOperators receives whatever the cast gives.
    /// </summary>
    public ISqoOrderedQuery<T> SqoThenBy<TKey>(Expression<Func<T, TKey>> keySelector)
    {
        return QueryOperators.SqoThenBy((object)this as ISqoOrderedQuery<T>, keySelector);
    }

    public ISqoOrderedQuery<T> SqoThenByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
    {
        return QueryOperators.SqoThenByDescending((object)this as ISqoOrderedQuery<T>, keySelector);
    }

    #endregion
}
