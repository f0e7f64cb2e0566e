<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the flat import file (one ns1:Tag element a tag, with the driver, server and topic values
     on every tag, as IDASConfigurationReader.UpdateFlatXMLFile leaves it) into the idasConfiguration
     document that IDASConfigurationInfo serializes: tags grouped by ioDriverName, then by
     computerName and applicationName (ioServer), then by topicName (topic, numbered from 1). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:ns1="urn:ElleLix:Historian:IDASConfiguration" exclude-result-prefixes="ns1">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>

  <xsl:key name="driver" match="ns1:Tag" use="ns1:ioDriverName"/>
  <xsl:key name="server" match="ns1:Tag" use="concat(ns1:ioDriverName, '|', ns1:computerName, '|', ns1:applicationName)"/>
  <xsl:key name="topic" match="ns1:Tag" use="concat(ns1:ioDriverName, '|', ns1:computerName, '|', ns1:applicationName, '|', ns1:topicName)"/>

  <xsl:template match="/ns1:idasConfiguration">
    <idasConfiguration>
      <xsl:if test="@details">
        <xsl:attribute name="details"><xsl:value-of select="@details"/></xsl:attribute>
      </xsl:if>
      <xsl:for-each select="//ns1:Tag[generate-id() = generate-id(key('driver', ns1:ioDriverName)[1])]">
        <ioDriver name="{ns1:ioDriverName}">
          <bufferMemory><xsl:value-of select="ns1:publisherBufferMemory"/></bufferMemory>
          <storeForwardThreshold><xsl:value-of select="ns1:publisherStoreForwardThresholdMB"/></storeForwardThreshold>
          <storeForwardDuration><xsl:value-of select="ns1:publisherStoreForwardSecs"/></storeForwardDuration>
          <storeForwardPath><xsl:value-of select="ns1:publisherStoreForwardPath"/></storeForwardPath>
          <latePacketsHandling><xsl:call-template name="boolean"><xsl:with-param name="value" select="ns1:publisherLatePackets"/></xsl:call-template></latePacketsHandling>
          <suiteLinkTimeSyncInterval><xsl:value-of select="ns1:suiteLinkTimeSyncSecs"/></suiteLinkTimeSyncInterval>
          <syncTime><xsl:call-template name="boolean"><xsl:with-param name="value" select="ns1:suiteLinkTimeSyncEnabled"/></xsl:call-template></syncTime>
          <xsl:for-each select="key('driver', ns1:ioDriverName)[generate-id() = generate-id(key('server', concat(ns1:ioDriverName, '|', ns1:computerName, '|', ns1:applicationName))[1])]">
            <ioServer>
              <xsl:if test="normalize-space(ns1:altComputerName) != ''">
                <altComputerName><xsl:value-of select="ns1:altComputerName"/></altComputerName>
              </xsl:if>
              <applicationName><xsl:value-of select="ns1:applicationName"/></applicationName>
              <computerName><xsl:value-of select="ns1:computerName"/></computerName>
              <protocolType>2</protocolType>
              <xsl:for-each select="key('server', concat(ns1:ioDriverName, '|', ns1:computerName, '|', ns1:applicationName))[generate-id() = generate-id(key('topic', concat(ns1:ioDriverName, '|', ns1:computerName, '|', ns1:applicationName, '|', ns1:topicName))[1])]">
                <topic name="{ns1:topicName}" key="{count(preceding::ns1:Tag[generate-id() = generate-id(key('topic', concat(ns1:ioDriverName, '|', ns1:computerName, '|', ns1:applicationName, '|', ns1:topicName))[1])]) + 1}">
                  <idleDuration><xsl:value-of select="ns1:publisherIdleSecs"/></idleDuration>
                  <lateData><xsl:call-template name="boolean"><xsl:with-param name="value" select="ns1:lateData"/></xsl:call-template></lateData>
                  <processingInterval><xsl:value-of select="ns1:publisherProcessingSecs"/></processingInterval>
                  <timeOut><xsl:value-of select="ns1:timeOutSecs"/></timeOut>
                  <xsl:apply-templates select="key('topic', concat(ns1:ioDriverName, '|', ns1:computerName, '|', ns1:applicationName, '|', ns1:topicName))"/>
                </topic>
              </xsl:for-each>
            </ioServer>
          </xsl:for-each>
        </ioDriver>
      </xsl:for-each>
    </idasConfiguration>
  </xsl:template>

  <!-- One tag; tagType 1 analog, 2 discrete (boolean), 3 string. -->
  <xsl:template match="ns1:Tag">
    <xsl:variable name="type" select="translate(ns1:tagType, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')"/>
    <tag name="{ns1:tagName}">
      <xsl:attribute name="tagType">
        <xsl:choose>
          <xsl:when test="$type = 'boolean'">2</xsl:when>
          <xsl:when test="$type = 'string'">3</xsl:when>
          <xsl:otherwise>1</xsl:otherwise>
        </xsl:choose>
      </xsl:attribute>
      <acquisitionRate><xsl:value-of select="ns1:acquisitionRateMSecs"/></acquisitionRate>
      <acquisitionType>1</acquisitionType>
      <description><xsl:value-of select="normalize-space(ns1:description)"/></description>
      <xsl:if test="$type != 'boolean' and $type != 'string'">
        <applyScaling>false</applyScaling>
        <deadband><xsl:choose><xsl:when test="string(number(ns1:deadbandType)) = 'NaN'">0</xsl:when><xsl:otherwise><xsl:value-of select="ns1:deadbandType"/></xsl:otherwise></xsl:choose></deadband>
        <engineeringUnit><xsl:value-of select="ns1:engineeringUnit"/></engineeringUnit>
        <integerSize><xsl:choose><xsl:when test="$type = 'int2' or $type = 'uint2'">16</xsl:when><xsl:when test="$type = 'int4' or $type = 'uint4'">32</xsl:when><xsl:otherwise>0</xsl:otherwise></xsl:choose></integerSize>
        <interpolation><xsl:value-of select="ns1:interpolation"/></interpolation>
      </xsl:if>
      <itemName><xsl:value-of select="ns1:itemName"/></itemName>
      <xsl:if test="$type != 'boolean' and $type != 'string'">
        <minEU><xsl:value-of select="ns1:minEU"/></minEU>
        <maxEU><xsl:value-of select="ns1:maxEU"/></maxEU>
        <minRaw><xsl:choose><xsl:when test="normalize-space(ns1:minRaw) != ''"><xsl:value-of select="ns1:minRaw"/></xsl:when><xsl:otherwise><xsl:value-of select="ns1:minEU"/></xsl:otherwise></xsl:choose></minRaw>
        <maxRaw><xsl:choose><xsl:when test="normalize-space(ns1:maxRaw) != ''"><xsl:value-of select="ns1:maxRaw"/></xsl:when><xsl:otherwise><xsl:value-of select="ns1:maxEU"/></xsl:otherwise></xsl:choose></maxRaw>
      </xsl:if>
      <xsl:if test="$type = 'boolean'">
        <messageOff><xsl:value-of select="ns1:messageOff"/></messageOff>
        <messageOn><xsl:value-of select="ns1:messageOn"/></messageOn>
      </xsl:if>
      <xsl:if test="$type != 'boolean' and $type != 'string'">
        <rateDeadband><xsl:value-of select="ns1:rateDeadband"/></rateDeadband>
      </xsl:if>
      <rawType><xsl:choose><xsl:when test="$type = 'float' or $type = 'double'">1</xsl:when><xsl:when test="$type = 'boolean' or $type = 'string'">0</xsl:when><xsl:otherwise>2</xsl:otherwise></xsl:choose></rawType>
      <xsl:if test="$type != 'boolean' and $type != 'string'">
        <rolloverValue><xsl:value-of select="ns1:rolloverValue"/></rolloverValue>
        <scaling><xsl:value-of select="ns1:scaling"/></scaling>
      </xsl:if>
      <serverTimeStamp><xsl:value-of select="ns1:serverTimeStamp"/></serverTimeStamp>
      <xsl:if test="$type != 'boolean' and $type != 'string'">
        <signedInteger><xsl:choose><xsl:when test="$type = 'int2' or $type = 'int4'">1</xsl:when><xsl:otherwise>0</xsl:otherwise></xsl:choose></signedInteger>
        <storageRate><xsl:value-of select="ns1:storageRateSecs"/></storageRate>
      </xsl:if>
      <storageSize><xsl:choose><xsl:when test="$type = 'string'">512</xsl:when><xsl:otherwise>0</xsl:otherwise></xsl:choose></storageSize>
      <storageType><xsl:value-of select="ns1:storageType"/></storageType>
      <timeDeadband><xsl:value-of select="ns1:timeDeadbandMSecs"/></timeDeadband>
      <xsl:if test="$type != 'boolean' and $type != 'string'">
        <valueDeadband><xsl:value-of select="ns1:valueDeadband"/></valueDeadband>
      </xsl:if>
      <xsl:if test="$type = 'string'">
        <wideString>true</wideString>
      </xsl:if>
    </tag>
  </xsl:template>

  <!-- The flat file writes booleans as True/False; the configuration takes true/false. -->
  <xsl:template name="boolean">
    <xsl:param name="value"/>
    <xsl:value-of select="translate($value, 'TRUEFALS', 'truefals')"/>
  </xsl:template>
</xsl:stylesheet>
