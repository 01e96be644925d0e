// Stand-in for EA Endure's Account: whose data a save or load is for: a Facebook user (id and access token) or a
// device player without authentication.
namespace Endure
{
    public class Account
    {
        private Account(string id, string facebookAccessToken, bool isFacebook)
        {
            Id = id;
            FacebookAccessToken = facebookAccessToken;
            IsFacebook = isFacebook;
        }

        public string Id { get; private set; }
        internal string FacebookAccessToken { get; private set; }
        internal bool IsFacebook { get; private set; }

        public static Account CreateFacebook(string facebookId, string accessToken)
        {
            return new Account(facebookId, accessToken, true);
        }

        public static Account CreateNoAuth(string id)
        {
            return new Account(id, null, false);
        }
    }
}
