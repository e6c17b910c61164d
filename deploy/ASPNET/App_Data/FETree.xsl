<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the navigation tree (FEConfiguration/Nodes) into the tree control's nodes (appSetting XSLTreePath):
     every visible Node becomes a tree node that opens its page in the content frame. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes" />
  <xsl:template match="/">
    <Tree>
      <xsl:apply-templates select="FEConfiguration/Nodes/Node" />
    </Tree>
  </xsl:template>
  <xsl:template match="Node">
    <xsl:if test="not(@Visible='false')">
      <Node Text="{@Name}" Value="{@Page}" NavigateUrl="{@Page}" Target="ContentFrame" Expanded="True">
        <xsl:apply-templates select="Node" />
      </Node>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
