/*
 * Describes a map pin at a location, with image, offset, heading, overlay text and minimum zoom,
 * each instance numbered from one shared static counter.
 */
using System;

namespace DalleVik.Portable.Models
{
  public class Annotation : ModelWithLocation
  {
    public Annotation()
    {
      // Post-increment hands out the old value, so the first instance gets 100 and the next 101.
      this.Id = Annotation.annotationCounter++;
      this.MinZoomLevel = 4;
    }

    public int Id { get; set; }

    public string PinImageName { get; set; }

    public int PinImageOffsetX { get; set; }

    public int PinImageOffsetY { get; set; }

    public int MinZoomLevel { get; set; }

    public double? Heading { get; set; }

    public string OverlayText { get; set; }

    public Guid ModelGuid { get; set; }

    private static int annotationCounter = 100;
  }
}
