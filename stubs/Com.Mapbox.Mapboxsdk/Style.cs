// Stands in for the Mapbox Android SDK's style model (layers, property values, expressions, sources): a style holds its sources, layers and images in memory; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using Android.Runtime;
using Com.Mapbox.Mapboxsdk.Style.Expressions;

namespace Com.Mapbox.Mapboxsdk.Style.Layers
{
    /// <summary>
    /// Stores each layer's paint and layout settings as named PropertyValues in a per-layer
    /// dictionary, and setting a name again replaces the earlier value. An Expression is an
    /// operator with arguments. It prints as a JSON array, and Converter reads that array form
    /// back. Sources only hold the GeoJSON, features or tile set they were given.
    /// </summary>
    [Register("com/mapbox/mapboxsdk/style/layers/Layer", DoNotGenerateAcw = true)]
    public abstract class Layer : Java.Lang.Object
    {
        readonly Dictionary<string, PropertyValue> properties = new Dictionary<string, PropertyValue>();
        protected Layer(string id) { Id = id; }
        protected Layer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string Id { get; }
        public float MaxZoom { get; set; } = 24;
        public float MinZoom { get; set; }
        public PropertyValue Visibility => Get("visibility");
        public void SetProperties(params PropertyValue[] values) { foreach (var v in values) properties[v.Name] = v; }
        /// <summary>
        /// A property that was never set gives a PropertyValue with a null value here, unlike the
        /// SDK, which reports the style specification's default, such as "visible" for visibility.
        /// </summary>
        protected PropertyValue Get(string name) => properties.TryGetValue(name, out var v) ? v : new PropertyValue(name, (Java.Lang.Object)null);
    }

    [Register("com/mapbox/mapboxsdk/style/layers/SymbolLayer", DoNotGenerateAcw = true)]
    public class SymbolLayer : Layer
    {
        public SymbolLayer(string layerId, string sourceId) : base(layerId) { SourceId = sourceId; }
        public string SourceId { get; }
        public Expression Filter { get; set; }
        public PropertyValue IconAllowOverlap => Get("icon-allow-overlap");
        public PropertyValue IconAnchor => Get("icon-anchor");
        public PropertyValue IconColor => Get("icon-color");
        public PropertyValue IconHaloBlur => Get("icon-halo-blur");
        public PropertyValue IconHaloColor => Get("icon-halo-color");
        public PropertyValue IconHaloWidth => Get("icon-halo-width");
        public PropertyValue IconIgnorePlacement => Get("icon-ignore-placement");
        public PropertyValue IconImage => Get("icon-image");
        public PropertyValue IconKeepUpright => Get("icon-keep-upright");
        public PropertyValue IconOffset => Get("icon-offset");
        public PropertyValue IconOpacity => Get("icon-opacity");
        public PropertyValue IconOptional => Get("icon-optional");
        public PropertyValue IconPadding => Get("icon-padding");
        public PropertyValue IconPitchAlignment => Get("icon-pitch-alignment");
        public PropertyValue IconRotate => Get("icon-rotate");
        public PropertyValue IconRotationAlignment => Get("icon-rotation-alignment");
        public PropertyValue IconSize => Get("icon-size");
        public PropertyValue IconTextFit => Get("icon-text-fit");
        public PropertyValue IconTextFitPadding => Get("icon-text-fit-padding");
        public PropertyValue IconTranslate => Get("icon-translate");
        public PropertyValue IconTranslateAnchor => Get("icon-translate-anchor");
        public PropertyValue SymbolAvoidEdges => Get("symbol-avoid-edges");
        public PropertyValue SymbolPlacement => Get("symbol-placement");
        public PropertyValue SymbolSortKey => Get("symbol-sort-key");
        public PropertyValue SymbolSpacing => Get("symbol-spacing");
        public PropertyValue SymbolZOrder => Get("symbol-z-order");
        public PropertyValue TextAllowOverlap => Get("text-allow-overlap");
        public PropertyValue TextAnchor => Get("text-anchor");
        public PropertyValue TextColor => Get("text-color");
        public PropertyValue TextField => Get("text-field");
        public PropertyValue TextFont => Get("text-font");
        public PropertyValue TextHaloBlur => Get("text-halo-blur");
        public PropertyValue TextHaloColor => Get("text-halo-color");
        public PropertyValue TextHaloWidth => Get("text-halo-width");
        public PropertyValue TextIgnorePlacement => Get("text-ignore-placement");
        public PropertyValue TextJustify => Get("text-justify");
        public PropertyValue TextKeepUpright => Get("text-keep-upright");
        public PropertyValue TextLetterSpacing => Get("text-letter-spacing");
        public PropertyValue TextLineHeight => Get("text-line-height");
        public PropertyValue TextMaxAngle => Get("text-max-angle");
        public PropertyValue TextMaxWidth => Get("text-max-width");
        public PropertyValue TextOffset => Get("text-offset");
        public PropertyValue TextOpacity => Get("text-opacity");
        public PropertyValue TextOptional => Get("text-optional");
        public PropertyValue TextPadding => Get("text-padding");
        public PropertyValue TextPitchAlignment => Get("text-pitch-alignment");
        public PropertyValue TextRadialOffset => Get("text-radial-offset");
        public PropertyValue TextRotate => Get("text-rotate");
        public PropertyValue TextRotationAlignment => Get("text-rotation-alignment");
        public PropertyValue TextSize => Get("text-size");
        public PropertyValue TextTransform => Get("text-transform");
        public PropertyValue TextTranslate => Get("text-translate");
        public PropertyValue TextTranslateAnchor => Get("text-translate-anchor");
        public PropertyValue TextVariableAnchor => Get("text-variable-anchor");
        public PropertyValue TextWritingMode => Get("text-writing-mode");
    }

    [Register("com/mapbox/mapboxsdk/style/layers/LineLayer", DoNotGenerateAcw = true)]
    public class LineLayer : Layer
    {
        public LineLayer(string layerId, string sourceId) : base(layerId) { SourceId = sourceId; }
        public string SourceId { get; }
        public Expression Filter { get; set; }
        public PropertyValue LineBlur => Get("line-blur");
        public PropertyValue LineCap => Get("line-cap");
        public PropertyValue LineColor => Get("line-color");
        public PropertyValue LineDasharray => Get("line-dasharray");
        public PropertyValue LineGapWidth => Get("line-gap-width");
        public PropertyValue LineJoin => Get("line-join");
        public PropertyValue LineMiterLimit => Get("line-miter-limit");
        public PropertyValue LineOffset => Get("line-offset");
        public PropertyValue LineOpacity => Get("line-opacity");
        public PropertyValue LinePattern => Get("line-pattern");
        public PropertyValue LineRoundLimit => Get("line-round-limit");
        public PropertyValue LineTranslate => Get("line-translate");
        public PropertyValue LineTranslateAnchor => Get("line-translate-anchor");
        public PropertyValue LineWidth => Get("line-width");
    }

    [Register("com/mapbox/mapboxsdk/style/layers/CircleLayer", DoNotGenerateAcw = true)]
    public class CircleLayer : Layer
    {
        public CircleLayer(string layerId, string sourceId) : base(layerId) { SourceId = sourceId; }
        public string SourceId { get; }
        public Expression Filter { get; set; }
        public PropertyValue CircleBlur => Get("circle-blur");
        public PropertyValue CircleColor => Get("circle-color");
        public PropertyValue CircleOpacity => Get("circle-opacity");
        public PropertyValue CirclePitchAlignment => Get("circle-pitch-alignment");
        public PropertyValue CirclePitchScale => Get("circle-pitch-scale");
        public PropertyValue CircleRadius => Get("circle-radius");
        public PropertyValue CircleStrokeColor => Get("circle-stroke-color");
        public PropertyValue CircleStrokeOpacity => Get("circle-stroke-opacity");
        public PropertyValue CircleStrokeWidth => Get("circle-stroke-width");
        public PropertyValue CircleTranslate => Get("circle-translate");
        public PropertyValue CircleTranslateAnchor => Get("circle-translate-anchor");
    }

    [Register("com/mapbox/mapboxsdk/style/layers/FillLayer", DoNotGenerateAcw = true)]
    public class FillLayer : Layer
    {
        public FillLayer(string layerId, string sourceId) : base(layerId) { SourceId = sourceId; }
        public string SourceId { get; }
        public Expression Filter { get; set; }
        public PropertyValue FillAntialias => Get("fill-antialias");
        public PropertyValue FillColor => Get("fill-color");
        public PropertyValue FillOpacity => Get("fill-opacity");
        public PropertyValue FillOutlineColor => Get("fill-outline-color");
        public PropertyValue FillPattern => Get("fill-pattern");
        public PropertyValue FillTranslate => Get("fill-translate");
        public PropertyValue FillTranslateAnchor => Get("fill-translate-anchor");
    }

    [Register("com/mapbox/mapboxsdk/style/layers/RasterLayer", DoNotGenerateAcw = true)]
    public class RasterLayer : Layer
    {
        public RasterLayer(string layerId, string sourceId) : base(layerId) { SourceId = sourceId; }
        public string SourceId { get; }
        public Expression Filter { get; set; }
        public PropertyValue RasterOpacity => Get("raster-opacity");
    }
    [Register("com/mapbox/mapboxsdk/style/layers/PropertyValue", DoNotGenerateAcw = true)]
    public class PropertyValue : Java.Lang.Object
    {
        public PropertyValue(string name, Java.Lang.Object value) { Name = name; Value = value; }
        public PropertyValue(string name, Expression expression) { Name = name; Expression = expression; }
        public string Name { get; }
        public Java.Lang.Object Value { get; }
        public Expression Expression { get; }
        public bool IsNull => Value == null && Expression == null;
        public bool IsExpression => Expression != null;
        public bool IsValue => Value != null;
        /// <summary>The colour of an "rgba(r, g, b, a)" string value, as ARGB.</summary>
        public int? ColorInt
        {
            get
            {
                var s = (Value as Java.Lang.String)?.ToString();
                if (s == null || !s.StartsWith("rgb")) return null;
                var parts = s.Substring(s.IndexOf('(') + 1).TrimEnd(')').Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                var a = parts.Length > 3 ? (int)Math.Round(parts[3] * 255) : 255;
                return (a << 24) | ((int)parts[0] << 16) | ((int)parts[1] << 8) | (int)parts[2];
            }
        }
    }

    public static class PropertyFactory
    {
        public static PropertyValue CircleBlur(Expression value) => new PropertyValue("circle-blur", value);
        public static PropertyValue CircleBlur(Java.Lang.Object value) => new PropertyValue("circle-blur", value);
        public static PropertyValue CircleColor(Expression value) => new PropertyValue("circle-color", value);
        public static PropertyValue CircleColor(Java.Lang.Object value) => new PropertyValue("circle-color", value);
        public static PropertyValue CircleOpacity(Expression value) => new PropertyValue("circle-opacity", value);
        public static PropertyValue CircleOpacity(Java.Lang.Object value) => new PropertyValue("circle-opacity", value);
        public static PropertyValue CirclePitchAlignment(Expression value) => new PropertyValue("circle-pitch-alignment", value);
        public static PropertyValue CirclePitchAlignment(Java.Lang.Object value) => new PropertyValue("circle-pitch-alignment", value);
        public static PropertyValue CirclePitchScale(Expression value) => new PropertyValue("circle-pitch-scale", value);
        public static PropertyValue CirclePitchScale(Java.Lang.Object value) => new PropertyValue("circle-pitch-scale", value);
        public static PropertyValue CircleRadius(Expression value) => new PropertyValue("circle-radius", value);
        public static PropertyValue CircleRadius(Java.Lang.Object value) => new PropertyValue("circle-radius", value);
        public static PropertyValue CircleStrokeColor(Expression value) => new PropertyValue("circle-stroke-color", value);
        public static PropertyValue CircleStrokeColor(Java.Lang.Object value) => new PropertyValue("circle-stroke-color", value);
        public static PropertyValue CircleStrokeOpacity(Expression value) => new PropertyValue("circle-stroke-opacity", value);
        public static PropertyValue CircleStrokeOpacity(Java.Lang.Object value) => new PropertyValue("circle-stroke-opacity", value);
        public static PropertyValue CircleStrokeWidth(Expression value) => new PropertyValue("circle-stroke-width", value);
        public static PropertyValue CircleStrokeWidth(Java.Lang.Object value) => new PropertyValue("circle-stroke-width", value);
        public static PropertyValue CircleTranslate(Expression value) => new PropertyValue("circle-translate", value);
        public static PropertyValue CircleTranslate(Java.Lang.Object value) => new PropertyValue("circle-translate", value);
        public static PropertyValue CircleTranslateAnchor(Expression value) => new PropertyValue("circle-translate-anchor", value);
        public static PropertyValue CircleTranslateAnchor(Java.Lang.Object value) => new PropertyValue("circle-translate-anchor", value);
        public static PropertyValue FillAntialias(Expression value) => new PropertyValue("fill-antialias", value);
        public static PropertyValue FillAntialias(Java.Lang.Object value) => new PropertyValue("fill-antialias", value);
        public static PropertyValue FillColor(Expression value) => new PropertyValue("fill-color", value);
        public static PropertyValue FillColor(Java.Lang.Object value) => new PropertyValue("fill-color", value);
        public static PropertyValue FillOpacity(Expression value) => new PropertyValue("fill-opacity", value);
        public static PropertyValue FillOpacity(Java.Lang.Object value) => new PropertyValue("fill-opacity", value);
        public static PropertyValue FillOutlineColor(Expression value) => new PropertyValue("fill-outline-color", value);
        public static PropertyValue FillOutlineColor(Java.Lang.Object value) => new PropertyValue("fill-outline-color", value);
        public static PropertyValue FillPattern(Expression value) => new PropertyValue("fill-pattern", value);
        public static PropertyValue FillPattern(Java.Lang.Object value) => new PropertyValue("fill-pattern", value);
        public static PropertyValue FillTranslate(Expression value) => new PropertyValue("fill-translate", value);
        public static PropertyValue FillTranslate(Java.Lang.Object value) => new PropertyValue("fill-translate", value);
        public static PropertyValue FillTranslateAnchor(Expression value) => new PropertyValue("fill-translate-anchor", value);
        public static PropertyValue FillTranslateAnchor(Java.Lang.Object value) => new PropertyValue("fill-translate-anchor", value);
        public static PropertyValue IconAllowOverlap(Expression value) => new PropertyValue("icon-allow-overlap", value);
        public static PropertyValue IconAllowOverlap(Java.Lang.Object value) => new PropertyValue("icon-allow-overlap", value);
        public static PropertyValue IconAnchor(Expression value) => new PropertyValue("icon-anchor", value);
        public static PropertyValue IconAnchor(Java.Lang.Object value) => new PropertyValue("icon-anchor", value);
        public static PropertyValue IconColor(Expression value) => new PropertyValue("icon-color", value);
        public static PropertyValue IconColor(Java.Lang.Object value) => new PropertyValue("icon-color", value);
        public static PropertyValue IconHaloBlur(Expression value) => new PropertyValue("icon-halo-blur", value);
        public static PropertyValue IconHaloBlur(Java.Lang.Object value) => new PropertyValue("icon-halo-blur", value);
        public static PropertyValue IconHaloColor(Expression value) => new PropertyValue("icon-halo-color", value);
        public static PropertyValue IconHaloColor(Java.Lang.Object value) => new PropertyValue("icon-halo-color", value);
        public static PropertyValue IconHaloWidth(Expression value) => new PropertyValue("icon-halo-width", value);
        public static PropertyValue IconHaloWidth(Java.Lang.Object value) => new PropertyValue("icon-halo-width", value);
        public static PropertyValue IconIgnorePlacement(Expression value) => new PropertyValue("icon-ignore-placement", value);
        public static PropertyValue IconIgnorePlacement(Java.Lang.Object value) => new PropertyValue("icon-ignore-placement", value);
        public static PropertyValue IconImage(Expression value) => new PropertyValue("icon-image", value);
        public static PropertyValue IconImage(Java.Lang.Object value) => new PropertyValue("icon-image", value);
        public static PropertyValue IconKeepUpright(Expression value) => new PropertyValue("icon-keep-upright", value);
        public static PropertyValue IconKeepUpright(Java.Lang.Object value) => new PropertyValue("icon-keep-upright", value);
        public static PropertyValue IconOffset(Expression value) => new PropertyValue("icon-offset", value);
        public static PropertyValue IconOffset(Java.Lang.Object value) => new PropertyValue("icon-offset", value);
        public static PropertyValue IconOpacity(Expression value) => new PropertyValue("icon-opacity", value);
        public static PropertyValue IconOpacity(Java.Lang.Object value) => new PropertyValue("icon-opacity", value);
        public static PropertyValue IconOptional(Expression value) => new PropertyValue("icon-optional", value);
        public static PropertyValue IconOptional(Java.Lang.Object value) => new PropertyValue("icon-optional", value);
        public static PropertyValue IconPadding(Expression value) => new PropertyValue("icon-padding", value);
        public static PropertyValue IconPadding(Java.Lang.Object value) => new PropertyValue("icon-padding", value);
        public static PropertyValue IconPitchAlignment(Expression value) => new PropertyValue("icon-pitch-alignment", value);
        public static PropertyValue IconPitchAlignment(Java.Lang.Object value) => new PropertyValue("icon-pitch-alignment", value);
        public static PropertyValue IconRotate(Expression value) => new PropertyValue("icon-rotate", value);
        public static PropertyValue IconRotate(Java.Lang.Object value) => new PropertyValue("icon-rotate", value);
        public static PropertyValue IconRotationAlignment(Expression value) => new PropertyValue("icon-rotation-alignment", value);
        public static PropertyValue IconRotationAlignment(Java.Lang.Object value) => new PropertyValue("icon-rotation-alignment", value);
        public static PropertyValue IconSize(Expression value) => new PropertyValue("icon-size", value);
        public static PropertyValue IconSize(Java.Lang.Object value) => new PropertyValue("icon-size", value);
        public static PropertyValue IconTextFit(Expression value) => new PropertyValue("icon-text-fit", value);
        public static PropertyValue IconTextFit(Java.Lang.Object value) => new PropertyValue("icon-text-fit", value);
        public static PropertyValue IconTextFitPadding(Expression value) => new PropertyValue("icon-text-fit-padding", value);
        public static PropertyValue IconTextFitPadding(Java.Lang.Object value) => new PropertyValue("icon-text-fit-padding", value);
        public static PropertyValue IconTranslate(Expression value) => new PropertyValue("icon-translate", value);
        public static PropertyValue IconTranslate(Java.Lang.Object value) => new PropertyValue("icon-translate", value);
        public static PropertyValue IconTranslateAnchor(Expression value) => new PropertyValue("icon-translate-anchor", value);
        public static PropertyValue IconTranslateAnchor(Java.Lang.Object value) => new PropertyValue("icon-translate-anchor", value);
        public static PropertyValue LineBlur(Expression value) => new PropertyValue("line-blur", value);
        public static PropertyValue LineBlur(Java.Lang.Object value) => new PropertyValue("line-blur", value);
        public static PropertyValue LineCap(Expression value) => new PropertyValue("line-cap", value);
        public static PropertyValue LineCap(Java.Lang.Object value) => new PropertyValue("line-cap", value);
        public static PropertyValue LineColor(Expression value) => new PropertyValue("line-color", value);
        public static PropertyValue LineColor(Java.Lang.Object value) => new PropertyValue("line-color", value);
        public static PropertyValue LineDasharray(Expression value) => new PropertyValue("line-dasharray", value);
        public static PropertyValue LineDasharray(Java.Lang.Object value) => new PropertyValue("line-dasharray", value);
        public static PropertyValue LineGapWidth(Expression value) => new PropertyValue("line-gap-width", value);
        public static PropertyValue LineGapWidth(Java.Lang.Object value) => new PropertyValue("line-gap-width", value);
        public static PropertyValue LineJoin(Expression value) => new PropertyValue("line-join", value);
        public static PropertyValue LineJoin(Java.Lang.Object value) => new PropertyValue("line-join", value);
        public static PropertyValue LineMiterLimit(Expression value) => new PropertyValue("line-miter-limit", value);
        public static PropertyValue LineMiterLimit(Java.Lang.Object value) => new PropertyValue("line-miter-limit", value);
        public static PropertyValue LineOffset(Expression value) => new PropertyValue("line-offset", value);
        public static PropertyValue LineOffset(Java.Lang.Object value) => new PropertyValue("line-offset", value);
        public static PropertyValue LineOpacity(Expression value) => new PropertyValue("line-opacity", value);
        public static PropertyValue LineOpacity(Java.Lang.Object value) => new PropertyValue("line-opacity", value);
        public static PropertyValue LinePattern(Expression value) => new PropertyValue("line-pattern", value);
        public static PropertyValue LinePattern(Java.Lang.Object value) => new PropertyValue("line-pattern", value);
        public static PropertyValue LineRoundLimit(Expression value) => new PropertyValue("line-round-limit", value);
        public static PropertyValue LineRoundLimit(Java.Lang.Object value) => new PropertyValue("line-round-limit", value);
        public static PropertyValue LineTranslate(Expression value) => new PropertyValue("line-translate", value);
        public static PropertyValue LineTranslate(Java.Lang.Object value) => new PropertyValue("line-translate", value);
        public static PropertyValue LineTranslateAnchor(Expression value) => new PropertyValue("line-translate-anchor", value);
        public static PropertyValue LineTranslateAnchor(Java.Lang.Object value) => new PropertyValue("line-translate-anchor", value);
        public static PropertyValue LineWidth(Expression value) => new PropertyValue("line-width", value);
        public static PropertyValue LineWidth(Java.Lang.Object value) => new PropertyValue("line-width", value);
        public static PropertyValue RasterOpacity(Expression value) => new PropertyValue("raster-opacity", value);
        public static PropertyValue RasterOpacity(Java.Lang.Object value) => new PropertyValue("raster-opacity", value);
        public static PropertyValue SymbolAvoidEdges(Expression value) => new PropertyValue("symbol-avoid-edges", value);
        public static PropertyValue SymbolAvoidEdges(Java.Lang.Object value) => new PropertyValue("symbol-avoid-edges", value);
        public static PropertyValue SymbolPlacement(Expression value) => new PropertyValue("symbol-placement", value);
        public static PropertyValue SymbolPlacement(Java.Lang.Object value) => new PropertyValue("symbol-placement", value);
        public static PropertyValue SymbolSortKey(Expression value) => new PropertyValue("symbol-sort-key", value);
        public static PropertyValue SymbolSortKey(Java.Lang.Object value) => new PropertyValue("symbol-sort-key", value);
        public static PropertyValue SymbolSpacing(Expression value) => new PropertyValue("symbol-spacing", value);
        public static PropertyValue SymbolSpacing(Java.Lang.Object value) => new PropertyValue("symbol-spacing", value);
        public static PropertyValue SymbolZOrder(Expression value) => new PropertyValue("symbol-z-order", value);
        public static PropertyValue SymbolZOrder(Java.Lang.Object value) => new PropertyValue("symbol-z-order", value);
        public static PropertyValue TextAllowOverlap(Expression value) => new PropertyValue("text-allow-overlap", value);
        public static PropertyValue TextAllowOverlap(Java.Lang.Object value) => new PropertyValue("text-allow-overlap", value);
        public static PropertyValue TextAnchor(Expression value) => new PropertyValue("text-anchor", value);
        public static PropertyValue TextAnchor(Java.Lang.Object value) => new PropertyValue("text-anchor", value);
        public static PropertyValue TextColor(Expression value) => new PropertyValue("text-color", value);
        public static PropertyValue TextColor(Java.Lang.Object value) => new PropertyValue("text-color", value);
        public static PropertyValue TextField(Expression value) => new PropertyValue("text-field", value);
        public static PropertyValue TextField(Java.Lang.Object value) => new PropertyValue("text-field", value);
        public static PropertyValue TextFont(Expression value) => new PropertyValue("text-font", value);
        public static PropertyValue TextFont(Java.Lang.Object value) => new PropertyValue("text-font", value);
        public static PropertyValue TextHaloBlur(Expression value) => new PropertyValue("text-halo-blur", value);
        public static PropertyValue TextHaloBlur(Java.Lang.Object value) => new PropertyValue("text-halo-blur", value);
        public static PropertyValue TextHaloColor(Expression value) => new PropertyValue("text-halo-color", value);
        public static PropertyValue TextHaloColor(Java.Lang.Object value) => new PropertyValue("text-halo-color", value);
        public static PropertyValue TextHaloWidth(Expression value) => new PropertyValue("text-halo-width", value);
        public static PropertyValue TextHaloWidth(Java.Lang.Object value) => new PropertyValue("text-halo-width", value);
        public static PropertyValue TextIgnorePlacement(Expression value) => new PropertyValue("text-ignore-placement", value);
        public static PropertyValue TextIgnorePlacement(Java.Lang.Object value) => new PropertyValue("text-ignore-placement", value);
        public static PropertyValue TextJustify(Expression value) => new PropertyValue("text-justify", value);
        public static PropertyValue TextJustify(Java.Lang.Object value) => new PropertyValue("text-justify", value);
        public static PropertyValue TextKeepUpright(Expression value) => new PropertyValue("text-keep-upright", value);
        public static PropertyValue TextKeepUpright(Java.Lang.Object value) => new PropertyValue("text-keep-upright", value);
        public static PropertyValue TextLetterSpacing(Expression value) => new PropertyValue("text-letter-spacing", value);
        public static PropertyValue TextLetterSpacing(Java.Lang.Object value) => new PropertyValue("text-letter-spacing", value);
        public static PropertyValue TextLineHeight(Expression value) => new PropertyValue("text-line-height", value);
        public static PropertyValue TextLineHeight(Java.Lang.Object value) => new PropertyValue("text-line-height", value);
        public static PropertyValue TextMaxAngle(Expression value) => new PropertyValue("text-max-angle", value);
        public static PropertyValue TextMaxAngle(Java.Lang.Object value) => new PropertyValue("text-max-angle", value);
        public static PropertyValue TextMaxWidth(Expression value) => new PropertyValue("text-max-width", value);
        public static PropertyValue TextMaxWidth(Java.Lang.Object value) => new PropertyValue("text-max-width", value);
        public static PropertyValue TextOffset(Expression value) => new PropertyValue("text-offset", value);
        public static PropertyValue TextOffset(Java.Lang.Object value) => new PropertyValue("text-offset", value);
        public static PropertyValue TextOpacity(Expression value) => new PropertyValue("text-opacity", value);
        public static PropertyValue TextOpacity(Java.Lang.Object value) => new PropertyValue("text-opacity", value);
        public static PropertyValue TextOptional(Expression value) => new PropertyValue("text-optional", value);
        public static PropertyValue TextOptional(Java.Lang.Object value) => new PropertyValue("text-optional", value);
        public static PropertyValue TextPadding(Expression value) => new PropertyValue("text-padding", value);
        public static PropertyValue TextPadding(Java.Lang.Object value) => new PropertyValue("text-padding", value);
        public static PropertyValue TextPitchAlignment(Expression value) => new PropertyValue("text-pitch-alignment", value);
        public static PropertyValue TextPitchAlignment(Java.Lang.Object value) => new PropertyValue("text-pitch-alignment", value);
        public static PropertyValue TextRadialOffset(Expression value) => new PropertyValue("text-radial-offset", value);
        public static PropertyValue TextRadialOffset(Java.Lang.Object value) => new PropertyValue("text-radial-offset", value);
        public static PropertyValue TextRotate(Expression value) => new PropertyValue("text-rotate", value);
        public static PropertyValue TextRotate(Java.Lang.Object value) => new PropertyValue("text-rotate", value);
        public static PropertyValue TextRotationAlignment(Expression value) => new PropertyValue("text-rotation-alignment", value);
        public static PropertyValue TextRotationAlignment(Java.Lang.Object value) => new PropertyValue("text-rotation-alignment", value);
        public static PropertyValue TextSize(Expression value) => new PropertyValue("text-size", value);
        public static PropertyValue TextSize(Java.Lang.Object value) => new PropertyValue("text-size", value);
        public static PropertyValue TextTransform(Expression value) => new PropertyValue("text-transform", value);
        public static PropertyValue TextTransform(Java.Lang.Object value) => new PropertyValue("text-transform", value);
        public static PropertyValue TextTranslate(Expression value) => new PropertyValue("text-translate", value);
        public static PropertyValue TextTranslate(Java.Lang.Object value) => new PropertyValue("text-translate", value);
        public static PropertyValue TextTranslateAnchor(Expression value) => new PropertyValue("text-translate-anchor", value);
        public static PropertyValue TextTranslateAnchor(Java.Lang.Object value) => new PropertyValue("text-translate-anchor", value);
        public static PropertyValue TextVariableAnchor(Expression value) => new PropertyValue("text-variable-anchor", value);
        public static PropertyValue TextVariableAnchor(Java.Lang.Object value) => new PropertyValue("text-variable-anchor", value);
        public static PropertyValue TextWritingMode(Expression value) => new PropertyValue("text-writing-mode", value);
        public static PropertyValue TextWritingMode(Java.Lang.Object value) => new PropertyValue("text-writing-mode", value);
        public static PropertyValue Visibility(Expression value) => new PropertyValue("visibility", value);
        public static PropertyValue Visibility(Java.Lang.Object value) => new PropertyValue("visibility", value);
    }
}

namespace Com.Mapbox.Mapboxsdk.Style.Expressions
{
    [Register("com/mapbox/mapboxsdk/style/expressions/Expression", DoNotGenerateAcw = true)]
    public class Expression : Java.Lang.Object
    {
        readonly string op;
        readonly Expression[] args;
        protected Expression() { }
        public Expression(string @operator, params Expression[] arguments) { op = @operator; args = arguments ?? new Expression[0]; }

        public static Expression Literal(Java.Lang.Object value) => new ExpressionLiteral(value);
        public static Expression Literal(string value) => new ExpressionLiteral(new Java.Lang.String(value));
        public static Expression Literal(bool value) => new ExpressionLiteral(new Java.Lang.Boolean(value));
        public static Expression Literal(float value) => new ExpressionLiteral(new Java.Lang.Float(value));
        public static Expression Literal(Java.Lang.Object[] value) => new ExpressionLiteral(value);
        public static Expression Literal(float[] value) => new ExpressionLiteral(value.Select(f => (Java.Lang.Object)new Java.Lang.Float(f)).ToArray());
        public static Expression SwitchCase(params Expression[] input) => new Expression("case", input);
        public static Expression In(Expression needle, Expression haystack) => new Expression("in", needle, haystack);
        public static Expression Get(string key) => new Expression("get", Literal(key));
        public static Expression Get(Expression key) => new Expression("get", key);
        public static Expression Color(int color) => new Expression("rgba", Literal((float)((color >> 16) & 255)), Literal((float)((color >> 8) & 255)), Literal((float)(color & 255)), Literal(((color >> 24) & 255) / 255f));

        /// <summary>The expression as nested arrays: the operator, then each argument (a literal as its value, an array literal as ["literal", array]).</summary>
        public virtual Java.Lang.Object[] ToArray()
        {
            var list = new List<Java.Lang.Object> { new Java.Lang.String(op) };
            foreach (var a in args)
                list.Add(a is ExpressionLiteral lit ? lit.ToValue() : a.ToArray());
            return list.ToArray();
        }

        public override string ToString() => Json(ToArray());

        static string Json(Java.Lang.Object o) => o switch
        {
            null => "null",
            Java.Lang.String s => JsonSerializer.Serialize(s.ToString()),
            Java.Lang.Boolean b => b.ToString(),
            Java.Lang.Number n => n.DoubleValue().ToString(CultureInfo.InvariantCulture),
            _ when (Java.Lang.Object[])o is Java.Lang.Object[] items => "[" + string.Join(", ", items.Select(Json)) + "]",
            _ => JsonSerializer.Serialize(o.ToString()),
        };

        public static class Converter
        {
            /// <summary>Reads an expression from its JSON array form.</summary>
            public static Expression Convert(string json)
            {
                using var doc = JsonDocument.Parse(json);
                return FromJson(doc.RootElement);
            }

            static Expression FromJson(JsonElement e)
            {
                if (e.ValueKind != JsonValueKind.Array || e.GetArrayLength() == 0 || e[0].ValueKind != JsonValueKind.String)
                    return new ExpressionLiteral(Value(e));
                var op = e[0].GetString();
                var rest = e.EnumerateArray().Skip(1).ToList();
                if (op == "literal" && rest.Count == 1)
                    return new ExpressionLiteral(Value(rest[0]));
                return new Expression(op, rest.Select(FromJson).ToArray());
            }

            static Java.Lang.Object Value(JsonElement e) => e.ValueKind switch
            {
                JsonValueKind.String => new Java.Lang.String(e.GetString()),
                JsonValueKind.Number => new Java.Lang.Float(e.GetSingle()),
                JsonValueKind.True => new Java.Lang.Boolean(true),
                JsonValueKind.False => new Java.Lang.Boolean(false),
                JsonValueKind.Array => (Java.Lang.Object)e.EnumerateArray().Select(Value).ToArray(),
                _ => null,
            };
        }
    }

    public class ExpressionLiteral : Expression
    {
        readonly Java.Lang.Object literal;
        public ExpressionLiteral(Java.Lang.Object value) { literal = value; }
        public Java.Lang.Object ToValue() => (Java.Lang.Object[])literal is Java.Lang.Object[] ? (Java.Lang.Object)new Java.Lang.Object[] { new Java.Lang.String("literal"), literal } : literal;
        public override Java.Lang.Object[] ToArray() => new[] { new Java.Lang.String("literal"), literal };
    }
}

namespace Com.Mapbox.Mapboxsdk.Style.Types
{
    [Register("com/mapbox/mapboxsdk/style/types/Formatted", DoNotGenerateAcw = true)]
    public class Formatted : Java.Lang.Object
    {
        public Formatted(string text) { Text = text; }
        public string Text { get; }
        public override string ToString() => Text;
    }
}

namespace Com.Mapbox.Mapboxsdk.Style.Sources
{
    [Register("com/mapbox/mapboxsdk/style/sources/Source", DoNotGenerateAcw = true)]
    public abstract class Source : Java.Lang.Object
    {
        protected Source(string id) { Id = id; }
        public string Id { get; }
    }

    [Register("com/mapbox/mapboxsdk/style/sources/GeoJsonSource", DoNotGenerateAcw = true)]
    public class GeoJsonSource : Source
    {
        public GeoJsonSource(string id) : base(id) { }
        public GeoJsonSource(string id, Com.Mapbox.Geojson.FeatureCollection features) : base(id) { Features = features; }
        public GeoJsonSource(string id, string geoJson) : base(id) { GeoJson = geoJson; }
        public Com.Mapbox.Geojson.FeatureCollection Features { get; private set; }
        public string GeoJson { get; private set; }
        public void SetGeoJson(Com.Mapbox.Geojson.FeatureCollection features) { Features = features; GeoJson = null; }
        public void SetGeoJson(Com.Mapbox.Geojson.Feature feature) => SetGeoJson(Com.Mapbox.Geojson.FeatureCollection.FromFeature(feature));
        public void SetGeoJson(string json) { GeoJson = json; Features = null; }
    }

    [Register("com/mapbox/mapboxsdk/style/sources/RasterSource", DoNotGenerateAcw = true)]
    public class RasterSource : Source
    {
        public RasterSource(string id, TileSet tileSet, int tileSize) : base(id) { TileSet = tileSet; TileSize = tileSize; }
        public RasterSource(string id, string uri) : base(id) { Uri = uri; }
        public RasterSource(string id, TileSet tileSet) : this(id, tileSet, 512) { }
        public TileSet TileSet { get; }
        public int TileSize { get; }
        public string Uri { get; }
    }

    [Register("com/mapbox/mapboxsdk/style/sources/TileSet", DoNotGenerateAcw = true)]
    public class TileSet : Java.Lang.Object
    {
        public TileSet(string tilejson, params string[] tiles) { Version = tilejson; Tiles = tiles; }
        public string Version { get; }
        public string[] Tiles { get; }
        public float MinZoom { get; set; }
        public float MaxZoom { get; set; } = 22;
    }
}
