/*
 * Re-creates Mapbox Android style layers (symbol, circle, line and fill) against a different
 * source id, and reads or writes layer filters as text. The public CloneWithSource checks the
 * layer's runtime type and hands it to a type-specific private overload. That overload builds a
 * new layer of the same type and id and calls CopyProperty once per style property, then copies
 * the zoom range and filter. CopyProperty inspects how each PropertyValue is held (expression,
 * array, formatted text, string, colour or plain value) and rebuilds it through the
 * PropertyFactory callback it is given. The filter helpers are independent of cloning, and no
 * state is shared between calls.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Com.Mapbox.Mapboxsdk.Style.Expressions;
using Com.Mapbox.Mapboxsdk.Style.Layers;

namespace DalleVik.Droid.Map.Mapbox
{
    /// <summary>
    /// Holds only stateless extension methods, so every call works solely on the layer passed in
    /// and the values it returns.
    /// </summary>
    static public class DroidLayerExtensions
    {
        #region Public Methods

        #region CloneWithSource - Layer
        /// <summary>
        /// Outcomes: true with a new layer when the type is supported and the source differs, false
        /// with clone set to the original instance when the source is unchanged, and false with
        /// clone null for unsupported types. Callers must check both the result and clone, because
        /// a false result does not always mean clone is null.
        /// </summary>
        public static bool CloneWithSource(this Layer proto, string sourceName, out Layer clone)
        {
            // An out parameter must be assigned on every path, and null is what the caller sees
            // when no type test below matches.
            clone = null;
            // Test for specific layer types only. Add others as needed
            if (proto is SymbolLayer sym) return sym.CloneWithSource(sourceName, out clone);
            // Each pattern variable is statically typed as the concrete layer, so overload
            // resolution binds to the matching private extension instead of calling this method
            // again. The tests are exclusive, so their order only matters if one of these types
            // derives from another.
            if (proto is CircleLayer cir) return cir.CloneWithSource(sourceName, out clone);
            if (proto is LineLayer lin) return lin.CloneWithSource(sourceName, out clone);
            if (proto is FillLayer fil) return fil.CloneWithSource(sourceName, out clone);

            // Layer type not recognized
            return false;
        }
        #endregion

        #region Filter Support Methods
        // Attempt to fetch the filter expression
        public static string GetFilterString(this Layer layer)
        {
            // Only one of the four casts can succeed, so the chain yields that layer's filter. If
            // the layer has no filter or is of another type, every remaining cast gives null and
            // the result is null.
            var filter
            = (layer as SymbolLayer)?.Filter
                ?? (layer as CircleLayer)?.Filter
                ?? (layer as LineLayer)?.Filter
                ?? (layer as FillLayer)?.Filter;

            // Returns null instead of an empty string when there is nothing to show, so callers
            // can tell "no filter" apart from a real value.
            return filter?.ToString();
        }

        // Attempt to set the filter expression
        public static void SetFilterString(this Layer layer, string filterString)
        {
            // Fail if no change specificed
            if (string.IsNullOrEmpty(filterString)) return;

            // Fail if the string cannnot be converted to an expression. The likely
            // culprits are the special characters that need to be "escaped" with
            // this wierd, quadruple-backslashing scheme. See the Mapbox filter
            // expression documentation for details.
            Expression expression;
            // The regex passes and the conversion all run inside this try. Any failure then leaves
            // the layer's current filter untouched. Because null or empty input has already
            // returned, that input cannot be used to clear a filter either.
            try
            {
                // Attempt to escape all the quote marks that already have a leading backslash
                var patternA = @"(\[\""\w*?\""])";
                // The pattern matches a bracket, a quoted run of word characters and a closing
                // bracket, and wraps the whole match in another pair of quotes. For example,
                // ["F1"] becomes "["F1"]", which turns a one-element array into a string token.
                // Arrays with commas or spaces, such as ["get", "x"], do not match.
                var sA = Regex.Replace(filterString, patternA, @"""$1""");

                // Match all double quote marks that have a \ before and after
                // The goal here is quote marks that mark the start and end of string arrays
                //
                // Example:
                // ["case", ["==", ["get", "incidenttype"], "F1"], "red", "green"]
                // Would produce a:
                // \"\[.*(\"\w*?\")(?=.*])\" which gets replaced by:
                // \"\[.*\"\w*?\"(?=.*])\" 
                // Which makes the array a properly formatted string only and not convert individual index values
                // with double quotes into individual strings (which throws errors when parsing it). So, just the
                // string arrays get escaped with the \ character and nothing ever gets double escaped.
                string pattern = @"(?<=\""\[.*)(((\"")(?=\w))|((?<=\w)(\"")))(?=.*]\"")";
                // The quotes that qualify sit after an opening quote-bracket and before a later
                // bracket-quote, and each one touches a word character. Each is replaced by a
                // backslash and a quote. Continuing the example, "["F1"]" becomes "[\"F1\"]",
                // while the outer quotes stay as they are because nothing before them matches. The
                // dot does not cross line breaks, so each wrapped array must sit on one line.
                // ExplicitCapture only stops the unnamed groups from capturing, since the
                // replacement uses none of them.
                var sB = Regex.Replace(sA, pattern, "\\\"", RegexOptions.ExplicitCapture);

                // Parses the rewritten JSON text into an Expression. Any exception it raises is
                // caught below, and the method returns without changing the layer.
                expression = Expression.Converter.Convert(sB);
            }
            catch
            {
                // Invalid json
                return;
            }

            // The parsed expression is applied only to the four supported layer types. For any
            // other layer the switch matches nothing, and the expression is silently dropped.
            switch (layer)
            {
                case SymbolLayer sym: sym.Filter = expression; break;
                case CircleLayer cir: cir.Filter = expression; break;
                case LineLayer lin: lin.Filter = expression; break;
                case FillLayer fil: fil.Filter = expression; break;
            }

        }
        #endregion

        #endregion

        #region Clone With Source: Layer Type Specific
        /// <summary>
        /// The clone keeps the original layer id and takes the new source id. Style layer ids are
        /// unique, so the original normally has to be removed before the clone is added to the same
        /// style.
        /// </summary>
        private static bool CloneWithSource(this SymbolLayer from, string sourceName, out Layer clone)
        {

            // When the source is already the requested one, the original instance is handed back
            // with false. The caller then gets the same object and not a copy.
            if (sourceName == from.SourceId)
            {
                clone = from;
                return false;
            }

            // Only the id and the new source are set here. Everything else comes from the
            // CopyProperty calls and the zoom and filter assignments below.
            var lBuilder = new SymbolLayer(from.Id, sourceName);

            // Copy the properties
            CopyProperty(
                lBuilder,
                from.IconAllowOverlap,
                exp => PropertyFactory.IconAllowOverlap(exp));
            CopyProperty(
                lBuilder,
                from.IconAnchor,
                exp => PropertyFactory.IconAnchor(exp));
            CopyProperty(
                lBuilder,
                from.IconColor,
                exp => PropertyFactory.IconColor(exp));
            CopyProperty(
                lBuilder,
                from.IconHaloBlur,
                exp => PropertyFactory.IconHaloBlur(exp));
            CopyProperty(
                lBuilder,
                from.IconHaloColor,
                exp => PropertyFactory.IconHaloColor(exp));
            CopyProperty(
                lBuilder,
                from.IconHaloWidth,
                exp => PropertyFactory.IconHaloWidth(exp));
            CopyProperty(
                lBuilder,
                from.IconIgnorePlacement,
                exp => PropertyFactory.IconIgnorePlacement(exp));
            // Icon images may be stored as a bare string value. The extra callback lets
            // CopyProperty rebuild that case through the string overload instead of wrapping it in
            // a literal expression.
            CopyProperty(
                lBuilder,
                from.IconImage,
                exp => PropertyFactory.IconImage(exp),
                nonexpression: str => PropertyFactory.IconImage(str));
            CopyProperty(
                lBuilder,
                from.IconKeepUpright,
                exp => PropertyFactory.IconKeepUpright(exp));
            CopyProperty(
                lBuilder,
                from.IconOffset,
                exp => PropertyFactory.IconOffset(exp));
            CopyProperty(
                lBuilder,
                from.IconOpacity,
                exp => PropertyFactory.IconOpacity(exp));
            CopyProperty(
                lBuilder,
                from.IconOptional,
                exp => PropertyFactory.IconOptional(exp));
            CopyProperty(
                lBuilder,
                from.IconPadding,
                exp => PropertyFactory.IconPadding(exp));
            CopyProperty(
                lBuilder,
                from.IconPitchAlignment,
                exp => PropertyFactory.IconPitchAlignment(exp));
            CopyProperty(
                lBuilder,
                from.IconRotate,
                exp => PropertyFactory.IconRotate(exp));
            CopyProperty(
                lBuilder,
                from.IconRotationAlignment,
                exp => PropertyFactory.IconRotationAlignment(exp));
            CopyProperty(
                lBuilder,
                from.IconSize,
                exp => PropertyFactory.IconSize(exp));
            CopyProperty(
                lBuilder,
                from.IconTextFit,
                exp => PropertyFactory.IconTextFit(exp));
            CopyProperty(
                lBuilder,
                from.IconTextFitPadding,
                exp => PropertyFactory.IconTextFitPadding(exp));
            CopyProperty(
                lBuilder,
                from.IconTranslate,
                exp => PropertyFactory.IconTranslate(exp));
            CopyProperty(
                lBuilder,
                from.IconTranslateAnchor,
                exp => PropertyFactory.IconTranslateAnchor(exp));
            CopyProperty(
                lBuilder,
                from.SymbolAvoidEdges,
                exp => PropertyFactory.SymbolAvoidEdges(exp));
            CopyProperty(
                lBuilder,
                from.SymbolPlacement,
                exp => PropertyFactory.SymbolPlacement(exp));
            CopyProperty(
                lBuilder,
                from.SymbolSortKey,
                exp => PropertyFactory.SymbolSortKey(exp));
            CopyProperty(
                lBuilder,
                from.SymbolSpacing,
                exp => PropertyFactory.SymbolSpacing(exp));
            CopyProperty(
                lBuilder,
                from.SymbolZOrder,
                exp => PropertyFactory.SymbolZOrder(exp));
            CopyProperty(
                lBuilder,
                from.TextAllowOverlap,
                exp => PropertyFactory.TextAllowOverlap(exp));
            CopyProperty(
                lBuilder,
                from.TextAnchor,
                exp => PropertyFactory.TextAnchor(exp));
            CopyProperty(
                lBuilder,
                from.TextColor,
                exp => PropertyFactory.TextColor(exp));
            // The second callback goes to CopyProperty's formatted parameter, because text fields
            // can hold a Formatted value that the expression overload cannot take directly.
            CopyProperty(
                lBuilder,
                from.TextField,
                exp => PropertyFactory.TextField(exp),
                fmt => PropertyFactory.TextField(fmt));
            CopyProperty(
                lBuilder,
                from.TextFont,
                exp => PropertyFactory.TextFont(exp));
            CopyProperty(
                lBuilder,
                from.TextHaloBlur,
                exp => PropertyFactory.TextHaloBlur(exp));
            CopyProperty(
                lBuilder,
                from.TextHaloColor,
                exp => PropertyFactory.TextHaloColor(exp));
            CopyProperty(
                lBuilder,
                from.TextHaloWidth,
                exp => PropertyFactory.TextHaloWidth(exp));
            CopyProperty(
                lBuilder,
                from.TextIgnorePlacement,
                exp => PropertyFactory.TextIgnorePlacement(exp));
            CopyProperty(
                lBuilder,
                from.TextJustify,
                exp => PropertyFactory.TextJustify(exp));
            CopyProperty(
                lBuilder,
                from.TextKeepUpright,
                exp => PropertyFactory.TextKeepUpright(exp));
            CopyProperty(
                lBuilder,
                from.TextLetterSpacing,
                exp => PropertyFactory.TextLetterSpacing(exp));
            CopyProperty(
                lBuilder,
                from.TextLineHeight,
                exp => PropertyFactory.TextLineHeight(exp));
            CopyProperty(
                lBuilder,
                from.TextMaxAngle,
                exp => PropertyFactory.TextMaxAngle(exp));
            CopyProperty(
                lBuilder,
                from.TextMaxWidth,
                exp => PropertyFactory.TextMaxWidth(exp));
            CopyProperty(
                lBuilder,
                from.TextOffset,
                exp => PropertyFactory.TextOffset(exp));
            CopyProperty(
                lBuilder,
                from.TextOpacity,
                exp => PropertyFactory.TextOpacity(exp));
            CopyProperty(
                lBuilder,
                from.TextOptional,
                exp => PropertyFactory.TextOptional(exp));
            CopyProperty(
                lBuilder,
                from.TextPadding,
                exp => PropertyFactory.TextPadding(exp));
            CopyProperty(
                lBuilder,
                from.TextPitchAlignment,
                exp => PropertyFactory.TextPitchAlignment(exp));
            CopyProperty(
                lBuilder,
                from.TextRadialOffset,
                exp => PropertyFactory.TextRadialOffset(exp));
            CopyProperty(
                lBuilder,
                from.TextRotate,
                exp => PropertyFactory.TextRotate(exp));
            CopyProperty(
                lBuilder,
                from.TextRotationAlignment,
                exp => PropertyFactory.TextRotationAlignment(exp));
            CopyProperty(
                lBuilder,
                from.TextSize,
                exp => PropertyFactory.TextSize(exp));
            CopyProperty(
                lBuilder,
                from.TextTransform,
                exp => PropertyFactory.TextTransform(exp));
            CopyProperty(
                lBuilder,
                from.TextTranslate,
                exp => PropertyFactory.TextTranslate(exp));
            CopyProperty(
                lBuilder,
                from.TextTranslateAnchor,
                exp => PropertyFactory.TextTranslateAnchor(exp));
            CopyProperty(
                lBuilder,
                from.TextVariableAnchor,
                exp => PropertyFactory.TextVariableAnchor(exp));
            CopyProperty(
                lBuilder,
                from.TextWritingMode,
                exp => PropertyFactory.TextWritingMode(exp));
            // The zoom range and filter are plain getters and setters, so they are assigned
            // directly and do not go through CopyProperty.
            lBuilder.MaxZoom = from.MaxZoom;
            lBuilder.MinZoom = from.MinZoom;
            lBuilder.Filter = from.Filter;

            // True tells the caller that clone is a new, separate layer that still has to be added
            // to the style.
            clone = lBuilder;
            return true;
        }

        /// <summary>
        /// Follows the same contract as the symbol overload: same-source input returns the original
        /// with false, and otherwise a new CircleLayer with the same id is filled from the
        /// original.
        /// </summary>
        private static bool CloneWithSource(this CircleLayer from, string sourceName, out Layer clone)
        {

            if (sourceName == from.SourceId)
            {
                clone = from;
                return false;
            }

            // The new circle layer receives only the id and source here, and the calls below copy
            // each circle paint property.
            var lBuilder = new CircleLayer(from.Id, sourceName);

            // Copy the properties
            CopyProperty(
                lBuilder,
                from.CircleBlur,
                exp => PropertyFactory.CircleBlur(exp));
            CopyProperty(
                lBuilder,
                from.CircleColor,
                exp => PropertyFactory.CircleColor(exp));
            CopyProperty(
                lBuilder,
                from.CircleOpacity,
                exp => PropertyFactory.CircleOpacity(exp));
            CopyProperty(
                lBuilder,
                from.CirclePitchAlignment,
                exp => PropertyFactory.CirclePitchAlignment(exp));
            CopyProperty(
                lBuilder,
                from.CirclePitchScale,
                exp => PropertyFactory.CirclePitchScale(exp));
            CopyProperty(
                lBuilder,
                from.CircleRadius,
                exp => PropertyFactory.CircleRadius(exp));
            CopyProperty(
                lBuilder,
                from.CircleStrokeColor,
                exp => PropertyFactory.CircleStrokeColor(exp));
            CopyProperty(
                lBuilder,
                from.CircleStrokeOpacity,
                exp => PropertyFactory.CircleStrokeOpacity(exp));
            CopyProperty(
                lBuilder,
                from.CircleStrokeWidth,
                exp => PropertyFactory.CircleStrokeWidth(exp));
            CopyProperty(
                lBuilder,
                from.CircleTranslate,
                exp => PropertyFactory.CircleTranslate(exp));
            CopyProperty(
                lBuilder,
                from.CircleTranslateAnchor,
                exp => PropertyFactory.CircleTranslateAnchor(exp));
            CopyProperty(
                lBuilder,
                from.CircleBlur,
                exp => PropertyFactory.CircleBlur(exp));
            CopyProperty(
                lBuilder,
                from.CircleColor,
                exp => PropertyFactory.CircleColor(exp));
            CopyProperty(
                lBuilder,
                from.CircleOpacity,
                exp => PropertyFactory.CircleOpacity(exp));
            CopyProperty(
                lBuilder,
                from.CirclePitchAlignment,
                exp => PropertyFactory.CirclePitchAlignment(exp));
            CopyProperty(
                lBuilder,
                from.CirclePitchScale,
                exp => PropertyFactory.CirclePitchScale(exp));
            CopyProperty(
                lBuilder,
                from.CircleRadius,
                exp => PropertyFactory.CircleRadius(exp));
            CopyProperty(
                lBuilder,
                from.CircleStrokeColor,
                exp => PropertyFactory.CircleStrokeColor(exp));
            CopyProperty(
                lBuilder,
                from.CircleStrokeOpacity,
                exp => PropertyFactory.CircleStrokeOpacity(exp));
            CopyProperty(
                lBuilder,
                from.CircleStrokeWidth,
                exp => PropertyFactory.CircleStrokeWidth(exp));
            CopyProperty(
                lBuilder,
                from.CircleTranslate,
                exp => PropertyFactory.CircleTranslate(exp));
            CopyProperty(
                lBuilder,
                from.CircleTranslateAnchor,
                exp => PropertyFactory.CircleTranslateAnchor(exp));
            // These assignments run after all property copies, and a filter of null on the
            // original is assigned as null.
            lBuilder.MaxZoom = from.MaxZoom;
            lBuilder.MinZoom = from.MinZoom;
            lBuilder.Filter = from.Filter;

            clone = lBuilder;
            return true;

        }

        /// <summary>
        /// This is the line-layer counterpart. It copies layout and paint properties such as cap,
        /// join, dash array and width, then the zoom range and filter.
        /// </summary>
        private static bool CloneWithSource(this LineLayer from, string sourceName, out Layer clone)
        {
            if (sourceName == from.SourceId)
            {
                clone = from;
                return false;
            }

            // Only id and source are set at construction, and the rest is copied property by
            // property below.
            var lBuilder = new LineLayer(from.Id, sourceName);

            // Copy the properties
            CopyProperty(
                lBuilder,
                from.LineBlur,
                exp => PropertyFactory.LineBlur(exp));
            CopyProperty(
                lBuilder,
                from.LineCap,
                exp => PropertyFactory.LineCap(exp));
            CopyProperty(
                lBuilder,
                from.LineColor,
                exp => PropertyFactory.LineColor(exp));
            CopyProperty(
                lBuilder,
                from.LineDasharray,
                exp => PropertyFactory.LineDasharray(exp));
            CopyProperty(
                lBuilder,
                from.LineGapWidth,
                exp => PropertyFactory.LineGapWidth(exp));
            CopyProperty(
                lBuilder,
                from.LineJoin,
                exp => PropertyFactory.LineJoin(exp));
            CopyProperty(
                lBuilder,
                from.LineMiterLimit,
                exp => PropertyFactory.LineMiterLimit(exp));
            CopyProperty(
                lBuilder,
                from.LineOffset,
                exp => PropertyFactory.LineOffset(exp));
            CopyProperty(
                lBuilder,
                from.LineOpacity,
                exp => PropertyFactory.LineOpacity(exp));
            CopyProperty(
                lBuilder,
                from.LinePattern,
                exp => PropertyFactory.LinePattern(exp));
            CopyProperty(
                lBuilder,
                from.LineRoundLimit,
                exp => PropertyFactory.LineRoundLimit(exp));
            CopyProperty(
                lBuilder,
                from.LineTranslate,
                exp => PropertyFactory.LineTranslate(exp));
            CopyProperty(
                lBuilder,
                from.LineTranslateAnchor,
                exp => PropertyFactory.LineTranslateAnchor(exp));
            CopyProperty(
                lBuilder,
                from.LineWidth,
                exp => PropertyFactory.LineWidth(exp));
            lBuilder.MaxZoom = from.MaxZoom;
            lBuilder.MinZoom = from.MinZoom;
            lBuilder.Filter = from.Filter;

            clone = lBuilder;
            return true;

        }

        /// <summary>
        /// Copies one style property onto the target layer. It makes at most one SetProperties
        /// call, and makes none when the source property is unset. Expressions are passed through
        /// unchanged, except for one four-element "case" shape that is rebuilt. Plain values are
        /// dispatched in order: arrays, formatted text (when a formatted callback is given),
        /// strings (when a nonexpression callback is given), rgb colour strings, and finally any
        /// other value as a literal.
        /// </summary>
        private static void CopyProperty(
            this Layer layer,
            PropertyValue from,
            Func<Expression, PropertyValue> expressionToProperty,
            Func<Com.Mapbox.Mapboxsdk.Style.Types.Formatted, PropertyValue> formatted = null,
            Func<string, PropertyValue> nonexpression = null)
        {

            // An unset property is skipped, so the clone keeps the style default for it instead of
            // receiving an explicit null.
            if (from.IsNull) return;

            if (from.IsExpression)
            {
                // Only a four-element expression can match the shape ["case", condition, whenTrue,
                // fallback]. Every other length is passed through as it is.
                if (from.Expression.ToArray().Count() == 4)
                {
                    // The type checks, casts and float parsing below can throw on any unexpected
                    // shape. The catch then falls back to copying the original expression.
                    try
                    {
                        var testArr = from.Expression.ToArray();
                        // The accepted shape has "case" first, a condition array whose first
                        // element is "has", and two branches that are arrays starting with
                        // "literal". An example is ["case", ["has", "k"], ["literal", [1.5,
                        // "red"]], ["literal", [0, "blue"]]]. A branch held as a bare Float is
                        // rejected before any array cast is tried.
                        if (testArr[0] is Java.Lang.String &&
                           (string)testArr[0] == "case" &&
                           testArr[1] != null && 
                           (string)((Java.Lang.Object[])testArr[1]).ToArray()[0] == "has" &&
                           !(testArr[2] is Java.Lang.Float) && (string)((Java.Lang.Object[])testArr[2])[0] == "literal" &&
                           !(testArr[3] is Java.Lang.Float) && (string)((Java.Lang.Object[])testArr[3])[0] == "literal")
                        {
                            // Element 1 of the literal branch is its payload array. Element 0 of
                            // that payload is parsed from text with the invariant culture, so
                            // "1.5" reads as 1.5 even on a device whose locale uses a decimal
                            // comma. The second element is kept as the original Java object.
                            Java.Lang.Object jsonInfo1 = ((Java.Lang.Object[])testArr[2])[1];
                            var float1 = float.Parse(((Java.Lang.Object[])jsonInfo1)[0].ToString(), CultureInfo.InvariantCulture);
                            var color1 = ((Java.Lang.Object[])jsonInfo1)[1];

                            Java.Lang.Object jsonInfo2 = ((Java.Lang.Object[])testArr[3])[1];
                            var float2 = float.Parse(((Java.Lang.Object[])jsonInfo2)[0].ToString(), CultureInfo.InvariantCulture);
                            var color2 = ((Java.Lang.Object[])jsonInfo2)[1];

                            // Each payload is rebuilt as a literal two-element array holding a C#
                            // float and the untouched second value. For example, [1.5, "red"]
                            // becomes a literal of {1.5f, "red"}.
                            var exp1 = Expression.Literal(new Java.Lang.Object[] { float1, color1 });
                            var exp2 = Expression.Literal(new Java.Lang.Object[] { float2, color2 });

                            // The condition is rebuilt as ["has", key], using the key the source
                            // expression tested. The two literals keep their order: the
                            // first is the result when true and the second is the fallback.
                            var exp = Expression.SwitchCase
                            (
                                new Expression("has", Expression.Literal((string)((Java.Lang.Object[])testArr[1])[1])),
                                exp1,
                                exp2
                            );
                            // Only the rebuilt expression is applied on this path. The original
                            // four-element expression is not set as well.
                            layer.SetProperties(expressionToProperty(exp));
                        }
                        else
                        {
                            // This is a four-element expression that is not the "has"/"literal"
                            // case shape, so it is copied unchanged.
                            layer.SetProperties(expressionToProperty(from.Expression));
                        }
                    }
                    catch (Exception)
                    {
                        // A cast or parse failure while testing the shape lands here, and the
                        // original expression is copied unchanged.
                        layer.SetProperties(expressionToProperty(from.Expression));
                    }
                }
                else
                {
                    // Expressions of any other length need no rewriting and go straight to the
                    // expression factory.
                    layer.SetProperties(expressionToProperty(from.Expression));
                    return;
                }

            }
            else if (from.IsValue)
            {
                // Array values are checked first using the Java class, so an array never reaches
                // the formatted, string or literal branches below.
                if (from.Value.Class.IsArray)
                {
                    // A Java String[] goes in as one literal. Any other array is treated as boxed
                    // Float elements and converted to a float[]. For example, an offset value of
                    // [0, -2] becomes the float[] {0f, -2f}.
                    if (from.Value.Class.SimpleName == "String[]") {
                        layer.SetProperties(expressionToProperty(Expression.Literal(from.Value)));
                    } else {
                        layer.SetProperties(expressionToProperty(Expression.Literal(((Java.Lang.Object[]) from.Value).Select(f => (float) (Java.Lang.Float) f).ToArray())));
                    }
                    return;
                }

                // This branch runs only for callers that supplied a formatted callback (the text
                // field). Without that callback, a Formatted value falls through to the literal
                // branch.
                if (formatted != null && from.Value is Com.Mapbox.Mapboxsdk.Style.Types.Formatted fmt)
                {
                    layer.SetProperties(formatted(fmt));
                    return;
                }

                // Only callers that supplied a nonexpression callback (the icon image) get strings
                // rebuilt through the plain-string factory. This branch comes before the colour
                // test, so for those callers a string containing "rgb" is also treated as a plain
                // string.
                if (nonexpression != null && from.Value is Java.Lang.String str)
                {
                    layer.SetProperties(nonexpression((string)str));
                    return;
                }
                // A string value that contains "rgb" and also has a resolved colour int is rebuilt
                // as a colour expression from that int. An example of such a string is
                // "rgba(255,0,0,1)". A string without "rgb", or one whose ColorInt is null, falls
                // through to the literal branch.
                if (from.Value is Java.Lang.String && from.Value.ToString().Contains("rgb") && from.ColorInt != null){
                    layer.SetProperties(expressionToProperty(Expression.Color((int) from.ColorInt)));
                    return;
                }

                // Every remaining value, such as a number, a boolean or a keyword string like
                // "center", is wrapped as a literal expression. The callback then converts that
                // expression back into a property value.
                layer.SetProperties(expressionToProperty(Expression.Literal(from.Value)));

            }

        }


        /// <summary>
        /// This is the fill-layer counterpart, with the same-source and return-value contract of
        /// the other overloads.
        /// </summary>
        private static bool CloneWithSource(this FillLayer from, string sourceName, out Layer clone)
        {
            if (sourceName == from.SourceId)
            {
                clone = from;
                return false;
            }

            // The new fill layer starts with only the id and the new source, and the calls below
            // copy the fill properties one by one.
            var lBuilder = new FillLayer(from.Id, sourceName);

            // Copy the properties
            CopyProperty(
                lBuilder,
                from.FillAntialias,
                exp => PropertyFactory.FillAntialias(exp));
            CopyProperty(
                lBuilder,
                from.FillColor,
                exp => PropertyFactory.FillColor(exp));
            CopyProperty(
                lBuilder,
                from.FillOpacity,
                exp => PropertyFactory.FillOpacity(exp));
            CopyProperty(
                lBuilder,
                from.FillOutlineColor,
                exp => PropertyFactory.FillOutlineColor(exp));
            CopyProperty(
                lBuilder,
                from.FillPattern,
                exp => PropertyFactory.FillPattern(exp));
            CopyProperty(
                lBuilder,
                from.FillTranslate,
                exp => PropertyFactory.FillTranslate(exp));
            CopyProperty(
                lBuilder,
                from.FillTranslateAnchor,
                exp => PropertyFactory.FillTranslateAnchor(exp));
            // As in the other overloads, the zoom range and filter are copied last through their
            // plain accessors.
            lBuilder.MaxZoom = from.MaxZoom;
            lBuilder.MinZoom = from.MinZoom;
            lBuilder.Filter = from.Filter;

            // The caller receives the new fill layer and true, and must add it to the style
            // itself.
            clone = lBuilder;
            return true;

        }

        #endregion

        #region Debugging Methods
        /// <summary>
        /// Has default (private) access, so it can only be called from inside this class.
        /// </summary>
        static void PrintCloneCommands(this Layer layer)
        {
            var propertyType = typeof(PropertyValue);
            var comparePropertyType = layer.GetType().GetProperties();

            // Uses reflection on the layer's managed runtime type to keep only properties whose
            // declared type is exactly PropertyValue. A property declared as a subclass of
            // PropertyValue would not be selected.
            var propertyNames = from p in comparePropertyType
                                where p.PropertyType == propertyType
                                select p;

            foreach (var p in propertyNames)
            {
            }
        }




        #endregion

    }
}
