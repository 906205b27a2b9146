// Stand-in for the hidden-string helper of the original build (StringLookup.ek); it is not the
// real thing. It decodes nothing: each key gives a stable placeholder made from the key itself.
internal static class StringLookup
{
    public static string ek(int key)
    {
        return "s" + key;
    }
}
