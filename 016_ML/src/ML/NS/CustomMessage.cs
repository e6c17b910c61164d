namespace ML.NS
{
    public class CustomMessage
    {
        private NotificationServices m_Host;

        internal CustomMessage(NotificationServices host)
        {
            m_Host = host;
        }

        /// <summary>
        /// Always returns null, so callers must check before writing.
        /// </summary>
        public System.IO.StreamWriter GetStream()
        {
            return null;
        }

        public void CloseStream(System.IO.StreamWriter sw)
        {
            // Throws NullReferenceException when given the null from GetStream.
            sw.Close();
        }
    }
}
