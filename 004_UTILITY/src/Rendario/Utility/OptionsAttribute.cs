/*
 * Marks a field or property for Options to save and load; Default holds the value that is assigned
 * whenever the options are reset.
 */
using System;

namespace Rendario.Utility
{
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
  public sealed class OptionsAttribute: Attribute
  {
    private object defaultValue = null;
    public object Default
    {
      get { return defaultValue; }
      set { defaultValue = value; }
    }
  }
}
