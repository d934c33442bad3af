/*
 * Newtonsoft.Json maps the JSON fields "uuid", "name", "slug" and "is_private" onto the workspace
 * properties.
 */
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public class WorkspaceDto
    {
        [JsonProperty("uuid")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("is_private")]
        public bool IsPrivate { get; set; }
    }
}
