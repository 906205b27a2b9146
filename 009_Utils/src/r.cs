// Stand-in for the hidden-string helper `r` of the original build (not the real thing): the
// original build hid some strings behind r.km(int). This returns a stable placeholder made from
// the number ("s" + n); it decodes nothing.
internal static class r
{
  public static string km(int c) => "s" + c;
}
