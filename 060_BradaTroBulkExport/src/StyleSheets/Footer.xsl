<?xml version="1.0" encoding="utf-8"?>
<!-- The list of pages (folders) of a download. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:template match="/BradaTroBulkExportDownloadFooter">
    <html>
      <body style="font-family: sans-serif; font-size: 10pt">
        Pages:
        <xsl:for-each select="PageList/*">
          <a href="{Url}" target="main"><xsl:value-of select="PageNo" /></a><xsl:text> </xsl:text>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
