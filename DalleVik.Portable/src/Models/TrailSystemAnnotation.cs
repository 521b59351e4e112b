/*
 * Annotation subtype that adds a settable trail system type, held in a plain backing field.
 */
using Splat;

namespace DalleVik.Portable.Models
{
	public class TrailSystemAnnotation : Annotation
	{
		public TrailSystemAnnotation ()
		{
		}


		TrailSystem.TrailSystemType trailSystemType;
		public TrailSystem.TrailSystemType TrailSystemType
		{
			get { return trailSystemType; }
			set { trailSystemType = value; }
		}
	}
}
