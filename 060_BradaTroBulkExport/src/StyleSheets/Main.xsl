<?xml version="1.0" encoding="utf-8"?>
<!-- The start page of a download: the first folder's index above the list of pages. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:template match="/BradaTroBulkExportDownloadFooter">
    <html>
      <head><title>MailArchiver export</title></head>
      <frameset rows="*,40">
        <frame name="main" src="{InitUrl}" />
        <frame name="pages" src="Footer.xml" />
      </frameset>
    </html>
  </xsl:template>
</xsl:stylesheet>
