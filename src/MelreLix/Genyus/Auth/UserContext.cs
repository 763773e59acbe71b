/*
 * Describes the signed-in user, their tenant and the current application, together with
 * per-application claim sets. ExistClaim looks only at the claim set whose ApplicationId equals
 * CurrentApplication.Id, so changing CurrentApplication changes its answers.
 */
namespace LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Auth
{
    public class UserContext
    {
        #region Builder
        /// <summary>
        /// The claim list and CurrentApplication start non-null so that ExistClaim can run on a
        /// fresh instance. Timestamp records the construction time in UTC.
        /// </summary>
        public UserContext()
        {
            UserApplicationClaims = new List<UserApplicationClaim>();
            Tenant = new Guid();
            Timestamp = DateTime.UtcNow;
            CurrentApplication = new ApplicationData();
        }
        #endregion
        public string? Country { get; set; }
        public string? AccountCode { get; set; }
        public string? Language { get; set; }
        public string? Username { get; set; }
        public string? DisplayName { get; set; }
        public string? AccessToken { get; set; }
        public string? Area { get; set; }
        public Guid ProjectId { get; set; }
        public Guid Tenant { get; set; }
        public List<UserApplicationClaim> UserApplicationClaims { get; set; }
        public ApplicationData CurrentApplication { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// False when no claim set matches CurrentApplication.Id.
        /// </summary>
        public bool ExistClaim(string key, string value)
        {
            // Example: with CurrentApplication.Id = A and a set for A holding {role: admin},
            // ExistClaim("role","admin") is true and ("role","user") is false. If two sets share
            // A, only the first one is checked.
            return UserApplicationClaims.FirstOrDefault(x => x.ApplicationId == this.CurrentApplication.Id)?.Claims.Any(x => x.Key == key && x.Value == value) ?? false;
        }

        public bool ExistClaim(string key)
        {
            // Matches the key whatever its value.
            return UserApplicationClaims.FirstOrDefault(x => x.ApplicationId == this.CurrentApplication.Id)?.Claims.Any(x => x.Key == key) ?? false;
        }

        public int UserType { get; set; }
        public string Source { get; set; }
    }

    public class ApplicationData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
    }

    public class UserApplicationClaim
    {
        public string ApplicationName { get; set; }
        public Guid ApplicationId { get; set; }
        /// <summary>
        /// Keys are unique within one application's set, so each claim key holds a single value.
        /// </summary>
        public Dictionary<string, string> Claims { get; set; }
        public UserApplicationClaim()
        {
            Claims = new Dictionary<string, string>();
        }
    }
}
