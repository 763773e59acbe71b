/*
 * Rebuilds the UserContext stored as JSON in the principal's "UserContext" claim, taking the first
 * such claim when there are several.
 */
using Newtonsoft.Json;
using System.Security.Claims;

namespace LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Auth
{
    public static class CurrentSession
    {
        public static UserContext GetUserContext(ClaimsPrincipal principal)
        {
            var json = principal.Claims.FirstOrDefault(x => x.Type == "UserContext")?.Value;
            return JsonConvert.DeserializeObject<UserContext>(json);

        }
    }
}
