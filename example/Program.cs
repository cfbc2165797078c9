// The host: does what the Unity player would do for the game's scripts (see README).
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
