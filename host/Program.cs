// The start: loads the scene and runs the frames (see README).
public static class Program
{
    public static void Main(string[] args)
    {
    }
}
