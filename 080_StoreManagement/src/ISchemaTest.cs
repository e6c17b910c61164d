namespace Store.Management
{
    /// <summary>
    /// Supplies the functions needed to test connections setup and schemas
    /// </summary>
    public interface ISchemaTest
    {
        /// <summary>
        /// Tests a schema
        /// </summary>
        void Test();
        /// <summary>
        /// Tests if the the archiving user can connect to the database.
        /// </summary>
        void TestArchiving();

        /// <summary>
        /// Tests if the browsing user can connect to the database.
        /// </summary>
        void TestBrowsing();
    }
}
