<?xml version="1.0" encoding="utf-8"?>
<!-- Upgrades a project file written without the csp namespace: every element moves into it, with
     its attributes and text, but a property's value XML, which is kept as it is. The imports and
     namespace elements are dropped; SchemaHelper turns them into the single output's header and
     footer. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" />
  <xsl:template match="/codeSmith/imports | /codeSmith/namespace" />
  <xsl:template match="property/*">
    <xsl:copy-of select="." />
  </xsl:template>
  <xsl:template match="*">
    <xsl:element name="{local-name()}" namespace="http://www.codesmithtools.com/schema/csp.xsd">
      <xsl:copy-of select="@*" />
      <xsl:apply-templates />
    </xsl:element>
  </xsl:template>
</xsl:stylesheet>
