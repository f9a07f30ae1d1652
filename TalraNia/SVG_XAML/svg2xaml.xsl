<?xml version="1.0" encoding="utf-8"?>
<!--
  SVG to XAML, run by ResourceCollection.Create on an imported .svg; MediaXAML loads the result with
  XamlReader and paints it through a VisualBrush, so the root is a Canvas. Plain SVG only: svg and g
  become Canvases; rect, circle, ellipse and path become Paths, line, polyline and polygon their
  shapes. Read: fill, stroke, stroke-width, fill-rule and color (attributes or style, inherited;
  currentColor is the color), opacity and transform. Paints other than colours (gradients, rgb())
  are dropped; text, images, use, defs and every other element are left out.
-->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:output method="xml" encoding="utf-8"/>

  <xsl:template match="/">
    <xsl:apply-templates select="*[local-name()='svg']"/>
  </xsl:template>

  <xsl:template match="*"/>

  <xsl:template match="*[local-name()='svg' or local-name()='g']">
    <Canvas>
      <xsl:call-template name="opacity"/>
      <xsl:call-template name="transform"><xsl:with-param name="type" select="'Canvas'"/></xsl:call-template>
      <xsl:apply-templates select="*"/>
    </Canvas>
  </xsl:template>

  <xsl:template match="*[local-name()='rect']">
    <Path>
      <xsl:call-template name="shape"><xsl:with-param name="type" select="'Path'"/></xsl:call-template>
      <Path.Data>
        <!-- A missing rx or ry takes the other's value. -->
        <RectangleGeometry Rect="{sum(@x)},{sum(@y)},{sum(@width)},{sum(@height)}"
            RadiusX="{sum(@rx) + sum(@ry[not(../@rx)])}" RadiusY="{sum(@ry) + sum(@rx[not(../@ry)])}"/>
      </Path.Data>
    </Path>
  </xsl:template>

  <xsl:template match="*[local-name()='circle' or local-name()='ellipse']">
    <Path>
      <xsl:call-template name="shape"><xsl:with-param name="type" select="'Path'"/></xsl:call-template>
      <Path.Data>
        <EllipseGeometry Center="{sum(@cx)},{sum(@cy)}" RadiusX="{sum(@r|@rx)}" RadiusY="{sum(@r|@ry)}"/>
      </Path.Data>
    </Path>
  </xsl:template>

  <xsl:template match="*[local-name()='path']">
    <xsl:variable name="rule"><xsl:call-template name="inherited"><xsl:with-param name="p" select="'fill-rule'"/></xsl:call-template></xsl:variable>
    <!-- F1 fills nonzero, SVG's default; F0 even-odd. -->
    <Path Data="F{number($rule != 'evenodd')} {@d}">
      <xsl:call-template name="shape"><xsl:with-param name="type" select="'Path'"/></xsl:call-template>
    </Path>
  </xsl:template>

  <xsl:template match="*[local-name()='line']">
    <Line X1="{sum(@x1)}" Y1="{sum(@y1)}" X2="{sum(@x2)}" Y2="{sum(@y2)}">
      <xsl:call-template name="shape"><xsl:with-param name="type" select="'Line'"/></xsl:call-template>
    </Line>
  </xsl:template>

  <xsl:template match="*[local-name()='polyline' or local-name()='polygon']">
    <xsl:variable name="type" select="concat('Poly', substring-after(local-name(), 'poly'))"/>
    <xsl:variable name="rule"><xsl:call-template name="inherited"><xsl:with-param name="p" select="'fill-rule'"/></xsl:call-template></xsl:variable>
    <xsl:element name="{$type}">
      <xsl:attribute name="Points"><xsl:value-of select="normalize-space(@points)"/></xsl:attribute>
      <xsl:attribute name="FillRule">
        <xsl:choose><xsl:when test="$rule = 'evenodd'">EvenOdd</xsl:when><xsl:otherwise>Nonzero</xsl:otherwise></xsl:choose>
      </xsl:attribute>
      <xsl:call-template name="shape"><xsl:with-param name="type" select="$type"/></xsl:call-template>
    </xsl:element>
  </xsl:template>

  <!-- Fill (black when unset, as in SVG), Stroke, StrokeThickness, Opacity, then RenderTransform. -->
  <xsl:template name="shape">
    <xsl:param name="type"/>
    <xsl:variable name="fill"><xsl:call-template name="paint"><xsl:with-param name="p" select="'fill'"/></xsl:call-template></xsl:variable>
    <xsl:variable name="stroke"><xsl:call-template name="paint"><xsl:with-param name="p" select="'stroke'"/></xsl:call-template></xsl:variable>
    <xsl:variable name="width"><xsl:call-template name="inherited"><xsl:with-param name="p" select="'stroke-width'"/></xsl:call-template></xsl:variable>
    <xsl:choose>
      <xsl:when test="$fill = ''"><xsl:attribute name="Fill">Black</xsl:attribute></xsl:when>
      <xsl:when test="$fill != 'none' and not(contains($fill, '('))"><xsl:attribute name="Fill"><xsl:value-of select="$fill"/></xsl:attribute></xsl:when>
    </xsl:choose>
    <xsl:if test="$stroke != '' and $stroke != 'none' and not(contains($stroke, '('))">
      <xsl:attribute name="Stroke"><xsl:value-of select="$stroke"/></xsl:attribute>
    </xsl:if>
    <xsl:if test="string(number(translate($width, 'px', ''))) != 'NaN'">
      <xsl:attribute name="StrokeThickness"><xsl:value-of select="number(translate($width, 'px', ''))"/></xsl:attribute>
    </xsl:if>
    <xsl:call-template name="opacity"/>
    <xsl:call-template name="transform"><xsl:with-param name="type" select="$type"/></xsl:call-template>
  </xsl:template>

  <!-- The value of property p on the nearest element that sets it, in its style (which wins) or as
       an attribute; empty when none does. -->
  <xsl:template name="inherited">
    <xsl:param name="p"/>
    <xsl:variable name="key" select="concat(';', $p, ':')"/>
    <xsl:variable name="e" select="ancestor-or-self::*[@*[local-name()=$p] or contains(concat(';', translate(@style, ' &#9;&#10;&#13;', '')), $key)][1]"/>
    <xsl:variable name="style" select="substring-before(substring-after(concat(';', translate($e/@style, ' &#9;&#10;&#13;', ''), ';'), $key), ';')"/>
    <xsl:choose>
      <xsl:when test="$style != ''"><xsl:value-of select="$style"/></xsl:when>
      <xsl:otherwise><xsl:value-of select="normalize-space($e/@*[local-name()=$p])"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- Paint p as WPF reads it: currentColor (any case) is the inherited color, black when none is
       set, and SVG's grey names are WPF's gray ones. -->
  <xsl:template name="paint">
    <xsl:param name="p"/>
    <xsl:variable name="value"><xsl:call-template name="inherited"><xsl:with-param name="p" select="$p"/></xsl:call-template></xsl:variable>
    <xsl:variable name="color">
      <xsl:if test="translate($value, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = 'currentcolor'">
        <xsl:call-template name="inherited"><xsl:with-param name="p" select="'color'"/></xsl:call-template>
      </xsl:if>
    </xsl:variable>
    <xsl:variable name="c" select="concat($color, substring($value, 1, not(string($color)) * string-length($value)))"/>
    <xsl:variable name="lc" select="translate($c, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')"/>
    <xsl:choose>
      <xsl:when test="$lc = 'currentcolor'">Black</xsl:when>
      <xsl:when test="contains($lc, 'grey')"><xsl:value-of select="concat(substring-before($lc, 'grey'), 'gray', substring-after($lc, 'grey'))"/></xsl:when>
      <xsl:otherwise><xsl:value-of select="$c"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template name="opacity">
    <xsl:if test="@opacity"><xsl:attribute name="Opacity"><xsl:value-of select="@opacity"/></xsl:attribute></xsl:if>
  </xsl:template>

  <xsl:template name="transform">
    <xsl:param name="type"/>
    <xsl:if test="@transform">
      <xsl:element name="{$type}.RenderTransform">
        <TransformGroup>
          <xsl:call-template name="transforms">
            <xsl:with-param name="list" select="normalize-space(translate(@transform, ',', ' '))"/>
          </xsl:call-template>
        </TransformGroup>
      </xsl:element>
    </xsl:if>
  </xsl:template>

  <!-- SVG applies a transform list from its last item, a TransformGroup from its first child, so
       the items are written in reverse. Missing arguments take SVG's defaults: "concat(a, substring(d,
       1, not(a) * string-length(d)))" is a, or d when a is empty. -->
  <xsl:template name="transforms">
    <xsl:param name="list"/>
    <xsl:if test="contains($list, ')')">
      <xsl:call-template name="transforms"><xsl:with-param name="list" select="substring-after($list, ')')"/></xsl:call-template>
      <xsl:variable name="name" select="normalize-space(substring-before($list, '('))"/>
      <xsl:variable name="args" select="normalize-space(substring-before(substring-after($list, '('), ')'))"/>
      <xsl:variable name="a1" select="substring-before(concat($args, ' '), ' ')"/>
      <xsl:variable name="a2" select="substring-before(concat(substring-after($args, ' '), ' '), ' ')"/>
      <xsl:variable name="a3" select="substring-before(concat(substring-after(substring-after($args, ' '), ' '), ' '), ' ')"/>
      <xsl:choose>
        <xsl:when test="$name = 'matrix'"><MatrixTransform Matrix="{translate($args, ' ', ',')}"/></xsl:when>
        <xsl:when test="$name = 'translate'"><TranslateTransform X="{$a1}" Y="{concat($a2, substring('0', 1, not($a2)))}"/></xsl:when>
        <xsl:when test="$name = 'scale'"><ScaleTransform ScaleX="{$a1}" ScaleY="{concat($a2, substring($a1, 1, not($a2) * string-length($a1)))}"/></xsl:when>
        <xsl:when test="$name = 'rotate'"><RotateTransform Angle="{$a1}" CenterX="{concat($a2, substring('0', 1, not($a2)))}" CenterY="{concat($a3, substring('0', 1, not($a3)))}"/></xsl:when>
        <xsl:when test="$name = 'skewX'"><SkewTransform AngleX="{$a1}"/></xsl:when>
        <xsl:when test="$name = 'skewY'"><SkewTransform AngleY="{$a1}"/></xsl:when>
      </xsl:choose>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
