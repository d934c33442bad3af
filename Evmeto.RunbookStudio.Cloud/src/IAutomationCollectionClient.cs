using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Cloud
{
    /// <summary>
    /// Non-generic view that works on CloudResource, for callers that hold a resource type only as
    /// a Type. List is only on the generic interface.
    /// </summary>
    public interface IAutomationCollectionClient
    {
        /// <summary>
        /// Deletes the cloud resource
        /// </summary>
        /// <param name="resource">The resource to be deleted</param>
        Task Delete(CloudResource resource);

        /// <summary>
        /// Creates the cloud resource
        /// </summary>
        /// <param name="resource">The resource to create</param>
        Task<CloudResource> Create(CloudResource resource);

        /// <summary>
        /// Retrieves the cloud resource
        /// </summary>
        /// <param name="name">The name of the resource to retrieve</param>
        Task<CloudResource> Get(string name);

        /// <summary>
        /// Updates the cloud resource
        /// </summary>
        /// <param name="resource">The updated version of the resource</param>
        Task<CloudResource> Update(CloudResource resource);
    }

    /// <summary>
    /// Typed view. The new members hide the base ones, so which one runs depends on the static type
    /// the caller holds.
    /// </summary>
    public interface IAutomationCollectionClient<T> : IAutomationCollectionClient where T : CloudResource
    {
        /// <summary>
        /// Deletes an Azure automation resource
        /// </summary>
        /// <param name="resource">The resource to delete</param>
        Task Delete(T resource);

        /// <summary>
        /// Creates an Azure automation resource
        /// </summary>
        /// <param name="resource">The resource to create</param>
        new Task<T> Create(T resource);

        /// <summary>
        /// Retrieves an automation resource from Azure
        /// </summary>
        /// <param name="name">The name of the resource to retrieve</param>
        new Task<T> Get(string name);

        /// <summary>
        /// Gets a list of the available automation account <typeparamref name="T"/>
        /// </summary>
        new Task<IList<T>> List();

        /// <summary>
        /// Updates an automation resource
        /// </summary>
        /// <param name="localVersion">The updated version of the <typeparamref name="T"/></param>
        new Task<T> Update(T localVersion);
    }
}
