/*
 * Stores a list of asset names on an activity. It is serialized automatically and exposed as a
 * property.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Mist
{
  [AutoSerialize]
  public class MarkAssetsAsUsed : ActivityComponent
  {
    static MarkAssetsAsUsed ()
    {
      // The static constructor runs once before first use and registers List<String> under the
      // name "TagList".
      Factory.AddCollectionType<List<String>, String>("TagList");
    }

    [AutoSerialize, Property]
    public List<String> Assets = new List<string>();
  }
}
