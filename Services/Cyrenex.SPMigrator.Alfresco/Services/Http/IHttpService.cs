using System.Threading.Tasks;
using Cyrenex.SPMigrator.Alfresco.Models;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Alfresco.Services.Http
{
    /// <summary>Sends requests to an Alfresco repository's REST API with a login ticket.</summary>
    public interface IHttpService
    {
        /// <summary>GETs url with the token's ticket and returns the JSON reply; a refused request throws a WebException with its status.</summary>
        Task<JObject> GetJsonAsync(string url, AlfrescoToken token);
    }
}
