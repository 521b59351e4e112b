/*
 * Takes one full-text string and returns an array of strings from it.
 */
using System;

namespace DalleVik.Portable.Utilities.SearchV2
{
  public interface IHighlightProcessor
  {
    String[] GetFulltextItems ( String fulltext );
  }
}
