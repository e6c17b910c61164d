<?xml version="1.0" encoding="utf-8"?>
<!-- The recipients of a message in the conversation list (appSetting XSLRecepientsPath): the stored address list
     <es><e d="display name" a="address" />...</es> as display names separated by "; ", each with its address as tooltip. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="no" omit-xml-declaration="yes" />
  <!-- "*": the list is transformed from its element, which is the root node for Mono. -->
  <xsl:template match="/|*">
    <xsl:for-each select="//e">
      <xsl:if test="position() &gt; 1">; </xsl:if>
      <span title="{@a}">
        <xsl:choose>
          <xsl:when test="string(@d) != ''"><xsl:value-of select="@d" /></xsl:when>
          <xsl:otherwise><xsl:value-of select="@a" /></xsl:otherwise>
        </xsl:choose>
      </span>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
