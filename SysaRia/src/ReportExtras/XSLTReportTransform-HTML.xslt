<?xml version="1.0" encoding="utf-8"?>
<!-- Shows a saved event report (doc/head/body holding HTML elements) as an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:template match="/doc">
    <html>
      <head>
        <title><xsl:value-of select="head/title" /></title>
        <link rel="stylesheet" type="text/css" href="ReportExtras/style.css" />
      </head>
      <xsl:apply-templates select="body" />
    </html>
  </xsl:template>
  <xsl:template match="@*|node()">
    <xsl:copy><xsl:apply-templates select="@*|node()" /></xsl:copy>
  </xsl:template>
</xsl:stylesheet>
