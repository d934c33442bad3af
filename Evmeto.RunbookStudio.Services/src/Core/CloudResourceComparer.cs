/*
 * Treats two cloud resources as equal when their Id values match, hashing by Id, with a null
 * resource hashing to zero.
 */
using Evmeto.RunbookStudio.Models;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Services.Core;

internal class CloudResourceComparer : IEqualityComparer<CloudResource>
{
    public bool Equals(CloudResource x, CloudResource y)
    {
        return x?.Id == y?.Id;
    }

    public int GetHashCode(CloudResource obj)
    {
        return obj is null ? 0 : obj.Id.GetHashCode();
    }
}
