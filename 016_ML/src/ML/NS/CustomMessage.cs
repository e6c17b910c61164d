namespace ML.NS
{
    public class CustomMessage
    {
        private NotificationServices m_Host;
        private string m_sFile;

        internal CustomMessage(NotificationServices host)
        {
            m_Host = host;
        }

        /// <summary>
        /// Opens a new queue file, first in the host's folder for files being written, so the
        /// SMTP sender never takes it half written. The text is ASCII: SMTP command lines.
        /// </summary>
        public System.IO.StreamWriter GetStream()
        {
            m_sFile = System.IO.Path.Combine(m_Host.TempFolder, System.Guid.NewGuid().ToString("N") + ".eml");
            return new System.IO.StreamWriter(new System.IO.FileStream(m_sFile, System.IO.FileMode.CreateNew,
                System.IO.FileAccess.Write, System.IO.FileShare.None), new System.Text.ASCIIEncoding());
        }

        /// <summary>
        /// Closes the queue file and moves it into the pickup folder. A null writer (nothing
        /// was opened) does nothing.
        /// </summary>
        public void CloseStream(System.IO.StreamWriter sw)
        {
            if (sw == null)
                return;
            sw.Close();
            if (m_sFile != null)
            {
                System.IO.File.Move(m_sFile, System.IO.Path.Combine(m_Host.PickupFolder, System.IO.Path.GetFileName(m_sFile)));
                m_sFile = null;
            }
        }
    }
}
