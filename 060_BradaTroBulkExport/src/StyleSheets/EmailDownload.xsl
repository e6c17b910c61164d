<?xml version="1.0" encoding="utf-8"?>
<!-- One folder of a download: the e-mails written into it (sorted as the search was) and those that failed. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:template match="/BradaTroBulkExportDownload">
    <html>
      <head><title>MailArchiver export - <xsl:value-of select="@Folder" /></title></head>
      <body style="font-family: sans-serif; font-size: 10pt">
        <h2>Page <xsl:value-of select="Page" /> (<xsl:value-of select="@Folder" />)</h2>
        <p>Exported <xsl:value-of select="@Date" />: e-mails <xsl:value-of select="DownloadCountFrom" /> to <xsl:value-of select="DownloadCountTo" /> of <xsl:value-of select="@TotalEmails" />.</p>
        <table border="1" cellspacing="0" cellpadding="3">
          <tr><th>Subject</th><th>Sender</th><th>Recipients</th><th>Date</th><th>Size</th></tr>
          <xsl:for-each select="DownloadList/*">
            <tr>
              <td><a href="{Url}"><xsl:value-of select="Subject" /></a></td>
              <td><xsl:value-of select="Sender" /></td>
              <td><xsl:value-of select="Recipients" /></td>
              <td><xsl:value-of select="Date" /></td>
              <td><xsl:value-of select="Size" /></td>
            </tr>
          </xsl:for-each>
        </table>
        <xsl:if test="FailedDownloadList/*">
          <h3>Failed: e-mails <xsl:value-of select="FailedCountFrom" /> to <xsl:value-of select="FailedCountTo" /></h3>
          <table border="1" cellspacing="0" cellpadding="3">
            <tr><th>Subject</th><th>Sender</th><th>Recipients</th><th>Date</th><th>Size</th></tr>
            <xsl:for-each select="FailedDownloadList/*">
              <tr>
                <td><xsl:value-of select="Subject" /></td>
                <td><xsl:value-of select="Sender" /></td>
                <td><xsl:value-of select="Recipients" /></td>
                <td><xsl:value-of select="Date" /></td>
                <td><xsl:value-of select="Size" /></td>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:if>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
