/*
 * Holds an original user, a new user and an original name as public fields read and assigned
 * directly.
 */
using BradaTro.CS;


namespace Store.Audit
{
    class UsersMapper
    {
        public string originalUser;
        public string newUser;
        public string originalName;
                
        /// <summary>
        /// Leaves all three fields null.
        /// </summary>
        public UsersMapper()
        {

        }
        public UsersMapper(string originalUser, string newUser, string originalName)
        {
            this.originalUser = originalUser;
            this.newUser = newUser;
            this.originalName = originalName;
        }
    }
}
