/*
 * Exception types for condition lookups: a missing condition, a duplicate whose message lists the
 * clashing attributes, and a condition with no required attribute.
 */
using System;
using System.Collections.Specialized;

namespace VELTATIA.TRS.Common.Win.Base.Exceptions 
{
  public class ConditionNotFoundException : Exception 
  {
    public ConditionNotFoundException(string message) : base (message) 
    {
    }
  }

  public class DuplicateConditionException : Exception 
  {
    public DuplicateConditionException( StringCollection attributes ) : 
      base ( "there already exists a condition with the required attributes : " + GenAttrList(attributes) ) 
    {
    }

    /// <summary>
    /// Puts a space before each attribute, so [a, b] gives " a b"; an empty collection gives an
    /// empty string.
    /// </summary>
    private static string GenAttrList( StringCollection attributes ) 
    {
      string attrList="";

      foreach (string attr in attributes) 
      {
        attrList+=" "+attr;
      }

      return attrList;
    }
  }

  public class ConditionWithoutRequiredAttributesException : Exception 
  {
    public ConditionWithoutRequiredAttributesException () : 
      base ("conditions need at least one required attribute to be identified.") 
    {
    }
  }
}
