namespace HashGenerator.Classes
{
    /// <summary>
    /// What a background operation hands back to the completion handler: the operation and its
    /// data (bool for the checks and the generation, string[] of servers, object[] of databases).
    /// </summary>
    public class Result
    {
        private Operation operation;
        private object data;

        public Operation Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        public object Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
