using System;
using System.Collections;
using System.Collections.Specialized;

namespace VELTATIA.TRS.Common.Win.Base
{
  /// <summary>
  /// Generic dictionary for storing properties.
  /// </summary>
  public class PropertyDictionary : DictionaryBase
  {
  
    /// <summary>
    /// Names listed here are refused by Add, so a read-only entry cannot be overwritten through it.
    /// </summary>
    private StringCollection readOnlyProperties= new StringCollection();

    /// <summary>
    /// Add new read-only property and value.
    /// </summary>
    /// <param name="name">Property name.</param>
    /// <param name="value">Property value.</param>
    /// <remarks>
    /// Used when adding settings that can not be changed by the application.
    /// </remarks>
    public void AddReadOnly(string name, string value)
    {
      name = name.ToUpper();
      // A duplicate read-only name is ignored silently.
      if(!readOnlyProperties.Contains(name))
      {
        readOnlyProperties.Add(name);
        Dictionary.Add(name,value);
      }
    }

    /// <summary>
    /// Add new property and value.
    /// </summary>
    /// <param name="name">Property name.</param>
    /// <param name="value">Property value.</param>
    public void Add(string name, string value)
    {
      name = name.ToUpper();
      if(!readOnlyProperties.Contains(name))
      {
        // Adding a name already present but not read-only throws, as Dictionary.Add does.
        Dictionary.Add(name,value);
      }
    }

    /// <summary>
    /// Gets or sets value to the specified property.
    /// </summary>
    /// <param name="name">Name of property.</param>
    /// <returns>Property value.</returns>
    public string this[string name] 
    {
      get 
      {
        return (string)(Dictionary[name.ToUpper()]);
      }
      set 
      {
        if(!readOnlyProperties.Contains(name.ToUpper()))
          Dictionary[name.ToUpper()] = value;
      }
    }

    /// <summary>
    /// Clears all properties.
    /// </summary>
    protected override void OnClear()
    {
      // Keeps the read-only list in step when the dictionary is cleared.
      readOnlyProperties.Clear();
    }

  }
}
