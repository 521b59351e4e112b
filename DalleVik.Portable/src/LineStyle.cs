/*
 * Line-drawing settings. By default the line is undotted, drawn at thickness 7 in the
 * ride-recording palette color, with dot size 45 and spacing 35 preset; the background color and
 * background thickness stay unset.
 */
namespace DalleVik.Portable
{
    public class LineStyle
    {
        public PortableColor Color { get; set; } = ColorPalette.RideRecordingLine.ToPortableColor();
        public PortableColor BackgroundColor { get; set; }
        public int Thickness { get; set; } = 7;
        public int BackgroundThickness { get; set; }
        public bool IsDotted { get; set; }
        public int DotSize { get; set; } = 45;
        public int DotSpacing { get; set; } = 35;
    }
}
