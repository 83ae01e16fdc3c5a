/*
 * Serializable name/value pair of strings.
 */
namespace CodeSmith.Engine
{
  using System;

  [Serializable]
  public class ContextItem
  {
    public string Name { get; set; }
    public string Value { get; set; }
  }
}
