namespace Mist
{
  public static class Extensions
  {
    /// <summary>
    /// 64-bit FNV-1a over the UTF-16 code units: the same string gives the same value on every
    /// run and machine, unlike string.GetHashCode.
    /// </summary>
    public static long HashString(string value)
    {
      ulong hash = 14695981039346656037;
      foreach (char c in value)
        hash = (hash ^ c) * 1099511628211;
      return (long)hash;
    }
  }
}
